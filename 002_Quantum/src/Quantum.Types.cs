/*
 * Serializable wrappers that each store a game enum as a raw Int32 Value, so prototype data can
 * keep enum fields as plain integers. Each wrapper converts implicitly to its enum through a
 * direct cast. This is how AIVolume_Prototype.Materialize and ActionData_Prototype.Materialize
 * assign VolumeType, VolumeMode, VolumeDifficulty, VolumeDirection and Flag straight from
 * prototype fields. The cast does no range check, so any stored integer passes through unchanged.
 * A default wrapper has Value 0 and converts to enum value 0.
 */
namespace Quantum
{
  using Photon.Deterministic;

  namespace Prototypes
  {
    /// <summary>
    /// Value passes into the enum unchanged. Value 2 yields (AttackVictimDirection)2 even if no
    /// member has that number.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.AttackVictimDirection))]
    public struct AttackVictimDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.AttackVictimDirection(AttackVictimDirection_Prototype value)
      {
        return (Quantum.AttackVictimDirection)value.Value;
      }
    }
    /// <summary>
    /// A default wrapper has Value 0 and therefore converts to BossFightState value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.BossFightState))]
    public struct BossFightState_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.BossFightState(BossFightState_Prototype value)
      {
        return (Quantum.BossFightState)value.Value;
      }
    }
    /// <summary>
    /// The implicit operator lets this wrapper be assigned straight to a CombatInteractionPolicy
    /// field with no cast written at the assignment.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatInteractionPolicy))]
    public struct CombatInteractionPolicy_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.CombatInteractionPolicy(CombatInteractionPolicy_Prototype value)
      {
        return (Quantum.CombatInteractionPolicy)value.Value;
      }
    }
    /// <summary>
    /// AIVolume_Prototype tests this Value bitwise against 1, 2, 4 and 8 to decide which chance
    /// fields the inspector shows. Value can therefore combine bits, for example 3 for the first
    /// two.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.Difficulties))]
    public struct Difficulties_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.Difficulties(Difficulties_Prototype value)
      {
        return (Quantum.Difficulties)value.Value;
      }
    }
    /// <summary>
    /// Nothing here rejects negative numbers, so Value -1 converts to (ECBOffsetOperation)-1.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.ECBOffsetOperation))]
    public struct ECBOffsetOperation_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.ECBOffsetOperation(ECBOffsetOperation_Prototype value)
      {
        return (Quantum.ECBOffsetOperation)value.Value;
      }
    }
    /// <summary>
    /// Serialized as its single Int32 field. Converting back to EdgeGrabCondition is a direct cast
    /// of that field.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.EdgeGrabCondition))]
    public struct EdgeGrabCondition_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.EdgeGrabCondition(EdgeGrabCondition_Prototype value)
      {
        return (Quantum.EdgeGrabCondition)value.Value;
      }
    }
    /// <summary>
    /// The result depends on Value alone, so two wrappers with equal Value always convert to the
    /// same EdgeSide.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.EdgeSide))]
    public struct EdgeSide_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.EdgeSide(EdgeSide_Prototype value)
      {
        return (Quantum.EdgeSide)value.Value;
      }
    }
    /// <summary>
    /// Only the number is stored, so renumbering GameEntityType members changes what saved integers
    /// convert to.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.GameEntityType))]
    public struct GameEntityType_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.GameEntityType(GameEntityType_Prototype value)
      {
        return (Quantum.GameEntityType)value.Value;
      }
    }
    /// <summary>
    /// Any Int32 kept in Value becomes a GrabDirection without being checked.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.GrabDirection))]
    public struct GrabDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.GrabDirection(GrabDirection_Prototype value)
      {
        return (Quantum.GrabDirection)value.Value;
      }
    }
    /// <summary>
    /// Holds nothing but Value and the operator. What it means comes entirely from the GrabMode
    /// member with that number.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.GrabMode))]
    public struct GrabMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.GrabMode(GrabMode_Prototype value)
      {
        return (Quantum.GrabMode)value.Value;
      }
    }
    /// <summary>
    /// Value 0, the default for a new wrapper, converts to GrabState value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.GrabState))]
    public struct GrabState_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.GrabState(GrabState_Prototype value)
      {
        return (Quantum.GrabState)value.Value;
      }
    }
    /// <summary>
    /// The conversion is implicit, so code that reads this field as a GrabbedAction needs no
    /// explicit cast.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.GrabbedAction))]
    public struct GrabbedAction_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.GrabbedAction(GrabbedAction_Prototype value)
      {
        return (Quantum.GrabbedAction)value.Value;
      }
    }
    /// <summary>
    /// Stored as an Int32 so it serializes like any integer field. The operator turns it back into
    /// a HazardSpawnDirection.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.HazardSpawnDirection))]
    public struct HazardSpawnDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.HazardSpawnDirection(HazardSpawnDirection_Prototype value)
      {
        return (Quantum.HazardSpawnDirection)value.Value;
      }
    }
    /// <summary>
    /// Value maps one to one onto HitBoxPriority numbers. Value 1 converts to (HitBoxPriority)1.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.HitBoxPriority))]
    public struct HitBoxPriority_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.HitBoxPriority(HitBoxPriority_Prototype value)
      {
        return (Quantum.HitBoxPriority)value.Value;
      }
    }
    /// <summary>
    /// Out-of-range numbers are kept, not clamped, when converting to HitBoxSpecialBehaviour.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.HitBoxSpecialBehaviour))]
    public struct HitBoxSpecialBehaviour_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.HitBoxSpecialBehaviour(HitBoxSpecialBehaviour_Prototype value)
      {
        return (Quantum.HitBoxSpecialBehaviour)value.Value;
      }
    }
    /// <summary>
    /// Changing Value changes the resulting HitBoxType directly, because the conversion is a plain
    /// cast.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.HitBoxType))]
    public struct HitBoxType_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.HitBoxType(HitBoxType_Prototype value)
      {
        return (Quantum.HitBoxType)value.Value;
      }
    }
    /// <summary>
    /// The wrapper is a struct passed by value, so converting it to HitType leaves the original
    /// unchanged.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.HitType))]
    public struct HitType_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.HitType(HitType_Prototype value)
      {
        return (Quantum.HitType)value.Value;
      }
    }
    /// <summary>
    /// A new wrapper has Value 0, which converts to InitialWaitTimerState value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.InitialWaitTimerState))]
    public struct InitialWaitTimerState_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.InitialWaitTimerState(InitialWaitTimerState_Prototype value)
      {
        return (Quantum.InitialWaitTimerState)value.Value;
      }
    }
    /// <summary>
    /// ActionData_Prototype.Flag uses this wrapper, and Materialize converts it to InputFlag
    /// through this operator when copying Flag.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.InputFlag))]
    public struct InputFlag_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.InputFlag(InputFlag_Prototype value)
      {
        return (Quantum.InputFlag)value.Value;
      }
    }
    /// <summary>
    /// Converts by casting Value, so ItemButtonUseMode gets whatever integer was stored.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.ItemButtonUseMode))]
    public struct ItemButtonUseMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.ItemButtonUseMode(ItemButtonUseMode_Prototype value)
      {
        return (Quantum.ItemButtonUseMode)value.Value;
      }
    }
    /// <summary>
    /// Value 3 converts to (JumpType)3. No lookup or validation takes place.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.JumpType))]
    public struct JumpType_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.JumpType(JumpType_Prototype value)
      {
        return (Quantum.JumpType)value.Value;
      }
    }
    /// <summary>
    /// Kept as an integer for serialization, and turned back into a LaserDirection by cast when
    /// assigned.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.LaserDirection))]
    public struct LaserDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.LaserDirection(LaserDirection_Prototype value)
      {
        return (Quantum.LaserDirection)value.Value;
      }
    }
    /// <summary>
    /// Value 0 is what a default wrapper holds, and it converts to LoopMode value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.LoopMode))]
    public struct LoopMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.LoopMode(LoopMode_Prototype value)
      {
        return (Quantum.LoopMode)value.Value;
      }
    }
    /// <summary>
    /// The implicit cast lets a PlatformFightState field take this wrapper directly.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.PlatformFightState))]
    public struct PlatformFightState_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.PlatformFightState(PlatformFightState_Prototype value)
      {
        return (Quantum.PlatformFightState)value.Value;
      }
    }
    /// <summary>
    /// Only the integer is saved, so RaceState members must keep their numbers for stored data to
    /// convert as before.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.RaceState))]
    public struct RaceState_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.RaceState(RaceState_Prototype value)
      {
        return (Quantum.RaceState)value.Value;
      }
    }
    /// <summary>
    /// Any Int32, including values outside the enum's members, converts to RespawnDirection
    /// unchanged.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.RespawnDirection))]
    public struct RespawnDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.RespawnDirection(RespawnDirection_Prototype value)
      {
        return (Quantum.RespawnDirection)value.Value;
      }
    }
    /// <summary>
    /// A single Int32 field holds the RunningDirection. The operator is the only way back to the
    /// enum.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.RunningDirection))]
    public struct RunningDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.RunningDirection(RunningDirection_Prototype value)
      {
        return (Quantum.RunningDirection)value.Value;
      }
    }
    /// <summary>
    /// Conversion casts Value, so SimpleLineEndRotationMode value 1 comes from Value 1.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.SimpleLineEndRotationMode))]
    public struct SimpleLineEndRotationMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.SimpleLineEndRotationMode(SimpleLineEndRotationMode_Prototype value)
      {
        return (Quantum.SimpleLineEndRotationMode)value.Value;
      }
    }
    /// <summary>
    /// Default Value 0 converts to SlideDirection value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.SlideDirection))]
    public struct SlideDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.SlideDirection(SlideDirection_Prototype value)
      {
        return (Quantum.SlideDirection)value.Value;
      }
    }
    /// <summary>
    /// Assigning this wrapper to a SpawnPointDirection field runs the implicit cast.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.SpawnPointDirection))]
    public struct SpawnPointDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.SpawnPointDirection(SpawnPointDirection_Prototype value)
      {
        return (Quantum.SpawnPointDirection)value.Value;
      }
    }
    /// <summary>
    /// The cast neither clamps nor checks Value, so SpikeDirection gets the raw number.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.SpikeDirection))]
    public struct SpikeDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.SpikeDirection(SpikeDirection_Prototype value)
      {
        return (Quantum.SpikeDirection)value.Value;
      }
    }
    /// <summary>
    /// Stores a StageExecutionMode as its number. Value 2 converts to (StageExecutionMode)2.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.StageExecutionMode))]
    public struct StageExecutionMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.StageExecutionMode(StageExecutionMode_Prototype value)
      {
        return (Quantum.StageExecutionMode)value.Value;
      }
    }
    /// <summary>
    /// Converts by direct cast, so saved integers keep their meaning only while
    /// StateGroupExecutionMode's numbering stays the same.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.StateGroupExecutionMode))]
    public struct StateGroupExecutionMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.StateGroupExecutionMode(StateGroupExecutionMode_Prototype value)
      {
        return (Quantum.StateGroupExecutionMode)value.Value;
      }
    }
    /// <summary>
    /// Value is cast as is to StatusEffectModifierOperation, with no mapping table in between.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.StatusEffectModifierOperation))]
    public struct StatusEffectModifierOperation_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.StatusEffectModifierOperation(StatusEffectModifierOperation_Prototype value)
      {
        return (Quantum.StatusEffectModifierOperation)value.Value;
      }
    }
    /// <summary>
    /// A default wrapper converts to SuperBoostDirection value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.SuperBoostDirection))]
    public struct SuperBoostDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.SuperBoostDirection(SuperBoostDirection_Prototype value)
      {
        return (Quantum.SuperBoostDirection)value.Value;
      }
    }
    /// <summary>
    /// The implicit operator lets TargetSlot fields be filled from this wrapper without a written
    /// cast.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.TargetSlot))]
    public struct TargetSlot_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.TargetSlot(TargetSlot_Prototype value)
      {
        return (Quantum.TargetSlot)value.Value;
      }
    }
    /// <summary>
    /// Any stored integer becomes a TrapDoorSwitchActivationMode of the same number.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.TrapDoorSwitchActivationMode))]
    public struct TrapDoorSwitchActivationMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.TrapDoorSwitchActivationMode(TrapDoorSwitchActivationMode_Prototype value)
      {
        return (Quantum.TrapDoorSwitchActivationMode)value.Value;
      }
    }
    /// <summary>
    /// Value 1 converts to (VelocityModifierCondition)1. Numbers with no member pass through as
    /// well.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.VelocityModifierCondition))]
    public struct VelocityModifierCondition_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.VelocityModifierCondition(VelocityModifierCondition_Prototype value)
      {
        return (Quantum.VelocityModifierCondition)value.Value;
      }
    }
    /// <summary>
    /// Holds the VelocityOperation as a plain Int32 so it serializes like other integer fields.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.VelocityOperation))]
    public struct VelocityOperation_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.VelocityOperation(VelocityOperation_Prototype value)
      {
        return (Quantum.VelocityOperation)value.Value;
      }
    }
    /// <summary>
    /// Converts by cast, so a default wrapper gives VelocityType value 0.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.VelocityType))]
    public struct VelocityType_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.VelocityType(VelocityType_Prototype value)
      {
        return (Quantum.VelocityType)value.Value;
      }
    }
    /// <summary>
    /// Used by AIVolume_Prototype.VolumeDirection, which the inspector shows only when
    /// Directional.Value equals 1. Materialize copies it either way.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.VolumeDirection))]
    public struct VolumeDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.VolumeDirection(VolumeDirection_Prototype value)
      {
        return (Quantum.VolumeDirection)value.Value;
      }
    }
    /// <summary>
    /// AIVolume_Prototype.VolumeMode uses this wrapper, and Materialize converts it to VolumeMode
    /// through this operator.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.VolumeMode))]
    public struct VolumeMode_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.VolumeMode(VolumeMode_Prototype value)
      {
        return (Quantum.VolumeMode)value.Value;
      }
    }
    /// <summary>
    /// AIVolume_Prototype's inspector compares this Value with 5 and 4. Value 3 shows Frames and
    /// hides Temporary, and Value 5 hides Frames and shows Temporary.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.VolumeType))]
    public struct VolumeType_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.VolumeType(VolumeType_Prototype value)
      {
        return (Quantum.VolumeType)value.Value;
      }
    }
    /// <summary>
    /// Value passes through the cast unchanged, so WallSnapDirection gets exactly the stored
    /// number.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.WallSnapDirection))]
    public struct WallSnapDirection_Prototype
    {
      public System.Int32 Value;
      public static implicit operator Quantum.WallSnapDirection(WallSnapDirection_Prototype value)
      {
        return (Quantum.WallSnapDirection)value.Value;
      }
    }
  }
}
