/*
 * Wraps an AssetGuid as a typed reference to a MapConfig asset, with equality, hashing and text
 * all taken from the Id alone.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;
  
  [System.Serializable]
  [AssetRefAttribute(typeof(MapConfig))]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefMapConfig : IEquatable<AssetRefMapConfig> {
    [FieldOffset(0)]
    public AssetGuid Id;
    
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    
    public override Boolean Equals(Object obj) {
      return obj is AssetRefMapConfig && Equals((AssetRefMapConfig)obj);
    }
    
    public Boolean Equals(AssetRefMapConfig other) {
      return this.Id.Equals(other.Id);
    }
    
    public override Int32 GetHashCode() {
      unchecked {
        const Int32 __seed = 67;
        const Int32 __mul = 31;
        // Offsets Id's hash by 67 * 31 = 2077, so this differs from the 1891 offset of a
        // BlockPhaseDef reference with the same Id.
        return __seed * __mul + Id.GetHashCode();
      }
    }
  }
}
