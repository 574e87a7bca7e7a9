/*
 * Wraps an AssetGuid as a typed reference to a BlockPhaseDef asset, so references compare, hash
 * and print by that Id alone.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;
  
  [System.Serializable]
  [AssetRefAttribute(typeof(BlockPhaseDef))]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefBlockPhaseDef : IEquatable<AssetRefBlockPhaseDef> {
    [FieldOffset(0)]
    public AssetGuid Id;
    
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    
    public override Boolean Equals(Object obj) {
      // Returns false for null or any other type, including other asset-reference structs that
      // hold the same Id.
      return obj is AssetRefBlockPhaseDef && Equals((AssetRefBlockPhaseDef)obj);
    }
    
    public Boolean Equals(AssetRefBlockPhaseDef other) {
      return this.Id.Equals(other.Id);
    }
    
    public override Int32 GetHashCode() {
      unchecked {
        const Int32 __seed = 61;
        const Int32 __mul = 31;
        // Adds Id's hash to 61 * 31 = 1891; unchecked lets the sum wrap on overflow instead of
        // throwing.
        return __seed * __mul + Id.GetHashCode();
      }
    }
  }
}
