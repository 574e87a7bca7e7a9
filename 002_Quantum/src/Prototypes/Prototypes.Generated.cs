/*
 * Serializable prototype classes hold authored default values for simulation components, and each
 * one turns those values into a live component on an entity. AddToEntity builds a default
 * component, Materialize copies the prototype fields into it, and the frame's Set stores it. The
 * result is true only when Set reports ComponentAdded. SetEntityRefs is a later pass: it reads the
 * component back with Get, resolves map-entity references through the lookup and stores it again,
 * so AddToEntity must have run first for that entity. Dispatch routes each prototype to its own
 * Visit overload on a ComponentPrototypeVisitor.
 */
namespace Quantum.Prototypes
{
  using System;
  using Quantum;
  using Quantum.Core;
  using Photon.Deterministic;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Quantum.Physics2D;
  using Quantum.Physics3D;
  using Float = System.Single;
  /// <summary>
  /// Defaults for the FlippingObstacle component. Every field is a plain value copied one to one,
  /// so there is nothing to resolve and the typed SetEntityRefs is empty.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.FlippingObstacle))]
  public sealed class FlippingObstacle_Prototype : ComponentPrototype<FlippingObstacle>
  {
    /// <summary>
    /// OriginalRotation is hidden from the inspector but is still a public field of a serializable
    /// class, so whatever value the prototype holds is copied into the component like the visible
    /// fields.
    /// </summary>
    [HideInInspector]
    public FPVector3 OriginalRotation;
    public FP Timer;
    public FP FlipTime;
    public FP WaitTime;
    public Int32 FlipStatus;
    public FP FlipSpeed;
    public FPVector3 FlipAmount;
    /// <summary>
    /// Starts from a freshly constructed FlippingObstacle, so any component field Materialize does
    /// not assign keeps its default. The cast to Frame throws if f is another FrameBase type. The
    /// method returns false whenever Set reports a result other than ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new FlippingObstacle();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Second pass: reads the component already on the entity, lets the typed overload patch
    /// references in c, then stores c again with Set so the frame holds the patched value. As with
    /// AddToEntity, true means only that Set reported ComponentAdded.
    /// </summary>
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<FlippingObstacle>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Plain field-by-field copy with no validation. Zero or negative timers, speeds and amounts
    /// pass through to the component unchanged.
    /// </summary>
    public void Materialize(Frame frame, ref FlippingObstacle result, in PrototypeMaterializationContext context)
    {
      result.FlipAmount = this.FlipAmount;
      result.FlipSpeed = this.FlipSpeed;
      result.FlipStatus = this.FlipStatus;
      result.FlipTime = this.FlipTime;
      result.OriginalRotation = this.OriginalRotation;
      result.Timer = this.Timer;
      result.WaitTime = this.WaitTime;
    }
    /// <summary>
    /// Empty because FlippingObstacle has no map-entity fields. The override above still performs
    /// its Get and Set around this call.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref FlippingObstacle result, MapEntityLookup mapEntities)
    {
    }
    /// <summary>
    /// Double dispatch: the cast exposes the typed visitor so overload resolution picks
    /// Visit(FlippingObstacle_Prototype). The cast throws an invalid cast exception if the visitor
    /// is some other ComponentPrototypeVisitorBase subtype.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Bomb and Bullet prototypes have the same shape, a Radius and a Timer copied straight into the
  /// component. They follow the same add, resolve and dispatch steps as FlippingObstacle_Prototype.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.Bomb))]
  public sealed class Bomb_Prototype : ComponentPrototype<Bomb>
  {
    public FP Radius;
    public FP Timer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new Bomb();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<Bomb>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Bomb result, in PrototypeMaterializationContext context)
    {
      result.Radius = this.Radius;
      result.Timer = this.Timer;
    }
    public void SetEntityRefs(Frame frame, ref Bomb result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Same two fields as Bomb_Prototype, but materializes into a Bullet component, so the two are
  /// configured separately.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.Bullet))]
  public sealed class Bullet_Prototype : ComponentPrototype<Bullet>
  {
    public FP Radius;
    public FP Timer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new Bullet();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<Bullet>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Bullet result, in PrototypeMaterializationContext context)
    {
      result.Radius = this.Radius;
      result.Timer = this.Timer;
    }
    public void SetEntityRefs(Frame frame, ref Bullet result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Cannon settings: start-velocity and time ranges given as Min and Max pairs, per-axis angle
  /// limits, the current angles, and two asset GUIDs.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.Cannon))]
  public sealed class Cannon_Prototype : ComponentPrototype<Cannon>
  {
    public FP Timer;
    public FP RotateTimer;
    public FP MinStartVelocity;
    public FP MaxStartVelocity;
    public FP MinTime;
    public FP MaxTime;
    /// <summary>
    /// The limits are copied alongside the current xAngle and yAngle, and Materialize does not
    /// clamp the current angles to the limits.
    /// </summary>
    public FP xAngleLimit;
    public FP yAngleLimit;
    public FPVector3 OriginalAngle;
    public FP xAngle;
    public FP yAngle;
    /// <summary>
    /// Asset references are AssetGuid values copied as they are. Unlike MapEntityId fields, they
    /// take no part in SetEntityRefs, so an unset GUID is not caught here.
    /// </summary>
    public AssetGuid BallPrototype;
    public AssetGuid BallSurface;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new Cannon();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<Cannon>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Cannon result, in PrototypeMaterializationContext context)
    {
      result.BallPrototype = this.BallPrototype;
      result.BallSurface = this.BallSurface;
      result.MaxStartVelocity = this.MaxStartVelocity;
      result.MaxTime = this.MaxTime;
      // Each Min and Max pair is copied independently, so nothing here ensures Min does not exceed
      // Max.
      result.MinStartVelocity = this.MinStartVelocity;
      result.MinTime = this.MinTime;
      result.OriginalAngle = this.OriginalAngle;
      result.RotateTimer = this.RotateTimer;
      result.Timer = this.Timer;
      result.xAngle = this.xAngle;
      result.xAngleLimit = this.xAngleLimit;
      result.yAngle = this.yAngle;
      result.yAngleLimit = this.yAngleLimit;
    }
    public void SetEntityRefs(Frame frame, ref Cannon result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Two QBoolean flags, the simulation's own boolean field type, copied into the component without
  /// conversion.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.DoorObstacle))]
  public sealed class DoorObstacle_Prototype : ComponentPrototype<DoorObstacle>
  {
    public QBoolean IsOpen;
    public QBoolean IsFake;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new DoorObstacle();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<DoorObstacle>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref DoorObstacle result, in PrototypeMaterializationContext context)
    {
      result.IsFake = this.IsFake;
      result.IsOpen = this.IsOpen;
    }
    public void SetEntityRefs(Frame frame, ref DoorObstacle result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.DynamicSurface))]
  public sealed class DynamicSurface_Prototype : ComponentPrototype<DynamicSurface>
  {
    /// <summary>
    /// Surface is hidden from the inspector. If the serialized prototype never set it, the
    /// component receives the default AssetGuid.
    /// </summary>
    [HideInInspector]
    public AssetGuid Surface;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new DynamicSurface();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<DynamicSurface>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref DynamicSurface result, in PrototypeMaterializationContext context)
    {
      result.Surface = this.Surface;
    }
    public void SetEntityRefs(Frame frame, ref DynamicSurface result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// The largest prototype: movement tuning, AI and waypoint state, timers, team and surface
  /// modifiers for one character. Every field is a plain value except hugTarget, which is a
  /// map-entity reference.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.FallGirl))]
  public sealed class FallGirl_Prototype : ComponentPrototype<FallGirl>
  {
    public PlayerRef Player;
    public FP Acceleration;
    public FP JumpImpulse;
    public FP Drag;
    public QBoolean Grounded;
    /// <summary>
    /// OldGrounded is an Int32 while Grounded is a QBoolean. Both are copied as authored, and no
    /// relation between them is enforced here.
    /// </summary>
    public Int32 OldGrounded;
    public FP JumpTimer;
    public Int32 DisconnectedTicks;
    public FP MaxSpeed;
    public QBoolean AIControl;
    public QBoolean DynamicRotate;
    public Int32 SpawnLocation;
    public Int32 Finished;
    public FP FallVelocity;
    public QBoolean Jumping;
    public QBoolean Stunned;
    public QBoolean CanDash;
    public QBoolean SlideDashing;
    public FP SlideDashTimer;
    public QBoolean RecoverDash;
    public Int32 IgnoreCollision;
    public QBoolean IsPlayer;
    public FP SpeedMultiplier;
    public Int32 GettingUp;
    public FP StunTimer;
    public FP HitTimer;
    public QBoolean Jetpacking;
    public FP JetpackingTimer;
    public FP TauntTimer;
    public FP PowerUpTimer;
    public Int32 ColliderState;
    public QBoolean IsMoving;
    public Int32 AIType;
    public Int32 BotTriggerIndex;
    public Int32 SequenceIndex;
    public Int32 WaypointIndex;
    public Int32 CurrentAction;
    public FP AITriggerTimer;
    public FP AISequenceTimer;
    public FP RandomJumpTimer;
    public FP StuckTimer;
    public FPVector3 StuckPosition;
    public FP Difficulty;
    public FPVector2 WaypointOffset;
    public FP WaitTimer;
    public QBoolean Waiting;
    public QBoolean Reset;
    public FP ResetTimer;
    public FP DashPower;
    public FP HexaTimer;
    public Int32 TeamID;
    public Int32 targetTileX;
    public Int32 targetTileY;
    public FP surfaceSpeedMultiplier;
    public FP surfaceDragMultiplier;
    public FP surfaceAccelerationMultiplier;
    public FPVector3 groundNormal;
    public QBoolean Sliding;
    public FP SlideTime;
    public FP SlideControlMultiplier;
    public FPVector2 SurfaceForceField;
    public FPVector3 SurfaceRotationPivot;
    public AssetGuid currentSurface;
    public Int32 goalIndex;
    public Int32 checkpointIndex;
    public Int32 jumpTriggerIndex;
    public Int32 stopTriggerIndex;
    public Int32 dashTriggerIndex;
    public FP emoteTimer;
    public Int32 currentEmote;
    public Int32 MeshCollisions;
    public FPVector3 CorrectionTotal;
    public Int32 HugMode;
    public FP hugTimer;
    /// <summary>
    /// hugTarget is the only map-entity reference among these prototypes. It names an entity by its
    /// map id, and Materialize cannot resolve it because Materialize receives no MapEntityLookup.
    /// </summary>
    public MapEntityId hugTarget;
    public Int32 EffectID;
    public FP MaxSpeedMultiplier;
    public Int32 MovingBlockCheck;
    public UInt32 MovingBlockCollisionHack;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new FallGirl();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<FallGirl>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Copies every authored field except hugTarget. That field is only resolved in SetEntityRefs,
    /// so a component that is added but never passed through the second pass keeps the default
    /// written here.
    /// </summary>
    public void Materialize(Frame frame, ref FallGirl result, in PrototypeMaterializationContext context)
    {
      result.AIControl = this.AIControl;
      result.AISequenceTimer = this.AISequenceTimer;
      result.AITriggerTimer = this.AITriggerTimer;
      result.AIType = this.AIType;
      result.Acceleration = this.Acceleration;
      result.BotTriggerIndex = this.BotTriggerIndex;
      result.CanDash = this.CanDash;
      result.ColliderState = this.ColliderState;
      result.CorrectionTotal = this.CorrectionTotal;
      result.CurrentAction = this.CurrentAction;
      result.DashPower = this.DashPower;
      result.Difficulty = this.Difficulty;
      result.DisconnectedTicks = this.DisconnectedTicks;
      result.Drag = this.Drag;
      result.DynamicRotate = this.DynamicRotate;
      result.EffectID = this.EffectID;
      result.FallVelocity = this.FallVelocity;
      result.Finished = this.Finished;
      result.GettingUp = this.GettingUp;
      result.Grounded = this.Grounded;
      result.HexaTimer = this.HexaTimer;
      result.HitTimer = this.HitTimer;
      result.HugMode = this.HugMode;
      result.IgnoreCollision = this.IgnoreCollision;
      result.IsMoving = this.IsMoving;
      result.IsPlayer = this.IsPlayer;
      result.Jetpacking = this.Jetpacking;
      result.JetpackingTimer = this.JetpackingTimer;
      result.JumpImpulse = this.JumpImpulse;
      result.JumpTimer = this.JumpTimer;
      result.Jumping = this.Jumping;
      result.MaxSpeed = this.MaxSpeed;
      result.MaxSpeedMultiplier = this.MaxSpeedMultiplier;
      result.MeshCollisions = this.MeshCollisions;
      result.MovingBlockCheck = this.MovingBlockCheck;
      result.MovingBlockCollisionHack = this.MovingBlockCollisionHack;
      result.OldGrounded = this.OldGrounded;
      result.Player = this.Player;
      result.PowerUpTimer = this.PowerUpTimer;
      result.RandomJumpTimer = this.RandomJumpTimer;
      result.RecoverDash = this.RecoverDash;
      result.Reset = this.Reset;
      result.ResetTimer = this.ResetTimer;
      result.SequenceIndex = this.SequenceIndex;
      result.SlideControlMultiplier = this.SlideControlMultiplier;
      result.SlideDashTimer = this.SlideDashTimer;
      result.SlideDashing = this.SlideDashing;
      result.SlideTime = this.SlideTime;
      result.Sliding = this.Sliding;
      result.SpawnLocation = this.SpawnLocation;
      result.SpeedMultiplier = this.SpeedMultiplier;
      result.StuckPosition = this.StuckPosition;
      result.StuckTimer = this.StuckTimer;
      result.StunTimer = this.StunTimer;
      result.Stunned = this.Stunned;
      result.SurfaceForceField = this.SurfaceForceField;
      result.SurfaceRotationPivot = this.SurfaceRotationPivot;
      result.TauntTimer = this.TauntTimer;
      result.TeamID = this.TeamID;
      result.WaitTimer = this.WaitTimer;
      result.Waiting = this.Waiting;
      result.WaypointIndex = this.WaypointIndex;
      result.WaypointOffset = this.WaypointOffset;
      result.checkpointIndex = this.checkpointIndex;
      result.currentEmote = this.currentEmote;
      result.currentSurface = this.currentSurface;
      result.dashTriggerIndex = this.dashTriggerIndex;
      result.emoteTimer = this.emoteTimer;
      result.goalIndex = this.goalIndex;
      result.groundNormal = this.groundNormal;
      // Default until SetEntityRefs runs FindMapEntity. Writing default here keeps the component
      // from carrying a value left over from an earlier use.
      result.hugTarget = default;
      result.hugTimer = this.hugTimer;
      result.jumpTriggerIndex = this.jumpTriggerIndex;
      result.stopTriggerIndex = this.stopTriggerIndex;
      result.surfaceAccelerationMultiplier = this.surfaceAccelerationMultiplier;
      result.surfaceDragMultiplier = this.surfaceDragMultiplier;
      result.surfaceSpeedMultiplier = this.surfaceSpeedMultiplier;
      result.targetTileX = this.targetTileX;
      result.targetTileY = this.targetTileY;
    }
    /// <summary>
    /// Looks up the authored map id in mapEntities and writes the result straight into
    /// result.hugTarget through the out parameter. The override above then stores the component
    /// with Set.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref FallGirl result, MapEntityLookup mapEntities)
    {
      PrototypeValidator.FindMapEntity(this.hugTarget, mapEntities, out result.hugTarget);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.BotTrigger))]
  public sealed partial class BotTrigger_Prototype : ComponentPrototype<BotTrigger>
  {
    /// <summary>
    /// The initializer makes a four-element array, the same length the FixedArray attribute
    /// declares for this field.
    /// </summary>
    [FixedArrayAttribute(4)]
    [HideInInspector]
    public Int32[] SequenceIndices = new Int32[4];
    [HideInInspector]
    public Int32 TriggerIndex;
    /// <summary>
    /// SequenceCount is stored as its own field rather than taken from the array length, which is
    /// always four as initialized.
    /// </summary>
    [HideInInspector]
    public Int32 SequenceCount;
    /// <summary>
    /// Same create, materialize and Set steps as the other prototypes, using Materialize(Frame, ref
    /// BotTrigger, in context).
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new BotTrigger();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<BotTrigger>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void SetEntityRefs(Frame frame, ref BotTrigger result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Capture-area state: contact counts for two teams, current and in-progress team ids, a progress
  /// value and a bot radius. All of them are copied as authored, so a prototype can set nonzero
  /// progress and a team id on an area from the start.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.CaptureArea))]
  public sealed class CaptureArea_Prototype : ComponentPrototype<CaptureArea>
  {
    public Int32 TeamAContacts;
    public Int32 TeamBContacts;
    public Int32 CurrentTeamID;
    public Int32 ProgressTeamID;
    public FP Progress;
    public FP BotRadius;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new CaptureArea();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<CaptureArea>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref CaptureArea result, in PrototypeMaterializationContext context)
    {
      result.BotRadius = this.BotRadius;
      result.CurrentTeamID = this.CurrentTeamID;
      result.Progress = this.Progress;
      result.ProgressTeamID = this.ProgressTeamID;
      result.TeamAContacts = this.TeamAContacts;
      result.TeamBContacts = this.TeamBContacts;
    }
    public void SetEntityRefs(Frame frame, ref CaptureArea result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Spawner settings: three six-slot lists of phase asset GUIDs grouped as easy, medium and hard,
  /// per-list counts, a timer and a Min and Max time range.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.BlockPhaseSpawner))]
  public sealed class BlockPhaseSpawner_Prototype : ComponentPrototype<BlockPhaseSpawner>
  {
    /// <summary>
    /// Each array starts with six entries, matching FixedArrayAttribute(6) and the length 6 passed
    /// to CheckLength in Materialize.
    /// </summary>
    [FixedArrayAttribute(6)]
    public AssetGuid[] BlockPhasesEasy = new AssetGuid[6];
    [FixedArrayAttribute(6)]
    public AssetGuid[] BlockPhasesMedium = new AssetGuid[6];
    [FixedArrayAttribute(6)]
    public AssetGuid[] BlockPhasesHard = new AssetGuid[6];
    public FP Timer;
    public FP MinTime;
    public FP MaxTime;
    /// <summary>
    /// PhaseCount and the three per-list counts are copied as authored, and nothing here checks
    /// them against the six slots each array holds.
    /// </summary>
    public Int32 PhaseCount;
    public Int32 EasyCount;
    public Int32 MediumCount;
    public Int32 HardCount;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new BlockPhaseSpawner();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<BlockPhaseSpawner>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Marked unsafe because it writes through pointers into the component's fixed-size buffers.
    /// The loops run in easy, hard, medium order, but each writes only its own buffer, so the order
    /// does not change the result.
    /// </summary>
    public unsafe void Materialize(Frame frame, ref BlockPhaseSpawner result, in PrototypeMaterializationContext context)
    {
      // The count from CheckLength bounds the loop. For a six-entry array, i runs 0 through 5 and
      // slot i receives BlockPhasesEasy[i]. GetPointer(i) gives the address of slot i, which the
      // statement writes through by dereferencing.
      for (int i = 0, count = PrototypeValidator.CheckLength(BlockPhasesEasy, 6); i < count; ++i)
        (*result.BlockPhasesEasy.GetPointer(i)) = BlockPhasesEasy[i];
      for (int i = 0, count = PrototypeValidator.CheckLength(BlockPhasesHard, 6); i < count; ++i)
        (*result.BlockPhasesHard.GetPointer(i)) = BlockPhasesHard[i];
      for (int i = 0, count = PrototypeValidator.CheckLength(BlockPhasesMedium, 6); i < count; ++i)
        (*result.BlockPhasesMedium.GetPointer(i)) = BlockPhasesMedium[i];
      result.EasyCount = this.EasyCount;
      result.HardCount = this.HardCount;
      result.MaxTime = this.MaxTime;
      result.MediumCount = this.MediumCount;
      result.MinTime = this.MinTime;
      result.PhaseCount = this.PhaseCount;
      result.Timer = this.Timer;
    }
    public void SetEntityRefs(Frame frame, ref BlockPhaseSpawner result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  /// <summary>
  /// Platform state: integer x and y, IsFalling and IsFake flags, and a timer.
  /// </summary>
  [System.SerializableAttribute()]
  [ComponentPrototypeAttribute(typeof(Quantum.FallingPlatform))]
  public sealed class FallingPlatform_Prototype : ComponentPrototype<FallingPlatform>
  {
    /// <summary>
    /// x and y are plain Int32 values with no range check here, so negative values reach the
    /// component unchanged.
    /// </summary>
    public Int32 x;
    public Int32 y;
    public QBoolean IsFalling;
    public QBoolean IsFake;
    public FP timer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context)
    {
      var c = new FallingPlatform();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities)
    {
      var c = f.Get<FallingPlatform>(entity);
      SetEntityRefs((Frame)f, ref c, mapEntities);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Copies its five fields as authored, so a prototype with IsFalling set or a nonzero timer
    /// yields a platform that starts in that state.
    /// </summary>
    public void Materialize(Frame frame, ref FallingPlatform result, in PrototypeMaterializationContext context)
    {
      result.IsFake = this.IsFake;
      result.IsFalling = this.IsFalling;
      result.timer = this.timer;
      result.x = this.x;
      result.y = this.y;
    }
    public void SetEntityRefs(Frame frame, ref FallingPlatform result, MapEntityLookup mapEntities)
    {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor)
    {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
