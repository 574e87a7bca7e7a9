/*
 * Builds a lookup from simulation types to an integer size. The table is filled once in the
 * constructor and then exposed read-only. The constructor first runs a fixed built-in list, which
 * includes callbacks that let the allocator, physics and collection helpers register their own
 * internal types through the same private Register method. It then runs a long generated list of
 * game and engine types. Register keeps the first size seen for a type and silently skips repeats,
 * so the order of the two passes decides which entry wins when a type appears in both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum {
  /// <summary>
  /// Each instance builds its own table with no static state, so two registries hold separate
  /// dictionaries filled by the same sequence of calls.
  /// </summary>
  public class TypeRegistry {
    /// <summary>
    /// Keyed by Type object; the int is whatever size the registering call passed in, with no check
    /// here against the type's actual layout.
    /// </summary>
    private readonly Dictionary<Type, int> _types = new Dictionary<Type, int>();

    /// <summary>
    /// Each read allocates a new ReadOnlyDictionary wrapper over _types rather than a copy, so
    /// callers cannot add or remove entries through it. Callers that read it repeatedly may want to
    /// keep one instance instead of re-reading the property.
    /// </summary>
    public ReadOnlyDictionary<Type, int> Types => new ReadOnlyDictionary<Type, int>(_types);

    public TypeRegistry() {
      // Built-ins must run first. Because Register ignores repeats, every type listed in both
      // passes keeps the built-in size. For example, Shape2D registered as 64 here and again as 64
      // in AddGenerated leaves a single entry of 64.
      AddBuiltIns();
      AddGenerated();
    }

    /// <summary>
    /// First registration wins. Checking ContainsKey before Add turns a duplicate into a silent
    /// no-op instead of the ArgumentException Dictionary.Add would throw, which is what lets the
    /// overlapping lists below coexist. A later call with a different size for the same type is
    /// discarded without notice. A null type throws ArgumentNullException from ContainsKey.
    /// </summary>
    void Register(Type type, int size) {
      if (_types.ContainsKey(type))
        return;
      
      _types.Add(type,size);
    }

    /// <summary>
    /// Fixed entries for core engine types, followed by callbacks. The method group Register is
    /// passed as a delegate so each subsystem can add its own types under the same first-wins rule
    /// without this class naming them.
    /// </summary>
    void AddBuiltIns() {
      // Listed again in AddGenerated with the same value; that second call returns early, so the
      // dictionary still holds one EntityRef entry.
      Register(typeof(EntityRef), 8);
      Register(typeof(ComponentReference), 16);
      Register(typeof(AssetRef), 8);
      Register(typeof(Shape2DType), 1);
      Register(typeof(Shape3DType), 1);
      // Shape2D and its nested shape types are separate keys; registering the outer type does not
      // cover the nested ones, so each needs its own call.
      Register(typeof(Shape2D), 64);
      Register(typeof(Shape2D.BoxShape), 24);
      Register(typeof(Shape2D.CircleShape), 8);
      Register(typeof(Shape2D.PolygonShape), 32);
      Register(typeof(Shape2D.EdgeShape), 8);
      Register(typeof(Shape2D.CompoundShape2D), 56);
      Register(typeof(Shape3D), 96);
      Register(typeof(Shape3D.BoxShape), 32);
      Register(typeof(Shape3D.SphereShape), 8);
      Register(typeof(Shape3D.MeshShape), 16);
      Register(typeof(Shape3D.TerrainShape), 16);
      Register(typeof(Shape3D.CompoundShape3D), 88);
      // These joint sizes match the ones repeated in AddGenerated (88 and 144), so skipping the
      // repeat loses nothing; if the two ever differed, only the values here would take effect.
      Register(typeof(Quantum.Physics2D.Joint), 88);
      Register(typeof(Quantum.Physics2D.JointType), 2);
      Register(typeof(Quantum.Physics2D.SpringJoint), 64);
      Register(typeof(Quantum.Physics2D.DistanceJoint), 56);
      Register(typeof(Quantum.Physics2D.HingeJoint), 80);
      Register(typeof(Quantum.Physics3D.Joint3D), 144);
      Register(typeof(Quantum.Physics3D.JointType3D), 2);
      Register(typeof(Quantum.Physics3D.SpringJoint3D), 80);
      Register(typeof(Quantum.Physics3D.DistanceJoint3D), 72);
      Register(typeof(Quantum.Physics3D.HingeJoint3D), 136);
      Register(typeof(QBoolean), 4);
      // Subsystem callbacks run after the fixed list. Any type they pass that was already listed
      // above keeps the size given above. Any type they share with AddGenerated keeps the size the
      // callback passed, since AddGenerated runs later.
      Quantum.Allocator.Heap.RegisterInternalTypes(Register);
      PhysicsCommon.RegisterInternalTypes(Register);
      Quantum.Physics2D.PhysicsEngine2D.RegisterInternalTypes(Register);
      Quantum.Physics3D.PhysicsEngine3D.RegisterInternalTypes(Register);
      // As the last built-in step, anything the collection helpers register takes precedence over
      // a matching entry in the generated list.
      QCollectionsUtils.RegisterTypes(Register);
    }

    /// <summary>
    /// Generated list covering game components, asset references and engine value types, mostly in
    /// alphabetical order. Several entries repeat built-ins (EntityRef, QBoolean, Shape2D, Shape3D
    /// and the 2D and 3D joints) and are skipped by Register; the rest become new keys.
    /// </summary>
    void AddGenerated() {
      // Sizes are taken as given; for example, AIVolume is stored with 152 and is reported as 152
      // through Types.
      Register(typeof(AIVolume), 152);
      Register(typeof(ActionData), 24);
      Register(typeof(AnimationEvent), 4);
      Register(typeof(AnimationSpeedElement), 16);
      Register(typeof(AssetGuid), 8);
      // Every AssetRef-prefixed type in this run is registered with 8, the same figure as the
      // built-in AssetRef.
      Register(typeof(AssetRefAnimationBakedJointsData), 8);
      Register(typeof(AssetRefAnimationClipData), 8);
      Register(typeof(AssetRefAnimationsPoolData), 8);
      Register(typeof(AssetRefApplyImpulse_Behaviour), 8);
      Register(typeof(AssetRefAttackDatasPool), 8);
      Register(typeof(AssetRefBaseGameMode), 8);
      Register(typeof(AssetRefCameraManagerData), 8);
      Register(typeof(AssetRefCharacterController2DConfig), 8);
      Register(typeof(AssetRefCharacterController3DConfig), 8);
      Register(typeof(AssetRefCombatData), 8);
      Register(typeof(AssetRefCombatSettingsData), 8);
      Register(typeof(AssetRefEntityPrototype), 8);
      Register(typeof(AssetRefEntityView), 8);
      Register(typeof(AssetRefGameEntityData), 8);
      Register(typeof(AssetRefGameSpeedModifiersData), 8);
      Register(typeof(AssetRefGameplayInputSettingsData), 8);
      Register(typeof(AssetRefGlobalCameraSettingsData), 8);
      Register(typeof(AssetRefGrabData), 8);
      Register(typeof(AssetRefInputCheck_Behaviour), 8);
      Register(typeof(AssetRefItemsData), 8);
      Register(typeof(AssetRefJumpSettingsData), 8);
      Register(typeof(AssetRefMap), 8);
      Register(typeof(AssetRefMovesetLimiterData), 8);
      Register(typeof(AssetRefNPCSettingsData), 8);
      Register(typeof(AssetRefNavMesh), 8);
      Register(typeof(AssetRefNavMeshAgentConfig), 8);
      Register(typeof(AssetRefPhysicsData), 8);
      Register(typeof(AssetRefPhysicsMaterial), 8);
      Register(typeof(AssetRefPickupItemUsageData), 8);
      Register(typeof(AssetRefPlayerSettings), 8);
      Register(typeof(AssetRefPolygonCollider), 8);
      Register(typeof(AssetRefRoomConfig), 8);
      Register(typeof(AssetRefSpeedRunnersSettingsData), 8);
      Register(typeof(AssetRefState), 8);
      Register(typeof(AssetRefStateBehaviour), 8);
      Register(typeof(AssetRefStateMachineData), 8);
      Register(typeof(AssetRefStatusEffectBase), 8);
      Register(typeof(AssetRefStatusEffectsData), 8);
      Register(typeof(AssetRefTerrainCollider), 8);
      Register(typeof(AssetRefTransformKeyFramesData), 8);
      Register(typeof(AttackVictimDirection), 4);
      Register(typeof(BaseGameModeManager), 4);
      // The BitSet sizes follow their suffix divided by 8, e.g. BitSet1024 gives 128 and
      // BitSet4096 gives 512. BitSet12 is the exception and is stored as 8.
      Register(typeof(BitSet1024), 128);
      Register(typeof(BitSet12), 8);
      Register(typeof(BitSet128), 16);
      Register(typeof(BitSet2048), 256);
      Register(typeof(BitSet256), 32);
      Register(typeof(BitSet4096), 512);
      Register(typeof(BitSet512), 64);
      Register(typeof(Blastzone), 40);
      Register(typeof(BlastzoneTrigger), 8);
      Register(typeof(BossFightGameModeManager), 40);
      Register(typeof(BossFightState), 4);
      Register(typeof(BreakableGlass), 80);
      Register(typeof(Button), 12);
      Register(typeof(ButtonTimersContainer), 80);
      Register(typeof(CameraManager), 88);
      Register(typeof(CameraTarget), 120);
      Register(typeof(CampaignBoss), 64);
      Register(typeof(CampaignRaceGameModeManager), 24);
      Register(typeof(CharacterActivationType), 4);
      Register(typeof(CharacterController2D), 40);
      Register(typeof(CharacterController3D), 48);
      Register(typeof(CharacterMatchState), 4);
      Register(typeof(Checkpoint), 24);
      Register(typeof(CheckpointManager), 40);
      Register(typeof(ChildEntity), 24);
      Register(typeof(CollectorCharacter), 16);
      Register(typeof(CollectorTreasure), 4);
      Register(typeof(CollectorsGameModeManager), 24);
      Register(typeof(CollectorsTreasureSpawnArea), 32);
      Register(typeof(ColorRGBA), 4);
      // Combat is one of the larger entries at 744; the value is stored as passed and is not
      // derived from its fields here.
      Register(typeof(Combat), 744);
      Register(typeof(CombatArmor), 24);
      Register(typeof(CombatBlock), 48);
      Register(typeof(CombatCharge), 24);
      Register(typeof(CombatDI), 40);
      Register(typeof(CombatDamage), 8);
      Register(typeof(CombatInteractionPolicy), 4);
      Register(typeof(CombatPoints), 4);
      Register(typeof(CombatStamina), 24);
      Register(typeof(CombatStocks), 4);
      Register(typeof(CombatTech), 32);
      Register(typeof(ComponentPrototypeRef), 16);
      Register(typeof(ContinuousRotation), 24);
      Register(typeof(CustomAnimator), 856);
      Register(typeof(CustomAnimatorPlayableClipInfo), 72);
      Register(typeof(CustomSubAnimatorPlayableClipInfo), 72);
      Register(typeof(DamageOverride), 24);
      Register(typeof(DestroyEntitiesManager), 4);
      Register(typeof(Difficulties), 4);
      // Repeat of a built-in joint entry. ContainsKey is already true at this point, so this line
      // and the other joint lines in this list change nothing.
      Register(typeof(Quantum.Physics2D.DistanceJoint), 56);
      Register(typeof(Quantum.Physics3D.DistanceJoint3D), 72);
      Register(typeof(DynamicStageElement), 32);
      Register(typeof(ECBOffsetOperation), 4);
      Register(typeof(EdgeGrab), 128);
      Register(typeof(EdgeGrabCondition), 4);
      Register(typeof(EdgeSide), 4);
      Register(typeof(EndlessGameModeManager), 32);
      Register(typeof(EnergyBar), 16);
      Register(typeof(EntityHitFilter), 68);
      Register(typeof(EntityModifier), 24);
      Register(typeof(EntityModifierInfo), 16);
      Register(typeof(EntityModifierTarget), 64);
      Register(typeof(EntityPrototypeRef), 16);
      // EntityRef was added with 8 in AddBuiltIns, so this call returns at the ContainsKey check
      // and the number of entries stays the same.
      Register(typeof(EntityRef), 8);
      Register(typeof(EntityReferencesHandler), 4);
      Register(typeof(EnvironmentCollisionBox), 216);
      Register(typeof(EscapeRoomGameModeManager), 120);
      Register(typeof(EscapeRoomGoalTrigger), 64);
      Register(typeof(ExperienceEventData), 68);
      // FP and the vector, matrix and bounds types that follow are not in the fixed built-in list,
      // so they enter the table here. The one exception is a type a subsystem callback already
      // registered, in which case the callback's size is kept.
      Register(typeof(FP), 8);
      Register(typeof(FPBounds2), 32);
      Register(typeof(FPBounds3), 48);
      Register(typeof(FPMatrix2x2), 32);
      Register(typeof(FPMatrix3x3), 72);
      Register(typeof(FPMatrix4x4), 128);
      Register(typeof(FPQuaternion), 32);
      Register(typeof(FPVector2), 16);
      Register(typeof(FPVector3), 24);
      Register(typeof(FrameByFrame), 16);
      Register(typeof(FrameMetaData), 40);
      Register(typeof(FrogmanBossTongue), 56);
      Register(typeof(GameEntity), 192);
      Register(typeof(GameEntityReference), 72);
      Register(typeof(GameEntityType), 4);
      Register(typeof(GameModeItemAutoTrigger), 72);
      Register(typeof(GameTimeManager), 16);
      Register(typeof(GameplayAnnouncerVOEvent), 4);
      Register(typeof(GameplayCharacterVOEvent), 4);
      Register(typeof(GoldenHook), 56);
      Register(typeof(Grab), 152);
      Register(typeof(GrabDirection), 4);
      Register(typeof(GrabMode), 4);
      Register(typeof(GrabState), 4);
      Register(typeof(GrabbedAction), 4);
      Register(typeof(HazardSpawnDirection), 4);
      Register(typeof(HazardsRaceGameModeManager), 56);
      Register(typeof(Quantum.Physics2D.HingeJoint), 80);
      Register(typeof(Quantum.Physics3D.HingeJoint3D), 136);
      // The 2D and 3D hit types appear only in this list among the fixed calls, so unless a
      // physics callback added them first, these sizes are the ones stored.
      Register(typeof(Quantum.Physics2D.Hit), 64);
      Register(typeof(Quantum.Physics3D.Hit3D), 80);
      Register(typeof(HitBox), 160);
      Register(typeof(HitBoxPriority), 4);
      Register(typeof(HitBoxSpecialBehaviour), 4);
      Register(typeof(HitBoxType), 4);
      Register(typeof(HitEvent), 16);
      Register(typeof(HitInfo), 216);
      Register(typeof(HitType), 4);
      Register(typeof(HurtBox), 208);
      Register(typeof(InitialWaitTimer), 16);
      Register(typeof(InitialWaitTimerState), 4);
      Register(typeof(Input), 8);
      // InputBuffer is the largest generated entry at 2072; like the others, it is accepted
      // without any range check on the size.
      Register(typeof(InputBuffer), 2072);
      Register(typeof(InputDirection), 4);
      Register(typeof(InputFlag), 4);
      Register(typeof(InputTimer), 8);
      Register(typeof(InputValue), 32);
      Register(typeof(ItemAutoTrigger), 88);
      Register(typeof(ItemBox), 64);
      Register(typeof(ItemButtonUseMode), 4);
      Register(typeof(ItemsSpawnFrecuency), 4);
      Register(typeof(Quantum.Physics2D.Joint), 88);
      Register(typeof(Quantum.Physics3D.Joint3D), 144);
      Register(typeof(Jump), 80);
      Register(typeof(JumpType), 4);
      Register(typeof(KinematicBody), 24);
      Register(typeof(Laser), 16);
      Register(typeof(LaserDirection), 4);
      Register(typeof(LayerMask), 4);
      Register(typeof(LayoutManager), 4);
      Register(typeof(LoopMode), 4);
      Register(typeof(MapEntityId), 4);
      Register(typeof(MapEntityLink), 4);
      Register(typeof(MatchTimer), 16);
      Register(typeof(MathOperationMethod), 4);
      Register(typeof(MechanicTutorialGameModeManager), 32);
      Register(typeof(MechanicTutorialGoalTrigger), 224);
      Register(typeof(Movable), 24);
      Register(typeof(MoveLimit), 20);
      Register(typeof(MovesetLimiter), 16);
      Register(typeof(MovesetLimiterResetContext), 4);
      Register(typeof(NavMeshAvoidanceAgent), 40);
      Register(typeof(NavMeshAvoidanceObstacle), 32);
      Register(typeof(NavMeshPathfinder), 96);
      Register(typeof(NavMeshRegionMask), 8);
      Register(typeof(NavMeshSteeringAgent), 40);
      Register(typeof(NonDeterministicAnimation), 132);
      Register(typeof(NullableFP), 16);
      Register(typeof(NullableFPVector2), 24);
      Register(typeof(NullableFPVector3), 32);
      Register(typeof(NullableNonNegativeFP), 8);
      Register(typeof(ObjectVisibilityData), 12);
      Register(typeof(ParentObject), 16);
      Register(typeof(PartnersManager), 24);
      Register(typeof(PersistentEntity), 4);
      Register(typeof(PhysicsBody), 880);
      Register(typeof(PhysicsBody2D), 120);
      Register(typeof(PhysicsBody3D), 184);
      Register(typeof(PhysicsCollider2D), 80);
      Register(typeof(PhysicsCollider3D), 112);
      Register(typeof(PhysicsEngineState), 16);
      Register(typeof(PhysicsModifier), 40);
      Register(typeof(PhysicsModifierInfo), 32);
      Register(typeof(PhysicsSceneSettings), 296);
      Register(typeof(PlatformFightGameModeManager), 16);
      Register(typeof(PlatformFightState), 4);
      Register(typeof(PlayerManager), 12);
      Register(typeof(PlayerRef), 4);
      Register(typeof(PlayerStats), 128);
      // Ptr and Quantum.Ptr are both registered with 4. When both names resolve to the same type,
      // the second call is skipped.
      Register(typeof(Ptr), 4);
      // Repeats the built-in QBoolean entry with the same 4 and is ignored.
      Register(typeof(QBoolean), 4);
      Register(typeof(QString128), 128);
      Register(typeof(QString256), 256);
      Register(typeof(QString64), 64);
      Register(typeof(QStringUtf8_64), 64);
      Register(typeof(Quantum.Ptr), 4);
      // Fully qualified so that the key is the RNGSession type from Photon.Deterministic.
      Register(typeof(Photon.Deterministic.RNGSession), 16);
      Register(typeof(RaceGameModeManager), 24);
      Register(typeof(RaceState), 4);
      Register(typeof(RaceTutorialGameModeManager), 20);
      Register(typeof(RespawnDirection), 4);
      Register(typeof(RespawnPoint), 16);
      Register(typeof(Rocket), 32);
      Register(typeof(RocketLauncher), 16);
      Register(typeof(RoomMember), 8);
      Register(typeof(RunningDirection), 4);
      Register(typeof(RuntimeECBOffset), 16);
      Register(typeof(RuntimeGameSpeedModifier), 24);
      Register(typeof(RuntimeMechanicTutorialGoal), 8);
      Register(typeof(RuntimePhysics), 240);
      Register(typeof(RuntimeStatusEffect), 40);
      Register(typeof(SFXToExecute), 264);
      Register(typeof(ScheduledBehaviour), 16);
      Register(typeof(SecretRoomTrigger), 4);
      // Shape2D and Shape3D repeat built-ins with identical sizes (64 and 96); only the first
      // registration is stored.
      Register(typeof(Shape2D), 64);
      Register(typeof(Shape3D), 96);
      Register(typeof(Shockwave), 48);
      Register(typeof(SimpleAABB), 32);
      Register(typeof(SimpleLineEndRotationMode), 4);
      Register(typeof(SimpleLineRenderer), 56);
      Register(typeof(SlideDirection), 4);
      Register(typeof(SlotAttachmentData), 12);
      Register(typeof(SpawnPoint), 152);
      Register(typeof(SpawnPointDirection), 4);
      Register(typeof(SpeedRunnersBlastzone), 32);
      Register(typeof(SpeedRunnersCharacter), 464);
      Register(typeof(SpeedRunnersItem), 16);
      Register(typeof(SpeedRunnersNPC), 144);
      Register(typeof(Spike), 4);
      Register(typeof(SpikeDirection), 4);
      // Spring joints repeat built-in entries with equal sizes, so these calls return early like
      // the other joint repeats.
      Register(typeof(Quantum.Physics2D.SpringJoint), 64);
      Register(typeof(Quantum.Physics3D.SpringJoint3D), 80);
      Register(typeof(StageBounds), 32);
      Register(typeof(StageEdge), 16);
      Register(typeof(StageEntity), 136);
      Register(typeof(StageExecutionMode), 4);
      Register(typeof(StageHazardSpawnArea), 40);
      Register(typeof(StageSFX), 16);
      Register(typeof(StageTimeline), 16);
      Register(typeof(StageType), 4);
      Register(typeof(StateGroupExecutionMode), 4);
      Register(typeof(StateMachine), 160);
      Register(typeof(Static), 4);
      Register(typeof(StaticRotation), 8);
      Register(typeof(StatusEffectAttribute), 24);
      Register(typeof(StatusEffectAttributeModifier), 16);
      Register(typeof(StatusEffectModifierOperation), 4);
      Register(typeof(StatusEffectsHolder), 16);
      Register(typeof(StatusEffectsModifiers), 104);
      Register(typeof(StellarCharacter), 160);
      Register(typeof(StellarNPC), 16);
      Register(typeof(SuperBoostDirection), 4);
      Register(typeof(SuperBoostVolume), 16);
      Register(typeof(SurfaceType), 4);
      Register(typeof(TargetSlot), 4);
      Register(typeof(TargetStatePerEntity), 68);
      Register(typeof(Teams), 4);
      Register(typeof(TintCategories), 4);
      Register(typeof(TournamentGameModeManager), 24);
      Register(typeof(TrainingGameModeManager), 16);
      Register(typeof(Transform2D), 24);
      Register(typeof(Transform2DVertical), 16);
      Register(typeof(Transform3D), 56);
      Register(typeof(TransformKeyFrame), 24);
      Register(typeof(TrapDoor), 104);
      Register(typeof(TrapDoorSwitch), 104);
      Register(typeof(TrapDoorSwitchActivationMode), 4);
      Register(typeof(Trigger), 32);
      Register(typeof(TriggerPolygonShape), 24);
      Register(typeof(TriggerSphereShape), 24);
      Register(typeof(VelocityModifier), 64);
      Register(typeof(VelocityModifierCondition), 4);
      Register(typeof(VelocityOperation), 4);
      Register(typeof(VelocityType), 4);
      Register(typeof(View), 8);
      Register(typeof(VisibilitySource), 48);
      Register(typeof(VisibilityTarget), 80);
      Register(typeof(VisualShake), 32);
      Register(typeof(VolumeDirection), 4);
      Register(typeof(VolumeMode), 4);
      Register(typeof(VolumeType), 4);
      Register(typeof(WallSnapDirection), 4);
      // Last generated entry. Once this returns, the constructor ends, and the table holds each
      // distinct type from both passes and the callbacks, each with the first size it was given.
      Register(typeof(_globals_), 656);
    }
  }
}
