/*
 * Supplies a visitor with one virtual Visit overload per component prototype type, and each
 * overload passes its argument on unchanged to VisitFallback from ComponentPrototypeVisitorBase. A
 * subclass overrides only the overloads for the prototypes it wants to treat specially. Every
 * overload it leaves alone keeps routing to VisitFallback, so the fallback is the default for all
 * remaining types. No state is kept here: any behaviour beyond this forwarding comes from the base
 * class or from subclasses.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using Quantum.Prototypes;
using System.Runtime.CompilerServices;

namespace Quantum {
  /// <summary>
  /// The class is not abstract and implements every overload, so it can be used as it stands, and
  /// then every Visit call ends in VisitFallback. An override in a subclass can call base.Visit to
  /// keep the fallback and add its own handling.
  /// </summary>
  public class ComponentPrototypeVisitor : Quantum.Prototypes.ComponentPrototypeVisitorBase {
    /// <summary>
    /// Overriding this overload changes handling only for AIVolume_Prototype arguments. Other
    /// volume types, such as SuperBoostVolume_Prototype, keep their own overloads and still reach
    /// VisitFallback.
    /// </summary>
    public virtual void Visit(AIVolume_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// Each game mode manager prototype has its own overload, here and further down. Overriding
    /// this one does not change what happens to boss fight, race, tournament or other manager
    /// prototypes: each keeps calling VisitFallback until its own overload is overridden.
    /// </summary>
    public virtual void Visit(BaseGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Blastzone_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(BlastzoneTrigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(BossFightGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(BreakableGlass_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CameraManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CameraTarget_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CampaignBoss_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CampaignRaceGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Checkpoint_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CheckpointManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// Collector character, treasure, manager and spawn-area prototypes are separate overloads. A
    /// subclass that handles the whole collectors mode must override each one it needs, or the rest
    /// fall through to VisitFallback.
    /// </summary>
    public virtual void Visit(CollectorCharacter_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CollectorTreasure_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CollectorsGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CollectorsTreasureSpawnArea_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// Combat_Prototype and the CombatArmor through CombatTech prototypes below are independent
    /// overloads. Handling the combat data of an entity fully means overriding every one of them
    /// that matters, because overriding this one leaves the others on the fallback path.
    /// </summary>
    public virtual void Visit(Combat_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatArmor_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatBlock_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatCharge_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatDI_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatDamage_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatPoints_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatStamina_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatStocks_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CombatTech_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(ContinuousRotation_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(CustomAnimator_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(DestroyEntitiesManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(DynamicStageElement_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// Every overload has the same body, so the order in which they appear has no effect on
    /// behaviour. A new prototype type added to this class needs only its own overload that calls
    /// VisitFallback, matching the others.
    /// </summary>
    public virtual void Visit(EdgeGrab_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EndlessGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EnergyBar_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EntityModifier_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EntityModifierTarget_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EntityReferencesHandler_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EscapeRoomGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(EscapeRoomGoalTrigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(FrameByFrame_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(FrogmanBossTongue_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(GameEntity_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(GameModeItemAutoTrigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(GameTimeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(GoldenHook_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Grab_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(HazardsRaceGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(InitialWaitTimer_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(InputBuffer_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(ItemAutoTrigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(ItemBox_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Jump_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// The physics-related overloads that follow, for kinematic, movable, static and physics
    /// bodies, stay separate. Code that treats them together must override each one and can share a
    /// helper, since this class offers no common overload for them.
    /// </summary>
    public virtual void Visit(KinematicBody_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Laser_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(LayoutManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(MatchTimer_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(MechanicTutorialGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(MechanicTutorialGoalTrigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Movable_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(MovesetLimiter_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(NonDeterministicAnimation_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(ParentObject_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PartnersManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PersistentEntity_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PhysicsBody_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PhysicsModifier_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PlatformFightGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PlayerManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(PlayerStats_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(RaceGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(RaceTutorialGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(RespawnPoint_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// Rocket_Prototype and RocketLauncher_Prototype are visited separately. Overriding only the
    /// launcher overload leaves rocket prototypes on VisitFallback.
    /// </summary>
    public virtual void Visit(Rocket_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(RocketLauncher_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(RoomMember_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SecretRoomTrigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Shockwave_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SimpleLineRenderer_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SpawnPoint_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// The four SpeedRunners prototypes that follow each forward on their own. A subclass can
    /// intercept one of them, such as the character, without changing the handling of the
    /// blastzone, item or NPC prototypes.
    /// </summary>
    public virtual void Visit(SpeedRunnersBlastzone_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SpeedRunnersCharacter_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SpeedRunnersItem_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SpeedRunnersNPC_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Spike_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StageBounds_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StageEdge_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StageHazardSpawnArea_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StageSFX_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StageTimeline_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StateMachine_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Static_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StaticRotation_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StatusEffectsHolder_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StatusEffectsModifiers_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// StellarCharacter_Prototype and StellarNPC_Prototype follow the same pattern. Overriding one
    /// has no effect on the other.
    /// </summary>
    public virtual void Visit(StellarCharacter_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(StellarNPC_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(SuperBoostVolume_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(Teams_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(TournamentGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(TrainingGameModeManager_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(TrapDoor_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(TrapDoorSwitch_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// Trigger_Prototype, TriggerPolygonShape_Prototype and TriggerSphereShape_Prototype are
    /// visited separately. Code that needs both the trigger and its shape must override the
    /// overload for the trigger and for each shape type it expects.
    /// </summary>
    public virtual void Visit(Trigger_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(TriggerPolygonShape_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(TriggerSphereShape_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(VelocityModifier_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(VisibilitySource_Prototype prototype) {
      VisitFallback(prototype);
    }
    public virtual void Visit(VisibilityTarget_Prototype prototype) {
      VisitFallback(prototype);
    }
    /// <summary>
    /// This is the last overload. It follows the same rule as the rest: unless a subclass overrides
    /// it, VisualShake_Prototype arguments reach VisitFallback unchanged.
    /// </summary>
    public virtual void Visit(VisualShake_Prototype prototype) {
      VisitFallback(prototype);
    }
  } 
}

#pragma warning restore 109
