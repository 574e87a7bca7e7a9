/*
 * Converts authored prototype data into runtime Quantum components and plain structs covering
 * physics, player stats, game-mode managers, respawn points, rockets and room membership. Each
 * component prototype follows one path. AddToEntity starts from a default component, Materialize
 * copies every field across, and Frame.Set attaches the result to the entity. During the copy,
 * prototype enums are cast to runtime enums, MapEntityId fields are resolved through the
 * materialization context, and arrays become frame-allocated lists. Struct prototypes have no
 * AddToEntity and are filled only when a containing prototype calls their Materialize, as
 * PhysicsModifier_Prototype does with PhysicsModifierInfo_Prototype. Dispatch passes each
 * component prototype to a ComponentPrototypeVisitor so that type-specific handling can run.
 */
using System;
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum.Prototypes {
  /// <summary>
  /// Authoring values for a PhysicsBody. Active, Entity, DefaultPhysicsData and the five slide
  /// fields are shown in the inspector; every other field carries HideInInspector but is still a
  /// public serializable field that Materialize copies, so a prototype can preset runtime state
  /// such as velocities, contact flags or frame counters.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.PhysicsBody))]
  [Serializable]
  public sealed class PhysicsBody_Prototype : ComponentPrototype<Quantum.PhysicsBody> {
    public Quantum.QBoolean           Active;
    /// <summary>
    /// A map-scoped id rather than a live entity reference; Materialize resolves it through the
    /// context, as it does for GroundEntity, CeilingEntity, LeftWallEntity and RightWallEntity.
    /// </summary>
    public Quantum.MapEntityId        Entity;
    public Quantum.AssetRefPhysicsData DefaultPhysicsData;
    [HideInInspector]
    public Quantum.QBoolean           CanEnterGroundedState;
    [HideInInspector]
    public Quantum.QBoolean           SetGroundedOnlyWhenGoingDown;
    [HideInInspector]
    public Quantum.QBoolean           CorrectionEnabled;
    [HideInInspector]
    public Quantum.QBoolean           BounceEnabled;
    [HideInInspector]
    public EnvironmentCollisionBox_Prototype ECB;
    [HideInInspector]
    public RuntimePhysics_Prototype   RuntimePhysics;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 TargetVelocity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 Velocity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 KnockbackVelocity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 ImpulseVelocity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 ExternalVelocity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 GlobalVelocity;
    [HideInInspector]
    public Quantum.QBoolean           CapKnockbackVelocity;
    [HideInInspector]
    public Quantum.QBoolean           Grounded;
    [HideInInspector]
    public Quantum.QBoolean           OnFloor;
    [HideInInspector]
    public Quantum.QBoolean           OnCeiling;
    [HideInInspector]
    public Quantum.QBoolean           OnLeftWall;
    [HideInInspector]
    public Quantum.QBoolean           OnRightWall;
    [HideInInspector]
    public Quantum.MapEntityId        GroundEntity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 GroundNormal;
    [HideInInspector]
    public Int32                      GroundLayerIndex;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 PreviousGroundNormal;
    [HideInInspector]
    public Quantum.MapEntityId        CeilingEntity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 CeilingNormal;
    [HideInInspector]
    public Int32                      CeilingLayerIndex;
    [HideInInspector]
    public Quantum.MapEntityId        LeftWallEntity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 LeftWallNormal;
    [HideInInspector]
    public Int32                      LeftWallLayerIndex;
    [HideInInspector]
    public Quantum.MapEntityId        RightWallEntity;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 RightWallNormal;
    [HideInInspector]
    public Int32                      RightWallLayerIndex;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 BounceNormal;
    /// <summary>
    /// FramesInAir, IgnoreThinPlatformFrames and ImpulseFrames are counts held as FP rather than
    /// integers and are copied without rounding.
    /// </summary>
    [HideInInspector]
    public Photon.Deterministic.FP    FramesInAir;
    [HideInInspector]
    public Quantum.QBoolean           InBlastzone;
    [HideInInspector]
    public Quantum.QBoolean           SnapToWall;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 InitialWallSnapPoint;
    [HideInInspector]
    public WallSnapDirection_Prototype InitialWallSnapDirection;
    [HideInInspector]
    public Quantum.QBoolean           ForceSnapToGround;
    [HideInInspector]
    public Quantum.QBoolean           CanLeaveEdges;
    [HideInInspector]
    public Quantum.QBoolean           CanFallThrough;
    [HideInInspector]
    public Quantum.QBoolean           IgnoreThinPlatforms;
    [HideInInspector]
    public Photon.Deterministic.FP    IgnoreThinPlatformFrames;
    [HideInInspector]
    public Quantum.QBoolean           DetectBlastzones;
    [HideInInspector]
    public Quantum.QBoolean           DetectTopBlastzone;
    [HideInInspector]
    public Quantum.AssetRefApplyImpulse_Behaviour CurrentImpulseBehaviour;
    [HideInInspector]
    public Photon.Deterministic.FP    ImpulseFrames;
    [HideInInspector]
    public Photon.Deterministic.FPVector2 ReferenceLeftStick;
    /// <summary>
    /// The three flags choose whether sliding applies on the ceiling, ground and walls; the two
    /// SlideDirection prototypes below are cast by numeric value to the runtime SlideDirection enum
    /// in Materialize.
    /// </summary>
    public Quantum.QBoolean           SlideOnCeiling;
    public Quantum.QBoolean           SlideOnGround;
    public Quantum.QBoolean           SlideOnWalls;
    public SlideDirection_Prototype   CeilingSlideDirection;
    public SlideDirection_Prototype   WallSlideDirection;

    /// <summary>
    /// Builds the component from default, runs Materialize on it, then stores it with Frame.Set;
    /// the method returns true only when Set reports ComponentAdded, and any other SetResult yields
    /// false. The cast to Frame requires f to actually be a Frame, otherwise it throws
    /// InvalidCastException.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PhysicsBody component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Assigns fields in alphabetical name order rather than declaration order; each assignment
    /// writes a distinct field and reads only this prototype, so reordering them changes nothing.
    /// Plain values are copied, enums are cast, map ids are resolved and the two nested prototypes
    /// write into result by reference.
    /// </summary>
    public void Materialize(Frame frame, ref PhysicsBody result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.BounceEnabled = this.BounceEnabled;
      result.BounceNormal = this.BounceNormal;
      result.CanEnterGroundedState = this.CanEnterGroundedState;
      result.CanFallThrough = this.CanFallThrough;
      result.CanLeaveEdges = this.CanLeaveEdges;
      result.CapKnockbackVelocity = this.CapKnockbackVelocity;
      // FindMapEntity writes the resolved reference straight into result.CeilingEntity through its
      // out parameter, using the mapping held by the context.
      PrototypeValidator.FindMapEntity(this.CeilingEntity, in context, out result.CeilingEntity);
      result.CeilingLayerIndex = this.CeilingLayerIndex;
      result.CeilingNormal = this.CeilingNormal;
      // An enum cast converts by underlying number, so the prototype enum and SlideDirection must
      // keep matching values; C# does not check the value, so a number with no matching member
      // passes through unchanged.
      result.CeilingSlideDirection = (SlideDirection)this.CeilingSlideDirection;
      result.CorrectionEnabled = this.CorrectionEnabled;
      result.CurrentImpulseBehaviour = this.CurrentImpulseBehaviour;
      result.DefaultPhysicsData = this.DefaultPhysicsData;
      result.DetectBlastzones = this.DetectBlastzones;
      result.DetectTopBlastzone = this.DetectTopBlastzone;
      // The nested prototype fills result.ECB in place through the ref argument, so no
      // intermediate copy of the collision box struct is made.
      this.ECB.Materialize(frame, ref result.ECB, in context);
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.ExternalVelocity = this.ExternalVelocity;
      result.ForceSnapToGround = this.ForceSnapToGround;
      result.FramesInAir = this.FramesInAir;
      result.GlobalVelocity = this.GlobalVelocity;
      PrototypeValidator.FindMapEntity(this.GroundEntity, in context, out result.GroundEntity);
      result.GroundLayerIndex = this.GroundLayerIndex;
      result.GroundNormal = this.GroundNormal;
      result.Grounded = this.Grounded;
      result.IgnoreThinPlatformFrames = this.IgnoreThinPlatformFrames;
      result.IgnoreThinPlatforms = this.IgnoreThinPlatforms;
      result.ImpulseFrames = this.ImpulseFrames;
      result.ImpulseVelocity = this.ImpulseVelocity;
      result.InBlastzone = this.InBlastzone;
      // Cast by numeric value like the slide directions, so WallSnapDirection_Prototype and
      // WallSnapDirection must stay aligned member for member.
      result.InitialWallSnapDirection = (WallSnapDirection)this.InitialWallSnapDirection;
      result.InitialWallSnapPoint = this.InitialWallSnapPoint;
      result.KnockbackVelocity = this.KnockbackVelocity;
      PrototypeValidator.FindMapEntity(this.LeftWallEntity, in context, out result.LeftWallEntity);
      result.LeftWallLayerIndex = this.LeftWallLayerIndex;
      result.LeftWallNormal = this.LeftWallNormal;
      result.OnCeiling = this.OnCeiling;
      result.OnFloor = this.OnFloor;
      result.OnLeftWall = this.OnLeftWall;
      result.OnRightWall = this.OnRightWall;
      result.PreviousGroundNormal = this.PreviousGroundNormal;
      result.ReferenceLeftStick = this.ReferenceLeftStick;
      PrototypeValidator.FindMapEntity(this.RightWallEntity, in context, out result.RightWallEntity);
      result.RightWallLayerIndex = this.RightWallLayerIndex;
      result.RightWallNormal = this.RightWallNormal;
      // Same by-ref delegation as ECB, this time filling result.RuntimePhysics from its own nested
      // prototype.
      this.RuntimePhysics.Materialize(frame, ref result.RuntimePhysics, in context);
      result.SetGroundedOnlyWhenGoingDown = this.SetGroundedOnlyWhenGoingDown;
      result.SlideOnCeiling = this.SlideOnCeiling;
      result.SlideOnGround = this.SlideOnGround;
      result.SlideOnWalls = this.SlideOnWalls;
      result.SnapToWall = this.SnapToWall;
      result.TargetVelocity = this.TargetVelocity;
      result.Velocity = this.Velocity;
      result.WallSlideDirection = (SlideDirection)this.WallSlideDirection;
    }
    /// <summary>
    /// Double dispatch: casting the visitor to ComponentPrototypeVisitor selects the Visit overload
    /// for this exact prototype type. Passing a visitor of any other type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Pairs one resolved entity reference with a nested PhysicsModifierInfo prototype that carries
  /// four FP multipliers.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.PhysicsModifier))]
  [Serializable]
  public sealed class PhysicsModifier_Prototype : ComponentPrototype<Quantum.PhysicsModifier> {
    public Quantum.MapEntityId        Entity;
    public PhysicsModifierInfo_Prototype ModifierInfo;

    /// <summary>
    /// Same default-then-Set pattern as the PhysicsBody prototype: true only when Set reports
    /// ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PhysicsModifier component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref PhysicsModifier result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // Delegates to PhysicsModifierInfo_Prototype.Materialize, which writes the four multipliers
      // into result.ModifierInfo by ref.
      this.ModifierInfo.Materialize(frame, ref result.ModifierInfo, in context);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// A struct prototype without AddToEntity; its values reach the simulation through
  /// PhysicsModifier_Prototype.Materialize. The multipliers are copied as raw FP values with no
  /// clamping, so an unset field arrives as zero rather than one.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.PhysicsModifierInfo))]
  [Serializable]
  public sealed class PhysicsModifierInfo_Prototype : StructPrototype {
    public Photon.Deterministic.FP    GravityMultiplier;
    public Photon.Deterministic.FP    AccelerationMultiplier;
    public Photon.Deterministic.FP    DecelerationMultiplier;
    public Photon.Deterministic.FP    VelocityMultiplier;

    public void Materialize(Frame frame, ref PhysicsModifierInfo result, in PrototypeMaterializationContext context) {
      result.AccelerationMultiplier = this.AccelerationMultiplier;
      result.DecelerationMultiplier = this.DecelerationMultiplier;
      result.GravityMultiplier = this.GravityMultiplier;
      result.VelocityMultiplier = this.VelocityMultiplier;
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Seeds a game-mode manager with a starting state and countdown; CurrentState is a prototype
  /// enum cast by numeric value to PlatformFightState.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.PlatformFightGameModeManager))]
  [Serializable]
  public sealed class PlatformFightGameModeManager_Prototype : ComponentPrototype<Quantum.PlatformFightGameModeManager> {
    public PlatformFightState_Prototype CurrentState;
    public Photon.Deterministic.FP    CurrentCountdown;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PlatformFightGameModeManager component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref PlatformFightGameModeManager result, in PrototypeMaterializationContext context) {
      result.CurrentCountdown = this.CurrentCountdown;
      result.CurrentState = (PlatformFightState)this.CurrentState;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Copies PlayerRef, IsNPC and NPCID unchanged; none of them is a map id, so Materialize never
  /// consults the context.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.PlayerManager))]
  [Serializable]
  public sealed class PlayerManager_Prototype : ComponentPrototype<Quantum.PlayerManager> {
    public Quantum.PlayerRef          PlayerRef;
    public Quantum.QBoolean           IsNPC;
    public Int32                      NPCID;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PlayerManager component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref PlayerManager result, in PrototypeMaterializationContext context) {
      result.IsNPC = this.IsNPC;
      result.NPCID = this.NPCID;
      result.PlayerRef = this.PlayerRef;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Besides scalar counters and timers, holds two arrays that Materialize turns into
  /// frame-allocated QList pointers. The empty-array initializers give the Length checks in
  /// Materialize an array to read when nothing was authored.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.PlayerStats))]
  [Serializable]
  public sealed class PlayerStats_Prototype : ComponentPrototype<Quantum.PlayerStats> {
    [HideInInspector]
    [DynamicCollection]
    public HitEvent_Prototype[]       HitHistory = {};
    [DynamicCollection]
    public ExperienceEventData_Prototype[] ExperienceEventDataList = {};
    public Quantum.MapEntityId        Entity;
    [HideInInspector]
    public Quantum.QBoolean           IsNPC;
    [HideInInspector]
    public Int32                      RoundsWon;
    [HideInInspector]
    public Quantum.QBoolean           TriggeredBigAir;
    [HideInInspector]
    public Quantum.QBoolean           TriggeredFloorIsLava;
    [HideInInspector]
    public Photon.Deterministic.FP    BigAirFrames;
    [HideInInspector]
    public Int32                      RegisteredGrappleSwingsInAir;
    /// <summary>
    /// StillAliveTimer and StillAliveMargin are editable while StillAliveCurrentTimer and
    /// AliveTimer are hidden; all four are copied as authored, so a nonzero current timer starts
    /// partway through.
    /// </summary>
    public Photon.Deterministic.FP    StillAliveTimer;
    public Photon.Deterministic.FP    StillAliveMargin;
    [HideInInspector]
    public Photon.Deterministic.FP    StillAliveCurrentTimer;
    [HideInInspector]
    public Photon.Deterministic.FP    AliveTimer;
    [HideInInspector]
    public Photon.Deterministic.FP    SuperSpeedCooldownFrames;
    [HideInInspector]
    public Photon.Deterministic.FP    BigAirCooldownFrames;
    /// <summary>
    /// The per-item hit counters are plain Int32 values copied as authored, so a prototype can
    /// start a player with nonzero counts.
    /// </summary>
    [HideInInspector]
    public Int32                      RocketsHit;
    [HideInInspector]
    public Int32                      BombsHit;
    [HideInInspector]
    public Int32                      FreezeRaysHit;
    [HideInInspector]
    public Int32                      CratesHit;
    [HideInInspector]
    public Int32                      InvinciDrillsHit;
    [HideInInspector]
    public Int32                      FireBallsHit;
    [HideInInspector]
    public Int32                      ShockWavesHit;
    [HideInInspector]
    public Int32                      GoldenHooksHit;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PlayerStats component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Copies scalars directly and turns each non-empty array into a new list allocated on the
    /// frame; an empty array leaves its list field at default, so no frame memory is used for it.
    /// </summary>
    public void Materialize(Frame frame, ref PlayerStats result, in PrototypeMaterializationContext context) {
      result.AliveTimer = this.AliveTimer;
      result.BigAirCooldownFrames = this.BigAirCooldownFrames;
      result.BigAirFrames = this.BigAirFrames;
      result.BombsHit = this.BombsHit;
      result.CratesHit = this.CratesHit;
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // With zero entries the pointer stays default instead of pointing at an empty allocated
      // list, so readers must handle the default pointer as the no-list case.
      if (ExperienceEventDataList.Length == 0) {
        result.ExperienceEventDataList = default;
      } else {
        // Allocates a list with capacity equal to the array length and stores its pointer in
        // result before filling; list is the view used for Add. For three authored entries the
        // capacity is 3 and three Adds follow.
        var list = frame.AllocateList(out Quantum.Collections.QListPtr<ExperienceEventData> __ExperienceEventDataList, ExperienceEventDataList.Length); result.ExperienceEventDataList = __ExperienceEventDataList;
        for (Int32 i = 0; i < ExperienceEventDataList.Length; i++) {
          // Each element is materialized into a fresh default struct and then appended, so the
          // list keeps the authored array order, with index 0 first.
          ExperienceEventData item = default;
          ExperienceEventDataList[i].Materialize(frame, ref item, in context);
          list.Add(item);
        }
      }
      result.FireBallsHit = this.FireBallsHit;
      result.FreezeRaysHit = this.FreezeRaysHit;
      result.GoldenHooksHit = this.GoldenHooksHit;
      if (HitHistory.Length == 0) {
        result.HitHistory = default;
      } else {
        // Same pattern as the experience list: a list sized to HitHistory.Length is assigned to
        // result and then filled in array order.
        var list = frame.AllocateList(out Quantum.Collections.QListPtr<HitEvent> __HitHistory, HitHistory.Length); result.HitHistory = __HitHistory;
        for (Int32 i = 0; i < HitHistory.Length; i++) {
          HitEvent item = default;
          HitHistory[i].Materialize(frame, ref item, in context);
          list.Add(item);
        }
      }
      result.InvinciDrillsHit = this.InvinciDrillsHit;
      result.IsNPC = this.IsNPC;
      result.RegisteredGrappleSwingsInAir = this.RegisteredGrappleSwingsInAir;
      result.RocketsHit = this.RocketsHit;
      result.RoundsWon = this.RoundsWon;
      result.ShockWavesHit = this.ShockWavesHit;
      result.StillAliveCurrentTimer = this.StillAliveCurrentTimer;
      result.StillAliveMargin = this.StillAliveMargin;
      result.StillAliveTimer = this.StillAliveTimer;
      result.SuperSpeedCooldownFrames = this.SuperSpeedCooldownFrames;
      result.TriggeredBigAir = this.TriggeredBigAir;
      result.TriggeredFloorIsLava = this.TriggeredFloorIsLava;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Copies the countdown, the match timer and a RaceState cast by numeric value; nothing here
  /// advances either timer.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RaceGameModeManager))]
  [Serializable]
  public sealed class RaceGameModeManager_Prototype : ComponentPrototype<Quantum.RaceGameModeManager> {
    public RaceState_Prototype        CurrentState;
    public Photon.Deterministic.FP    CurrentCountdown;
    public Photon.Deterministic.FP    CurrentMatchTimer;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      RaceGameModeManager component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref RaceGameModeManager result, in PrototypeMaterializationContext context) {
      result.CurrentCountdown = this.CurrentCountdown;
      result.CurrentMatchTimer = this.CurrentMatchTimer;
      result.CurrentState = (RaceState)this.CurrentState;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Pure value copies: HighestLap is an Int32 and the other four fields are QBoolean flags, so
  /// none of them touches the context or frame memory.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RaceTutorialGameModeManager))]
  [Serializable]
  public sealed class RaceTutorialGameModeManager_Prototype : ComponentPrototype<Quantum.RaceTutorialGameModeManager> {
    public Quantum.QBoolean           IsInitialSection;
    public Quantum.QBoolean           IsSuddenDeathPromptVisible;
    public Quantum.QBoolean           DisplayedSuddenDeathPrompt;
    public Quantum.QBoolean           StartedFirstLap;
    public Int32                      HighestLap;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      RaceTutorialGameModeManager component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref RaceTutorialGameModeManager result, in PrototypeMaterializationContext context) {
      result.DisplayedSuddenDeathPrompt = this.DisplayedSuddenDeathPrompt;
      result.HighestLap = this.HighestLap;
      result.IsInitialSection = this.IsInitialSection;
      result.IsSuddenDeathPromptVisible = this.IsSuddenDeathPromptVisible;
      result.StartedFirstLap = this.StartedFirstLap;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Direction is cast by numeric value to RespawnDirection, and NextCheckPoint, hidden in the
  /// inspector, is resolved through the context like other map ids.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RespawnPoint))]
  [Serializable]
  public sealed class RespawnPoint_Prototype : ComponentPrototype<Quantum.RespawnPoint> {
    public Quantum.QBoolean           IsInitial;
    public RespawnDirection_Prototype Direction;
    [HideInInspector]
    public Quantum.MapEntityId        NextCheckPoint;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      RespawnPoint component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref RespawnPoint result, in PrototypeMaterializationContext context) {
      result.Direction = (RespawnDirection)this.Direction;
      result.IsInitial = this.IsInitial;
      PrototypeValidator.FindMapEntity(this.NextCheckPoint, in context, out result.NextCheckPoint);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Resolves two map ids, the rocket's own Entity and its Target, and copies ReCheckTargetFrames
  /// and InterpolationSpeed as raw FP values with no range checks.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.Rocket))]
  [Serializable]
  public sealed class Rocket_Prototype : ComponentPrototype<Quantum.Rocket> {
    public Quantum.MapEntityId        Entity;
    public Quantum.MapEntityId        Target;
    public Photon.Deterministic.FP    ReCheckTargetFrames;
    public Photon.Deterministic.FP    InterpolationSpeed;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Rocket component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Rocket result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.InterpolationSpeed = this.InterpolationSpeed;
      result.ReCheckTargetFrames = this.ReCheckTargetFrames;
      PrototypeValidator.FindMapEntity(this.Target, in context, out result.Target);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Resolves the Target map id through the context and copies ShootCooldownFrames as authored, so
  /// a nonzero value starts the launcher partway into a cooldown.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RocketLauncher))]
  [Serializable]
  public sealed class RocketLauncher_Prototype : ComponentPrototype<Quantum.RocketLauncher> {
    public Quantum.MapEntityId        Target;
    public Photon.Deterministic.FP    ShootCooldownFrames;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      RocketLauncher component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref RocketLauncher result, in PrototypeMaterializationContext context) {
      result.ShootCooldownFrames = this.ShootCooldownFrames;
      PrototypeValidator.FindMapEntity(this.Target, in context, out result.Target);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Holds a single map id for the parent room, which Materialize resolves into result.ParentRoom
  /// through the context.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RoomMember))]
  [Serializable]
  public sealed class RoomMember_Prototype : ComponentPrototype<Quantum.RoomMember> {
    public Quantum.MapEntityId        ParentRoom;

    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      RoomMember component = default;
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref RoomMember result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.ParentRoom, in context, out result.ParentRoom);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Struct prototype pairing an FP value with an ECBOffsetOperation. The operation is cast by
  /// numeric value, and because there is no AddToEntity it is filled only through a containing
  /// prototype's Materialize.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RuntimeECBOffset))]
  [Serializable]
  public sealed class RuntimeECBOffset_Prototype : StructPrototype {
    public Photon.Deterministic.FP    Value;
    public ECBOffsetOperation_Prototype Operation;

    public void Materialize(Frame frame, ref RuntimeECBOffset result, in PrototypeMaterializationContext context) {
      result.Operation = (ECBOffsetOperation)this.Operation;
      result.Value = this.Value;
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Struct prototype holding an Int32 ID, an FP multiplier and two flags. Materialize copies all
  /// four with no checks, so duplicate IDs or a zero multiplier pass through exactly as authored.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RuntimeGameSpeedModifier))]
  [Serializable]
  public sealed class RuntimeGameSpeedModifier_Prototype : StructPrototype {
    public Int32                      ID;
    public Photon.Deterministic.FP    Multiplier;
    public Quantum.QBoolean           AlterSimulation;
    public Quantum.QBoolean           AlterEngine;

    public void Materialize(Frame frame, ref RuntimeGameSpeedModifier result, in PrototypeMaterializationContext context) {
      result.AlterEngine = this.AlterEngine;
      result.AlterSimulation = this.AlterSimulation;
      result.ID = this.ID;
      result.Multiplier = this.Multiplier;
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Copies an ID and RequiredNotificationsToComplete without validation, so a zero or negative
  /// count is kept as authored.
  /// </summary>
  [PrototypeAttribute(typeof(Quantum.RuntimeMechanicTutorialGoal))]
  [Serializable]
  public sealed class RuntimeMechanicTutorialGoal_Prototype : StructPrototype {
    public Int32                      ID;
    public Int32                      RequiredNotificationsToComplete;

    public void Materialize(Frame frame, ref RuntimeMechanicTutorialGoal result, in PrototypeMaterializationContext context) {
      result.ID = this.ID;
      result.RequiredNotificationsToComplete = this.RequiredNotificationsToComplete;
    }
  }
}
