namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Asset binary de serializer for one specific asset type.
  /// </summary>
  public interface IAssetSerializer {
    /// <summary>Writes the serializable state to a binary <see cref="System.IO.BinaryWriter"/>.</summary>
    /// <param name="asset"></param>
    /// <param name="bw"><see cref="System.IO.BinaryWriter"/></param>
    void SerializeAsset(AssetObject asset, System.IO.BinaryWriter bw);

    /// <summary>
    /// Read the state from Binary Reader.
    /// </summary>
    /// <param name="data">Source.</param>
    /// <param name="offset">Offset relative to the start of the data stream.</param>
    /// <param name="length">Length in bytes.</param>
    IEnumerable<AssetObject> DeserializeAssets(byte[] data, Int32 offset, Int32 length);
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
