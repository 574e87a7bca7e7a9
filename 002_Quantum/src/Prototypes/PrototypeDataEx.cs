/*
 * Turns authored, serializable prototype data into the deterministic runtime structs and entity
 * components that the Quantum simulation uses. Each StructPrototype class has a Materialize method
 * that fills a caller-supplied struct by reference, so one struct prototype can be nested in
 * another's materialization. Each ComponentPrototype class adds AddToEntity and Dispatch.
 * AddToEntity builds a default component, runs Materialize on it and stores it on the entity
 * through the frame, and Dispatch sends the prototype to the concrete visitor. Map entity ids are
 * resolved through the shared PrototypeMaterializationContext, strings are copied into fixed-size
 * QString buffers, and prototype enums are cast to their runtime enums by numeric value.
 */
namespace Quantum.Prototypes
{
  /// <summary>
  /// Holds the tunable movement, friction, knockback, crowd-push and hit-stun values as fixed-point
  /// FP numbers, so the runtime RuntimePhysics struct gets values that stay identical across
  /// machines. PrototypeAttribute ties this class to that runtime type.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.RuntimePhysics))]
  public sealed class RuntimePhysics_Prototype: StructPrototype
  {
    public Photon.Deterministic.FP Gravity;
    public Photon.Deterministic.FP GravityMultiplier;
    public Photon.Deterministic.FP FallSpeed;
    public Photon.Deterministic.FP AirSpeed;
    public Photon.Deterministic.FP AirAcceleration;
    public Photon.Deterministic.FP AirFriction;
    public Photon.Deterministic.FP AirExtraFrictionThresholdMax;
    public Photon.Deterministic.FP AirExtraFrictionThresholdMin;
    public Photon.Deterministic.FP AirExtraFrictionFactor;
    public Photon.Deterministic.FP WalkSlowSpeed;
    public Photon.Deterministic.FP WalkFastSpeed;
    public Photon.Deterministic.FP RunSpeed;
    public Photon.Deterministic.FP GroundAcceleration;
    public Photon.Deterministic.FP GroundFriction;
    public Photon.Deterministic.FP GroundExtraFrictionThresholdMax;
    public Photon.Deterministic.FP GroundExtraFrictionThresholdMin;
    public Photon.Deterministic.FP GroundExtraFrictionFactor;
    public Photon.Deterministic.FP FloorRotationInfluence;
    public Photon.Deterministic.FP FloorRotationSpeed;
    public Photon.Deterministic.FP KnockbackDecay;
    public Photon.Deterministic.FP TargetGroundFriction;
    public Photon.Deterministic.FP GroundFrictionStep;
    /// <summary>
    /// QBoolean is the simulation's boolean type, used in place of bool so the struct layout stays
    /// fixed. This flag is copied through unchanged, like the crowd-push radius and forces after
    /// it.
    /// </summary>
    public Quantum.QBoolean CrowdPushEnabled;
    public Photon.Deterministic.FP CrowdPushRadius;
    public Photon.Deterministic.FP CrowdPushMinForce;
    public Photon.Deterministic.FP CrowdPushMaxForce;
    public Photon.Deterministic.FP HitStunGravity;
    public Photon.Deterministic.FP HitStunFallSpeed;
    public Photon.Deterministic.FP HitStunGroundFriction;
    public Photon.Deterministic.FP HitStunAirFriction;
    /// <summary>
    /// Copies each of the thirty fields straight into the matching runtime field, with no scaling,
    /// clamping or validation. For example, a Gravity of -20 arrives in result.Gravity as -20. The
    /// assignments are independent of each other, so their order carries no meaning, but a field
    /// added here must also be assigned below or it stays at its default.
    /// </summary>
    public void Materialize(Quantum.Frame frame, ref Quantum.RuntimePhysics result, in PrototypeMaterializationContext context)
    {
      result.AirAcceleration = this.AirAcceleration;
      result.AirExtraFrictionFactor = this.AirExtraFrictionFactor;
      result.AirExtraFrictionThresholdMax = this.AirExtraFrictionThresholdMax;
      result.AirExtraFrictionThresholdMin = this.AirExtraFrictionThresholdMin;
      result.AirFriction = this.AirFriction;
      result.AirSpeed = this.AirSpeed;
      result.CrowdPushEnabled = this.CrowdPushEnabled;
      result.CrowdPushMaxForce = this.CrowdPushMaxForce;
      result.CrowdPushMinForce = this.CrowdPushMinForce;
      result.CrowdPushRadius = this.CrowdPushRadius;
      result.FallSpeed = this.FallSpeed;
      result.FloorRotationInfluence = this.FloorRotationInfluence;
      result.FloorRotationSpeed = this.FloorRotationSpeed;
      result.Gravity = this.Gravity;
      result.GravityMultiplier = this.GravityMultiplier;
      result.GroundAcceleration = this.GroundAcceleration;
      result.GroundExtraFrictionFactor = this.GroundExtraFrictionFactor;
      result.GroundExtraFrictionThresholdMax = this.GroundExtraFrictionThresholdMax;
      result.GroundExtraFrictionThresholdMin = this.GroundExtraFrictionThresholdMin;
      result.GroundFriction = this.GroundFriction;
      result.GroundFrictionStep = this.GroundFrictionStep;
      result.HitStunAirFriction = this.HitStunAirFriction;
      result.HitStunFallSpeed = this.HitStunFallSpeed;
      result.HitStunGravity = this.HitStunGravity;
      result.HitStunGroundFriction = this.HitStunGroundFriction;
      result.KnockbackDecay = this.KnockbackDecay;
      result.RunSpeed = this.RunSpeed;
      result.TargetGroundFriction = this.TargetGroundFriction;
      result.WalkFastSpeed = this.WalkFastSpeed;
      result.WalkSlowSpeed = this.WalkSlowSpeed;
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Authored form of a status effect entry. Its only non-trivial step is turning the map-relative
  /// OriginEntity into a runtime entity reference. The other values are integers, an asset
  /// reference and an FP frame count, copied as they are.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.RuntimeStatusEffect))]
  public sealed class RuntimeStatusEffect_Prototype: StructPrototype
  {
    /// <summary>
    /// A MapEntityId refers to an entity by its place in the map data, not to a live entity, so it
    /// cannot be copied straight into the runtime struct and is resolved in Materialize.
    /// </summary>
    public Quantum.MapEntityId OriginEntity;
    public System.Int32 NameId;
    public System.Int32 Type;
    public System.Int32 OriginId;
    public Quantum.AssetRefStatusEffectBase StatusEffectData;
    public Photon.Deterministic.FP RemainingFrames;
    public void Materialize(Quantum.Frame frame, ref Quantum.RuntimeStatusEffect result, in PrototypeMaterializationContext context)
    {
      result.NameId = this.NameId;
      // Resolves the map id through the materialization context and writes the entity reference
      // directly into result.OriginEntity through the out parameter, so no temporary is needed.
      PrototypeValidator.FindMapEntity(this.OriginEntity, in context, out result.OriginEntity);
      result.OriginId = this.OriginId;
      // RemainingFrames is an FP value, not an integer, so fractional frame counts survive
      // materialization unchanged.
      result.RemainingFrames = this.RemainingFrames;
      result.StatusEffectData = this.StatusEffectData;
      result.Type = this.Type;
    }
  }
}
namespace Quantum.Prototypes
{
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SFXToExecute))]
  public sealed class SFXToExecute_Prototype: StructPrototype
  {
    /// <summary>
    /// Limits editor input for EventID to 254 bytes when measured in Unicode encoding. The runtime
    /// field it feeds is a QString256 buffer.
    /// </summary>
    [Quantum.Inspector.MaxStringByteCountAttribute(254, "Unicode")]
    public System.String EventID;
    public Photon.Deterministic.FP Delay;
    public void Materialize(Quantum.Frame frame, ref Quantum.SFXToExecute result, in PrototypeMaterializationContext context)
    {
      result.Delay = this.Delay;
      // Copies the managed string into the fixed-size QString256 field, passing 256 as the size
      // that matches the generic buffer type. The context is passed so the helper can report
      // against the prototype being materialized.
      PrototypeValidator.AssignQString<Quantum.QString256>(this.EventID, 256, in context, out result.EventID);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Pairs an asset GUID with an integer frame number. Both are copied raw: the GUID is not
  /// resolved to an asset and the frame is not adjusted, so the value keeps whatever frame
  /// numbering it was authored in.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.ScheduledBehaviour))]
  public sealed class ScheduledBehaviour_Prototype: StructPrototype
  {
    public Quantum.AssetGuid Behaviour;
    public System.Int32 Frame;
    public void Materialize(Quantum.Frame frame, ref Quantum.ScheduledBehaviour result, in PrototypeMaterializationContext context)
    {
      result.Behaviour = this.Behaviour;
      result.Frame = this.Frame;
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Component with no data of its own. Its presence on an entity is all that materializing it
  /// produces.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SecretRoomTrigger))]
  public sealed class SecretRoomTrigger_Prototype: ComponentPrototype<Quantum.SecretRoomTrigger>
  {
    /// <summary>
    /// The only field of this prototype. It is hidden from the inspector and never read by
    /// Materialize, so its value has no effect on the component.
    /// </summary>
    [Quantum.Inspector.HideInInspectorAttribute()]
    public System.Int32 _empty_prototype_dummy_field_;
    /// <summary>
    /// Same pattern as every component prototype here: start from default(SecretRoomTrigger), let
    /// Materialize fill it, then store it on the entity with f.Set. The FrameBase argument is cast
    /// to Quantum.Frame, so it must be that concrete frame type, or the cast throws
    /// InvalidCastException.
    /// </summary>
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SecretRoomTrigger);
      Materialize((Quantum.Frame)f, ref component, in context);
      // Returns true only when Set reports ComponentAdded, meaning the entity did not have this
      // component before. Any other SetResult gives false, even though the component value was
      // still passed to Set.
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    /// <summary>
    /// Empty on purpose of the data: the component has no fields, so the default value built in
    /// AddToEntity is already complete.
    /// </summary>
    public void Materialize(Quantum.Frame frame, ref Quantum.SecretRoomTrigger result, in PrototypeMaterializationContext context)
    {
    }
    /// <summary>
    /// Double dispatch: the cast picks the ComponentPrototypeVisitor overload of Visit for this
    /// concrete prototype type. Passing any other visitor subclass fails the cast at runtime.
    /// </summary>
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Describes a shockwave between two 2D fixed-point positions with a power value, tied to an
  /// entity that is resolved at materialization time.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.Shockwave))]
  public sealed class Shockwave_Prototype: ComponentPrototype<Quantum.Shockwave>
  {
    public Quantum.MapEntityId Entity;
    public Photon.Deterministic.FPVector2 InitialPosition;
    public Photon.Deterministic.FPVector2 TargetPosition;
    public Photon.Deterministic.FP Power;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.Shockwave);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.Shockwave result, in PrototypeMaterializationContext context)
    {
      // The entity reference is resolved from the map id through the context. The positions and
      // power that follow are plain value copies.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.InitialPosition = this.InitialPosition;
      result.Power = this.Power;
      result.TargetPosition = this.TargetPosition;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Axis-aligned box given by two FPVector2 corners. The corners are copied as authored, without
  /// reordering or checking that TopLeft lies above and left of BottomRight.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SimpleAABB))]
  public sealed class SimpleAABB_Prototype: StructPrototype
  {
    public Photon.Deterministic.FPVector2 TopLeft;
    public Photon.Deterministic.FPVector2 BottomRight;
    public void Materialize(Quantum.Frame frame, ref Quantum.SimpleAABB result, in PrototypeMaterializationContext context)
    {
      result.BottomRight = this.BottomRight;
      result.TopLeft = this.TopLeft;
    }
  }
}
namespace Quantum.Prototypes
{
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SimpleLineRenderer))]
  public sealed class SimpleLineRenderer_Prototype: ComponentPrototype<Quantum.SimpleLineRenderer>
  {
    public Quantum.MapEntityId Entity;
    public Quantum.QBoolean Visible;
    public Photon.Deterministic.FPVector2 PointA;
    public Photon.Deterministic.FPVector2 PointB;
    /// <summary>
    /// Enum prototypes stand in for the runtime SimpleLineEndRotationMode in serialized data. Each
    /// end of the line keeps its own mode.
    /// </summary>
    public Prototypes.SimpleLineEndRotationMode_Prototype PointARotationMode;
    public Prototypes.SimpleLineEndRotationMode_Prototype PointBRotationMode;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SimpleLineRenderer);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.SimpleLineRenderer result, in PrototypeMaterializationContext context)
    {
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.PointA = this.PointA;
      // Converts by the underlying numeric value, not by name. The prototype enum and the runtime
      // enum must therefore keep the same numbers for each member, or the wrong mode is stored.
      result.PointARotationMode = (Quantum.SimpleLineEndRotationMode)this.PointARotationMode;
      result.PointB = this.PointB;
      result.PointBRotationMode = (Quantum.SimpleLineEndRotationMode)this.PointBRotationMode;
      // Visible is copied as authored, so a line that should start hidden needs this set to false
      // in the prototype.
      result.Visible = this.Visible;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Associates two integer hashes with a target slot. The hashes are copied as plain integers and
  /// never recomputed here.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SlotAttachmentData))]
  public sealed class SlotAttachmentData_Prototype: StructPrototype
  {
    public System.Int32 RigIDHash;
    public System.Int32 PropIDHash;
    public Prototypes.TargetSlot_Prototype Slot;
    public void Materialize(Quantum.Frame frame, ref Quantum.SlotAttachmentData result, in PrototypeMaterializationContext context)
    {
      result.PropIDHash = this.PropIDHash;
      result.RigIDHash = this.RigIDHash;
      // Slot is cast between prototype and runtime TargetSlot by numeric value, like the other
      // enum fields in this file.
      result.Slot = (Quantum.TargetSlot)this.Slot;
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Spawn point with a string ID, an integer Order, a facing direction and a position. Materialize
  /// copies each of them, converting only the ID and the enum.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SpawnPoint))]
  public sealed class SpawnPoint_Prototype: ComponentPrototype<Quantum.SpawnPoint>
  {
    /// <summary>
    /// The inspector limits ID to 126 bytes in Unicode encoding, and the value is stored into a
    /// QString128 buffer below.
    /// </summary>
    [Quantum.Inspector.MaxStringByteCountAttribute(126, "Unicode")]
    public System.String ID;
    public System.Int32 Order;
    public Prototypes.SpawnPointDirection_Prototype FacingDirection;
    /// <summary>
    /// Hidden from the inspector but still copied into the component, so whatever value is
    /// serialized here becomes the runtime position.
    /// </summary>
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FPVector2 Position;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SpawnPoint);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.SpawnPoint result, in PrototypeMaterializationContext context)
    {
      result.FacingDirection = (Quantum.SpawnPointDirection)this.FacingDirection;
      // Copies the managed ID string into the fixed QString128 field with the matching size 128,
      // the same way the sound event ID uses a 256 buffer.
      PrototypeValidator.AssignQString<Quantum.QString128>(this.ID, 128, in context, out result.ID);
      result.Order = this.Order;
      result.Position = this.Position;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// All five fields are hidden from the inspector, yet Materialize still copies each of them.
  /// Unless they are set in the serialized data, they start at their defaults: false for the flags
  /// and zero for the multiplier and start time.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SpeedRunnersBlastzone))]
  public sealed class SpeedRunnersBlastzone_Prototype: ComponentPrototype<Quantum.SpeedRunnersBlastzone>
  {
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Quantum.QBoolean Active;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Quantum.QBoolean TimerSuddenDeath;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Quantum.QBoolean IsInSuddenDeath;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP SuddenDeathMultiplier;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP TimeToStartSuddenDeath;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SpeedRunnersBlastzone);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.SpeedRunnersBlastzone result, in PrototypeMaterializationContext context)
    {
      result.Active = this.Active;
      result.IsInSuddenDeath = this.IsInSuddenDeath;
      result.SuddenDeathMultiplier = this.SuddenDeathMultiplier;
      result.TimeToStartSuddenDeath = this.TimeToStartSuddenDeath;
      result.TimerSuddenDeath = this.TimerSuddenDeath;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Authored form of the full per-character runtime state: flags, FP frame counters, jump and hook
  /// vectors, item and boost values, checkpoint progress and lap count. Materialize copies the
  /// values one to one, casts the enum fields, and resolves the entity-reference fields through the
  /// context.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SpeedRunnersCharacter))]
  public sealed class SpeedRunnersCharacter_Prototype: ComponentPrototype<Quantum.SpeedRunnersCharacter>
  {
    public Quantum.MapEntityId Entity;
    public Quantum.QBoolean Alive;
    public Quantum.QBoolean IsBoostAlwaysActive;
    public Quantum.QBoolean HasInfiniteBoost;
    public Quantum.QBoolean FlyModeEnabled;
    public Quantum.QBoolean UsingSR1Physics;
    public Quantum.QBoolean HasSuperSpeed;
    public Quantum.QBoolean IsSliding;
    public Quantum.QBoolean IsInWallSlide;
    public System.Int32 Rank;
    public Photon.Deterministic.FP TimeSinceDeath;
    public Photon.Deterministic.FP DistanceTraveled;
    public Photon.Deterministic.FPVector2 HookHitPoint;
    public Photon.Deterministic.FPVector2 LastHookPosition;
    public Photon.Deterministic.FP HookHitDistance;
    public Photon.Deterministic.FP CaterpillarWindowFrames;
    public System.Int32 EquipedItemID;
    public System.Int32 ItemUses;
    public Prototypes.ItemButtonUseMode_Prototype ItemUseMode;
    public Photon.Deterministic.FP ItemPowerCharged;
    public Photon.Deterministic.FP ItemPowerIncrease;
    public Quantum.QBoolean AutoUseItemOnFullCharge;
    public System.Int32 LastItemUsed;
    public Photon.Deterministic.FP ItemUseActiveFrames;
    public System.Int32 FacingDirectionOnItemUse;
    public Photon.Deterministic.FP InviciDrillFrames;
    public Photon.Deterministic.FP FreezeFrames;
    public Quantum.QBoolean PulledByHook;
    public Photon.Deterministic.FP ItemUseCooldownFrames;
    public Photon.Deterministic.FPVector2 LastValidDirectionForItem;
    public Quantum.QBoolean IsBoostActive;
    public Photon.Deterministic.FP Boost;
    public Photon.Deterministic.FP BoostCountdownFrames;
    public Photon.Deterministic.FP WallHangCountdownFrames;
    public Photon.Deterministic.FP HookCooldownFrames;
    public Photon.Deterministic.FP SlideCooldownFrames;
    public Photon.Deterministic.FP WallSlideCooldownFrames;
    public Quantum.QBoolean ClearAirJump;
    public Quantum.QBoolean IsJumping;
    public Photon.Deterministic.FP CurrentJumpFrames;
    public Photon.Deterministic.FP JumpDuration;
    public Photon.Deterministic.FPVector2 JumpDirection;
    public Photon.Deterministic.FPVector2 JumpVelocityBonus;
    public Photon.Deterministic.FPVector2 JumpVelocity;
    public Photon.Deterministic.FP JumpPower;
    public Quantum.QBoolean TriggeredInstantJump;
    public Quantum.QBoolean SlideLocked;
    public Quantum.QBoolean IgnoreSlideMinVelocity;
    public Quantum.QBoolean IsSteppingOverLedge;
    public Photon.Deterministic.FP SteppingOverLedgeFrames;
    public Photon.Deterministic.FPVector2 SteppingTargetPosition;
    public Quantum.MapEntityId LastSuperBoostEntity;
    public Quantum.QBoolean IsInSuperBoost;
    public Prototypes.SuperBoostDirection_Prototype SuperBoostDirection;
    public Photon.Deterministic.FP SuperBoostCountdownFrames;
    public Photon.Deterministic.FP SlopeSurfNotificationCooldown;
    public Quantum.QBoolean IsRunningBackwards;
    public Photon.Deterministic.FP RunningBackwardsTime;
    public Quantum.MapEntityId TargetCheckpoint;
    public Quantum.QBoolean EnteredCheckpointGoingForward;
    public Quantum.QBoolean EnteredCheckpointGoingBackward;
    public Photon.Deterministic.FP DistanceToFinish;
    public System.Int32 Laps;
    public Photon.Deterministic.FP FramesInBlastzone;
    public Quantum.QBoolean HasPowerfulTackle;
    public Quantum.QBoolean LastIntangibility;
    /// <summary>
    /// Builds the character component from default, fills it in Materialize and attaches it. The
    /// result is true only if the entity did not already carry a SpeedRunnersCharacter.
    /// </summary>
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SpeedRunnersCharacter);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.SpeedRunnersCharacter result, in PrototypeMaterializationContext context)
    {
      // The assignments below are in alphabetical order, not declaration order. Each one is
      // independent, so the order does not matter, but a new field has to be added here by hand to
      // reach the runtime component.
      result.Alive = this.Alive;
      result.AutoUseItemOnFullCharge = this.AutoUseItemOnFullCharge;
      result.Boost = this.Boost;
      result.BoostCountdownFrames = this.BoostCountdownFrames;
      result.CaterpillarWindowFrames = this.CaterpillarWindowFrames;
      result.ClearAirJump = this.ClearAirJump;
      result.CurrentJumpFrames = this.CurrentJumpFrames;
      result.DistanceToFinish = this.DistanceToFinish;
      result.DistanceTraveled = this.DistanceTraveled;
      result.EnteredCheckpointGoingBackward = this.EnteredCheckpointGoingBackward;
      result.EnteredCheckpointGoingForward = this.EnteredCheckpointGoingForward;
      // One of three map-id fields resolved through the context in this method. The others are
      // LastSuperBoostEntity and TargetCheckpoint.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.EquipedItemID = this.EquipedItemID;
      result.FacingDirectionOnItemUse = this.FacingDirectionOnItemUse;
      result.FlyModeEnabled = this.FlyModeEnabled;
      result.FramesInBlastzone = this.FramesInBlastzone;
      result.FreezeFrames = this.FreezeFrames;
      result.HasInfiniteBoost = this.HasInfiniteBoost;
      result.HasPowerfulTackle = this.HasPowerfulTackle;
      result.HasSuperSpeed = this.HasSuperSpeed;
      result.HookCooldownFrames = this.HookCooldownFrames;
      result.HookHitDistance = this.HookHitDistance;
      result.HookHitPoint = this.HookHitPoint;
      result.IgnoreSlideMinVelocity = this.IgnoreSlideMinVelocity;
      result.InviciDrillFrames = this.InviciDrillFrames;
      result.IsBoostActive = this.IsBoostActive;
      result.IsBoostAlwaysActive = this.IsBoostAlwaysActive;
      result.IsInSuperBoost = this.IsInSuperBoost;
      result.IsInWallSlide = this.IsInWallSlide;
      result.IsJumping = this.IsJumping;
      result.IsRunningBackwards = this.IsRunningBackwards;
      result.IsSliding = this.IsSliding;
      result.IsSteppingOverLedge = this.IsSteppingOverLedge;
      result.ItemPowerCharged = this.ItemPowerCharged;
      result.ItemPowerIncrease = this.ItemPowerIncrease;
      result.ItemUseActiveFrames = this.ItemUseActiveFrames;
      result.ItemUseCooldownFrames = this.ItemUseCooldownFrames;
      // ItemUseMode, and SuperBoostDirection further down, are converted by numeric value from
      // their prototype enums.
      result.ItemUseMode = (Quantum.ItemButtonUseMode)this.ItemUseMode;
      result.ItemUses = this.ItemUses;
      result.JumpDirection = this.JumpDirection;
      result.JumpDuration = this.JumpDuration;
      result.JumpPower = this.JumpPower;
      result.JumpVelocity = this.JumpVelocity;
      result.JumpVelocityBonus = this.JumpVelocityBonus;
      result.Laps = this.Laps;
      result.LastHookPosition = this.LastHookPosition;
      result.LastIntangibility = this.LastIntangibility;
      result.LastItemUsed = this.LastItemUsed;
      // The last super-boost entity is resolved like Entity. An authored id here becomes a live
      // reference in the component.
      PrototypeValidator.FindMapEntity(this.LastSuperBoostEntity, in context, out result.LastSuperBoostEntity);
      result.LastValidDirectionForItem = this.LastValidDirectionForItem;
      result.PulledByHook = this.PulledByHook;
      result.Rank = this.Rank;
      result.RunningBackwardsTime = this.RunningBackwardsTime;
      result.SlideCooldownFrames = this.SlideCooldownFrames;
      result.SlideLocked = this.SlideLocked;
      result.SlopeSurfNotificationCooldown = this.SlopeSurfNotificationCooldown;
      result.SteppingOverLedgeFrames = this.SteppingOverLedgeFrames;
      result.SteppingTargetPosition = this.SteppingTargetPosition;
      result.SuperBoostCountdownFrames = this.SuperBoostCountdownFrames;
      result.SuperBoostDirection = (Quantum.SuperBoostDirection)this.SuperBoostDirection;
      // The checkpoint target is also a map id, so it is resolved rather than copied. The distance
      // and lap values around it are plain copies.
      PrototypeValidator.FindMapEntity(this.TargetCheckpoint, in context, out result.TargetCheckpoint);
      result.TimeSinceDeath = this.TimeSinceDeath;
      result.TriggeredInstantJump = this.TriggeredInstantJump;
      result.UsingSR1Physics = this.UsingSR1Physics;
      result.WallHangCountdownFrames = this.WallHangCountdownFrames;
      result.WallSlideCooldownFrames = this.WallSlideCooldownFrames;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Marks an entity as an item, linked to a resolved entity reference, with a flag copied as
  /// authored.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SpeedRunnersItem))]
  public sealed class SpeedRunnersItem_Prototype: ComponentPrototype<Quantum.SpeedRunnersItem>
  {
    public Quantum.MapEntityId Entity;
    public Quantum.QBoolean DestroyOnRoundEnd;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SpeedRunnersItem);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.SpeedRunnersItem result, in PrototypeMaterializationContext context)
    {
      result.DestroyOnRoundEnd = this.DestroyOnRoundEnd;
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// NPC state with a variable-length ActionData collection followed by scalar tuning values. Every
  /// field is hidden from the inspector but still materialized.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SpeedRunnersNPC))]
  public sealed class SpeedRunnersNPC_Prototype: ComponentPrototype<Quantum.SpeedRunnersNPC>
  {
    /// <summary>
    /// Initialised to an empty array, so Materialize sees a Length of zero rather than a null array
    /// when no actions are authored. DynamicCollectionAttribute marks it as a collection that grows
    /// at authoring time.
    /// </summary>
    [Quantum.Inspector.DynamicCollectionAttribute()]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Prototypes.ActionData_Prototype[] ActionData = System.Array.Empty<Prototypes.ActionData_Prototype>();
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Quantum.MapEntityId Entity;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Prototypes.RunningDirection_Prototype RunningDirection;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP UseCooldown;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Quantum.QBoolean JumpDodge;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP SlideDodgeFrames;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP SlideDodgeTriggerCooldownFrames;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public System.Int32 DodgeChance;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public System.Int32 ItemUses;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FPVector2 ItemPosition;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP ChangeDirectionDelay;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Prototypes.RunningDirection_Prototype DelayDirection;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Prototypes.RunningDirection_Prototype TemporaryDirection;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP TemporaryDirectionFrames;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP UnFreezeSpeed;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP UnFreezeCooldown;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Quantum.QBoolean UnfreezeToggle;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP MaxSpeed;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP TackleChance;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP TackleCooldown;
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Photon.Deterministic.FP TackleRunningCooldown;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.SpeedRunnersNPC);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.SpeedRunnersNPC result, in PrototypeMaterializationContext context)
    {
      // With no authored actions, no frame list is allocated and the component field is left at
      // its default value.
      if (this.ActionData.Length == 0)
      {
        result.ActionData = default;
      }
      else
      {
        // Allocates a list in frame memory sized to the authored count and stores its pointer in
        // the component first. For example, 3 authored actions give a list with room for 3 before
        // any are added.
        var __list = frame.AllocateList(out Quantum.Collections.QListPtr<ActionData> __ActionData, this.ActionData.Length); result.ActionData = __ActionData;
        for (int i = 0; i < this.ActionData.Length; ++i)
        {
          // Each nested ActionData prototype materializes into a fresh default struct, so no
          // values carry over from the previous element. Elements are added in array order, so
          // index 0 stays first.
          Quantum.ActionData __tmp = default;
          this.ActionData[i].Materialize(frame, ref __tmp, in context);
          __list.Add(__tmp);
        }
        // Assigns the filled list to the component field again, after the pointer was already
        // stored when the list was allocated.
        result.ActionData = __list;
      }
      result.ChangeDirectionDelay = this.ChangeDirectionDelay;
      // The three RunningDirection fields (DelayDirection, RunningDirection, TemporaryDirection)
      // are each cast separately from their prototype enum by numeric value.
      result.DelayDirection = (Quantum.RunningDirection)this.DelayDirection;
      result.DodgeChance = this.DodgeChance;
      // The NPC's entity id is resolved through the context, as in the other components that carry
      // an Entity field.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.ItemPosition = this.ItemPosition;
      result.ItemUses = this.ItemUses;
      result.JumpDodge = this.JumpDodge;
      result.MaxSpeed = this.MaxSpeed;
      result.RunningDirection = (Quantum.RunningDirection)this.RunningDirection;
      result.SlideDodgeFrames = this.SlideDodgeFrames;
      result.SlideDodgeTriggerCooldownFrames = this.SlideDodgeTriggerCooldownFrames;
      result.TackleChance = this.TackleChance;
      result.TackleCooldown = this.TackleCooldown;
      result.TackleRunningCooldown = this.TackleRunningCooldown;
      result.TemporaryDirection = (Quantum.RunningDirection)this.TemporaryDirection;
      result.TemporaryDirectionFrames = this.TemporaryDirectionFrames;
      result.UnFreezeCooldown = this.UnFreezeCooldown;
      result.UnFreezeSpeed = this.UnFreezeSpeed;
      result.UnfreezeToggle = this.UnfreezeToggle;
      result.UseCooldown = this.UseCooldown;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes
{
  /// <summary>
  /// Spike component whose only data is a direction enum.
  /// </summary>
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.Spike))]
  public sealed class Spike_Prototype: ComponentPrototype<Quantum.Spike>
  {
    public Prototypes.SpikeDirection_Prototype Direction;
    public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
    {
      var component = default(Quantum.Spike);
      Materialize((Quantum.Frame)f, ref component, in context);
      return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
    }
    public void Materialize(Quantum.Frame frame, ref Quantum.Spike result, in PrototypeMaterializationContext context)
    {
      // Converts the authored SpikeDirection by numeric value, so the prototype and runtime enums
      // must number their members the same way.
      result.Direction = (Quantum.SpikeDirection)this.Direction;
    }
    public override void Dispatch(Quantum.Prototypes.ComponentPrototypeVisitorBase visitor)
    {
      ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
