/*
 * Contract for turning assets into bytes and back, using an index and count into the byte array,
 * plus a text form of a single asset.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;
  using Core;
  using Physics2D;
  using Physics3D;

  public interface IAssetSerializer {
    Byte[] SerializeAssets(IEnumerable<AssetObject> assets);
    String PrintAsset(AssetObject asset);
    IEnumerable<AssetObject> DeserializeAssets(Byte[] data, Int32 index, Int32 count);
  }
}
