/*
 * Defines fifteen typed references to asset classes, each a struct holding one AssetGuid named Id
 * and nothing else. Equality, hashing and the string form of each struct read only that Id. The
 * structs share one layout, but each is a separate type tagged with AssetRefAttribute and
 * IAssetRef<T> for its own asset class, so one kind of reference can't be passed where another is
 * expected. The hash of each struct starts from its own seed, so an equal Id hashes differently in
 * different reference types. Only the StateMachineData reference declares == and !=, and only the
 * StatusEffectBase reference converts from an asset instance.
 */
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a ItemsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(ItemsData))]
  public struct AssetRefItemsData : System.IEquatable<AssetRefItemsData>, IAssetRef<ItemsData> {
    /// <summary>
    /// SIZE and ALIGNMENT both declare 8 bytes. Id is the only instance field and sits at offset 0
    /// under the explicit layout, so the struct's contents are exactly Id's bytes, and these
    /// constants must agree with AssetGuid's size.
    /// </summary>
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// This is the single piece of state. A default-constructed reference carries a default
    /// AssetGuid, and every member below reads only this field.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      // Formatting is delegated to AssetRef.ToString with the bare Id, so two different reference
      // types holding the same Id print the same text.
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      // A null obj, a boxed value of some other type, or a reference to a different asset type all
      // fail the `is` test and return false, even when their Id matches.
      if (obj is AssetRefItemsData) { var other = (AssetRefItemsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefItemsData other) {
      // Two references of this type are equal exactly when their Ids are equal. That keeps this
      // method consistent with GetHashCode, which also hashes only Id.
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // The seed is 521 for this struct. Each later struct in this file uses a seed 6 higher, up
        // to 605, and every seed is used once.
        Int32 hash = 521;
        // The unchecked block lets the multiply-add wrap around instead of throwing in a checked
        // build. For example, 521 * 31 = 16151, so an Id hash of 10 gives 16161.
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a JumpSettingsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(JumpSettingsData))]
  public struct AssetRefJumpSettingsData : System.IEquatable<AssetRefJumpSettingsData>, IAssetRef<JumpSettingsData> {
    /// <summary>
    /// This reference has the same 8-byte size and alignment as the ItemsData reference, because it
    /// too holds only an AssetGuid at offset 0.
    /// </summary>
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      // A boxed ItemsData reference with the same Id still returns false here, because the type
      // test comes before any Id comparison.
      if (obj is AssetRefJumpSettingsData) { var other = (AssetRefJumpSettingsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefJumpSettingsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 527, 527 * 31 = 16337. That is 186 more than the ItemsData result for the same
        // Id hash, so the two types do not collide on equal Ids.
        Int32 hash = 527;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a MovesetLimiterData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(MovesetLimiterData))]
  public struct AssetRefMovesetLimiterData : System.IEquatable<AssetRefMovesetLimiterData>, IAssetRef<MovesetLimiterData> {
    /// <summary>
    /// Changing these constants without changing Id's type would make them disagree with the actual
    /// field layout.
    /// </summary>
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefMovesetLimiterData) { var other = (AssetRefMovesetLimiterData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefMovesetLimiterData other) {
      // This method compares through AssetGuid.Equals and does not box the value, unlike the
      // object overload above.
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 533, 533 * 31 = 16523 before the Id hash is added.
        Int32 hash = 533;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a NPCSettingsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(NPCSettingsData))]
  public struct AssetRefNPCSettingsData : System.IEquatable<AssetRefNPCSettingsData>, IAssetRef<NPCSettingsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// The field is public and mutable, so a copy of this struct can be re-pointed at another asset
    /// without affecting the original.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefNPCSettingsData) { var other = (AssetRefNPCSettingsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefNPCSettingsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 539, 539 * 31 = 16709, so an Id hash of 0 gives 16709.
        Int32 hash = 539;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a PhysicsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(PhysicsData))]
  public struct AssetRefPhysicsData : System.IEquatable<AssetRefPhysicsData>, IAssetRef<PhysicsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      // A boxed value passes the type test only when it is exactly this struct type. The unboxed
      // copy then goes to the typed Equals.
      if (obj is AssetRefPhysicsData) { var other = (AssetRefPhysicsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefPhysicsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 545, 545 * 31 = 16895 before the Id hash is added.
        Int32 hash = 545;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a PickupItemUsageData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(PickupItemUsageData))]
  public struct AssetRefPickupItemUsageData : System.IEquatable<AssetRefPickupItemUsageData>, IAssetRef<PickupItemUsageData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      // The text depends only on Id. Log output alone cannot tell this reference apart from
      // another reference type holding the same Id.
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefPickupItemUsageData) { var other = (AssetRefPickupItemUsageData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefPickupItemUsageData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 551, 551 * 31 = 17081. If the Id hash is negative, wrapping under unchecked
        // still yields a valid Int32.
        Int32 hash = 551;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a PlayerSettings asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(PlayerSettings))]
  public struct AssetRefPlayerSettings : System.IEquatable<AssetRefPlayerSettings>, IAssetRef<PlayerSettings> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// This holds the Id of a PlayerSettings asset. Equality and hashing below ignore everything
    /// except this value.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefPlayerSettings) { var other = (AssetRefPlayerSettings)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefPlayerSettings other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 557, 557 * 31 = 17267 before the Id hash is added.
        Int32 hash = 557;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a RoomConfig asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(RoomConfig))]
  public struct AssetRefRoomConfig : System.IEquatable<AssetRefRoomConfig>, IAssetRef<RoomConfig> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// Every RoomConfig reference is these 8 bytes and nothing more.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefRoomConfig) { var other = (AssetRefRoomConfig)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefRoomConfig other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 563, 563 * 31 = 17453, so an Id hash of 1 gives 17454.
        Int32 hash = 563;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a SpeedRunnersSettingsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(SpeedRunnersSettingsData))]
  public struct AssetRefSpeedRunnersSettingsData : System.IEquatable<AssetRefSpeedRunnersSettingsData>, IAssetRef<SpeedRunnersSettingsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      // Passing null returns false rather than throwing, because `is` rejects null before the cast
      // runs.
      if (obj is AssetRefSpeedRunnersSettingsData) { var other = (AssetRefSpeedRunnersSettingsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefSpeedRunnersSettingsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 569, 569 * 31 = 17639 before the Id hash is added.
        Int32 hash = 569;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a State asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(State))]
  public struct AssetRefState : System.IEquatable<AssetRefState>, IAssetRef<State> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefState) { var other = (AssetRefState)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefState other) {
      // Two State references with equal Ids are equal, and they also produce equal hash codes
      // below, as a dictionary key requires.
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 575, 575 * 31 = 17825 before the Id hash is added.
        Int32 hash = 575;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a StateBehaviour asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(StateBehaviour))]
  public struct AssetRefStateBehaviour : System.IEquatable<AssetRefStateBehaviour>, IAssetRef<StateBehaviour> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefStateBehaviour) { var other = (AssetRefStateBehaviour)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefStateBehaviour other) {
      // A reference holding a default Id equals any other reference of this type that also holds a
      // default Id.
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 581, 581 * 31 = 18011 before the Id hash is added.
        Int32 hash = 581;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a StateMachineData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(StateMachineData))]
  public struct AssetRefStateMachineData : System.IEquatable<AssetRefStateMachineData>, IAssetRef<StateMachineData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    /// <summary>
    /// This is the only struct in this file that declares == and !=. They use AssetGuid's own ==
    /// rather than Equals, so they match Equals only as long as AssetGuid's two comparisons agree.
    /// The other structs here compare through Equals.
    /// </summary>
    public static Boolean operator ==(AssetRefStateMachineData a, AssetRefStateMachineData b) => a.Id == b.Id;
    /// <summary>
    /// This is defined as the direct negation of the Id comparison, so it stays consistent with ==
    /// above.
    /// </summary>
    public static Boolean operator !=(AssetRefStateMachineData a, AssetRefStateMachineData b) => a.Id != b.Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefStateMachineData) { var other = (AssetRefStateMachineData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefStateMachineData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 587, 587 * 31 = 18197 before the Id hash is added.
        Int32 hash = 587;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a StatusEffectBase asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(StatusEffectBase))]
  public struct AssetRefStatusEffectBase : System.IEquatable<AssetRefStatusEffectBase>, IAssetRef<StatusEffectBase> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    /// <summary>
    /// This is the only struct in this file that can be built straight from an asset instance.
    /// Assigning a StatusEffectBase object where this reference is expected goes through this
    /// conversion.
    /// </summary>
    public static implicit operator AssetRefStatusEffectBase(StatusEffectBase value) {
      // A null asset becomes the default reference, so it compares equal through Equals to a
      // reference that was never set. Otherwise the asset's Guid is copied into Id, and the asset
      // object itself is not kept.
      return value == null ? default(AssetRefStatusEffectBase) : new AssetRefStatusEffectBase { Id = value.Guid };
    }
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefStatusEffectBase) { var other = (AssetRefStatusEffectBase)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefStatusEffectBase other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 593, 593 * 31 = 18383 before the Id hash is added.
        Int32 hash = 593;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a StatusEffectsData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(StatusEffectsData))]
  public struct AssetRefStatusEffectsData : System.IEquatable<AssetRefStatusEffectsData>, IAssetRef<StatusEffectsData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// This reference stores only the Id. Nothing in this struct holds or checks the
    /// StatusEffectsData asset the Id points to.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      // References to StatusEffectBase and to StatusEffectsData are distinct types, so comparing
      // one with the other through this method returns false.
      if (obj is AssetRefStatusEffectsData) { var other = (AssetRefStatusEffectsData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefStatusEffectsData other) {
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // With seed 599, 599 * 31 = 18569 before the Id hash is added.
        Int32 hash = 599;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
namespace Quantum {
  using System;

  /// <summary>
  /// Typed reference to a TransformKeyFramesData asset.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  [AssetRefAttribute(typeof(TransformKeyFramesData))]
  public struct AssetRefTransformKeyFramesData : System.IEquatable<AssetRefTransformKeyFramesData>, IAssetRef<TransformKeyFramesData> {
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// As in every struct in this file, Id is the only field, at offset 0.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public AssetGuid Id;
    public override String ToString() {
      return AssetRef.ToString(Id);
    }
    public override Boolean Equals(Object obj) {
      if (obj is AssetRefTransformKeyFramesData) { var other = (AssetRefTransformKeyFramesData)obj; return Equals(other); }
      return false;
    }
    public Boolean Equals(AssetRefTransformKeyFramesData other) {
      // Equality depends on Id alone, so two references to the same TransformKeyFramesData asset
      // are equal wherever they are stored.
      return Id.Equals(other.Id);
    }
    public override Int32 GetHashCode() {
      unchecked {
        // Seed 605 is the highest in this file. 605 * 31 = 18755, so an Id hash of 10 gives 18765.
        Int32 hash = 605;
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
  }
}
