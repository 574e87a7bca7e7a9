namespace Quantum {
  /// <summary>
  /// Marks a typed asset reference struct (AssetGuid Id at offset 0) with the asset type it refers
  /// to, so Frame.TryFindAsset can infer that type.
  /// </summary>
  public interface IAssetRef<T> where T : AssetObject {
  }
}
