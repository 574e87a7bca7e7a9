/*
 * Splits a mixed list of component prototypes into one typed list per component type, and merges
 * those lists back into a single list. Store walks its input and gives each prototype a
 * StoreVisitor, whose Visit overload for that prototype's type appends it to the matching field
 * and creates the list on first use. Collect does the reverse: it appends the items of every
 * non-null field to a caller's list, first a fixed group of eighteen types and then the rest
 * through CollectGen. The output is therefore grouped by type, not kept in input order. The
 * container, its visitor and the two private helpers share only the public list fields, and
 * neither direction clears what is already there.
 */
namespace Quantum.Prototypes {
  using System;
  using System.Collections.Generic;
  using Inspector;

  /// <summary>
  /// A newly constructed container has every field null. Store creates lists on demand and Collect
  /// skips null ones, so a null field and an empty field behave the same in both directions.
  /// </summary>
  [Serializable]
  public class FlatEntityPrototypeContainer {

    /// <summary>
    /// Every field follows this pattern: a List of one prototype type, tagged ArrayLength(0,1).
    /// Nothing in this class reads that attribute. Store appends without checking the count, so
    /// storing two AIVolume_Prototype values leaves a list of length 2.
    /// </summary>
    [ArrayLength(0,1)]
    public List<AIVolume_Prototype> AIVolume;

    [ArrayLength(0,1)]
    public List<BaseGameModeManager_Prototype> BaseGameModeManager;

    [ArrayLength(0,1)]
    public List<Blastzone_Prototype> Blastzone;

    [ArrayLength(0,1)]
    public List<BlastzoneTrigger_Prototype> BlastzoneTrigger;

    [ArrayLength(0,1)]
    public List<BossFightGameModeManager_Prototype> BossFightGameModeManager;

    [ArrayLength(0,1)]
    public List<BreakableGlass_Prototype> BreakableGlass;

    [ArrayLength(0,1)]
    public List<CameraManager_Prototype> CameraManager;

    [ArrayLength(0,1)]
    public List<CameraTarget_Prototype> CameraTarget;

    [ArrayLength(0,1)]
    public List<CampaignBoss_Prototype> CampaignBoss;

    [ArrayLength(0,1)]
    public List<CampaignRaceGameModeManager_Prototype> CampaignRaceGameModeManager;

    [ArrayLength(0,1)]
    public List<Checkpoint_Prototype> Checkpoint;

    [ArrayLength(0,1)]
    public List<CheckpointManager_Prototype> CheckpointManager;

    [ArrayLength(0,1)]
    public List<CollectorCharacter_Prototype> CollectorCharacter;

    [ArrayLength(0,1)]
    public List<CollectorTreasure_Prototype> CollectorTreasure;

    [ArrayLength(0,1)]
    public List<CollectorsGameModeManager_Prototype> CollectorsGameModeManager;

    [ArrayLength(0,1)]
    public List<CollectorsTreasureSpawnArea_Prototype> CollectorsTreasureSpawnArea;

    [ArrayLength(0,1)]
    public List<Combat_Prototype> Combat;

    [ArrayLength(0,1)]
    public List<CombatArmor_Prototype> CombatArmor;

    [ArrayLength(0,1)]
    public List<CombatBlock_Prototype> CombatBlock;

    [ArrayLength(0,1)]
    public List<CombatCharge_Prototype> CombatCharge;

    [ArrayLength(0,1)]
    public List<CombatDI_Prototype> CombatDI;

    [ArrayLength(0,1)]
    public List<CombatDamage_Prototype> CombatDamage;

    [ArrayLength(0,1)]
    public List<CombatPoints_Prototype> CombatPoints;

    [ArrayLength(0,1)]
    public List<CombatStamina_Prototype> CombatStamina;

    [ArrayLength(0,1)]
    public List<CombatStocks_Prototype> CombatStocks;

    [ArrayLength(0,1)]
    public List<CombatTech_Prototype> CombatTech;

    [ArrayLength(0,1)]
    public List<ContinuousRotation_Prototype> ContinuousRotation;

    [ArrayLength(0,1)]
    public List<CustomAnimator_Prototype> CustomAnimator;

    [ArrayLength(0,1)]
    public List<DestroyEntitiesManager_Prototype> DestroyEntitiesManager;

    [ArrayLength(0,1)]
    public List<DynamicStageElement_Prototype> DynamicStageElement;

    [ArrayLength(0,1)]
    public List<EdgeGrab_Prototype> EdgeGrab;

    [ArrayLength(0,1)]
    public List<EndlessGameModeManager_Prototype> EndlessGameModeManager;

    [ArrayLength(0,1)]
    public List<EnergyBar_Prototype> EnergyBar;

    [ArrayLength(0,1)]
    public List<EntityModifier_Prototype> EntityModifier;

    [ArrayLength(0,1)]
    public List<EntityModifierTarget_Prototype> EntityModifierTarget;

    [ArrayLength(0,1)]
    public List<EntityReferencesHandler_Prototype> EntityReferencesHandler;

    [ArrayLength(0,1)]
    public List<EscapeRoomGameModeManager_Prototype> EscapeRoomGameModeManager;

    [ArrayLength(0,1)]
    public List<EscapeRoomGoalTrigger_Prototype> EscapeRoomGoalTrigger;

    [ArrayLength(0,1)]
    public List<FrameByFrame_Prototype> FrameByFrame;

    [ArrayLength(0,1)]
    public List<FrogmanBossTongue_Prototype> FrogmanBossTongue;

    [ArrayLength(0,1)]
    public List<GameEntity_Prototype> GameEntity;

    [ArrayLength(0,1)]
    public List<GameModeItemAutoTrigger_Prototype> GameModeItemAutoTrigger;

    [ArrayLength(0,1)]
    public List<GameTimeManager_Prototype> GameTimeManager;

    [ArrayLength(0,1)]
    public List<GoldenHook_Prototype> GoldenHook;

    [ArrayLength(0,1)]
    public List<Grab_Prototype> Grab;

    [ArrayLength(0,1)]
    public List<HazardsRaceGameModeManager_Prototype> HazardsRaceGameModeManager;

    [ArrayLength(0,1)]
    public List<InitialWaitTimer_Prototype> InitialWaitTimer;

    [ArrayLength(0,1)]
    public List<InputBuffer_Prototype> InputBuffer;

    [ArrayLength(0,1)]
    public List<ItemAutoTrigger_Prototype> ItemAutoTrigger;

    [ArrayLength(0,1)]
    public List<ItemBox_Prototype> ItemBox;

    [ArrayLength(0,1)]
    public List<Jump_Prototype> Jump;

    [ArrayLength(0,1)]
    public List<KinematicBody_Prototype> KinematicBody;

    [ArrayLength(0,1)]
    public List<Laser_Prototype> Laser;

    [ArrayLength(0,1)]
    public List<LayoutManager_Prototype> LayoutManager;

    [ArrayLength(0,1)]
    public List<MatchTimer_Prototype> MatchTimer;

    [ArrayLength(0,1)]
    public List<MechanicTutorialGameModeManager_Prototype> MechanicTutorialGameModeManager;

    [ArrayLength(0,1)]
    public List<MechanicTutorialGoalTrigger_Prototype> MechanicTutorialGoalTrigger;

    [ArrayLength(0,1)]
    public List<Movable_Prototype> Movable;

    [ArrayLength(0,1)]
    public List<MovesetLimiter_Prototype> MovesetLimiter;

    [ArrayLength(0,1)]
    public List<NonDeterministicAnimation_Prototype> NonDeterministicAnimation;

    [ArrayLength(0,1)]
    public List<ParentObject_Prototype> ParentObject;

    [ArrayLength(0,1)]
    public List<PartnersManager_Prototype> PartnersManager;

    [ArrayLength(0,1)]
    public List<PersistentEntity_Prototype> PersistentEntity;

    /// <summary>
    /// PhysicsBody_Prototype has its own list, separate from PhysicsBody2D_Prototype and
    /// PhysicsBody3D_Prototype further down. It belongs to the block handled by CollectGen, so it
    /// is collected after the 2D and 3D bodies.
    /// </summary>
    [ArrayLength(0,1)]
    public List<PhysicsBody_Prototype> PhysicsBody;

    [ArrayLength(0,1)]
    public List<PhysicsModifier_Prototype> PhysicsModifier;

    [ArrayLength(0,1)]
    public List<PlatformFightGameModeManager_Prototype> PlatformFightGameModeManager;

    [ArrayLength(0,1)]
    public List<PlayerManager_Prototype> PlayerManager;

    [ArrayLength(0,1)]
    public List<PlayerStats_Prototype> PlayerStats;

    [ArrayLength(0,1)]
    public List<RaceGameModeManager_Prototype> RaceGameModeManager;

    [ArrayLength(0,1)]
    public List<RaceTutorialGameModeManager_Prototype> RaceTutorialGameModeManager;

    [ArrayLength(0,1)]
    public List<RespawnPoint_Prototype> RespawnPoint;

    [ArrayLength(0,1)]
    public List<Rocket_Prototype> Rocket;

    [ArrayLength(0,1)]
    public List<RocketLauncher_Prototype> RocketLauncher;

    [ArrayLength(0,1)]
    public List<RoomMember_Prototype> RoomMember;

    [ArrayLength(0,1)]
    public List<SecretRoomTrigger_Prototype> SecretRoomTrigger;

    [ArrayLength(0,1)]
    public List<Shockwave_Prototype> Shockwave;

    [ArrayLength(0,1)]
    public List<SimpleLineRenderer_Prototype> SimpleLineRenderer;

    [ArrayLength(0,1)]
    public List<SpawnPoint_Prototype> SpawnPoint;

    [ArrayLength(0,1)]
    public List<SpeedRunnersBlastzone_Prototype> SpeedRunnersBlastzone;

    [ArrayLength(0,1)]
    public List<SpeedRunnersCharacter_Prototype> SpeedRunnersCharacter;

    [ArrayLength(0,1)]
    public List<SpeedRunnersItem_Prototype> SpeedRunnersItem;

    [ArrayLength(0,1)]
    public List<SpeedRunnersNPC_Prototype> SpeedRunnersNPC;

    [ArrayLength(0,1)]
    public List<Spike_Prototype> Spike;

    [ArrayLength(0,1)]
    public List<StageBounds_Prototype> StageBounds;

    [ArrayLength(0,1)]
    public List<StageEdge_Prototype> StageEdge;

    [ArrayLength(0,1)]
    public List<StageHazardSpawnArea_Prototype> StageHazardSpawnArea;

    [ArrayLength(0,1)]
    public List<StageSFX_Prototype> StageSFX;

    [ArrayLength(0,1)]
    public List<StageTimeline_Prototype> StageTimeline;

    [ArrayLength(0,1)]
    public List<StateMachine_Prototype> StateMachine;

    [ArrayLength(0,1)]
    public List<Static_Prototype> Static;

    [ArrayLength(0,1)]
    public List<StaticRotation_Prototype> StaticRotation;

    [ArrayLength(0,1)]
    public List<StatusEffectsHolder_Prototype> StatusEffectsHolder;

    [ArrayLength(0,1)]
    public List<StatusEffectsModifiers_Prototype> StatusEffectsModifiers;

    [ArrayLength(0,1)]
    public List<StellarCharacter_Prototype> StellarCharacter;

    [ArrayLength(0,1)]
    public List<StellarNPC_Prototype> StellarNPC;

    [ArrayLength(0,1)]
    public List<SuperBoostVolume_Prototype> SuperBoostVolume;

    [ArrayLength(0,1)]
    public List<Teams_Prototype> Teams;

    [ArrayLength(0,1)]
    public List<TournamentGameModeManager_Prototype> TournamentGameModeManager;

    [ArrayLength(0,1)]
    public List<TrainingGameModeManager_Prototype> TrainingGameModeManager;

    [ArrayLength(0,1)]
    public List<TrapDoor_Prototype> TrapDoor;

    [ArrayLength(0,1)]
    public List<TrapDoorSwitch_Prototype> TrapDoorSwitch;

    [ArrayLength(0,1)]
    public List<Trigger_Prototype> Trigger;

    [ArrayLength(0,1)]
    public List<TriggerPolygonShape_Prototype> TriggerPolygonShape;

    [ArrayLength(0,1)]
    public List<TriggerSphereShape_Prototype> TriggerSphereShape;

    [ArrayLength(0,1)]
    public List<VelocityModifier_Prototype> VelocityModifier;

    [ArrayLength(0,1)]
    public List<VisibilitySource_Prototype> VisibilitySource;

    [ArrayLength(0,1)]
    public List<VisibilityTarget_Prototype> VisibilityTarget;

    /// <summary>
    /// Last field collected by CollectGen. The fields from AIVolume down to here appear in
    /// CollectGen in this same order, so a field added to this block needs a matching Collect call
    /// there to keep output order in line with declaration order.
    /// </summary>
    [ArrayLength(0,1)]
    public List<VisualShake_Prototype> VisualShake;

    /// <summary>
    /// The fields from here to PhysicsJoints3D form the group that the public Collect appends
    /// first, before anything from the block above. They are stored the same way as every other
    /// field; only their place in the collected output differs.
    /// </summary>
    [ArrayLength(0,1)]
    public List<CharacterController2D_Prototype> CharacterController2D;

    [ArrayLength(0,1)]
    public List<CharacterController3D_Prototype> CharacterController3D;

    [ArrayLength(0,1)]
    public List<NavMeshAvoidanceAgent_Prototype> NavMeshAvoidanceAgent;

    [ArrayLength(0,1)]
    public List<NavMeshAvoidanceObstacle_Prototype> NavMeshAvoidanceObstacle;

    [ArrayLength(0,1)]
    public List<NavMeshPathfinder_Prototype> NavMeshPathfinder;

    [ArrayLength(0,1)]
    public List<NavMeshSteeringAgent_Prototype> NavMeshSteeringAgent;

    [ArrayLength(0,1)]
    public List<PhysicsBody2D_Prototype> PhysicsBody2D;

    [ArrayLength(0,1)]
    public List<PhysicsBody3D_Prototype> PhysicsBody3D;

    [ArrayLength(0,1)]
    public List<PhysicsCollider2D_Prototype> PhysicsCollider2D;

    [ArrayLength(0,1)]
    public List<PhysicsCollider3D_Prototype> PhysicsCollider3D;

    [ArrayLength(0,1)]
    public List<PhysicsCallbacks2D_Prototype> PhysicsCallbacks2D;

    [ArrayLength(0,1)]
    public List<PhysicsCallbacks3D_Prototype> PhysicsCallbacks3D;

    /// <summary>
    /// Transform2D and Transform2DVertical are separate lists with separate Visit overloads. A
    /// stored prototype lands in whichever one matches the Visit overload its Dispatch calls.
    /// </summary>
    [ArrayLength(0,1)]
    public List<Transform2D_Prototype> Transform2D;

    [ArrayLength(0,1)]
    public List<Transform2DVertical_Prototype> Transform2DVertical;

    [ArrayLength(0,1)]
    public List<Transform3D_Prototype> Transform3D;

    [ArrayLength(0,1)]
    public List<View_Prototype> View;

    [ArrayLength(0,1)]
    public List<PhysicsJoints2D_Prototype> PhysicsJoints2D;

    [ArrayLength(0,1)]
    public List<PhysicsJoints3D_Prototype> PhysicsJoints3D;

    /// <summary>
    /// Routes each visited prototype into the field of Storage that matches its type. The visitor
    /// holds no list of its own: every Visit override is one call to the container's private
    /// Store&lt;T&gt; with a ref to the matching field. That call is allowed because a nested class
    /// can reach its outer class's private members through an instance.
    /// </summary>
    public class StoreVisitor : ComponentPrototypeVisitor {
      /// <summary>
      /// Must be set before any Visit runs, because every override reads it. If it is null, each
      /// Visit throws NullReferenceException. The public Store method sets it to the container it
      /// was called on.
      /// </summary>
      public FlatEntityPrototypeContainer Storage;

      /// <summary>
      /// Passing the field by ref lets Store&lt;T&gt; replace a null field with a new list in
      /// place. With a plain argument the new list would be dropped and the field would stay null.
      /// Example: on a fresh container, the first AIVolume_Prototype visited creates AIVolume with
      /// one item, and a second one grows it to two.
      /// </summary>
      public override void Visit(AIVolume_Prototype prototype) {
        Storage.Store(prototype, ref Storage.AIVolume);
      }

      public override void Visit(BaseGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.BaseGameModeManager);
      }

      public override void Visit(Blastzone_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Blastzone);
      }

      public override void Visit(BlastzoneTrigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.BlastzoneTrigger);
      }

      public override void Visit(BossFightGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.BossFightGameModeManager);
      }

      public override void Visit(BreakableGlass_Prototype prototype) {
        Storage.Store(prototype, ref Storage.BreakableGlass);
      }

      public override void Visit(CameraManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CameraManager);
      }

      public override void Visit(CameraTarget_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CameraTarget);
      }

      public override void Visit(CampaignBoss_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CampaignBoss);
      }

      public override void Visit(CampaignRaceGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CampaignRaceGameModeManager);
      }

      public override void Visit(Checkpoint_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Checkpoint);
      }

      public override void Visit(CheckpointManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CheckpointManager);
      }

      public override void Visit(CollectorCharacter_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CollectorCharacter);
      }

      public override void Visit(CollectorTreasure_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CollectorTreasure);
      }

      public override void Visit(CollectorsGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CollectorsGameModeManager);
      }

      public override void Visit(CollectorsTreasureSpawnArea_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CollectorsTreasureSpawnArea);
      }

      public override void Visit(Combat_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Combat);
      }

      public override void Visit(CombatArmor_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatArmor);
      }

      public override void Visit(CombatBlock_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatBlock);
      }

      public override void Visit(CombatCharge_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatCharge);
      }

      public override void Visit(CombatDI_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatDI);
      }

      public override void Visit(CombatDamage_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatDamage);
      }

      public override void Visit(CombatPoints_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatPoints);
      }

      public override void Visit(CombatStamina_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatStamina);
      }

      public override void Visit(CombatStocks_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatStocks);
      }

      public override void Visit(CombatTech_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CombatTech);
      }

      public override void Visit(ContinuousRotation_Prototype prototype) {
        Storage.Store(prototype, ref Storage.ContinuousRotation);
      }

      public override void Visit(CustomAnimator_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CustomAnimator);
      }

      public override void Visit(DestroyEntitiesManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.DestroyEntitiesManager);
      }

      public override void Visit(DynamicStageElement_Prototype prototype) {
        Storage.Store(prototype, ref Storage.DynamicStageElement);
      }

      public override void Visit(EdgeGrab_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EdgeGrab);
      }

      public override void Visit(EndlessGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EndlessGameModeManager);
      }

      public override void Visit(EnergyBar_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EnergyBar);
      }

      public override void Visit(EntityModifier_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EntityModifier);
      }

      public override void Visit(EntityModifierTarget_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EntityModifierTarget);
      }

      public override void Visit(EntityReferencesHandler_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EntityReferencesHandler);
      }

      public override void Visit(EscapeRoomGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EscapeRoomGameModeManager);
      }

      public override void Visit(EscapeRoomGoalTrigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.EscapeRoomGoalTrigger);
      }

      public override void Visit(FrameByFrame_Prototype prototype) {
        Storage.Store(prototype, ref Storage.FrameByFrame);
      }

      public override void Visit(FrogmanBossTongue_Prototype prototype) {
        Storage.Store(prototype, ref Storage.FrogmanBossTongue);
      }

      public override void Visit(GameEntity_Prototype prototype) {
        Storage.Store(prototype, ref Storage.GameEntity);
      }

      public override void Visit(GameModeItemAutoTrigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.GameModeItemAutoTrigger);
      }

      public override void Visit(GameTimeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.GameTimeManager);
      }

      public override void Visit(GoldenHook_Prototype prototype) {
        Storage.Store(prototype, ref Storage.GoldenHook);
      }

      public override void Visit(Grab_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Grab);
      }

      public override void Visit(HazardsRaceGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.HazardsRaceGameModeManager);
      }

      public override void Visit(InitialWaitTimer_Prototype prototype) {
        Storage.Store(prototype, ref Storage.InitialWaitTimer);
      }

      public override void Visit(InputBuffer_Prototype prototype) {
        Storage.Store(prototype, ref Storage.InputBuffer);
      }

      public override void Visit(ItemAutoTrigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.ItemAutoTrigger);
      }

      public override void Visit(ItemBox_Prototype prototype) {
        Storage.Store(prototype, ref Storage.ItemBox);
      }

      public override void Visit(Jump_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Jump);
      }

      public override void Visit(KinematicBody_Prototype prototype) {
        Storage.Store(prototype, ref Storage.KinematicBody);
      }

      public override void Visit(Laser_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Laser);
      }

      public override void Visit(LayoutManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.LayoutManager);
      }

      public override void Visit(MatchTimer_Prototype prototype) {
        Storage.Store(prototype, ref Storage.MatchTimer);
      }

      public override void Visit(MechanicTutorialGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.MechanicTutorialGameModeManager);
      }

      public override void Visit(MechanicTutorialGoalTrigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.MechanicTutorialGoalTrigger);
      }

      public override void Visit(Movable_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Movable);
      }

      public override void Visit(MovesetLimiter_Prototype prototype) {
        Storage.Store(prototype, ref Storage.MovesetLimiter);
      }

      public override void Visit(NonDeterministicAnimation_Prototype prototype) {
        Storage.Store(prototype, ref Storage.NonDeterministicAnimation);
      }

      public override void Visit(ParentObject_Prototype prototype) {
        Storage.Store(prototype, ref Storage.ParentObject);
      }

      public override void Visit(PartnersManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PartnersManager);
      }

      public override void Visit(PersistentEntity_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PersistentEntity);
      }

      /// <summary>
      /// This overload takes only PhysicsBody_Prototype. The 2D and 3D body types have their own
      /// overloads near the end, each writing to its own field, so the three never share a list.
      /// </summary>
      public override void Visit(PhysicsBody_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsBody);
      }

      public override void Visit(PhysicsModifier_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsModifier);
      }

      public override void Visit(PlatformFightGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PlatformFightGameModeManager);
      }

      public override void Visit(PlayerManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PlayerManager);
      }

      public override void Visit(PlayerStats_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PlayerStats);
      }

      public override void Visit(RaceGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.RaceGameModeManager);
      }

      public override void Visit(RaceTutorialGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.RaceTutorialGameModeManager);
      }

      public override void Visit(RespawnPoint_Prototype prototype) {
        Storage.Store(prototype, ref Storage.RespawnPoint);
      }

      public override void Visit(Rocket_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Rocket);
      }

      public override void Visit(RocketLauncher_Prototype prototype) {
        Storage.Store(prototype, ref Storage.RocketLauncher);
      }

      public override void Visit(RoomMember_Prototype prototype) {
        Storage.Store(prototype, ref Storage.RoomMember);
      }

      public override void Visit(SecretRoomTrigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SecretRoomTrigger);
      }

      public override void Visit(Shockwave_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Shockwave);
      }

      public override void Visit(SimpleLineRenderer_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SimpleLineRenderer);
      }

      public override void Visit(SpawnPoint_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SpawnPoint);
      }

      public override void Visit(SpeedRunnersBlastzone_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SpeedRunnersBlastzone);
      }

      public override void Visit(SpeedRunnersCharacter_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SpeedRunnersCharacter);
      }

      public override void Visit(SpeedRunnersItem_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SpeedRunnersItem);
      }

      public override void Visit(SpeedRunnersNPC_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SpeedRunnersNPC);
      }

      public override void Visit(Spike_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Spike);
      }

      public override void Visit(StageBounds_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StageBounds);
      }

      public override void Visit(StageEdge_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StageEdge);
      }

      public override void Visit(StageHazardSpawnArea_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StageHazardSpawnArea);
      }

      public override void Visit(StageSFX_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StageSFX);
      }

      public override void Visit(StageTimeline_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StageTimeline);
      }

      public override void Visit(StateMachine_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StateMachine);
      }

      public override void Visit(Static_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Static);
      }

      public override void Visit(StaticRotation_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StaticRotation);
      }

      public override void Visit(StatusEffectsHolder_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StatusEffectsHolder);
      }

      public override void Visit(StatusEffectsModifiers_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StatusEffectsModifiers);
      }

      public override void Visit(StellarCharacter_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StellarCharacter);
      }

      public override void Visit(StellarNPC_Prototype prototype) {
        Storage.Store(prototype, ref Storage.StellarNPC);
      }

      public override void Visit(SuperBoostVolume_Prototype prototype) {
        Storage.Store(prototype, ref Storage.SuperBoostVolume);
      }

      public override void Visit(Teams_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Teams);
      }

      public override void Visit(TournamentGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.TournamentGameModeManager);
      }

      public override void Visit(TrainingGameModeManager_Prototype prototype) {
        Storage.Store(prototype, ref Storage.TrainingGameModeManager);
      }

      public override void Visit(TrapDoor_Prototype prototype) {
        Storage.Store(prototype, ref Storage.TrapDoor);
      }

      public override void Visit(TrapDoorSwitch_Prototype prototype) {
        Storage.Store(prototype, ref Storage.TrapDoorSwitch);
      }

      public override void Visit(Trigger_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Trigger);
      }

      public override void Visit(TriggerPolygonShape_Prototype prototype) {
        Storage.Store(prototype, ref Storage.TriggerPolygonShape);
      }

      public override void Visit(TriggerSphereShape_Prototype prototype) {
        Storage.Store(prototype, ref Storage.TriggerSphereShape);
      }

      public override void Visit(VelocityModifier_Prototype prototype) {
        Storage.Store(prototype, ref Storage.VelocityModifier);
      }

      public override void Visit(VisibilitySource_Prototype prototype) {
        Storage.Store(prototype, ref Storage.VisibilitySource);
      }

      public override void Visit(VisibilityTarget_Prototype prototype) {
        Storage.Store(prototype, ref Storage.VisibilityTarget);
      }

      public override void Visit(VisualShake_Prototype prototype) {
        Storage.Store(prototype, ref Storage.VisualShake);
      }

      /// <summary>
      /// The overloads from here to the end match the field group that Collect appends first.
      /// Storing works exactly as above, so a prototype visited here appears near the front of a
      /// later Collect output.
      /// </summary>
      public override void Visit(CharacterController2D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CharacterController2D);
      }

      public override void Visit(CharacterController3D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.CharacterController3D);
      }

      public override void Visit(NavMeshAvoidanceAgent_Prototype prototype) {
        Storage.Store(prototype, ref Storage.NavMeshAvoidanceAgent);
      }

      public override void Visit(NavMeshAvoidanceObstacle_Prototype prototype) {
        Storage.Store(prototype, ref Storage.NavMeshAvoidanceObstacle);
      }

      public override void Visit(NavMeshPathfinder_Prototype prototype) {
        Storage.Store(prototype, ref Storage.NavMeshPathfinder);
      }

      public override void Visit(NavMeshSteeringAgent_Prototype prototype) {
        Storage.Store(prototype, ref Storage.NavMeshSteeringAgent);
      }

      public override void Visit(PhysicsBody2D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsBody2D);
      }

      public override void Visit(PhysicsBody3D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsBody3D);
      }

      public override void Visit(PhysicsCollider2D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsCollider2D);
      }

      public override void Visit(PhysicsCollider3D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsCollider3D);
      }

      public override void Visit(PhysicsCallbacks2D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsCallbacks2D);
      }

      public override void Visit(PhysicsCallbacks3D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsCallbacks3D);
      }

      public override void Visit(Transform2D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Transform2D);
      }

      public override void Visit(Transform2DVertical_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Transform2DVertical);
      }

      public override void Visit(Transform3D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.Transform3D);
      }

      public override void Visit(View_Prototype prototype) {
        Storage.Store(prototype, ref Storage.View);
      }

      public override void Visit(PhysicsJoints2D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsJoints2D);
      }

      /// <summary>
      /// Each field has one matching Visit override in this class. A new prototype type needs a
      /// field, an override here and a Collect call. Without the override, nothing in this class
      /// puts that type into its field; without the Collect call, it is stored but never returned.
      /// </summary>
      public override void Visit(PhysicsJoints3D_Prototype prototype) {
        Storage.Store(prototype, ref Storage.PhysicsJoints3D);
      }
    }

    /// <summary>
    /// Appends the contents of every non-null field to target without clearing it, so calling it
    /// twice on the same target lists each prototype twice. Order is by type, not by the order
    /// given to Store: first the eighteen types listed here, then the rest through CollectGen.
    /// Within one type, items keep the order in which they were stored. Example: Store of
    /// [Transform2D a, GameEntity b, Transform2D c] followed by Collect into an empty list gives
    /// [a, c, b].
    /// </summary>
    public void Collect(List<ComponentPrototype> target) {
      // A null target throws only when the first non-empty field is reached. The helper returns
      // early for null sources and never touches destination for empty ones, so a container with
      // nothing stored accepts a null target silently.
      Collect(CharacterController2D, target);
      Collect(CharacterController3D, target);
      Collect(NavMeshAvoidanceAgent, target);
      Collect(NavMeshAvoidanceObstacle, target);
      Collect(NavMeshPathfinder, target);
      Collect(NavMeshSteeringAgent, target);
      Collect(PhysicsBody2D, target);
      Collect(PhysicsBody3D, target);
      Collect(PhysicsCollider2D, target);
      Collect(PhysicsCollider3D, target);
      Collect(PhysicsCallbacks2D, target);
      Collect(PhysicsCallbacks3D, target);
      Collect(Transform2D, target);
      Collect(Transform2DVertical, target);
      Collect(Transform3D, target);
      Collect(View, target);
      Collect(PhysicsJoints2D, target);
      Collect(PhysicsJoints3D, target);
      // Runs after the group above, so those types come first in target. Moving this call would
      // put the CollectGen types ahead of them in every output.
      CollectGen(target);
    }

    /// <summary>
    /// Adds each prototype to the list field for its type, appending to lists already present.
    /// Nothing is cleared, so storing the same input twice doubles every list. An empty input
    /// changes nothing and leaves null fields null.
    /// </summary>
    public void Store(IList<ComponentPrototype> prototypes) {
      // The visitor's only state is Storage, so a fresh one per call is enough. Setting Storage to
      // this instance is what lets its Visit overloads reach this container's fields rather than
      // another's.
      var visitor = new StoreVisitor { Storage = this };
      // Which field receives p is decided by p's Dispatch and the Visit overload it calls, not by
      // a type check here. Prototypes are handled in enumeration order, so a later prototype of a
      // given type follows the earlier ones in that type's list.
      foreach (var p in prototypes)
        p.Dispatch(visitor);
    }

    /// <summary>
    /// Second pass of Collect, covering every field not in the first group, in the order the fields
    /// are declared. It is private and called only from Collect, as that method's last step.
    /// </summary>
    private void CollectGen(List<ComponentPrototype> target) {
      // Each call appends one field's items in stored order and skips the field if it is null.
      // Nothing is filtered or deduplicated, so a prototype stored twice is collected twice.
      Collect(AIVolume, target);
      Collect(BaseGameModeManager, target);
      Collect(Blastzone, target);
      Collect(BlastzoneTrigger, target);
      Collect(BossFightGameModeManager, target);
      Collect(BreakableGlass, target);
      Collect(CameraManager, target);
      Collect(CameraTarget, target);
      Collect(CampaignBoss, target);
      Collect(CampaignRaceGameModeManager, target);
      Collect(Checkpoint, target);
      Collect(CheckpointManager, target);
      Collect(CollectorCharacter, target);
      Collect(CollectorTreasure, target);
      Collect(CollectorsGameModeManager, target);
      Collect(CollectorsTreasureSpawnArea, target);
      Collect(Combat, target);
      Collect(CombatArmor, target);
      Collect(CombatBlock, target);
      Collect(CombatCharge, target);
      Collect(CombatDI, target);
      Collect(CombatDamage, target);
      Collect(CombatPoints, target);
      Collect(CombatStamina, target);
      Collect(CombatStocks, target);
      Collect(CombatTech, target);
      Collect(ContinuousRotation, target);
      Collect(CustomAnimator, target);
      Collect(DestroyEntitiesManager, target);
      Collect(DynamicStageElement, target);
      Collect(EdgeGrab, target);
      Collect(EndlessGameModeManager, target);
      Collect(EnergyBar, target);
      Collect(EntityModifier, target);
      Collect(EntityModifierTarget, target);
      Collect(EntityReferencesHandler, target);
      Collect(EscapeRoomGameModeManager, target);
      Collect(EscapeRoomGoalTrigger, target);
      Collect(FrameByFrame, target);
      Collect(FrogmanBossTongue, target);
      Collect(GameEntity, target);
      Collect(GameModeItemAutoTrigger, target);
      Collect(GameTimeManager, target);
      Collect(GoldenHook, target);
      Collect(Grab, target);
      Collect(HazardsRaceGameModeManager, target);
      Collect(InitialWaitTimer, target);
      Collect(InputBuffer, target);
      Collect(ItemAutoTrigger, target);
      Collect(ItemBox, target);
      Collect(Jump, target);
      Collect(KinematicBody, target);
      Collect(Laser, target);
      Collect(LayoutManager, target);
      Collect(MatchTimer, target);
      Collect(MechanicTutorialGameModeManager, target);
      Collect(MechanicTutorialGoalTrigger, target);
      Collect(Movable, target);
      Collect(MovesetLimiter, target);
      Collect(NonDeterministicAnimation, target);
      Collect(ParentObject, target);
      Collect(PartnersManager, target);
      Collect(PersistentEntity, target);
      Collect(PhysicsBody, target);
      Collect(PhysicsModifier, target);
      Collect(PlatformFightGameModeManager, target);
      Collect(PlayerManager, target);
      Collect(PlayerStats, target);
      Collect(RaceGameModeManager, target);
      Collect(RaceTutorialGameModeManager, target);
      Collect(RespawnPoint, target);
      Collect(Rocket, target);
      Collect(RocketLauncher, target);
      Collect(RoomMember, target);
      Collect(SecretRoomTrigger, target);
      Collect(Shockwave, target);
      Collect(SimpleLineRenderer, target);
      Collect(SpawnPoint, target);
      Collect(SpeedRunnersBlastzone, target);
      Collect(SpeedRunnersCharacter, target);
      Collect(SpeedRunnersItem, target);
      Collect(SpeedRunnersNPC, target);
      Collect(Spike, target);
      Collect(StageBounds, target);
      Collect(StageEdge, target);
      Collect(StageHazardSpawnArea, target);
      Collect(StageSFX, target);
      Collect(StageTimeline, target);
      Collect(StateMachine, target);
      Collect(Static, target);
      Collect(StaticRotation, target);
      Collect(StatusEffectsHolder, target);
      Collect(StatusEffectsModifiers, target);
      Collect(StellarCharacter, target);
      Collect(StellarNPC, target);
      Collect(SuperBoostVolume, target);
      Collect(Teams, target);
      Collect(TournamentGameModeManager, target);
      Collect(TrainingGameModeManager, target);
      Collect(TrapDoor, target);
      Collect(TrapDoorSwitch, target);
      Collect(Trigger, target);
      Collect(TriggerPolygonShape, target);
      Collect(TriggerSphereShape, target);
      Collect(VelocityModifier, target);
      Collect(VisibilitySource, target);
      Collect(VisibilityTarget, target);
      // After this call, target holds every prototype stored in this container, grouped by type,
      // following whatever target already contained.
      Collect(VisualShake, target);
    }

    /// <summary>
    /// Copies elements one at a time, converting each from TPrototype to ComponentPrototype as it
    /// is added. The constraint makes that conversion valid, so one method serves every field type.
    /// </summary>
    private void Collect<TPrototype>(List<TPrototype> source, List<ComponentPrototype> destination) where TPrototype : ComponentPrototype {
      // A null field means nothing of that type was stored. Returning early lets Collect call this
      // helper for every field without checking each one first.
      if (source == null)
        return;
      // Items are added in source order. Because Store<T> only appends, the order in which
      // prototypes were stored is the order in which they come out.
      for (Int32 i = 0; i < source.Count; ++i)
        destination.Add(source[i]);
    }

    /// <summary>
    /// Appends value to the list held in the field passed by ref, creating that list on first use.
    /// T is inferred from both arguments and a ref argument must match List&lt;T&gt; exactly, so
    /// each visitor call compiles only when the field's element type equals the prototype's type. A
    /// null value is added as a null element; nothing here checks for it.
    /// </summary>
    private void Store<T>(T value, ref List<T> destination) {
      // Capacity 1 sizes the new list for the single item about to be added. A second Add for the
      // same type makes List<T> reallocate to a larger buffer.
      if (destination == null)
        destination = new List<T>(1);
      // Runs for both new and existing lists, so values of one type stay in the order they were
      // stored, and Collect later returns them in that order.
      destination.Add(value);
    }
  }
}
