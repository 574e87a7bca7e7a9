/*
 * Calls FramePrinter's generic EnsurePrimitiveNotStripped method once for each type in a fixed
 * list, so every listed type appears as a generic argument in compiled code. The single static
 * method takes no input, keeps no state and returns nothing, so its whole effect lies in those
 * calls. If a listed type is renamed or removed, its call must change with it, or the project
 * stops compiling. Adding a type to the list means adding one more call in its sorted place.
 */
using Photon.Deterministic;
using Pointer = Photon.Deterministic.Pointer;

namespace Quantum {
  /// <summary>
  /// Has no fields or instance members and is never constructed here; callers reach its behaviour
  /// only through the static method below.
  /// </summary>
  public class FramePrinterGen {
    /// <summary>
    /// No value is passed to any call, only a type argument, so what each call does depends wholly
    /// on T; calling this method again repeats the same calls in the same order.
    /// </summary>
    public static void EnsureNotStripped() {
      // Entries are sorted by ordinal type name, which makes a duplicate easy to spot; a duplicate
      // line would only repeat an identical call.
      FramePrinter.EnsurePrimitiveNotStripped<AnimationEvent>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefAnimationBakedJointsData>();
      // The AssetRef-prefixed entries run from here through AssetRefTransformKeyFramesData. Each
      // one is a distinct type, so each needs its own call; a generic call made for one type
      // argument does not cover another.
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefAnimationClipData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefAnimationsPoolData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefApplyImpulse_Behaviour>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefAttackDatasPool>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefBaseGameMode>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefCameraManagerData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefCombatData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefCombatSettingsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefGameEntityData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefGameSpeedModifiersData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefGameplayInputSettingsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefGlobalCameraSettingsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefGrabData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefInputCheck_Behaviour>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefItemsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefJumpSettingsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefMovesetLimiterData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefNPCSettingsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefPhysicsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefPickupItemUsageData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefPlayerSettings>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefRoomConfig>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefSpeedRunnersSettingsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefState>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefStateBehaviour>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefStateMachineData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefStatusEffectBase>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefStatusEffectsData>();
      FramePrinter.EnsurePrimitiveNotStripped<AssetRefTransformKeyFramesData>();
      // From here the list moves on to types without the AssetRef prefix. They use the same call
      // pattern, and no entry is handled differently from the asset references above.
      FramePrinter.EnsurePrimitiveNotStripped<AttackVictimDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<BossFightState>();
      FramePrinter.EnsurePrimitiveNotStripped<CharacterActivationType>();
      FramePrinter.EnsurePrimitiveNotStripped<CharacterMatchState>();
      FramePrinter.EnsurePrimitiveNotStripped<CombatInteractionPolicy>();
      FramePrinter.EnsurePrimitiveNotStripped<Difficulties>();
      FramePrinter.EnsurePrimitiveNotStripped<ECBOffsetOperation>();
      FramePrinter.EnsurePrimitiveNotStripped<EdgeGrabCondition>();
      FramePrinter.EnsurePrimitiveNotStripped<EdgeSide>();
      FramePrinter.EnsurePrimitiveNotStripped<GameEntityType>();
      FramePrinter.EnsurePrimitiveNotStripped<GameplayAnnouncerVOEvent>();
      FramePrinter.EnsurePrimitiveNotStripped<GameplayCharacterVOEvent>();
      FramePrinter.EnsurePrimitiveNotStripped<GrabDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<GrabMode>();
      FramePrinter.EnsurePrimitiveNotStripped<GrabState>();
      FramePrinter.EnsurePrimitiveNotStripped<GrabbedAction>();
      FramePrinter.EnsurePrimitiveNotStripped<HazardSpawnDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<HitBoxPriority>();
      FramePrinter.EnsurePrimitiveNotStripped<HitBoxSpecialBehaviour>();
      FramePrinter.EnsurePrimitiveNotStripped<HitBoxType>();
      FramePrinter.EnsurePrimitiveNotStripped<HitType>();
      FramePrinter.EnsurePrimitiveNotStripped<InitialWaitTimerState>();
      FramePrinter.EnsurePrimitiveNotStripped<InputDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<InputFlag>();
      FramePrinter.EnsurePrimitiveNotStripped<ItemButtonUseMode>();
      FramePrinter.EnsurePrimitiveNotStripped<ItemsSpawnFrecuency>();
      FramePrinter.EnsurePrimitiveNotStripped<JumpType>();
      FramePrinter.EnsurePrimitiveNotStripped<LaserDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<LoopMode>();
      FramePrinter.EnsurePrimitiveNotStripped<MathOperationMethod>();
      FramePrinter.EnsurePrimitiveNotStripped<MovesetLimiterResetContext>();
      FramePrinter.EnsurePrimitiveNotStripped<PlatformFightState>();
      // Ordinal sorting compares character by character, not by numeric size. Because the digits 1
      // and 2 sort ahead of 6, QString128 and QString256 come before QString64.
      FramePrinter.EnsurePrimitiveNotStripped<QString128>();
      FramePrinter.EnsurePrimitiveNotStripped<QString256>();
      FramePrinter.EnsurePrimitiveNotStripped<QString64>();
      // QStringUtf8_64 follows the other QString entries because the letter U sorts after every
      // digit.
      FramePrinter.EnsurePrimitiveNotStripped<QStringUtf8_64>();
      FramePrinter.EnsurePrimitiveNotStripped<RaceState>();
      FramePrinter.EnsurePrimitiveNotStripped<RespawnDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<RunningDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<SimpleLineEndRotationMode>();
      FramePrinter.EnsurePrimitiveNotStripped<SlideDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<SpawnPointDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<SpikeDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<StageExecutionMode>();
      FramePrinter.EnsurePrimitiveNotStripped<StageType>();
      FramePrinter.EnsurePrimitiveNotStripped<StateGroupExecutionMode>();
      FramePrinter.EnsurePrimitiveNotStripped<StatusEffectModifierOperation>();
      FramePrinter.EnsurePrimitiveNotStripped<SuperBoostDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<SurfaceType>();
      FramePrinter.EnsurePrimitiveNotStripped<TargetSlot>();
      FramePrinter.EnsurePrimitiveNotStripped<TintCategories>();
      FramePrinter.EnsurePrimitiveNotStripped<TrapDoorSwitchActivationMode>();
      FramePrinter.EnsurePrimitiveNotStripped<VelocityModifierCondition>();
      FramePrinter.EnsurePrimitiveNotStripped<VelocityOperation>();
      FramePrinter.EnsurePrimitiveNotStripped<VelocityType>();
      FramePrinter.EnsurePrimitiveNotStripped<VolumeDirection>();
      FramePrinter.EnsurePrimitiveNotStripped<VolumeMode>();
      FramePrinter.EnsurePrimitiveNotStripped<VolumeType>();
      // This is the last entry. New types should go in their sorted position rather than at the
      // end, so the list stays easy to scan.
      FramePrinter.EnsurePrimitiveNotStripped<WallSnapDirection>();
    }
  }
}
