/*
 * Holds the per-entity 2D movement state as a Quantum component: layered velocities, the contact
 * flags, entities, layer indices and normals for the floor, ceiling and both walls, and a
 * RuntimePhysics block of tunables copied from the PhysicsData asset named by DefaultPhysicsData.
 * Initialize must run first, because Entity drives the entity lookups here and DefaultPhysicsData
 * feeds ResetRuntimePhysics and the state notifications. Callers report contacts through the
 * OnTouch and OnLeave methods. These store the hit data, pass normals through the Set...Normal
 * hooks and fire state-machine event groups. Velocity writes go through setters, so any upward Y
 * while Grounded calls LeaveGround, and GetTotalVelocity sums the layers plus any Jump impulse.
 * For characters whose UsingSR1Physics is set, the ground and ceiling hooks and
 * OnEnterGroundedState snap surface normals to eight directions and redirect velocity along slopes
 * and ceilings.
 */
namespace Quantum
{
  using System.Linq;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Inspector;

  /// <summary>
  /// Explicit layout with fixed byte offsets. The declaration order does not match the memory
  /// order: the ints sit at 0 to 12, the QBooleans at 16 to 100 in 4-byte steps, the slide and
  /// wall-snap direction enums at 104 to 112, the refs and FP values from 120 up, the vectors from
  /// 200, ECB at 424 and RuntimePhysics at 640. A new field needs a free offset range that overlaps
  /// nothing.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct PhysicsBody : IComponent
  {
    /// <summary>
    /// Within this struct only Enable and Disable change it, and SetValue routes writes through
    /// them. Disable also zeroes every velocity layer and contact field, while Enable restores only
    /// this flag and CorrectionEnabled.
    /// </summary>
    [FieldOffset(16)]
    public QBoolean Active;
    /// <summary>
    /// When true, OnTouchFloor does not enter the grounded state unless the call passes
    /// fromBounceFailed, so a touch while bouncing leaves both vertical velocity layers as they
    /// are.
    /// </summary>
    [FieldOffset(20)]
    [HideInInspector]
    public QBoolean BounceEnabled;
    [FieldOffset(200)]
    [HideInInspector]
    public FPVector2 BounceNormal;
    /// <summary>
    /// Initialize sets it true. When false, OnTouchFloor still records the ground and fires its
    /// events, but it never sets Grounded or zeroes vertical velocity.
    /// </summary>
    [FieldOffset(24)]
    [HideInInspector]
    public QBoolean CanEnterGroundedState;
    [FieldOffset(28)]
    [HideInInspector]
    public QBoolean CanFallThrough;
    /// <summary>
    /// Disable, LeaveGround and OnLeaveFloor all set it back to true, so each of those ways of
    /// clearing Grounded also allows leaving edges again; the Grounded case of SetValue does not.
    /// </summary>
    [FieldOffset(32)]
    [HideInInspector]
    public QBoolean CanLeaveEdges;
    [FieldOffset(36)]
    [HideInInspector]
    public QBoolean CapKnockbackVelocity;
    /// <summary>
    /// Hit entity from the latest OnTouchCeiling; it is EntityRef.None after OnLeaveCeiling or
    /// Disable.
    /// </summary>
    [FieldOffset(136)]
    [HideInInspector]
    public EntityRef CeilingEntity;
    /// <summary>
    /// OnLeaveCeiling sets it to -1. OnTouchCeiling overwrites it only when the hit's collision
    /// layer can be read, so a failed lookup leaves the previous index in place.
    /// </summary>
    [FieldOffset(0)]
    [HideInInspector]
    public int CeilingLayerIndex;
    /// <summary>
    /// Written through SetCeilingNormal, whose hook may replace the stored value with its
    /// eight-direction snapped form for characters whose UsingSR1Physics is set and who are not on
    /// the floor.
    /// </summary>
    [FieldOffset(216)]
    [HideInInspector]
    public FPVector2 CeilingNormal;
    [FieldOffset(104)]
    public SlideDirection CeilingSlideDirection;
    /// <summary>
    /// When true, OnTouchFloor moves the transform's Y to the hit point on a landing whose total Y
    /// velocity is zero or negative.
    /// </summary>
    [FieldOffset(40)]
    [HideInInspector]
    public QBoolean CorrectionEnabled;
    /// <summary>
    /// Null means no impulse is running: UpdateImpulse returns at once, and StopImpulse sets it
    /// back to null after optionally folding ImpulseVelocity into Velocity.
    /// </summary>
    [FieldOffset(120)]
    [HideInInspector]
    public AssetRefApplyImpulse_Behaviour CurrentImpulseBehaviour;
    /// <summary>
    /// Every PhysicsData lookup in this struct uses it. When the asset cannot be found,
    /// ResetRuntimePhysics leaves RuntimePhysics unchanged and the touch, leave-floor and blastzone
    /// notifications are skipped.
    /// </summary>
    [FieldOffset(128)]
    public AssetRefPhysicsData DefaultPhysicsData;
    [FieldOffset(44)]
    [HideInInspector]
    public QBoolean DetectBlastzones;
    [FieldOffset(48)]
    [HideInInspector]
    public QBoolean DetectTopBlastzone;
    /// <summary>
    /// Disable replaces it with a default box. StartWallSnap uses its Left and Right X offsets to
    /// place the body against a wall, and CanStandOnThinPlatform uses its Top and Bottom.
    /// </summary>
    [FieldOffset(424)]
    [HideInInspector]
    public EnvironmentCollisionBox ECB;
    /// <summary>
    /// Set by Initialize. Each entity-scoped lookup here, including the state machine, jump,
    /// combat, input buffer and the linecast owner, goes through it.
    /// </summary>
    [FieldOffset(144)]
    public EntityRef Entity;
    [FieldOffset(232)]
    [HideInInspector]
    public FPVector2 ExternalVelocity;
    [FieldOffset(52)]
    [HideInInspector]
    public QBoolean ForceSnapToGround;
    /// <summary>
    /// ResetGroundVariables resets it to 0 on landing. Each OnLeaveFloor call passes it through
    /// frame.UpdateFrameCounter, including calls made while the body is already airborne.
    /// </summary>
    [FieldOffset(176)]
    [HideInInspector]
    public FP FramesInAir;
    /// <summary>
    /// Read as the relative velocity by OnSetCeilingNormal and OnEnterGroundedState; no method in
    /// this struct writes it.
    /// </summary>
    [FieldOffset(248)]
    [HideInInspector]
    public FPVector2 GlobalVelocity;
    /// <summary>
    /// EntityRef.None means no ground: TryGetFloorSurfaceType then returns false, and
    /// OnSetGroundNormal treats the ground as non-dynamic.
    /// </summary>
    [FieldOffset(152)]
    [HideInInspector]
    public EntityRef GroundEntity;
    /// <summary>
    /// OnLeaveFloor sets it to -1. IsOverThinPlatform tests this index, so its answer reflects the
    /// last stored ground layer.
    /// </summary>
    [FieldOffset(4)]
    [HideInInspector]
    public int GroundLayerIndex;
    /// <summary>
    /// Written through SetGroundNormal, which keeps the old value in PreviousGroundNormal. Disable
    /// zeroes it directly, without that bookkeeping or the slope events.
    /// </summary>
    [FieldOffset(264)]
    [HideInInspector]
    public FPVector2 GroundNormal;
    /// <summary>
    /// Within this struct it becomes true only in OnTouchFloor or through SetValue. SetVelocityY
    /// and SetKnockbackVelocityY clear it whenever they store a positive Y, as do OnLeaveFloor and
    /// Disable.
    /// </summary>
    [FieldOffset(56)]
    [HideInInspector]
    public QBoolean Grounded;
    /// <summary>
    /// ResetRuntimePhysics zeroes it; otherwise only SetValue writes it here.
    /// </summary>
    [FieldOffset(184)]
    [HideInInspector]
    public FP IgnoreThinPlatformFrames;
    /// <summary>
    /// ResetRuntimePhysics copies it from PhysicsData.IgnoreThinPlatformCompletely, although the
    /// field lives outside RuntimePhysics.
    /// </summary>
    [FieldOffset(60)]
    [HideInInspector]
    public QBoolean IgnoreThinPlatforms;
    /// <summary>
    /// Passed by ref to ImpulseData.Update on each update. StartImpulse resets it to 0 before the
    /// first update.
    /// </summary>
    [FieldOffset(192)]
    [HideInInspector]
    public FP ImpulseFrames;
    /// <summary>
    /// Written by ImpulseData.Update through a ref and summed by GetTotalVelocity. StopImpulse
    /// clears it, first adding it to Velocity when the behaviour asks to inherit it.
    /// </summary>
    [FieldOffset(280)]
    [HideInInspector]
    public FPVector2 ImpulseVelocity;
    /// <summary>
    /// Set true at the start of OnEnterBlastzone, before the game mode is consulted, so it stays
    /// true even when the mode stops the rest of the handling.
    /// </summary>
    [FieldOffset(64)]
    [HideInInspector]
    public QBoolean InBlastzone;
    /// <summary>
    /// StartWallSnap reads it and resets it to None on every call, so a direction set here leads to
    /// at most one snap.
    /// </summary>
    [FieldOffset(112)]
    [HideInInspector]
    public WallSnapDirection InitialWallSnapDirection;
    /// <summary>
    /// Wall contact point for StartWallSnap. Its X, offset by the ECB side offset, becomes the body
    /// X, and its Y bounds the vertical linecast.
    /// </summary>
    [FieldOffset(296)]
    [HideInInspector]
    public FPVector2 InitialWallSnapPoint;
    /// <summary>
    /// Layered on top of Velocity with its own setters. SetKnockbackVelocityY leaves the ground on
    /// a positive Y just as SetVelocityY does, and Bounce and StartLaunch rewrite this layer.
    /// </summary>
    [FieldOffset(312)]
    [HideInInspector]
    public FPVector2 KnockbackVelocity;
    /// <summary>
    /// The left and right wall fields mirror each other. OnTouch sets the entity and, when the
    /// layer can be read, the layer index; OnLeave resets the entity to None and the index to -1.
    /// </summary>
    [FieldOffset(160)]
    [HideInInspector]
    public EntityRef LeftWallEntity;
    [FieldOffset(8)]
    [HideInInspector]
    public int LeftWallLayerIndex;
    /// <summary>
    /// Stored after snapping through GetUnnormalizedSurfaceNormal in OnSetLeftWallNormal; Disable
    /// zeroes it directly.
    /// </summary>
    [FieldOffset(328)]
    [HideInInspector]
    public FPVector2 LeftWallNormal;
    [FieldOffset(68)]
    [HideInInspector]
    public QBoolean OnCeiling;
    [FieldOffset(72)]
    [HideInInspector]
    public QBoolean OnFloor;
    [FieldOffset(76)]
    [HideInInspector]
    public QBoolean OnLeftWall;
    [FieldOffset(80)]
    [HideInInspector]
    public QBoolean OnRightWall;
    /// <summary>
    /// Holds the ground normal from before the latest SetGroundNormal call; the slope start and end
    /// events compare it with the new normal.
    /// </summary>
    [FieldOffset(344)]
    [HideInInspector]
    public FPVector2 PreviousGroundNormal;
    /// <summary>
    /// Stick influence captured once in StartImpulse and reused by every later UpdateImpulse. It
    /// stays zero if the behaviour asset or the input buffer is missing.
    /// </summary>
    [FieldOffset(360)]
    [HideInInspector]
    public FPVector2 ReferenceLeftStick;
    [FieldOffset(168)]
    [HideInInspector]
    public EntityRef RightWallEntity;
    [FieldOffset(12)]
    [HideInInspector]
    public int RightWallLayerIndex;
    [FieldOffset(376)]
    [HideInInspector]
    public FPVector2 RightWallNormal;
    /// <summary>
    /// Working copy of the tunables. SetValue edits it field by field, and the edits last until
    /// ResetRuntimePhysics, called by Initialize and StartLaunch, reloads the asset values.
    /// </summary>
    [FieldOffset(640)]
    [HideInInspector]
    public RuntimePhysics RuntimePhysics;
    /// <summary>
    /// Initialize sets it true. OnTouchFloor then grounds the body only while total Y velocity is
    /// zero or negative, so touching a floor while rising does not ground it.
    /// </summary>
    [FieldOffset(84)]
    [HideInInspector]
    public QBoolean SetGroundedOnlyWhenGoingDown;
    [FieldOffset(88)]
    public QBoolean SlideOnCeiling;
    [FieldOffset(92)]
    public QBoolean SlideOnGround;
    [FieldOffset(96)]
    public QBoolean SlideOnWalls;
    /// <summary>
    /// StartWallSnap sets it true on every call, including calls with no pending direction, where
    /// no teleport happens.
    /// </summary>
    [FieldOffset(100)]
    [HideInInspector]
    public QBoolean SnapToWall;
    /// <summary>
    /// Disable zeroes it; otherwise only SetValue writes it in this struct.
    /// </summary>
    [FieldOffset(392)]
    [HideInInspector]
    public FPVector2 TargetVelocity;
    /// <summary>
    /// Base velocity layer. Writes go through SetVelocityX and SetVelocityY, except Disable and the
    /// clamps, which write it directly and never call LeaveGround.
    /// </summary>
    [FieldOffset(408)]
    [HideInInspector]
    public FPVector2 Velocity;
    [FieldOffset(108)]
    public SlideDirection WallSlideDirection;

    /// <summary>
    /// Folds every field, in declaration order, into a seed of 887, multiplying by 31 before each
    /// add. The unchecked block makes overflow wrap instead of throwing, and enum fields add their
    /// int value. A new field changes the hash only if it is added here. Example: the first step
    /// gives 887 * 31 + Active's hash, which is 27497 + that hash.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 887;
        hash = hash * 31 + this.Active.GetHashCode();
        hash = hash * 31 + this.BounceEnabled.GetHashCode();
        hash = hash * 31 + this.BounceNormal.GetHashCode();
        hash = hash * 31 + this.CanEnterGroundedState.GetHashCode();
        hash = hash * 31 + this.CanFallThrough.GetHashCode();
        hash = hash * 31 + this.CanLeaveEdges.GetHashCode();
        hash = hash * 31 + this.CapKnockbackVelocity.GetHashCode();
        hash = hash * 31 + this.CeilingEntity.GetHashCode();
        hash = hash * 31 + this.CeilingLayerIndex.GetHashCode();
        hash = hash * 31 + this.CeilingNormal.GetHashCode();
        hash = hash * 31 + (int)this.CeilingSlideDirection;
        hash = hash * 31 + this.CorrectionEnabled.GetHashCode();
        hash = hash * 31 + this.CurrentImpulseBehaviour.GetHashCode();
        hash = hash * 31 + this.DefaultPhysicsData.GetHashCode();
        hash = hash * 31 + this.DetectBlastzones.GetHashCode();
        hash = hash * 31 + this.DetectTopBlastzone.GetHashCode();
        hash = hash * 31 + this.ECB.GetHashCode();
        hash = hash * 31 + this.Entity.GetHashCode();
        hash = hash * 31 + this.ExternalVelocity.GetHashCode();
        hash = hash * 31 + this.ForceSnapToGround.GetHashCode();
        hash = hash * 31 + this.FramesInAir.GetHashCode();
        hash = hash * 31 + this.GlobalVelocity.GetHashCode();
        hash = hash * 31 + this.GroundEntity.GetHashCode();
        hash = hash * 31 + this.GroundLayerIndex.GetHashCode();
        hash = hash * 31 + this.GroundNormal.GetHashCode();
        hash = hash * 31 + this.Grounded.GetHashCode();
        hash = hash * 31 + this.IgnoreThinPlatformFrames.GetHashCode();
        hash = hash * 31 + this.IgnoreThinPlatforms.GetHashCode();
        hash = hash * 31 + this.ImpulseFrames.GetHashCode();
        hash = hash * 31 + this.ImpulseVelocity.GetHashCode();
        hash = hash * 31 + this.InBlastzone.GetHashCode();
        hash = hash * 31 + (int)this.InitialWallSnapDirection;
        hash = hash * 31 + this.InitialWallSnapPoint.GetHashCode();
        hash = hash * 31 + this.KnockbackVelocity.GetHashCode();
        hash = hash * 31 + this.LeftWallEntity.GetHashCode();
        hash = hash * 31 + this.LeftWallLayerIndex.GetHashCode();
        hash = hash * 31 + this.LeftWallNormal.GetHashCode();
        hash = hash * 31 + this.OnCeiling.GetHashCode();
        hash = hash * 31 + this.OnFloor.GetHashCode();
        hash = hash * 31 + this.OnLeftWall.GetHashCode();
        hash = hash * 31 + this.OnRightWall.GetHashCode();
        hash = hash * 31 + this.PreviousGroundNormal.GetHashCode();
        hash = hash * 31 + this.ReferenceLeftStick.GetHashCode();
        hash = hash * 31 + this.RightWallEntity.GetHashCode();
        hash = hash * 31 + this.RightWallLayerIndex.GetHashCode();
        hash = hash * 31 + this.RightWallNormal.GetHashCode();
        hash = hash * 31 + this.RuntimePhysics.GetHashCode();
        hash = hash * 31 + this.SetGroundedOnlyWhenGoingDown.GetHashCode();
        hash = hash * 31 + this.SlideOnCeiling.GetHashCode();
        hash = hash * 31 + this.SlideOnGround.GetHashCode();
        hash = hash * 31 + this.SlideOnWalls.GetHashCode();
        hash = hash * 31 + this.SnapToWall.GetHashCode();
        hash = hash * 31 + this.TargetVelocity.GetHashCode();
        hash = hash * 31 + this.Velocity.GetHashCode();
        hash = hash * 31 + (int)this.WallSlideDirection;
        return hash;
      }
    }

    /// <summary>
    /// Snaps a normal to one of eight directions. Each component whose magnitude is under 0.05
    /// becomes 0, every other component becomes its sign, and the result is normalized. Example:
    /// (0.6, 0.8) becomes (1, 1) and then about (0.707, 0.707); (0.03, -0.99) becomes (0, -1). A
    /// zero input gives (0, 0) before Normalized.
    /// </summary>
    internal FPVector2 GetUnnormalizedSurfaceNormal(Frame frame, FPVector2 surfaceNormal)
    {
      FPVector2 unnormalizedSurfaceNormal = FPVector2.Zero;
      if (FPMath.Abs(surfaceNormal.X) >= FP._0_05 && FPMath.Abs(surfaceNormal.Y) >= FP._0_05)
      {
        unnormalizedSurfaceNormal.X = FPMath.SignZero(surfaceNormal.X);
        unnormalizedSurfaceNormal.Y = FPMath.SignZero(surfaceNormal.Y);
      }
      else if (FPMath.Abs(surfaceNormal.X) < FP._0_05)
      {
        unnormalizedSurfaceNormal.X = FP._0;
        unnormalizedSurfaceNormal.Y = FPMath.SignZero(surfaceNormal.Y);
      }
      else if (FPMath.Abs(surfaceNormal.Y) < FP._0_05)
      {
        unnormalizedSurfaceNormal.X = FPMath.SignZero(surfaceNormal.X);
        unnormalizedSurfaceNormal.Y = 0;
      }
      return unnormalizedSurfaceNormal.Normalized;
    }

    /// <summary>
    /// Entity and DefaultPhysicsData are stored first because ResetRuntimePhysics finds the asset
    /// through DefaultPhysicsData and the entity lookups use Entity; running the reset earlier
    /// would leave RuntimePhysics with its prior values.
    /// </summary>
    internal void Initialize(Frame frame, EntityRef entity, AssetRefPhysicsData physicsData)
    {
      this.Entity = entity;
      this.DefaultPhysicsData = physicsData;
      this.CanEnterGroundedState = true;
      this.SetGroundedOnlyWhenGoingDown = true;
      this.Enable();
      this.ResetRuntimePhysics(frame);
    }

    /// <summary>
    /// Restores only the two flags. Velocities, contacts and the ECB cleared by Disable are not
    /// restored here.
    /// </summary>
    internal void Enable()
    {
      this.Active = true;
      this.CorrectionEnabled = true;
    }

    /// <summary>
    /// Clears velocities and contact state directly, without firing the OnLeave events or running
    /// the normal hooks. It leaves the Jump impulse, the layer indices, PreviousGroundNormal and
    /// RuntimePhysics as they are.
    /// </summary>
    internal void Disable()
    {
      this.Active = false;
      this.CorrectionEnabled = false;

      this.TargetVelocity = FPVector2.Zero;
      this.Velocity = FPVector2.Zero;
      this.KnockbackVelocity = FPVector2.Zero;
      this.ImpulseVelocity = FPVector2.Zero;
      this.ExternalVelocity = FPVector2.Zero;

      this.Grounded = false;
      this.OnFloor = false;
      this.OnCeiling = false;
      this.OnLeftWall = false;
      this.OnRightWall = false;

      this.GroundEntity = EntityRef.None;
      this.CeilingEntity = EntityRef.None;
      this.LeftWallEntity = EntityRef.None;
      this.RightWallEntity = EntityRef.None;

      this.GroundNormal = FPVector2.Zero;
      this.CeilingNormal = FPVector2.Zero;
      this.LeftWallNormal = FPVector2.Zero;
      this.RightWallNormal = FPVector2.Zero;

      this.ECB = new EnvironmentCollisionBox();
      this.CanLeaveEdges = true;
    }

    /// <summary>
    /// Returns only the base layer; GetTotalVelocity gives the sum that also includes knockback,
    /// impulse, external and jump velocities.
    /// </summary>
    internal FPVector2 GetVelocity()
    {
      return this.Velocity;
    }

    /// <summary>
    /// Routed through SetVelocity so an upward result leaves the ground. Example: a Velocity.Y of
    /// -1 plus 3 gives 2 and clears Grounded.
    /// </summary>
    internal void AddVelocity(Frame frame, FPVector2 velocityToAdd)
    {
      this.SetVelocity(frame, this.Velocity + velocityToAdd);
    }

    /// <summary>
    /// Horizontal changes never affect Grounded, because SetVelocityX has no ground check.
    /// </summary>
    internal void AddVelocityX(Frame frame, FP velocityToAdd)
    {
      this.SetVelocityX(frame, this.Velocity.X + velocityToAdd);
    }

    /// <summary>
    /// Goes through SetVelocityY, so adding enough to turn Y positive calls LeaveGround.
    /// </summary>
    internal void AddVelocityY(Frame frame, FP velocityToAdd)
    {
      this.SetVelocityY(frame, this.Velocity.Y + velocityToAdd);
    }

    /// <summary>
    /// Scales both axes through the setters. A negative multiplier flips direction, so a downward Y
    /// of -2 times -1 becomes 2 and leaves the ground.
    /// </summary>
    internal void MultiplyVelocity(Frame frame, FP velocityMultiplier)
    {
      this.SetVelocityX(frame, this.Velocity.X * velocityMultiplier);
      this.SetVelocityY(frame, this.Velocity.Y * velocityMultiplier);
    }

    internal void MultiplyVelocityX(Frame frame, FP velocityMultiplier)
    {
      this.SetVelocityX(frame, this.Velocity.X * velocityMultiplier);
    }

    internal void MultiplyVelocityY(Frame frame, FP velocityMultiplier)
    {
      this.SetVelocityY(frame, this.Velocity.Y * velocityMultiplier);
    }

    /// <summary>
    /// X is stored before Y, and only the Y store can call LeaveGround.
    /// </summary>
    internal void SetVelocity(Frame frame, FPVector2 newVelocity)
    {
      this.SetVelocityX(frame, newVelocity.X);
      this.SetVelocityY(frame, newVelocity.Y);
    }

    internal void SetVelocityX(Frame frame, FP newVelocityX)
    {
      this.Velocity.X = newVelocityX;
    }

    /// <summary>
    /// Any positive Y while Grounded calls LeaveGround. Zero or negative values keep the grounded
    /// state, which lets OnTouchFloor zero Y right after it sets Grounded.
    /// </summary>
    internal void SetVelocityY(Frame frame, FP newVelocityY)
    {
      this.Velocity.Y = newVelocityY;

      if (this.Grounded && this.Velocity.Y > FP._0)
      {
        this.LeaveGround(frame);
      }
    }

    /// <summary>
    /// Bounds X to [-maxVelocity, maxVelocity] with a direct write. Example: 12 with a max of 10
    /// gives 10, and -15 gives -10.
    /// </summary>
    internal void ClampVelocityX(FP maxVelocity)
    {
      this.Velocity.X = FPMath.Clamp(this.Velocity.X, -maxVelocity, maxVelocity);
    }

    /// <summary>
    /// Writes Y directly, so unlike SetVelocityY it never calls LeaveGround.
    /// </summary>
    internal void ClampVelocityY(FP maxVelocity)
    {
      this.Velocity.Y = FPMath.Clamp(this.Velocity.Y, -maxVelocity, maxVelocity);
    }

    internal FPVector2 GetKnockbackVelocity()
    {
      return this.KnockbackVelocity;
    }

    /// <summary>
    /// Same split as SetVelocity: X first, then Y with the ground check.
    /// </summary>
    internal void SetKnockbackVelocity(Frame frame, FPVector2 newKnockbackVelocity)
    {
      this.SetKnockbackVelocityX(frame, newKnockbackVelocity.X);
      this.SetKnockbackVelocityY(frame, newKnockbackVelocity.Y);
    }

    internal void SetKnockbackVelocityX(Frame frame, FP newVelocityX)
    {
      this.KnockbackVelocity.X = newVelocityX;
    }

    /// <summary>
    /// A positive knockback Y while Grounded calls LeaveGround, so StartLaunch with an upward
    /// direction takes the body off the floor.
    /// </summary>
    internal void SetKnockbackVelocityY(Frame frame, FP newVelocityY)
    {
      this.KnockbackVelocity.Y = newVelocityY;

      if (this.Grounded && this.KnockbackVelocity.Y > FP._0)
      {
        this.LeaveGround(frame);
      }
    }

    /// <summary>
    /// Both knockback clamps write directly within [-maxVelocity, maxVelocity], with no ground
    /// check.
    /// </summary>
    internal void ClampKnockbackVelocityX(FP maxVelocity)
    {
      this.KnockbackVelocity.X = FPMath.Clamp(this.KnockbackVelocity.X, -maxVelocity, maxVelocity);
    }

    internal void ClampKnockbackVelocityY(FP maxVelocity)
    {
      this.KnockbackVelocity.Y = FPMath.Clamp(this.KnockbackVelocity.Y, -maxVelocity, maxVelocity);
    }

    /// <summary>
    /// Adds straight into ExternalVelocity with no time scaling, clamp or ground check. Within this
    /// struct only Disable resets that layer, and GetTotalVelocity includes it.
    /// </summary>
    internal void AddExternalForceX(Frame frame, FP xForce)
    {
      this.ExternalVelocity.X += xForce;
    }

    /// <summary>
    /// Adds its argument, named xForce here too, to the Y component under the same rules as the X
    /// version.
    /// </summary>
    internal void AddExternalForceY(Frame frame, FP xForce)
    {
      this.ExternalVelocity.Y += xForce;
    }

    internal FPVector2 GetImpulseVelocity()
    {
      return this.ImpulseVelocity;
    }

    /// <summary>
    /// Reads a field by PhysicsBodyVariable and returns booleans as 1 or 0. A variable without a
    /// case returns 0, which looks the same as a false flag or a zero value. Some entries are
    /// computed on each call rather than stored.
    /// </summary>
    internal FP GetValue(Frame frame, PhysicsBodyVariable variable)
    {
      switch (variable)
      {
        case PhysicsBodyVariable.Active: return this.Active ? 1 : 0;
        case PhysicsBodyVariable.CorrectionEnabled: return this.CorrectionEnabled ? 1 : 0;
        case PhysicsBodyVariable.BounceEnabled: return this.BounceEnabled ? 1 : 0;
        case PhysicsBodyVariable.TargetVelocityX: return this.TargetVelocity.X;
        case PhysicsBodyVariable.TargetVelocityY: return this.TargetVelocity.Y;
        case PhysicsBodyVariable.VelocityX: return this.GetVelocity().X;
        case PhysicsBodyVariable.VelocityY: return this.GetVelocity().Y;
        case PhysicsBodyVariable.ForceSnapToGround: return this.ForceSnapToGround ? 1 : 0;
        case PhysicsBodyVariable.CanLeaveEdges: return this.CanLeaveEdges ? 1 : 0;
        case PhysicsBodyVariable.CanFallThrough: return this.CanFallThrough ? 1 : 0;
        case PhysicsBodyVariable.IgnoreThinPlatforms: return this.IgnoreThinPlatforms ? 1 : 0;
        case PhysicsBodyVariable.IgnoreThinPlatformFrames: return this.IgnoreThinPlatformFrames;
        case PhysicsBodyVariable.Grounded: return this.Grounded ? 1 : 0;
        case PhysicsBodyVariable.OnFloor: return this.OnFloor ? 1 : 0;
        case PhysicsBodyVariable.OnCeiling: return this.OnCeiling ? 1 : 0;
        case PhysicsBodyVariable.OnLeftWall: return this.OnLeftWall ? 1 : 0;
        case PhysicsBodyVariable.OnRightWall: return this.OnRightWall ? 1 : 0;
        case PhysicsBodyVariable.FramesInAir: return this.FramesInAir;
        case PhysicsBodyVariable.Gravity: return this.RuntimePhysics.Gravity;
        case PhysicsBodyVariable.GravityMultiplier: return this.RuntimePhysics.GravityMultiplier;
        case PhysicsBodyVariable.FallSpeed: return this.RuntimePhysics.FallSpeed;
        case PhysicsBodyVariable.AirSpeed: return this.RuntimePhysics.AirSpeed;
        case PhysicsBodyVariable.AirAcceleration: return this.RuntimePhysics.AirAcceleration;
        case PhysicsBodyVariable.AirFriction: return this.RuntimePhysics.AirFriction;
        case PhysicsBodyVariable.AirExtraFrictionThresholdMax: return this.RuntimePhysics.AirExtraFrictionThresholdMax;
        case PhysicsBodyVariable.AirExtraFrictionThresholdMin: return this.RuntimePhysics.AirExtraFrictionThresholdMin;
        case PhysicsBodyVariable.AirExtraFrictionFactor: return this.RuntimePhysics.AirExtraFrictionFactor;
        case PhysicsBodyVariable.WalkSlowSpeed: return this.RuntimePhysics.WalkSlowSpeed;
        case PhysicsBodyVariable.WalkFastSpeed: return this.RuntimePhysics.WalkFastSpeed;
        case PhysicsBodyVariable.RunSpeed: return this.RuntimePhysics.RunSpeed;
        case PhysicsBodyVariable.GroundAcceleration: return this.RuntimePhysics.GroundAcceleration;
        case PhysicsBodyVariable.GroundFriction: return this.RuntimePhysics.GroundFriction;
        case PhysicsBodyVariable.GroundExtraFrictionThresholdMax: return this.RuntimePhysics.GroundExtraFrictionThresholdMax;
        case PhysicsBodyVariable.GroundExtraFrictionThresholdMin: return this.RuntimePhysics.GroundExtraFrictionThresholdMin;
        case PhysicsBodyVariable.GroundExtraFrictionFactor: return this.RuntimePhysics.GroundExtraFrictionFactor;
        case PhysicsBodyVariable.FloorRotationInfluence: return this.RuntimePhysics.FloorRotationInfluence;
        case PhysicsBodyVariable.FloorRotationSpeed: return this.RuntimePhysics.FloorRotationSpeed;
        case PhysicsBodyVariable.KnockbackDecay: return this.RuntimePhysics.KnockbackDecay;
        case PhysicsBodyVariable.TargetGroundFriction: return this.RuntimePhysics.TargetGroundFriction;
        case PhysicsBodyVariable.CrowdPushEnabled: return this.RuntimePhysics.CrowdPushEnabled ? 1 : 0;
        case PhysicsBodyVariable.CrowdPushRadius: return this.RuntimePhysics.CrowdPushRadius;
        case PhysicsBodyVariable.CrowdPushMinForce: return this.RuntimePhysics.CrowdPushMinForce;
        case PhysicsBodyVariable.CrowdPushMaxForce: return this.RuntimePhysics.CrowdPushMaxForce;
        // Derived from GroundLayerIndex, so it reports the last stored ground layer rather than a
        // fresh contact test.
        case PhysicsBodyVariable.IsOverThinPlatform: return this.IsOverThinPlatform(frame) ? 1 : 0;
        // Total velocity includes the Jump component's impulse when the entity has one, so these
        // values can differ from VelocityX and VelocityY.
        case PhysicsBodyVariable.TotalVelocityX: return this.GetTotalVelocity(frame).X;
        case PhysicsBodyVariable.TotalVelocityY: return this.GetTotalVelocity(frame).Y;
        case PhysicsBodyVariable.DetectBlastzones: return this.DetectBlastzones ? 1 : 0;
        case PhysicsBodyVariable.DetectTopBlastzone: return this.DetectTopBlastzone ? 1 : 0;
        case PhysicsBodyVariable.GroundNormalX: return this.GroundNormal.X;
        case PhysicsBodyVariable.GroundNormalY: return this.GroundNormal.Y;
        case PhysicsBodyVariable.CeilingNormalX: return this.CeilingNormal.X;
        case PhysicsBodyVariable.CeilingNormalY: return this.CeilingNormal.Y;
        case PhysicsBodyVariable.LeftWallNormalX: return this.LeftWallNormal.X;
        case PhysicsBodyVariable.LeftWallNormalY: return this.LeftWallNormal.Y;
        case PhysicsBodyVariable.RightWallNormalX: return this.RightWallNormal.X;
        case PhysicsBodyVariable.RightWallNormalY: return this.RightWallNormal.Y;
        // SignZero turns total X velocity into -1, 0 or 1, which serves as the direction of travel
        // tested against the ground normal.
        case PhysicsBodyVariable.IsGoingDownSlope: return PhysicsUtils.IsGoingDownSlope(FPMath.SignZero(this.GetTotalVelocity(frame).X), this.GroundNormal) ? 1 : 0;
        case PhysicsBodyVariable.IsGoingUpSlope: return PhysicsUtils.IsGoingUpSlope(FPMath.SignZero(this.GetTotalVelocity(frame).X), this.GroundNormal) ? 1 : 0;
        // Magnitude of the base Velocity only, while TotalVelocityLength below measures the summed
        // layers.
        case PhysicsBodyVariable.VelocityLength: return this.Velocity.Magnitude;
        case PhysicsBodyVariable.TotalVelocityLength: return this.GetTotalVelocity(frame).Magnitude;
      }

      return 0;
    }

    /// <summary>
    /// Writes a field by PhysicsBodyVariable, reading booleans with ToBoolean. Derived entries such
    /// as totals, normals, slope tests, lengths and IsOverThinPlatform have no case, so writing
    /// them does nothing.
    /// </summary>
    internal void SetValue(Frame frame, PhysicsBodyVariable variable, FP value)
    {
      switch (variable)
      {
        // Active goes through Enable or Disable, so writing false also zeroes velocities and
        // clears contacts rather than only the flag.
        case PhysicsBodyVariable.Active:
          {
            if (value.ToBoolean())
            {
              this.Enable();
            }
            else
            {
              this.Disable();
            }

            break;
          }
        case PhysicsBodyVariable.CorrectionEnabled:
          {
            this.CorrectionEnabled = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.BounceEnabled:
          {
            this.BounceEnabled = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.TargetVelocityX:
          {
            this.TargetVelocity.X = value;
            break;
          }
        case PhysicsBodyVariable.TargetVelocityY:
          {
            this.TargetVelocity.Y = value;
            break;
          }
        // Velocity goes through its setters, so a positive Y while Grounded still leaves the
        // ground.
        case PhysicsBodyVariable.VelocityX:
          {
            this.SetVelocityX(frame, value);
            break;
          }
        case PhysicsBodyVariable.VelocityY:
          {
            this.SetVelocityY(frame, value);
            break;
          }
        case PhysicsBodyVariable.ForceSnapToGround:
          {
            this.ForceSnapToGround = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.CanLeaveEdges:
          {
            this.CanLeaveEdges = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.CanFallThrough:
          {
            this.CanFallThrough = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.IgnoreThinPlatforms:
          {
            this.IgnoreThinPlatforms = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.IgnoreThinPlatformFrames:
          {
            this.IgnoreThinPlatformFrames = value;
            break;
          }
        // Grounded is written directly. Setting it false skips the CanLeaveEdges reset in
        // LeaveGround, and setting it true skips OnEnterGroundedState and the landing resets.
        case PhysicsBodyVariable.Grounded:
          {
            this.Grounded = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.OnFloor:
          {
            this.OnFloor = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.OnCeiling:
          {
            this.OnCeiling = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.OnLeftWall:
          {
            this.OnLeftWall = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.OnRightWall:
          {
            this.OnRightWall = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.FramesInAir:
          {
            this.FramesInAir = value;
            break;
          }
        // RuntimePhysics edits from here on persist until the next ResetRuntimePhysics.
        case PhysicsBodyVariable.Gravity:
          {
            this.RuntimePhysics.Gravity = value;
            break;
          }
        case PhysicsBodyVariable.GravityMultiplier:
          {
            this.RuntimePhysics.GravityMultiplier = value;
            break;
          }
        case PhysicsBodyVariable.FallSpeed:
          {
            this.RuntimePhysics.FallSpeed = value;
            break;
          }
        case PhysicsBodyVariable.AirSpeed:
          {
            this.RuntimePhysics.AirSpeed = value;
            break;
          }
        case PhysicsBodyVariable.AirAcceleration:
          {
            this.RuntimePhysics.AirAcceleration = value;
            break;
          }
        case PhysicsBodyVariable.AirFriction:
          {
            this.RuntimePhysics.AirFriction = value;
            break;
          }
        case PhysicsBodyVariable.AirExtraFrictionThresholdMax:
          {
            this.RuntimePhysics.AirExtraFrictionThresholdMax = value;
            break;
          }
        case PhysicsBodyVariable.AirExtraFrictionThresholdMin:
          {
            this.RuntimePhysics.AirExtraFrictionThresholdMin = value;
            break;
          }
        case PhysicsBodyVariable.AirExtraFrictionFactor:
          {
            this.RuntimePhysics.AirExtraFrictionFactor = value;
            break;
          }
        case PhysicsBodyVariable.WalkSlowSpeed:
          {
            this.RuntimePhysics.WalkSlowSpeed = value;
            break;
          }
        case PhysicsBodyVariable.WalkFastSpeed:
          {
            this.RuntimePhysics.WalkFastSpeed = value;
            break;
          }
        case PhysicsBodyVariable.RunSpeed:
          {
            this.RuntimePhysics.RunSpeed = value;
            break;
          }
        case PhysicsBodyVariable.GroundAcceleration:
          {
            this.RuntimePhysics.GroundAcceleration = value;
            break;
          }
        case PhysicsBodyVariable.GroundFriction:
          {
            this.RuntimePhysics.GroundFriction = value;
            break;
          }
        case PhysicsBodyVariable.GroundExtraFrictionThresholdMax:
          {
            this.RuntimePhysics.GroundExtraFrictionThresholdMax = value;
            break;
          }
        case PhysicsBodyVariable.GroundExtraFrictionThresholdMin:
          {
            this.RuntimePhysics.GroundExtraFrictionThresholdMin = value;
            break;
          }
        case PhysicsBodyVariable.GroundExtraFrictionFactor:
          {
            this.RuntimePhysics.GroundExtraFrictionFactor = value;
            break;
          }
        case PhysicsBodyVariable.FloorRotationInfluence:
          {
            this.RuntimePhysics.FloorRotationInfluence = value;
            break;
          }
        case PhysicsBodyVariable.FloorRotationSpeed:
          {
            this.RuntimePhysics.FloorRotationSpeed = value;
            break;
          }
        case PhysicsBodyVariable.KnockbackDecay:
          {
            this.RuntimePhysics.KnockbackDecay = value;
            break;
          }
        case PhysicsBodyVariable.TargetGroundFriction:
          {
            this.RuntimePhysics.TargetGroundFriction = value;
            break;
          }
        case PhysicsBodyVariable.CrowdPushEnabled:
          {
            this.RuntimePhysics.CrowdPushEnabled = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.CrowdPushRadius:
          {
            this.RuntimePhysics.CrowdPushRadius = value;
            break;
          }
        case PhysicsBodyVariable.CrowdPushMinForce:
          {
            this.RuntimePhysics.CrowdPushMinForce = value;
            break;
          }
        case PhysicsBodyVariable.CrowdPushMaxForce:
          {
            this.RuntimePhysics.CrowdPushMaxForce = value;
            break;
          }
        case PhysicsBodyVariable.DetectBlastzones:
          {
            this.DetectBlastzones = value.ToBoolean();
            break;
          }
        case PhysicsBodyVariable.DetectTopBlastzone:
          {
            this.DetectTopBlastzone = value.ToBoolean();
            break;
          }
      }
    }

    /// <summary>
    /// Moves the body flush against the wall stored in InitialWallSnapPoint. For Left, body X is
    /// the point's X plus the absolute ECB left offset, so the box's left side meets the wall: a
    /// point X of 5 with Left.X of -0.5 gives 5.5. A linecast, nudged 0.05 toward the body's side,
    /// covers the vertical gap between the current height and the snap height. A hit supplies the
    /// new Y; a miss keeps the current Y.
    /// </summary>
    internal void StartWallSnap(Frame frame, FPVector2 currentPosition)
    {
      this.SnapToWall = true;
      var shouldSnap = false;
      FPVector2 newPosition = currentPosition;
      FPVector2 linecastEnd = FPVector2.Zero;

      switch (this.InitialWallSnapDirection)
      {
        case WallSnapDirection.Left:
          newPosition.X = this.InitialWallSnapPoint.X + FPMath.Abs(this.ECB.Left.X);
          linecastEnd = this.InitialWallSnapPoint;
          linecastEnd.X += FP._0_05;
          shouldSnap = true;
          break;
        case WallSnapDirection.Right:
          newPosition.X = this.InitialWallSnapPoint.X - FPMath.Abs(this.ECB.Right.X);
          linecastEnd = this.InitialWallSnapPoint;
          linecastEnd.X -= FP._0_05;
          shouldSnap = true;
          break;
        default:
          break;
      }

      // Only Left and Right set shouldSnap. With None the body is not moved, but the direction is
      // still reset below.
      if (shouldSnap)
      {
        var mask = PhysicsUtils.GetDefaultLayerMask(frame);
        // The start lies below the end by the vertical distance between the current position and
        // the snap point. Example: a current Y of 3 and a snap Y of 5 put the start 2 units under
        // the end.
        var linecastStart = linecastEnd - new FPVector2(0, FPMath.Abs(currentPosition.Y - this.InitialWallSnapPoint.Y));
        var linecast = PhysicsSystem.ComplexLinecast(frame, this.Entity, linecastEnd, linecastStart, linecastEnd, mask, predictThinPlatformCorrection: false);

        if (linecast.Hit.HasValue)
        {
          newPosition.Y = linecast.Hit.Value.Point.Y;
        }
        else
        {
          newPosition.Y = currentPosition.Y;
        }

        PhysicsSystem.TeleportEntity(frame, this.Entity, newPosition, true);
      }

      // Cleared after every call, so a later call does not move the body until a new direction is
      // set.
      this.InitialWallSnapDirection = WallSnapDirection.None;
    }

    public bool IsOverThinPlatform(Frame frame)
    {
      return PhysicsUtils.IsThinPlatformLayer(frame, this.GroundLayerIndex);
    }

    /// <summary>
    /// The order matters. Impulses stop with inheritance prevented, so no impulse velocity folds
    /// into Velocity. Velocity is then zeroed and the tunables are reloaded from the asset. Only
    /// then is knockback set, and an upward direction leaves the ground.
    /// </summary>
    internal void StartLaunch(Frame frame, PhysicsBody* physicsBody, FPVector2 direction)
    {
      this.StopImpulses(frame, physicsBody, true);
      this.SetVelocity(frame, FPVector2.Zero);
      this.ResetRuntimePhysics(frame);
      this.SetKnockbackVelocity(frame, direction);
    }

    /// <summary>
    /// Returns false with SurfaceType.Default when there is no ground entity or no physics material
    /// on it; otherwise the config maps the material to a type.
    /// </summary>
    internal bool TryGetFloorSurfaceType(Frame frame, out SurfaceType surfaceType)
    {
      surfaceType = SurfaceType.Default;

      if (this.GroundEntity == EntityRef.None)
      {
        return false;
      }

      if (PhysicsUtils.TryGetPhysicsMaterial(frame, this.GroundEntity, out AssetRefPhysicsMaterial physicsMaterial))
      {
        surfaceType = frame.SimulationConfig.GetSurfaceType(physicsMaterial);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reflects the directions of Velocity and KnockbackVelocity separately with
    /// MathUtils.ReflectAway against the hit normal, then scales each old magnitude by restitution.
    /// Example: a Velocity of magnitude 5 with restitution 0.5 leaves at magnitude 2.5 along the
    /// reflected direction. The hit must have a value. OnBounce fires after both layers are set.
    /// </summary>
    internal void Bounce(Frame frame, FP restitution, LinecastHitInfo linecastHitInfo)
    {
      FPVector2 newVelocity = MathUtils.ReflectAway(this.GetVelocity().Normalized, linecastHitInfo.Hit.Value.Normal);
      FPVector2 newKnockbackVelocity = MathUtils.ReflectAway(this.GetKnockbackVelocity().Normalized, linecastHitInfo.Hit.Value.Normal);
      // GetVelocity is read before SetVelocity stores the result, so the magnitude is the
      // pre-bounce one; a reflected positive Y while Grounded leaves the ground.
      this.SetVelocity(frame, newVelocity * this.GetVelocity().Magnitude * restitution);
      this.SetKnockbackVelocity(frame, newKnockbackVelocity * this.GetKnockbackVelocity().Magnitude * restitution);

      if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
      {
        stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnBounce);
      }
    }

    /// <summary>
    /// The multiplier is computed once, for this first update only. Frames, velocity and the stick
    /// reference are reset and the behaviour stored before UpdateImpulse runs, so the impulse acts
    /// on the frame it starts. A running impulse is replaced without StopImpulse, so its velocity
    /// is dropped rather than inherited.
    /// </summary>
    internal void StartImpulse(Frame frame, AssetRefApplyImpulse_Behaviour impulseBehaviour, CachedEntityData entityData)
    {
      var velocityMultiplier = this.RuntimePhysics.CalculateVelocityMultiplier(frame, this.Entity, entityData.PhysicsBody);
      this.ImpulseFrames = 0;
      this.ImpulseVelocity = FPVector2.Zero;
      this.CurrentImpulseBehaviour = impulseBehaviour;

      this.ReferenceLeftStick = FPVector2.Zero;

      if (frame.TryFindAsset(impulseBehaviour, out ApplyImpulse_Behaviour behaviour) && EntityUtils.TryGetInputBuffer(frame, this.Entity, out InputBuffer* inputBuffer))
      {
        this.ReferenceLeftStick = behaviour.ImpulseData.CalculateLeftStickInfluence(frame, this.Entity, entityData.GameEntity->FacingDirection);
      }

      this.UpdateImpulse(frame, entityData, velocityMultiplier);
    }

    /// <summary>
    /// ImpulseData.Update advances the frame count and the velocity through refs and returns true
    /// when it has finished, which triggers StopImpulse with inheritance allowed. If the asset
    /// lookup fails, the impulse stays set and nothing advances.
    /// </summary>
    internal void UpdateImpulse(Frame frame, CachedEntityData entityData, FP velocityMultiplier)
    {
      if (this.CurrentImpulseBehaviour == null)
      {
        return;
      }

      if (frame.TryFindAsset(this.CurrentImpulseBehaviour, out ApplyImpulse_Behaviour behaviour))
      {
        if (behaviour.ImpulseData.Update(frame, entityData, ref this.ImpulseFrames, this.ReferenceLeftStick, velocityMultiplier, ref this.ImpulseVelocity))
        {
          this.StopImpulse(frame);
        }
      }
    }

    /// <summary>
    /// Inheritance happens before clearing. With InheritVelocityOnStop, ImpulseVelocity is added
    /// through AddVelocity, so an upward remainder can leave the ground; then the layer and the
    /// behaviour are cleared. preventVelocityInheritance skips the asset lookup entirely.
    /// </summary>
    internal void StopImpulse(Frame frame, bool preventVelocityInheritance = false)
    {
      if (!preventVelocityInheritance && frame.TryFindAsset(this.CurrentImpulseBehaviour, out ApplyImpulse_Behaviour behaviour))
      {
        if (behaviour.ImpulseData.InheritVelocityOnStop)
        {
          this.AddVelocity(frame, this.ImpulseVelocity);
        }
      }

      this.ImpulseVelocity = FPVector2.Zero;
      this.CurrentImpulseBehaviour = null;
    }

    /// <summary>
    /// Builds CachedEntityData once and shares it between the impulse and the Jump component,
    /// passing the caller's multiplier to both.
    /// </summary>
    internal void UpdateImpulses(Frame frame, FP velocityMultiplier)
    {
      var entityData = CachedEntityData.Create(frame, this.Entity);
      this.UpdateImpulse(frame, entityData, velocityMultiplier);

      if (EntityUtils.TryGetJump(frame, this.Entity, out Jump* jump))
      {
        jump->UpdateJump(frame, entityData, velocityMultiplier);
      }
    }

    /// <summary>
    /// Stops this body's impulse and the entity's jump with the same inheritance choice; the
    /// pointer argument is handed on to StopJump.
    /// </summary>
    internal void StopImpulses(Frame frame, PhysicsBody* physicsBody, bool preventVelocityInheritance = false)
    {
      this.StopImpulse(frame, preventVelocityInheritance);

      if (EntityUtils.TryGetJump(frame, this.Entity, out Jump* jump))
      {
        jump->StopJump(frame, physicsBody, preventVelocityInheritance);
      }
    }

    /// <summary>
    /// Only clears Grounded and allows leaving edges again. Contact flags, the ground entity and
    /// the normals stay until OnLeaveFloor runs.
    /// </summary>
    internal void LeaveGround(Frame frame)
    {
      this.Grounded = false;
      this.CanLeaveEdges = true;
    }

    /// <summary>
    /// Tilts RootRotation to follow the ground. The angle is atan2 of the normal, with its X
    /// multiplied by FacingDirection, converted to degrees, minus 90, then scaled by
    /// FloorRotationInfluence. Example: a flat normal (0, 1) gives 90 - 90 = 0; a normal of (0.707,
    /// 0.707) with facing 1 gives 45 - 90 = -45, or -22.5 with influence 0.5. Without force it
    /// moves toward that angle by FloorRotationSpeed times DeltaTime. Airborne bodies, or an
    /// influence of 0 or less, snap to 0.
    /// </summary>
    internal void UseGroundRotation(Frame frame, GameEntity* gameEntity, bool force = false)
    {
      if (this.Grounded && this.RuntimePhysics.FloorRotationInfluence > 0)
      {
        FP angle = FPMath.Atan2(this.GroundNormal.Y, this.GroundNormal.X * gameEntity->FacingDirection) * FP.Rad2Deg - 90;
        angle *= this.RuntimePhysics.FloorRotationInfluence;
        
        if (force)
        {
          gameEntity->RootRotation = angle;
        }
        else
        {
          gameEntity->RootRotation = MathUtils.MoveTowardsAngle(gameEntity->RootRotation, angle, this.RuntimePhysics.FloorRotationSpeed * frame.DeltaTime);
        }
      }
      else
      {
        gameEntity->RootRotation = 0;
      }
    }

    /// <summary>
    /// Returns false only while the entity has a Combat component in hit lag; entities without
    /// Combat can always move.
    /// </summary>
    internal bool CanApplyMovement(Frame frame)
    {
      if (EntityUtils.TryGetCombat(frame, this.Entity, out Combat* combat) && combat->IsInHitLag())
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Decides whether a body may land on a thin platform whose contact is at world Y hitPointY,
    /// with the box edges taken in world space through the transform.
    /// </summary>
    internal bool CanStandOnThinPlatform(PhysicsData physicsData, Transform2D* transform, FP hitPointY)
    {
      FPVector2 ecbTop = this.ECB.GlobalTop(transform);

      // Example: Top.Y 2 and Bottom.Y 0 with a factor of 0.25 give max(0.30, 0.5) = 0.5. With a
      // world bottom of 10 and a top of 12, the reference is 12 - 10.5 = 1.5. A hit at 10.4 gives
      // 1.6 and lands; one at 10.6 gives 1.4 and does not.
      FP littleMoreThanEcbBottom = FPMath.Max(FP._0_20 + FP._0_10, (this.ECB.Top.Y - this.ECB.Bottom.Y) * physicsData.MinDistanceToStandOnThinPlatform);

      FP unitsFromWorldBottom = littleMoreThanEcbBottom + this.ECB.GlobalBottom(transform).Y;

      // Both distances are measured from the box top, so the test below reduces to hitPointY <=
      // box bottom + margin. An airborne body lands only if the platform is no higher than the
      // margin above its feet. A grounded body always passes.
      FP ecbTopOnMinDistance = ecbTop.Y - unitsFromWorldBottom;
      FP ecbTopToHitpoint = ecbTop.Y - hitPointY;

      if (this.Grounded == false)
      {
        if (ecbTopToHitpoint >= ecbTopOnMinDistance)
        {
          return true;
        }
      }
      else
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Sums the base, knockback, impulse and external velocities, adding the Jump component's
    /// JumpImpulseVelocity only when the entity has one.
    /// </summary>
    public FPVector2 GetTotalVelocity(Frame frame)
    {
      FPVector2 totalVelocity = this.Velocity + this.KnockbackVelocity + this.ImpulseVelocity + this.ExternalVelocity;

      if (EntityUtils.TryGetJump(frame, this.Entity, out Jump* jump))
      {
        totalVelocity += jump->JumpImpulseVelocity;
      }

      return totalVelocity;
    }

    /// <summary>
    /// Stores the new normal, then runs OnSetGroundNormal, which may rewrite GroundNormal, so the
    /// change test below sees the rewritten value. Slope events fire only when X crosses the 0.05
    /// threshold: flat to sloped fires a start event, sloped to flat an end event, and a change
    /// from one slope to another fires nothing. groundNormalX holds the sign of total X velocity,
    /// used as the direction of travel.
    /// </summary>
    internal void SetGroundNormal(Frame frame, FPVector2 normal)
    {
      this.PreviousGroundNormal = this.GroundNormal;
      this.GroundNormal = normal;
      this.OnSetGroundNormal(frame, this.PreviousGroundNormal);

      if (this.GroundNormal != this.PreviousGroundNormal)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          var groundNormalX = FPMath.SignZero(this.GetTotalVelocity(frame).X);

          if (FPMath.Abs(this.GroundNormal.X) > FP._0_05 && FPMath.Abs(this.PreviousGroundNormal.X) <= FP._0_05)
          {
            if (PhysicsUtils.IsGoingDownSlope(groundNormalX, this.GroundNormal))
            {
              stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnStartDownSlope);
            }
            else if (PhysicsUtils.IsGoingUpSlope(groundNormalX, this.GroundNormal))
            {
              stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnStartUpSlope);
            }
          }
          else if (FPMath.Abs(this.PreviousGroundNormal.X) > FP._0_05 && FPMath.Abs(this.GroundNormal.X) <= FP._0_05)
          {
            // End events test against the slope being left, since the new normal is flat.
            if (PhysicsUtils.IsGoingDownSlope(groundNormalX, this.PreviousGroundNormal))
            {
              stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnEndDownSlope);
            }
            else if (PhysicsUtils.IsGoingUpSlope(groundNormalX, this.PreviousGroundNormal))
            {
              stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnEndUpSlope);
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs only for characters whose UsingSR1Physics is set. Ground on a layer in
    /// DynamicObjectLayers keeps its exact normal; any other ground, or no ground, gets the snapped
    /// normal. Two cases then redirect horizontal motion along the previous surface's tangent
    /// (prev.Y, -prev.X): leaving a sloped ground, and switching between two different diagonal
    /// normals while base speed exceeds MaxRunVelocity.
    /// </summary>
    private void OnSetGroundNormal(Frame frame, FPVector2 previousNormal)
    {
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, this.Entity, out SpeedRunnersCharacter* speedRunnersCharacter) == false)
      {
        return;
      }

      if ((bool)speedRunnersCharacter->UsingSR1Physics == false)
      {
        return;
      }

      // isDynamic stays false when there is no ground entity or its collision layer cannot be
      // read.
      bool isDynamic = false;

      if (this.GroundEntity != EntityRef.None)
      {
        if (PhysicsUtils.TryGetCollisionLayer(frame, this.GroundEntity, out int layer))
        {
          var simulationConfig = frame.SimulationConfig;
          isDynamic = PhysicsUtils.IsLayerIndexInCollisionLayersGroup(layer, simulationConfig.DynamicObjectLayers);
        }
      }

      if (isDynamic == false)
      {
        this.GroundNormal = this.GetUnnormalizedSurfaceNormal(frame, this.GroundNormal).Normalized;
      }

      var data = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

      // Example of the fall-off case: a previous normal of (0.707, 0.707) gives the tangent
      // (0.707, -0.707). A total velocity of (4, 0) has magnitude 4 and sign 1, so Velocity
      // becomes about (2.83, -2.83). The test for Y exactly 0 means any vertical motion skips the
      // redirect.
      if (this.GroundNormal == FPVector2.Zero && previousNormal != FPVector2.Zero)
      {
        // check if falling off a sloped surface
        if ((previousNormal.X != FP._0 && previousNormal.Y != FP._0))
        {
          FPVector2 newNormal = new FPVector2(previousNormal.Y, -previousNormal.X);
          var velocity = this.GetTotalVelocity(frame);

          if (FPMath.SignZero(velocity.X) != 0 && velocity.Y == 0)
          {
            this.SetVelocity(frame, newNormal * velocity.Magnitude * FPMath.Sign(velocity.X));
          }
        }
      }
      else if (this.GetVelocity().Magnitude > data.MaxRunVelocity && this.GroundNormal.X != FP._0 && this.GroundNormal.Y != FP._0 && previousNormal.X != FP._0 && previousNormal.Y != FP._0 && VectorUtility.Approximately(this.GroundNormal, previousNormal) == false && previousNormal.X != FP._0 && previousNormal.Y != FP._0)
      {
        // if speed is too high, and the new normal is different, then help the player transitioning to new surface
        FPVector2 newNormal = new FPVector2(previousNormal.Y, -previousNormal.X);
        // Same redirect as the fall-off case, using the previous normal's tangent and the total
        // velocity's magnitude.
        var velocity = this.GetTotalVelocity(frame);

        if (FPMath.SignZero(velocity.X) != 0 && velocity.Y == 0)
        {
          this.SetVelocity(frame, newNormal * velocity.Magnitude * FPMath.Sign(velocity.X));
        }
      }
    }

    /// <summary>
    /// The old normal is passed on only so the hook can tell first contact, sliding and release
    /// apart.
    /// </summary>
    internal void SetCeilingNormal(Frame frame, FPVector2 normal)
    {
      var previousNormal = this.CeilingNormal;
      this.CeilingNormal = normal;
      this.OnSetCeilingNormal(frame, previousNormal);
    }

    /// <summary>
    /// Only for characters whose UsingSR1Physics is set, and skipped while OnFloor. The stored
    /// normal is snapped first. Three cases follow: first contact while GlobalVelocity rises,
    /// repeated contact with the same normal (sliding), and release from a previous ceiling. On
    /// diagonal ceilings the tangent (-N.Y, N.X) is flipped when its dot with Down is negative, so
    /// it points downward.
    /// </summary>
    private void OnSetCeilingNormal(Frame frame, FPVector2 previousNormal)
    {
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, this.Entity, out SpeedRunnersCharacter* speedRunnersCharacter) == false)
      {
        return;
      }

      if ((bool)speedRunnersCharacter->UsingSR1Physics == false)
      {
        return;
      }

      if (this.OnFloor == true)
      {
        return;
      }

      this.CeilingNormal = this.GetUnnormalizedSurfaceNormal(frame, this.CeilingNormal).Normalized;

      if (this.CeilingNormal != FPVector2.Zero && previousNormal == FPVector2.Zero)
      {
        var relativeVelocity = this.GlobalVelocity;

        if (relativeVelocity.Y > FP._0)
        {
          if (this.CeilingNormal.X != FP._0 && this.CeilingNormal.Y != FP._0)
          {
            FPVector2 newNormal = new FPVector2(-this.CeilingNormal.Y, this.CeilingNormal.X);

            if (FPVector2.Dot(newNormal, FPVector2.Down) < FP._0)
            {
              newNormal *= -1;
            }

            // Example: a ceiling normal of (0.707, -0.707) gives the tangent (0.707, 0.707),
            // flipped to (-0.707, -0.707). A rising velocity of (2, 5) has a negative dot with it,
            // so Velocity becomes the ceiling normal times about 5.39.
            if (FPVector2.Dot(relativeVelocity, newNormal) < 0)
            {
              this.SetVelocity(frame, this.CeilingNormal.Normalized * relativeVelocity.Magnitude);
            }
            else
            {
              // Otherwise the velocity turns along the downward tangent with its full magnitude.
              this.SetVelocity(frame, newNormal * relativeVelocity.Magnitude);
            }

            // Both ceiling hits while rising clear IsJumping on the character.
            speedRunnersCharacter->IsJumping = false;
          }
          else if (this.CeilingNormal.Y < 0)
          {
            // A non-diagonal ceiling whose normal points down stops upward motion by zeroing Y.
            this.SetVelocityY(frame, -FP._0);
            speedRunnersCharacter->IsJumping = false;
          }
        }
      }
      else if (this.CeilingNormal != FPVector2.Zero && previousNormal == this.CeilingNormal)
      {
        // character is sliding
        if (this.CeilingNormal.X != FP._0 && this.CeilingNormal.Y != FP._0)
        {
          FPVector2 newNormal = new FPVector2(-this.CeilingNormal.Y, this.CeilingNormal.X);

          if (FPVector2.Dot(newNormal, FPVector2.Down) < FP._0)
          {
            newNormal *= -1;
          }

          // Sliding along a diagonal ceiling keeps the speed of GlobalVelocity along the downward
          // tangent.
          this.SetVelocity(frame, newNormal * this.GlobalVelocity.Magnitude);
        }
        else if (this.GetTotalVelocity(frame).Y > FP._0)
        {
          // A flat ceiling that is still being pushed upward has its Y zeroed.
          this.SetVelocityY(frame, FP._0);
          speedRunnersCharacter->IsJumping = false;
        }
      }
      else if (previousNormal != FPVector2.Zero)
      {
        // character is falling off
        if (this.CeilingNormal == FPVector2.Zero || this.CeilingNormal == FPVector2.Down)
        {
          // On release while falling from a diagonal ceiling, the perpendicular (-p.Y, p.X) is
          // multiplied by the sign of p.X and negated. Example: a previous normal of (0.707,
          // -0.707) gives (0.707, 0.707) times -1, which is (-0.707, -0.707). A velocity moving
          // left matches its X sign and is redirected along it at full speed.
          if (this.GetTotalVelocity(frame).Y < FP._0 && previousNormal.X != FP._0 && previousNormal.Y != FP._0)
          {
            FPVector2 perpendicular = new FPVector2(-previousNormal.Y, previousNormal.X) * FPMath.Sign(previousNormal.X) * -1;
            FPVector2 velocity = this.GetTotalVelocity(frame);

            if (FPMath.SignZero(velocity.X) == FPMath.Sign(perpendicular.X))
            {
              this.SetVelocity(frame, perpendicular.Normalized * velocity.Magnitude);
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores the raw normal, and the hook then replaces it with the snapped form.
    /// </summary>
    internal void SetLeftWallNormal(Frame frame, FPVector2 normal)
    {
      var previousNormal = this.LeftWallNormal;
      this.LeftWallNormal = normal;
      this.OnSetLeftWallNormal(frame, previousNormal);
    }

    /// <summary>
    /// Runs for every character, unlike the ground and ceiling hooks, which check UsingSR1Physics.
    /// </summary>
    private void OnSetLeftWallNormal(Frame frame, FPVector2 previousNormal)
    {
      this.LeftWallNormal = this.GetUnnormalizedSurfaceNormal(frame, this.LeftWallNormal);
    }

    /// <summary>
    /// Right-side mirror of SetLeftWallNormal.
    /// </summary>
    internal void SetRightWallNormal(Frame frame, FPVector2 normal)
    {
      var previousNormal = this.RightWallNormal;
      this.RightWallNormal = normal;
      this.OnSetRightWallNormal(frame, previousNormal);
    }

    private void OnSetRightWallNormal(Frame frame, FPVector2 previousNormal)
    {
      this.RightWallNormal = this.GetUnnormalizedSurfaceNormal(frame, this.RightWallNormal);
    }

    /// <summary>
    /// Events fire only on the transition, when OnFloor was set and a state machine exists. The
    /// resets below run on every call, so each call also advances FramesInAir. GroundEntity is
    /// cleared before SetGroundNormal, so the hook treats the ground as non-dynamic and can apply
    /// the fall-off-slope redirect.
    /// </summary>
    internal void OnLeaveFloor(Frame frame)
    {
      if (this.OnFloor)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          this.OnLeaveFloorEvent(frame);
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnLeaveFloor);

          if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
          {
            stateMachine->NotifyStateEvent(frame, physicsData.OnLeaveFloorNotificationMode, physicsData.OnLeaveFloorState.Hash, out _, out _);
          }
        }
      }

      this.Grounded = false;
      this.OnFloor = false;
      this.GroundLayerIndex = -1;
      this.CanLeaveEdges = true;
      this.GroundEntity = EntityRef.None;
      this.SetGroundNormal(frame, FPVector2.Zero);

      this.FramesInAir = frame.UpdateFrameCounter(this.FramesInAir);
    }

    private void OnLeaveFloorEvent(Frame frame)
    {
    }

    /// <summary>
    /// Fires OnLeaveCeiling only when OnCeiling was set, then resets unconditionally. The zero
    /// normal passed to SetCeilingNormal can trigger the release redirect for characters whose
    /// UsingSR1Physics is set and who are not on the floor.
    /// </summary>
    internal void OnLeaveCeiling(Frame frame)
    {
      if (this.OnCeiling)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnLeaveCeiling);
        }
      }

      this.OnCeiling = false;
      this.CeilingLayerIndex = -1;
      this.CeilingEntity = EntityRef.None;
      this.SetCeilingNormal(frame, FPVector2.Zero);
    }

    /// <summary>
    /// Same transition-then-reset pattern as the ceiling, with the zero normal passed through the
    /// wall hook.
    /// </summary>
    internal void OnLeaveLeftWall(Frame frame)
    {
      if (this.OnLeftWall)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnLeaveLeftWall);
        }
      }

      this.OnLeftWall = false;
      this.LeftWallLayerIndex = -1;
      this.LeftWallEntity = EntityRef.None;
      this.SetLeftWallNormal(frame, FPVector2.Zero);
    }

    /// <summary>
    /// Right-side mirror of OnLeaveLeftWall.
    /// </summary>
    internal void OnLeaveRightWall(Frame frame)
    {
      if (this.OnRightWall)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnLeaveRightWall);
        }
      }

      this.OnRightWall = false;
      this.RightWallLayerIndex = -1;
      this.RightWallEntity = EntityRef.None;
      this.SetRightWallNormal(frame, FPVector2.Zero);
    }

    /// <summary>
    /// GroundEntity is stored before SetGroundNormal so the hook can check whether the new ground's
    /// layer is dynamic. The landing block runs unless both Grounded and OnFloor are already set.
    /// With total Y at or below zero, it moves Y to the hit when CorrectionEnabled is set and
    /// resets the ground variables; it always requests the touch events, even while rising.
    /// </summary>
    internal void OnTouchFloor(Frame frame, Transform2D* transform, LinecastHitInfo linecastHitInfo, bool fromBounceFailed = false)
    {
      this.GroundEntity = linecastHitInfo.Hit.Value.Entity;

      this.SetGroundNormal(frame, linecastHitInfo.Hit.Value.Normal);

      if (PhysicsUtils.TryGetCollisionLayer(frame, linecastHitInfo.Hit, out int groundLayerIndex))
      {
        this.GroundLayerIndex = groundLayerIndex;
      }

      var sendEvent = false;

      if (!this.Grounded || !this.OnFloor)
      {
        if (this.GetTotalVelocity(frame).Y <= FP._0)
        {
          if (this.CorrectionEnabled)
          {
            transform->Position.Y = linecastHitInfo.Hit.Value.Point.Y;
          }

          this.ResetGroundVariables(frame);
        }

        sendEvent = true;
      }

      if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
      {
        if (sendEvent)
        {
          this.OnTouchFloorEvent(frame, transform, linecastHitInfo);
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnTouchFloor);

          if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
          {
            stateMachine->NotifyStateEvent(frame, physicsData.OnTouchFloorNotificationMode, physicsData.OnTouchFloorState.Hash, out _, out _);
          }
        }

        // A failed bounce fires OnFloorBounceFailed on every such call, even when the touch events
        // were not sent this time.
        if (fromBounceFailed)
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnFloorBounceFailed);
        }
      }

      // Grounding requires CanEnterGroundedState, a disabled or failed bounce, and, when
      // SetGroundedOnlyWhenGoingDown is set, a total Y of zero or less. OnEnterGroundedState runs
      // while Grounded is still false, so its SetVelocity calls cannot trigger LeaveGround. The
      // final zeroing of both Y layers uses 0, which the setters treat as staying grounded.
      if (this.CanEnterGroundedState)
      {
        if (fromBounceFailed || !this.BounceEnabled)
        {
          bool grounded = false;

          if (this.SetGroundedOnlyWhenGoingDown)
          {
            if (this.GetTotalVelocity(frame).Y <= FP._0)
            {
              grounded = true;
            }
          }
          else
          {
            grounded = true;
          }

          if (grounded)
          {
            if (!this.Grounded)
            {
              this.OnEnterGroundedState(frame);
            }

            this.Grounded = true;
            this.SetVelocityY(frame, 0);
            this.SetKnockbackVelocityY(frame, 0);
          }
        }
      }
    }

    /// <summary>
    /// Clears the per-air counters on PlayerStats each time the touch events fire.
    /// </summary>
    private void OnTouchFloorEvent(Frame frame, Transform2D* transform, LinecastHitInfo linecastHitInfo)
    {
      if (EntityUtils.TryGetPlayerStats(frame, this.Entity, out PlayerStats* playerStats))
      {
        playerStats->RegisteredGrappleSwingsInAir = 0;
        playerStats->TriggeredBigAir = false;
        playerStats->TriggeredFloorIsLava = false;
      }
    }

    /// <summary>
    /// Only for characters whose UsingSR1Physics is set and who have an input buffer; turns the
    /// landing velocity into horizontal ground speed. surfaceNormal is the tangent (N.Y, -N.X),
    /// flipped so it points downhill or level. On diagonal ground, the dot of the velocity
    /// direction with that tangent picks the case: a negative dot keeps full speed uphill, a dot
    /// below 0.77 lets stick or velocity choose, and anything else gives full speed downhill.
    /// </summary>
    private void OnEnterGroundedState(Frame frame)
    {
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, this.Entity, out SpeedRunnersCharacter* speedRunnersCharacter) == false)
      {
        return;
      }

      if ((bool)speedRunnersCharacter->UsingSR1Physics == false)
      {
        return;
      }

      var settingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

      if (EntityUtils.TryGetInputBuffer(frame, this.Entity, out InputBuffer* inputBuffer))
      {
        FPVector2 relativeVelocity = this.GlobalVelocity;
        FPVector2 normal = new FPVector2(this.GroundNormal.Y, -this.GroundNormal.X) * FPMath.Sign(this.GroundNormal.X);
        FPVector2 surfaceNormal = new FPVector2(this.GroundNormal.Y, -this.GroundNormal.X);

        if (surfaceNormal.Y > FP._0)
        {
          surfaceNormal *= -1;
        }

        if (FPMath.Abs(this.GroundNormal.X) > FP._0_05 && FPMath.Abs(this.GroundNormal.Y) > FP._0_05)
        {
          FPVector2 velocityNormalized = relativeVelocity.Normalized;

          // Example with the normal (0.707, 0.707): the tangent (0.707, -0.707) already points
          // down. A landing velocity of (-5, -1) has a dot of about -0.55, so a speed of about
          // 5.10 goes left, up the slope. A landing velocity of (2, -4) has a dot of about 0.95,
          // above the threshold, so a speed of about 4.47 goes right.
          FP dot = FPVector2.Dot(velocityNormalized, surfaceNormal);
          // 0.50 + 0.20 + 0.05 + 0.02 = 0.77.
          FP threshold = FP._0_50 + FP._0_20 + FP._0_05 + FP._0_02;

          if (dot < FP._0)
          {
            surfaceNormal *= -1;
            this.SetVelocity(frame, new FPVector2(relativeVelocity.Magnitude * FPMath.Sign(surfaceNormal.X), FP._0));

            if (EntityUtils.TryGetTransform(frame, this.Entity, out Transform2D* transform))
            {
              var totalVelocity = this.GetTotalVelocity(frame);

              // The VFX, the SFX and the tutorial goal clear are limited by
              // SlopeSurfNotificationCooldown, which restarts from the settings each time they
              // fire; the SFX is skipped when its id is 0, and all three need a transform.
              if (FrameCountUtils.IsFrameCountDownComplete(speedRunnersCharacter->SlopeSurfNotificationCooldown))
              {
                speedRunnersCharacter->SlopeSurfNotificationCooldown = settingsData.SlopeSurfCooldown;

                frame.Events.PlayVFX(settingsData.SlopeSurfActivationVFX_ID.Hash, this.Entity);

                if (settingsData.SlopeSurfActivationSFX_ID != 0)
                {
                  frame.Events.PlaySFX(settingsData.SlopeSurfActivationSFX_ID.Value, transform->Position, 0, false, this.Entity);
                }

                if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode) && gameMode is MechanicTutorialGameMode mechanicTutorialGameMode)
                {
                  mechanicTutorialGameMode?.ClearGoal(frame, settingsData.SlopeSurfGoalID.Hash);
                }
              }
            }
          }
          else if (dot < threshold)
          {
            FP inputNormal;
            // The cast to int truncates, so a stick value with magnitude under 1 becomes 0 and the
            // choice falls to the X velocity, then to the ground normal's X.
            var leftStickX = (int)inputBuffer->NormalizedLeftStickX(frame);

            if (leftStickX > FP._0)
            {
              inputNormal = FP._1;
            }
            else if (leftStickX < FP._0)
            {
              inputNormal = -FP._1;
            }
            else if (relativeVelocity.X > FP._0)
            {
              inputNormal = FP._1;
            }
            else if (relativeVelocity.X < FP._0)
            {
              inputNormal = -FP._1;
            }
            else
            {
              inputNormal = this.GroundNormal.X;
            }

            // A direction that agrees with the downhill tangent keeps full speed downhill;
            // otherwise the tangent is flipped and only the absolute X speed is kept, going
            // uphill.
            var inputDot = FPVector2.Dot(new FPVector2(inputNormal, FP._0), surfaceNormal);

            if (inputDot > FP._0)
            {
              this.SetVelocity(frame, new FPVector2(relativeVelocity.Magnitude * FPMath.Sign(surfaceNormal.X), FP._0));
            }
            else
            {
              surfaceNormal *= -1;
              this.SetVelocity(frame, new FPVector2(FPMath.Abs(relativeVelocity.X) * FPMath.Sign(surfaceNormal.X), FP._0));
            }
          }
          else
          {
            this.SetVelocity(frame, new FPVector2(relativeVelocity.Magnitude * FPMath.Sign(surfaceNormal.X), FP._0));
          }
        }
        else
        {
          // When either normal component is 0.05 or less, X is kept and Y is dropped.
          this.SetVelocity(frame, new FPVector2(relativeVelocity.X, FP._0));
        }
      }
    }

    /// <summary>
    /// Stores the entity, the normal and, when it can be read, the layer on every contact, but
    /// fires OnTouchCeiling and its notification only while OnCeiling is false. The entity is
    /// stored before SetCeilingNormal, in the same order as the floor.
    /// </summary>
    internal void OnTouchCeiling(Frame frame, LinecastHitInfo linecastHitInfo)
    {
      var previousNormal = this.CeilingNormal;
      this.CeilingEntity = linecastHitInfo.Hit.Value.Entity;

      this.SetCeilingNormal(frame, linecastHitInfo.Hit.Value.Normal);

      if (PhysicsUtils.TryGetCollisionLayer(frame, linecastHitInfo.Hit, out int layer))
      {
        this.CeilingLayerIndex = layer;
      }

      if (this.OnCeiling == false)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnTouchCeiling);

          if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
          {
            stateMachine->NotifyStateEvent(frame, physicsData.OnTouchCeilingNotificationMode, physicsData.OnTouchCeilingState.Hash, out _, out _);
          }
        }
      }
    }

    /// <summary>
    /// Same contact pattern as OnTouchCeiling, with the normal snapped by the left-wall hook.
    /// </summary>
    internal void OnTouchLeftWall(Frame frame, LinecastHitInfo linecastHitInfo)
    {
      var previousNormal = this.LeftWallNormal;
      this.LeftWallEntity = linecastHitInfo.Hit.Value.Entity;

      this.SetLeftWallNormal(frame, linecastHitInfo.Hit.Value.Normal);

      if (PhysicsUtils.TryGetCollisionLayer(frame, linecastHitInfo.Hit, out int layer))
      {
        this.LeftWallLayerIndex = layer;
      }

      if (this.OnLeftWall == false)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnTouchLeftWall);

          if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
          {
            stateMachine->NotifyStateEvent(frame, physicsData.OnTouchLeftWallNotificationMode, physicsData.OnTouchLeftWallState.Hash, out _, out _);
          }
        }
      }
    }

    /// <summary>
    /// Right-side mirror of OnTouchLeftWall.
    /// </summary>
    internal void OnTouchRightWall(Frame frame, LinecastHitInfo linecastHitInfo)
    {
      var previousNormal = this.RightWallNormal;
      this.RightWallEntity = linecastHitInfo.Hit.Value.Entity;

      this.SetRightWallNormal(frame, linecastHitInfo.Hit.Value.Normal);

      if (PhysicsUtils.TryGetCollisionLayer(frame, linecastHitInfo.Hit, out int layer))
      {
        this.RightWallLayerIndex = layer;
      }

      if (this.OnRightWall == false)
      {
        if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
        {
          stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnTouchRightWall);

          if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
          {
            stateMachine->NotifyStateEvent(frame, physicsData.OnTouchRightWallNotificationMode, physicsData.OnTouchRightWallState.Hash, out _, out _);
          }
        }
      }
    }

    /// <summary>
    /// Only forwards OnReachLedge to the state machine; no body fields change.
    /// </summary>
    internal void OnReachLedge(Frame frame)
    {
      if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
      {
        stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnReachLedge);
      }
    }

    /// <summary>
    /// InBlastzone is set first. Unless forced, a game mode that returns false from
    /// OnCharacterEnterBlastzone stops the handling before any edge grab is released or the
    /// notification sent. With no game mode, handling continues; forced skips the game mode
    /// entirely.
    /// </summary>
    internal void OnEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, bool forced = false)
    {
      this.InBlastzone = true;

      if (forced == false)
      {
        if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gamemode))
        {
          if (gamemode.OnCharacterEnterBlastzone(frame, blastzoneEdge, this.Entity) == false)
          {
            return;
          }
        }
      }

      if (EntityUtils.TryGetEdgeGrab(frame, this.Entity, out EdgeGrab* edgeGrab))
      {
        edgeGrab->StopEdgeGrab(frame);
      }

      if (EntityUtils.TryGetStateMachine(frame, this.Entity, out StateMachine* stateMachine))
      {
        if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
        {
          stateMachine->NotifyStateEvent(frame, physicsData.OnEnterBlastzoneNotificationMode, physicsData.OnEnterBlastzoneState.Hash, out _, out _);
        }
      }
    }

    /// <summary>
    /// Copies the asset's tunables into RuntimePhysics; if the asset is missing, nothing changes.
    /// GravityMultiplier returns to 1, and floor rotation influence and speed, TargetGroundFriction
    /// and GroundFrictionStep return to 0, so UseGroundRotation snaps rotation to 0 until the
    /// influence is set again. Crowd push is switched off while its radius and forces are reloaded,
    /// and the thin-platform fields outside RuntimePhysics are reset too.
    /// </summary>
    internal void ResetRuntimePhysics(Frame frame)
    {
      if (frame.TryFindAsset(this.DefaultPhysicsData, out PhysicsData physicsData))
      {
        this.RuntimePhysics.Gravity = physicsData.Gravity;
        this.RuntimePhysics.GravityMultiplier = 1;
        this.RuntimePhysics.FallSpeed = physicsData.FallSpeed;

        this.RuntimePhysics.AirSpeed = physicsData.AirSpeed;
        this.RuntimePhysics.AirAcceleration = physicsData.AirAcceleration;
        this.RuntimePhysics.AirFriction = physicsData.AirFriction;
        this.RuntimePhysics.AirExtraFrictionThresholdMax = physicsData.AirExtraFrictionThresholdMax;
        this.RuntimePhysics.AirExtraFrictionThresholdMin = physicsData.AirExtraFrictionThresholdMin;
        this.RuntimePhysics.AirExtraFrictionFactor = physicsData.AirExtraFrictionFactor;

        this.RuntimePhysics.WalkSlowSpeed = physicsData.WalkSlowSpeed;
        this.RuntimePhysics.WalkFastSpeed = physicsData.WalkFastSpeed;
        this.RuntimePhysics.RunSpeed = physicsData.RunSpeed;
        this.RuntimePhysics.GroundAcceleration = physicsData.GroundAcceleration;
        this.RuntimePhysics.GroundFriction = physicsData.GroundFriction;
        this.RuntimePhysics.GroundExtraFrictionThresholdMax = physicsData.GroundExtraFrictionThresholdMax;
        this.RuntimePhysics.GroundExtraFrictionThresholdMin = physicsData.GroundExtraFrictionThresholdMin;
        this.RuntimePhysics.GroundExtraFrictionFactor = physicsData.GroundExtraFrictionFactor;
        this.RuntimePhysics.FloorRotationInfluence = 0;
        this.RuntimePhysics.FloorRotationSpeed = 0;
        this.RuntimePhysics.KnockbackDecay = physicsData.KnockbackDecay;
        this.RuntimePhysics.TargetGroundFriction = 0;
        this.RuntimePhysics.GroundFrictionStep = 0;

        this.IgnoreThinPlatforms = physicsData.IgnoreThinPlatformCompletely;
        this.IgnoreThinPlatformFrames = 0;

        this.RuntimePhysics.CrowdPushEnabled = false;
        this.RuntimePhysics.CrowdPushRadius = physicsData.CrowdPushRadius;
        this.RuntimePhysics.CrowdPushMinForce = physicsData.CrowdPushMinForce;
        this.RuntimePhysics.CrowdPushMaxForce = physicsData.CrowdPushMaxForce;

        this.RuntimePhysics.HitStunGravity = physicsData.HitStunGravity;
        this.RuntimePhysics.HitStunFallSpeed = physicsData.HitStunFallSpeed;
        this.RuntimePhysics.HitStunGroundFriction = physicsData.HitStunGroundFriction;
        this.RuntimePhysics.HitStunAirFriction = physicsData.HitStunAirFriction;
      }
    }

    /// <summary>
    /// Landing reset run by OnTouchFloor: it clears the air counter, restores the gravity
    /// multiplier, and resets the moveset limiter with the FromLand context when the entity has
    /// one.
    /// </summary>
    private void ResetGroundVariables(Frame frame)
    {
      this.FramesInAir = 0;
      this.RuntimePhysics.GravityMultiplier = 1;

      if (EntityUtils.TryGetMovesetLimiter(frame, this.Entity, out MovesetLimiter* movesetLimiter))
      {
        movesetLimiter->Reset(frame, MovesetLimiterResetContext.FromLand);
      }
    }
  }
}
