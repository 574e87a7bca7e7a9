/*
 * Defines an 8-byte reference to an asset by guid, together with a physics material asset. By
 * default a material has zero restitution and 0.4 static and dynamic friction, and each is
 * combined with the Max function.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum {

  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefPhysicsMaterial : IEquatable<AssetRefPhysicsMaterial> {
    public const Int32 SIZE = 8;
    [FieldOffset(0)]
    public AssetGuid Id;

    public override String ToString() {
      return AssetRef.ToString(Id);
    }

    public Boolean Equals(AssetRefPhysicsMaterial other) {
      return Id.Equals(other.Id);
    }

    public override Boolean Equals(System.Object obj) {
      return obj is AssetRefPhysicsMaterial && Equals((AssetRefPhysicsMaterial)obj);
    }

    public override Int32 GetHashCode() { 
      return Id.GetHashCode();
    }
  }

  [Serializable]
  public class PhysicsMaterial : AssetObject, IBuiltInAssetObject {
    public const long DEFAULT_ID = 1;

    public FP Restitution = FP._0;
    public PhysicsCombineFunction RestitutionCombineFunction = PhysicsCombineFunction.Max;

    public FP FrictionStatic = FP.FromFloat_UNSAFE(0.4f);
    public FP FrictionDynamic = FP.FromFloat_UNSAFE(0.4f);
    public PhysicsCombineFunction FrictionCombineFunction = PhysicsCombineFunction.Max;

    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);
    /// <summary>
    /// Clamps both friction values into the range 0 to 1 on load, so a friction of 1.5 becomes 1.
    /// </summary>
    public override void Loaded(IResourceManager assets, Photon.Deterministic.Native.Allocator allocator) {
      FrictionStatic = FPMath.Clamp01(FrictionStatic);
      FrictionDynamic = FPMath.Clamp01(FrictionDynamic);
    }
  }
}
