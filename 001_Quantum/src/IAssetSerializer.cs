namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Asset binary de serializer. DeserializeAssets reads count bytes starting at index within data.
  /// </summary>
  public interface IAssetSerializer {
    Byte[] SerializeAssets(IEnumerable<AssetObject> assets);
    String PrintAsset(AssetObject asset);
    /// <summary>
    /// Read the state from Binary Reader.
    /// </summary>
    /// <param name="data">Source.</param>
    /// <param name="index">Offset relative to the start of the data stream.</param>
    /// <param name="count">Length in bytes.</param>
    IEnumerable<AssetObject> DeserializeAssets(Byte[] data, Int32 index, Int32 count);
  }

  /// <summary>
  /// Convenience overloads over IAssetSerializer.
  /// </summary>
  public static class IAssetSerializerExtensions {
    /// <summary>
    /// Read the state from Binary Reader.
    /// </summary>
    /// <param name="serializer"></param>
    /// <param name="data">Source data stream.</param>
    public static IEnumerable<AssetObject> DeserializeAssets(this IAssetSerializer serializer, byte[] data) {
      // Deserializes the whole array. A null array throws NullReferenceException on data.Length.
      return serializer.DeserializeAssets(data, 0, data.Length);
    }
  }
}
