/*
 * Wraps an AssetGuid as a typed reference to a SurfaceDef asset, and also publishes the struct's
 * byte size and alignment as constants.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;
  
  [System.Serializable]
  [AssetRefAttribute(typeof(SurfaceDef))]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefSurfaceDef : IEquatable<AssetRefSurfaceDef> {
    /// <summary>
    /// Declared as 8 bytes with 8-byte alignment; Id, placed at offset 0, is the only field in the
    /// explicit layout.
    /// </summary>
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [FieldOffset(0)]
    public AssetGuid Id;
    
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    
    public override Boolean Equals(Object obj) {
      return obj is AssetRefSurfaceDef && Equals((AssetRefSurfaceDef)obj);
    }
    
    public Boolean Equals(AssetRefSurfaceDef other) {
      return this.Id.Equals(other.Id);
    }
    
    public override Int32 GetHashCode() {
      unchecked {
        const Int32 __seed = 71;
        const Int32 __mul = 31;
        // Adds 71 * 31 = 2201 to Id's hash, with any overflow wrapping instead of throwing.
        return __seed * __mul + Id.GetHashCode();
      }
    }
  }
}
