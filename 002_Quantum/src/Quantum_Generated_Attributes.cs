/*
 * Gives each asset type its own typed reference: a small value struct that holds only an AssetGuid
 * and stands in for that asset. Two references count as equal when their Ids match. Their hash is
 * the Id hash mixed with a different prime seed for each struct, so references of different types
 * with the same Id do not hash alike. The AssetRefAttribute on each struct names the asset type it
 * points to. Only the two behaviour references can be built straight from an asset instance, by
 * implicit conversion, and only they define == and !=.
 */
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Explicit layout means every field must carry a FieldOffset. Id sits at offset 0 and is the
  /// struct's only field, so the struct's state is exactly that guid.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(AnimationBakedJointsData))]
  public struct AssetRefAnimationBakedJointsData : System.IEquatable<AssetRefAnimationBakedJointsData>, IAssetRef<AnimationBakedJointsData> {
    /// <summary>
    /// SIZE declares 8 bytes and ALIGNMENT an 8-byte boundary. Every reference struct in this file
    /// declares these same two values, since each holds one AssetGuid and nothing else.
    /// </summary>
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// Id is the struct's whole identity. A default-constructed reference carries the default
    /// AssetGuid value.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    /// <summary>
    /// Formatting is left to AssetRef.ToString, so every typed reference prints its Id the same
    /// way.
    /// </summary>
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    /// <summary>
    /// A boxed value of any other type gives false, and so does null. That includes a reference of
    /// another asset type that holds the same Id, because the type test fails before any Id is
    /// compared.
    /// </summary>
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefAnimationBakedJointsData) { var other = (AssetRefAnimationBakedJointsData)obj; return Equals(other); }
      return false;
    }
    /// <summary>
    /// The typed overload compares only the Id, so it avoids boxing. Two references to the same
    /// asset are equal however they were obtained.
    /// </summary>
    public Boolean Equals(AssetRefAnimationBakedJointsData other) {
      return Id.Equals(other.Id);
    }
    /// <summary>
    /// The unchecked block lets the multiply and add wrap around instead of throwing when a checked
    /// context is in force.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        // The seed 83 is different from every other struct's seed. With seed 83 the result is 2573
        // plus the Id hash. A reference of another type with the same Id gets a different offset,
        // so the two hashes differ.
        Int32 hash = 83;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Same shape as the reference above, with the asset type set to AnimationClipData.
  /// Equals(object) still rejects a reference of any other type, even when it holds the same Id.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(AnimationClipData))]
  public struct AssetRefAnimationClipData : System.IEquatable<AssetRefAnimationClipData>, IAssetRef<AnimationClipData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefAnimationClipData) { var other = (AssetRefAnimationClipData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefAnimationClipData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 89 the hash is 89 * 31 = 2759 plus the Id hash, wrapping on overflow.
        Int32 hash = 89;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to an AnimationsPoolData asset. Only the type test in Equals(object) and the hash
  /// seed set it apart from its neighbours.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(AnimationsPoolData))]
  public struct AssetRefAnimationsPoolData : System.IEquatable<AssetRefAnimationsPoolData>, IAssetRef<AnimationsPoolData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefAnimationsPoolData) { var other = (AssetRefAnimationsPoolData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefAnimationsPoolData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // 97 * 31 = 3007 is added to the Id hash, so this type's hash is offset from the seed-83
        // and seed-89 types.
        Int32 hash = 97;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// This behaviour reference adds two things to the common shape. It converts implicitly from an
  /// ApplyImpulse_Behaviour instance, and it defines == and != by Id.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(ApplyImpulse_Behaviour))]
  public struct AssetRefApplyImpulse_Behaviour : System.IEquatable<AssetRefApplyImpulse_Behaviour>, IAssetRef<ApplyImpulse_Behaviour> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    /// <summary>
    /// The conversion lets an asset instance be passed where a reference is expected. It copies
    /// only the instance's Guid into a fresh reference.
    /// </summary>
    public static implicit operator AssetRefApplyImpulse_Behaviour(ApplyImpulse_Behaviour value) {
      var reference = default(AssetRefApplyImpulse_Behaviour);
      // A null instance skips the copy and yields default(AssetRefApplyImpulse_Behaviour). That
      // reference equals any other default reference, because it holds the default Id.
      if (value != null) { reference.Id = value.Guid; }
      return reference;
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefApplyImpulse_Behaviour) { var other = (AssetRefApplyImpulse_Behaviour)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefApplyImpulse_Behaviour other) {
      return Id.Equals(other.Id);
    }
    /// <summary>
    /// == and != compare Ids with AssetGuid's own operators. So a == b agrees with a.Equals(b)
    /// whenever AssetGuid keeps its operators and Equals in step.
    /// </summary>
    public static Boolean operator==(AssetRefApplyImpulse_Behaviour a, AssetRefApplyImpulse_Behaviour b) {
      return a.Id == b.Id;
    }
    public static Boolean operator!=(AssetRefApplyImpulse_Behaviour a, AssetRefApplyImpulse_Behaviour b) {
      return a.Id != b.Id;
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 101 * 31 = 3131 plus the Id hash.
        Int32 hash = 101;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to an AttackDatasPool asset. It has no operators, so comparisons go through Equals.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(AttackDatasPool))]
  public struct AssetRefAttackDatasPool : System.IEquatable<AssetRefAttackDatasPool>, IAssetRef<AttackDatasPool> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefAttackDatasPool) { var other = (AssetRefAttackDatasPool)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefAttackDatasPool other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 103 * 31 = 3193 plus the Id hash.
        Int32 hash = 103;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a BaseGameMode asset. It is equal to another reference only when the types match
  /// and the Ids match.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(BaseGameMode))]
  public struct AssetRefBaseGameMode : System.IEquatable<AssetRefBaseGameMode>, IAssetRef<BaseGameMode> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefBaseGameMode) { var other = (AssetRefBaseGameMode)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefBaseGameMode other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 107 * 31 = 3317 plus the Id hash.
        Int32 hash = 107;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a CameraManagerData asset, with the same members as the other plain references.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(CameraManagerData))]
  public struct AssetRefCameraManagerData : System.IEquatable<AssetRefCameraManagerData>, IAssetRef<CameraManagerData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefCameraManagerData) { var other = (AssetRefCameraManagerData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefCameraManagerData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 109 * 31 = 3379 plus the Id hash.
        Int32 hash = 109;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a CombatData asset. Its CombatSettingsData counterpart below is a distinct type,
  /// so the two never compare equal.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(CombatData))]
  public struct AssetRefCombatData : System.IEquatable<AssetRefCombatData>, IAssetRef<CombatData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefCombatData) { var other = (AssetRefCombatData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefCombatData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 113 * 31 = 3503 plus the Id hash.
        Int32 hash = 113;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a CombatSettingsData asset. It has no conversion from an asset instance, so it
  /// can be set only through Id.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(CombatSettingsData))]
  public struct AssetRefCombatSettingsData : System.IEquatable<AssetRefCombatSettingsData>, IAssetRef<CombatSettingsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefCombatSettingsData) { var other = (AssetRefCombatSettingsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefCombatSettingsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 127 * 31 = 3937 plus the Id hash.
        Int32 hash = 127;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a GameEntityData asset, identified by its Id alone.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(GameEntityData))]
  public struct AssetRefGameEntityData : System.IEquatable<AssetRefGameEntityData>, IAssetRef<GameEntityData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefGameEntityData) { var other = (AssetRefGameEntityData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefGameEntityData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 131 * 31 = 4061 plus the Id hash.
        Int32 hash = 131;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a GameSpeedModifiersData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(GameSpeedModifiersData))]
  public struct AssetRefGameSpeedModifiersData : System.IEquatable<AssetRefGameSpeedModifiersData>, IAssetRef<GameSpeedModifiersData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefGameSpeedModifiersData) { var other = (AssetRefGameSpeedModifiersData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefGameSpeedModifiersData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 137 * 31 = 4247 plus the Id hash.
        Int32 hash = 137;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a GameplayInputSettingsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(GameplayInputSettingsData))]
  public struct AssetRefGameplayInputSettingsData : System.IEquatable<AssetRefGameplayInputSettingsData>, IAssetRef<GameplayInputSettingsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefGameplayInputSettingsData) { var other = (AssetRefGameplayInputSettingsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefGameplayInputSettingsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 139 * 31 = 4309 plus the Id hash.
        Int32 hash = 139;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a GlobalCameraSettingsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(GlobalCameraSettingsData))]
  public struct AssetRefGlobalCameraSettingsData : System.IEquatable<AssetRefGlobalCameraSettingsData>, IAssetRef<GlobalCameraSettingsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefGlobalCameraSettingsData) { var other = (AssetRefGlobalCameraSettingsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefGlobalCameraSettingsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 149 * 31 = 4619 plus the Id hash.
        Int32 hash = 149;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// Reference to a GrabData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(GrabData))]
  public struct AssetRefGrabData : System.IEquatable<AssetRefGrabData>, IAssetRef<GrabData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefGrabData) { var other = (AssetRefGrabData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefGrabData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 151 * 31 = 4681 plus the Id hash.
        Int32 hash = 151;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Core;

  /// <summary>
  /// The second behaviour reference. Like the ApplyImpulse one, it has an implicit conversion and
  /// == and != operators.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(InputCheck_Behaviour))]
  public struct AssetRefInputCheck_Behaviour : System.IEquatable<AssetRefInputCheck_Behaviour>, IAssetRef<InputCheck_Behaviour> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    /// <summary>
    /// A non-null InputCheck_Behaviour gives a reference holding its Guid. Null gives the default
    /// reference with the default Id.
    /// </summary>
    public static implicit operator AssetRefInputCheck_Behaviour(InputCheck_Behaviour value) {
      var reference = default(AssetRefInputCheck_Behaviour);
      if (value != null) { reference.Id = value.Guid; }
      return reference;
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefInputCheck_Behaviour) { var other = (AssetRefInputCheck_Behaviour)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefInputCheck_Behaviour other) {
      return Id.Equals(other.Id);
    }
    /// <summary>
    /// The result matches the typed Equals, since both compare only Id.
    /// </summary>
    public static Boolean operator==(AssetRefInputCheck_Behaviour a, AssetRefInputCheck_Behaviour b) {
      return a.Id == b.Id;
    }
    public static Boolean operator!=(AssetRefInputCheck_Behaviour a, AssetRefInputCheck_Behaviour b) {
      return a.Id != b.Id;
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The hash is 157 * 31 = 4867 plus the Id hash. It is the largest seed in the file, and no
        // two types share a seed.
        Int32 hash = 157;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
