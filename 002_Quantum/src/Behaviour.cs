using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum {
  /// <summary>
  /// State behaviour for a tongue projectile that flies straight or homes on a character, hooks the
  /// first eligible character that comes within HookRadius, and pulls that character toward the
  /// original owner. At the end of every outcome it destroys its own entity.
  /// </summary>
  [Serializable]
  public class FrogmanBossTongue_Behaviour: StateBehaviour {
    /// <summary>
    /// Speed of the tongue in flight, multiplied by the frame delta each update, both while flying
    /// straight and while homing.
    /// </summary>
    [Space(10)] public FP MovementVelocity;
    /// <summary>
    /// Catch radius around the tongue's position. It is compared squared against squared distances,
    /// so a radius of 2 catches any character whose squared distance is at most 4.
    /// </summary>
    public FP HookRadius;
    /// <summary>
    /// Center-to-center distance between the owner and the hooked character at which the pull ends.
    /// </summary>
    public FP MinAttractDistance;
    /// <summary>
    /// Attack identifier passed to the game mode's OnCharacterHurt when a character is hooked.
    /// </summary>
    public HashString AttackDataID = new HashString("FrogmanBossTongue");
    /// <summary>
    /// Pull speed for a hooked character. The default 450/32 works out to 14.0625, and
    /// FrozenAttractVelocity's default 250/32 works out to 7.8125, which is used while the
    /// character is frozen.
    /// </summary>
    public FP AttractVelocity = 450/(FP)32;
    public FP FrozenAttractVelocity = 250/(FP)32;
    /// <summary>
    /// Frames the tongue may fly without a target before it is destroyed; FramesWithoutTarget
    /// counts up toward this value.
    /// </summary>
    public FP TargetTimeoutFrames = (FP)60;
    /// <summary>
    /// Starting value of PullFramesCountdown when a character is hooked. The pull is abandoned when
    /// the countdown completes, even if MinAttractDistance was never reached.
    /// </summary>
    public FP PullTimeoutFrames = (FP)300;
    /// <summary>
    /// Cap applied to the hooked character's total velocity at the moment the pull finishes by
    /// reaching MinAttractDistance.
    /// </summary>
    [Space(10)]
    public FP HookTargetMaxOutputVelocity;
    /// <summary>
    /// State and blend frames forced onto a hooked character's state machine and animator.
    /// </summary>
    [Space(10)]
    public ChangeStateEvent PulledByHookState;
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Set on every entry; OnUpdate carries all of the flight and pull logic.
      HasUpdateLogic = true;
    }
    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Seeds the flight direction from the facing direction before choosing a target. Facing 1
      // gives (1,0) and facing -1 gives (-1,0).
      if (!EntityUtils.TryGetFrogmanBossTongue(frame, targetEntityData.Entity, out var frogmanBossTongue)) return;
      frogmanBossTongue->LastDirection = FPVector2.Right * targetEntityData.GameEntity->FacingDirection;
      // The only call passes firstTime as true, so the initial target is the first alive non-owner
      // character in filter order, not the best-aligned one.
      FindTarget(frame, targetEntityData, frogmanBossTongue, firstTime: true);
    }
    protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Hides the rope and zeroes both ends so no stale line is left drawn after the state ends.
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out var simpleLineRenderer)) {
        simpleLineRenderer->Visible = false;
        simpleLineRenderer->PointA = FPVector2.Zero;
        simpleLineRenderer->PointB = FPVector2.Zero;
      }
    }
    protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      if (!EntityUtils.TryGetFrogmanBossTongue(frame, targetEntityData.Entity, out var frogmanBossTongue)) return;
      var dt = GameTimeManager.DeltaTime(frame);
      // The rope and the pull are both anchored on the original owner's body center, not on the
      // current owner.
      var originalOwner = CachedEntityData.Create(frame, targetEntityData.GameEntity->OriginalOwner);
      // Scanning stops once a character is hooked, so later frames only run the movement code
      // below.
      if (!frogmanBossTongue->Hooked) {
        var filter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
        while (filter.NextUnsafe(out var entityRef, out var speedRunnersCharacter, out var transform2D)) {
          // This break guarantees that at most one character is hooked per scan.
          if (frogmanBossTongue->Hooked) break;
          if (entityRef == targetEntityData.GameEntity->OriginalOwner || entityRef == targetEntityData.GameEntity->Owner) continue;
          if (!speedRunnersCharacter->Alive) continue;
          // Squared distances avoid a square root. For example, an offset of (1,1) gives 2, which
          // is within a radius of 2 (limit 4).
          var distance = FPVector2.DistanceSquared(transform2D->Position, targetEntityData.Transform->Position);
          var hookRadiusSquared = HookRadius * HookRadius;
          if (distance <= hookRadiusSquared) {
            // Sliding or wall-sliding characters inside the radius are not hooked. If one of them
            // was the homing target, the target is dropped and the tongue continues straight along
            // LastDirection.
            if (speedRunnersCharacter->IsSliding) {
              if (frogmanBossTongue->TargetEntity == entityRef) {
                frogmanBossTongue->TargetEntity = EntityRef.None;
              }
            } else if (speedRunnersCharacter->IsInWallSlide) {
              if (frogmanBossTongue->TargetEntity == entityRef) {
                frogmanBossTongue->TargetEntity = EntityRef.None;
              }
            } else {
              // Hooked and TargetEntity are set before the state change so that the movement
              // branch below treats this same frame as a pull.
              frogmanBossTongue->Hooked = true;
              frogmanBossTongue->TargetEntity = entityRef;
              frogmanBossTongue->PullFramesCountdown = PullTimeoutFrames;
              if (EntityUtils.TryGetStateMachine(frame, frogmanBossTongue->TargetEntity, out var stateMachine)) {
                if (EntityUtils.TryGetCustomAnimator(frame, frogmanBossTongue->TargetEntity, out var customAnimator)) {
                  customAnimator->StartTransitionBlend(frame, PulledByHookState.TransitionFrames);
                }
                speedRunnersCharacter->PulledByHook = true;
                stateMachine->ChangeState(frame, PulledByHookState.StateName.Hash);
                if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode) && gameMode is SpeedRunnersBaseGameMode speedRunnersBaseGameMode) {
                  if (EntityUtils.TryGetCombat(frame, frogmanBossTongue->TargetEntity, out var targetTargetCombat)) {
                    // The target's last instigator is swapped for the tongue entity only around
                    // the OnCharacterHurt call, then the earlier value is put back.
                    var targetCombatInstigator = targetTargetCombat->LastReceivedHit.Instigator;
                    targetTargetCombat->LastReceivedHit.Instigator = targetEntityData.Entity;
                    speedRunnersBaseGameMode.OnCharacterHurt(frame, frogmanBossTongue->TargetEntity, AttackDataID);
                    targetTargetCombat->LastReceivedHit.Instigator = targetCombatInstigator;
                  }
                }
              }
              // The hit sound plays even when the target has no state machine.
              frame.Events.PlaySFX("event:/Items/FrogmanBossTongueHit", targetEntityData.Transform->Position, 0, false, EntityRef.None);
            }
          }
        }
      }
      // No target: fly straight, then check for level collisions and the no-target timeout.
      if (frogmanBossTongue->TargetEntity == EntityRef.None) {
        var oldPosition = targetEntityData.Transform->Position;
        targetEntityData.Transform->Position += frogmanBossTongue->LastDirection * MovementVelocity * dt;
        var defaultLayerMask = PhysicsUtils.GetDefaultLayerMask(frame);
        // Linecasts from the previous to the new position so the tongue cannot pass through
        // geometry in one large step. Any hit destroys the tongue immediately.
        var linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, oldPosition, targetEntityData.Transform->Position, oldPosition, defaultLayerMask);
        if (linecastHitInfo.Hit.HasValue) {
          EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
          return;
        }
        // The counter only advances while incomplete. The frame on which it completes destroys the
        // tongue, so with the default of 60 the tongue lives about 60 updates without a target.
        if (!FrameCountUtils.IsFrameCounterComplete(frogmanBossTongue->FramesWithoutTarget, TargetTimeoutFrames)) {
          frogmanBossTongue->FramesWithoutTarget = FrameCountUtils.UpdateFrameCounter(frame, frogmanBossTongue->FramesWithoutTarget);
          if (FrameCountUtils.IsFrameCounterComplete(frogmanBossTongue->FramesWithoutTarget, TargetTimeoutFrames)) {
            EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
            return;
          }
        }
      } else {
        // If the target has lost its transform or physics body, nothing moves this frame, but the
        // rope is still drawn below.
        if (EntityUtils.TryGetTransform(frame, frogmanBossTongue->TargetEntity, out var targetTransform) && EntityUtils.TryGetPhysicsBody(frame, frogmanBossTongue->TargetEntity, out var targetPhysicsBody)) {
          // Homing phase: steer toward the target's collider center. LastDirection is updated so
          // that, if the target is dropped, the tongue keeps the last homing heading.
          if (!frogmanBossTongue->Hooked) {
            var targetMiddlePoint = targetPhysicsBody->ECB.GlobalCenter(targetTransform);
            var dirToTargetMiddlePoint = (targetMiddlePoint - targetEntityData.Transform->Position).Normalized;
            var oldPosition = targetEntityData.Transform->Position;
            targetEntityData.Transform->Position += dirToTargetMiddlePoint * MovementVelocity * dt;
            frogmanBossTongue->LastDirection = dirToTargetMiddlePoint;
            var defaultLayerMask = PhysicsUtils.GetDefaultLayerMask(frame);
            var linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, oldPosition, targetEntityData.Transform->Position, oldPosition, defaultLayerMask);
            if (linecastHitInfo.Hit.HasValue) {
              EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
              return;
            }
          } else {
            // Pull phase: the distance is measured between the collider centers of the owner and
            // the hooked character.
            var middlePoint = originalOwner.PhysicsBody->ECB.GlobalCenter(originalOwner.Transform);
            var targetMiddlePoint = targetPhysicsBody->ECB.GlobalCenter(targetTransform);
            var distance = FPVector2.Distance(middlePoint, targetMiddlePoint);
            if (distance <= MinAttractDistance) {
              // Caps the character's velocity before release and clears PulledByHook, then
              // destroys the tongue and ends the update.
              targetPhysicsBody->SetVelocity(frame, MathUtils.ClampVector(targetPhysicsBody->GetTotalVelocity(frame), HookTargetMaxOutputVelocity));
              if (EntityUtils.TryGetSpeedRunnersCharacter(frame, frogmanBossTongue->TargetEntity, out var targetSpeedRunnersCharacter)) {
                targetSpeedRunnersCharacter->PulledByHook = false;
              }
              EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
              return;
            } else {
              // Counts the pull timeout down once per frame. When it completes, the character is
              // released and the tongue destroyed without any velocity cap.
              if (!FrameCountUtils.IsFrameCountDownComplete(frogmanBossTongue->PullFramesCountdown)) {
                frogmanBossTongue->PullFramesCountdown = FrameCountUtils.UpdateFrameCountdown(frame, frogmanBossTongue->PullFramesCountdown);
                if (FrameCountUtils.IsFrameCountDownComplete(frogmanBossTongue->PullFramesCountdown)) {
                  if (EntityUtils.TryGetSpeedRunnersCharacter(frame, frogmanBossTongue->TargetEntity, out var targetSpeedRunnersCharacter)) {
                    targetSpeedRunnersCharacter->PulledByHook = false;
                  }
                  EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
                  return;
                }
              }
              // Overrides the character's velocity toward the owner's transform position each
              // frame.
              MoveCharacterTowardsCenter(frame, frogmanBossTongue->TargetEntity, targetTransform, targetPhysicsBody, originalOwner.Transform->Position);
              // Places the tongue one frame's motion ahead of the character's center so the rope
              // end stays on the moving body.
              targetEntityData.Transform->Position = targetMiddlePoint + targetPhysicsBody->GetTotalVelocity(frame) * dt;
            }
          }
        }
      }
      // Draws the rope from the owner's body center to the tongue's current position, whichever
      // branch ran above.
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out var simpleLineRenderer)) {
        var middlePoint = originalOwner.PhysicsBody->ECB.GlobalCenter(originalOwner.Transform);
        var oldPosition = targetEntityData.Transform->Position;
        simpleLineRenderer->Visible = true;
        simpleLineRenderer->PointA = middlePoint;
        simpleLineRenderer->PointB = oldPosition;
        simpleLineRenderer->PointBRotationMode = SimpleLineEndRotationMode.FaceAway;
      }
    }
    /// <summary>
    /// Sets, rather than adds to, the body's velocity along the unit direction from its collider
    /// center to middlePoint. The speed is AttractVelocity, or FrozenAttractVelocity when the
    /// entity is a frozen character.
    /// </summary>
    private unsafe void MoveCharacterTowardsCenter(Frame frame, EntityRef entity, Transform2D* transform, PhysicsBody* physicsBody, FPVector2 middlePoint) {
      var dir = (middlePoint - physicsBody->ECB.GlobalCenter(transform)).Normalized;
      var velocity = AttractVelocity;
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out var speedRunnersCharacter)) {
        if (speedRunnersCharacter->IsFrozen(frame)) {
          velocity = FrozenAttractVelocity;
        }
      }
      physicsBody->SetVelocity(frame, dir * velocity);
    }
    /// <summary>
    /// Chooses TargetEntity and resets FramesWithoutTarget. Outside firstTime mode, the character
    /// chosen has the largest positive dot product between its direction and LastDirection.
    /// </summary>
    private unsafe void FindTarget(Frame frame, CachedEntityData targetEntityData, FrogmanBossTongue* frogmanBossTongue, bool firstTime = false) {
      var nearestCharacter = EntityRef.None;
      // Starting at zero means only candidates with a strictly positive dot product, that is in
      // front of LastDirection, can be chosen. If none qualifies, the target becomes None.
      var bestFacing = FP._0;
      var filter = frame.Filter<SpeedRunnersCharacter, GameEntity, Transform2D>();
      while (filter.NextUnsafe(out var entityRef, out var speedRunnersCharacter, out var gameEntity, out var transform2D)) {
        if (entityRef == targetEntityData.GameEntity->OriginalOwner || entityRef == targetEntityData.GameEntity->Owner) continue;
        if (!speedRunnersCharacter->Alive) continue;
        if (firstTime) {
          nearestCharacter = entityRef;
          break;
        } else {
          if (speedRunnersCharacter->IsSliding) continue;
          if (speedRunnersCharacter->IsInWallSlide) continue;
          // Facing 1 rejects characters left of the tongue, and any other facing rejects
          // characters to its right.
          if (targetEntityData.GameEntity->FacingDirection == 1 && transform2D->Position.X < targetEntityData.Transform->Position.X) continue;
          if (targetEntityData.GameEntity->FacingDirection != 1 && transform2D->Position.X > targetEntityData.Transform->Position.X) continue;
          // Characters within distance 2 of the tongue are skipped.
          if (FPVector2.Distance(transform2D->Position, targetEntityData.Transform->Position) <= 2) continue;
          var dirToTargetMiddlePoint = (transform2D->Position - targetEntityData.Transform->Position).Normalized;
          // Alignment, not distance, decides the target. With LastDirection (1,0), a candidate at
          // direction (1,0) scores 1 and beats one at (0.6,0.8), which scores 0.6.
          var facing = FPVector2.Dot(dirToTargetMiddlePoint, frogmanBossTongue->LastDirection);
          if (facing > bestFacing) {
            bestFacing = facing;
            nearestCharacter = entityRef;
          }
        }
      }
      frogmanBossTongue->TargetEntity = nearestCharacter;
      frogmanBossTongue->FramesWithoutTarget = 0;
    }
  }

  /// <summary>
  /// Golden hook state behaviour: the same flight, homing and hooking logic as the tongue, but
  /// outcomes run configurable execute groups instead of destroying the entity. The pull draws the
  /// owner and the target toward their midpoint, and hits are recorded in player stats.
  /// </summary>
  [Serializable]
  public class GoldenHook_Behaviour: StateBehaviour {
    /// <summary>
    /// Groups run on collision, when a pull starts, when a pull finishes or times out, on the
    /// no-target timeout, and when a sliding or wall-sliding character is in range.
    /// </summary>
    public ExecuteGroupEvent CollisionDetectedGroup;
    public ExecuteGroupEvent AttractStartedGroup;
    public ExecuteGroupEvent AttractFinishedGroup;
    public ExecuteGroupEvent TimeoutGroup;
    public ExecuteGroupEvent DetectedSlideTargetGroup;
    public ExecuteGroupEvent DetectedWallSlideTargetGroup;
    [Space(10)]
    public FP MovementVelocity;
    public FP HookRadius;
    public FP MinAttractDistance;
    public HashString AttackDataID = new HashString("GoldenHook");
    public FP AttractVelocity = 450/(FP)32;
    public FP FrozenAttractVelocity = 250/(FP)32;
    public FP TargetTimeoutFrames = (FP)60;
    public FP PullTimeoutFrames = (FP)300;
    [Space(10)]
    public FP HookOwnerMaxOutputVelocity;
    public FP HookTargetMaxOutputVelocity;
    [Space(10)]
    public ChangeStateEvent PulledByHookState;
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      HasUpdateLogic = true;
    }
    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (!EntityUtils.TryGetGoldenHook(frame, targetEntityData.Entity, out var goldenHook)) return;
      // Facing 1 gives an initial direction of (1,0); FindTarget then picks a target aligned with
      // it.
      goldenHook->LastDirection = FPVector2.Right * targetEntityData.GameEntity->FacingDirection;
      FindTarget(frame, targetEntityData, goldenHook);
    }
    protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out var simpleLineRenderer)) {
        simpleLineRenderer->Visible = false;
        simpleLineRenderer->PointA = FPVector2.Zero;
        simpleLineRenderer->PointB = FPVector2.Zero;
      }
    }
    protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      if (!EntityUtils.TryGetGoldenHook(frame, targetEntityData.Entity, out var goldenHook)) return;
      var dt = GameTimeManager.DeltaTime(frame);
      // The original owner is both the rope anchor and one of the two bodies pulled together.
      var originalOwner = CachedEntityData.Create(frame, targetEntityData.GameEntity->OriginalOwner);
      // Evaluated once from the current target before scanning. It drives the NPC dodge in the
      // out-of-radius branch.
      bool targetIsNpc = false;
      if (EntityUtils.TryGetSpeedRunnersNPC(frame, goldenHook->TargetEntity, out var speedRunnersNPC)) {
        targetIsNpc = true;
      }
      if (!goldenHook->Hooked) {
        var filter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
        while (filter.NextUnsafe(out var entityRef, out var speedRunnersCharacter, out var transform2D)) {
          if (goldenHook->Hooked) break;
          if (entityRef == targetEntityData.GameEntity->OriginalOwner || entityRef == targetEntityData.GameEntity->Owner) continue;
          if (!speedRunnersCharacter->Alive) continue;
          var distance = FPVector2.DistanceSquared(transform2D->Position, targetEntityData.Transform->Position);
          var hookRadiusSquared = HookRadius * HookRadius;
          if (distance <= hookRadiusSquared) {
            if (speedRunnersCharacter->IsSliding) {
              // Dodge credit goes to the hook's current target's stats, which are read before that
              // target may be cleared just below.
              if (EntityUtils.TryGetPlayerStats(frame, goldenHook->TargetEntity, out var playerStats)) {
                playerStats->DodgeEvent(frame);
              }
              if (goldenHook->TargetEntity == entityRef) {
                goldenHook->TargetEntity = EntityRef.None;
              }
              // Runs the slide group each time a sliding character is inside the radius, whether
              // or not it was the target.
              ExecuteGroup(frame, targetEntityData, DetectedSlideTargetGroup);
            } else if (speedRunnersCharacter->IsInWallSlide) {
              if (goldenHook->TargetEntity == entityRef) {
                goldenHook->TargetEntity = EntityRef.None;
              }
              ExecuteGroup(frame, targetEntityData, DetectedWallSlideTargetGroup);
            } else {
              // Hooks the character and starts the pull countdown. State changes, hit events and
              // stats below happen only if the character has a state machine.
              goldenHook->Hooked = true;
              goldenHook->TargetEntity = entityRef;
              goldenHook->PullFramesCountdown = PullTimeoutFrames;
              if (EntityUtils.TryGetStateMachine(frame, goldenHook->TargetEntity, out var stateMachine)) {
                if (EntityUtils.TryGetCustomAnimator(frame, goldenHook->TargetEntity, out var customAnimator)) {
                  customAnimator->StartTransitionBlend(frame, PulledByHookState.TransitionFrames);
                }
                speedRunnersCharacter->PulledByHook = true;
                stateMachine->ChangeState(frame, PulledByHookState.StateName.Hash);
                // Receives the hook entity, not the hooked character.
                GeneralCharacterEvents.OnCharacterHooked(frame, targetEntityData.Entity);
                if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode) && gameMode is SpeedRunnersBaseGameMode speedRunnersBaseGameMode) {
                  if (EntityUtils.TryGetCombat(frame, goldenHook->TargetEntity, out var targetTargetCombat)) {
                    // Temporarily makes the hook the instigator for OnCharacterHurt, then restores
                    // the previous instigator.
                    var targetCombatInstigator = targetTargetCombat->LastReceivedHit.Instigator;
                    targetTargetCombat->LastReceivedHit.Instigator = targetEntityData.Entity;
                    speedRunnersBaseGameMode.OnCharacterHurt(frame, goldenHook->TargetEntity, AttackDataID);
                    targetTargetCombat->LastReceivedHit.Instigator = targetCombatInstigator;
                  }
                }
                // Records the hit and increments GoldenHooksHit on the original owner's stats.
                if (EntityUtils.TryGetPlayerStats(frame, targetEntityData.GameEntity->OriginalOwner, out var playerStats)) {
                  playerStats->HitEvent(frame, HitType.Hook, goldenHook->TargetEntity);
                  playerStats->GoldenHooksHit++;
                }
                ExecuteGroup(frame, targetEntityData, AttractStartedGroup);
              }
              frame.Events.PlaySFX("event:/Items/GoldenHookHit", targetEntityData.Transform->Position, 0, false, EntityRef.None);
            }
          } else {
            // For a character outside the radius, if the current target is an NPC and this
            // character's squared distance is within twice the squared radius, the target NPC is
            // told to slide-dodge. With a radius of 2 the limit is 8, about 2.83 units.
            if (targetIsNpc) {
              if (distance <= hookRadiusSquared * 2) {
                speedRunnersNPC->TriggerSlideDodge(frame, 120);
              }
            }
          }
        }
      }
      // No target: fly straight, then run CollisionDetectedGroup on a linecast hit or TimeoutGroup
      // when the no-target counter completes, returning in both cases.
      if (goldenHook->TargetEntity == EntityRef.None) {
        var oldPosition = targetEntityData.Transform->Position;
        targetEntityData.Transform->Position += goldenHook->LastDirection * MovementVelocity * dt;
        var defaultLayerMask = PhysicsUtils.GetDefaultLayerMask(frame);
        var linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, oldPosition, targetEntityData.Transform->Position, oldPosition, defaultLayerMask);
        if (linecastHitInfo.Hit.HasValue) {
          ExecuteGroup(frame, targetEntityData, CollisionDetectedGroup);
          return;
        }
        // The counter only advances while incomplete, so TimeoutGroup runs on exactly one frame.
        if (!FrameCountUtils.IsFrameCounterComplete(goldenHook->FramesWithoutTarget, TargetTimeoutFrames)) {
          goldenHook->FramesWithoutTarget = FrameCountUtils.UpdateFrameCounter(frame, goldenHook->FramesWithoutTarget);
          if (FrameCountUtils.IsFrameCounterComplete(goldenHook->FramesWithoutTarget, TargetTimeoutFrames)) {
            ExecuteGroup(frame, targetEntityData, TimeoutGroup);
            return;
          }
        }
      } else {
        if (EntityUtils.TryGetTransform(frame, goldenHook->TargetEntity, out var targetTransform) && EntityUtils.TryGetPhysicsBody(frame, goldenHook->TargetEntity, out var targetPhysicsBody)) {
          // Homing phase: move toward the target's collider center, remember the heading, and run
          // CollisionDetectedGroup if geometry is crossed.
          if (!goldenHook->Hooked) {
            var targetMiddlePoint = targetPhysicsBody->ECB.GlobalCenter(targetTransform);
            var dirToTargetMiddlePoint = (targetMiddlePoint - targetEntityData.Transform->Position).Normalized;
            var oldPosition = targetEntityData.Transform->Position;
            targetEntityData.Transform->Position += dirToTargetMiddlePoint * MovementVelocity * dt;
            goldenHook->LastDirection = dirToTargetMiddlePoint;
            var defaultLayerMask = PhysicsUtils.GetDefaultLayerMask(frame);
            var linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, oldPosition, targetEntityData.Transform->Position, oldPosition, defaultLayerMask);
            if (linecastHitInfo.Hit.HasValue) {
              ExecuteGroup(frame, targetEntityData, CollisionDetectedGroup);
              return;
            }
          } else {
            var middlePoint = originalOwner.PhysicsBody->ECB.GlobalCenter(originalOwner.Transform);
            var targetMiddlePoint = targetPhysicsBody->ECB.GlobalCenter(targetTransform);
            var distance = FPVector2.Distance(middlePoint, targetMiddlePoint);
            // Meeting point reached: cap both velocities, clear PulledByHook, run
            // AttractFinishedGroup and stop this update.
            if (distance <= MinAttractDistance) {
              originalOwner.PhysicsBody->SetVelocity(frame, MathUtils.ClampVector(originalOwner.PhysicsBody->GetTotalVelocity(frame), HookOwnerMaxOutputVelocity));
              targetPhysicsBody->SetVelocity(frame, MathUtils.ClampVector(targetPhysicsBody->GetTotalVelocity(frame), HookTargetMaxOutputVelocity));
              if (EntityUtils.TryGetSpeedRunnersCharacter(frame, goldenHook->TargetEntity, out var targetSpeedRunnersCharacter)) {
                targetSpeedRunnersCharacter->PulledByHook = false;
              }
              ExecuteGroup(frame, targetEntityData, AttractFinishedGroup);
              return;
            } else {
              // Counts the pull timeout down; on completion the target is released and
              // AttractFinishedGroup runs.
              if (!FrameCountUtils.IsFrameCountDownComplete(goldenHook->PullFramesCountdown)) {
                goldenHook->PullFramesCountdown = FrameCountUtils.UpdateFrameCountdown(frame, goldenHook->PullFramesCountdown);
                if (FrameCountUtils.IsFrameCountDownComplete(goldenHook->PullFramesCountdown)) {
                  if (EntityUtils.TryGetSpeedRunnersCharacter(frame, goldenHook->TargetEntity, out var targetSpeedRunnersCharacter)) {
                    targetSpeedRunnersCharacter->PulledByHook = false;
                  }
                  ExecuteGroup(frame, targetEntityData, AttractFinishedGroup);
                }
              }
              // The midpoint of the two centers is the pull goal. An owner at (0,0) and a target
              // at (10,0) are both driven toward (5,0).
              var candidatePoint = (middlePoint + targetMiddlePoint) * FP._0_50;
              MoveCharacterTowardsCenter(frame, originalOwner.Entity, originalOwner.Transform, originalOwner.PhysicsBody, candidatePoint);
              MoveCharacterTowardsCenter(frame, goldenHook->TargetEntity, targetTransform, targetPhysicsBody, candidatePoint);
              // Keeps the hook one frame's motion ahead of the target's center, as with the
              // tongue.
              targetEntityData.Transform->Position = targetMiddlePoint + targetPhysicsBody->GetTotalVelocity(frame) * dt;
            }
          }
        }
      }
      // The rope always spans from the owner's body center to the hook position.
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out var simpleLineRenderer)) {
        var middlePoint = originalOwner.PhysicsBody->ECB.GlobalCenter(originalOwner.Transform);
        var oldPosition = targetEntityData.Transform->Position;
        simpleLineRenderer->Visible = true;
        simpleLineRenderer->PointA = middlePoint;
        simpleLineRenderer->PointB = oldPosition;
        simpleLineRenderer->PointBRotationMode = SimpleLineEndRotationMode.FaceAway;
      }
    }
    /// <summary>
    /// Overrides velocity toward middlePoint at AttractVelocity, or at FrozenAttractVelocity for a
    /// frozen character. It is called once each for the owner and the target.
    /// </summary>
    private unsafe void MoveCharacterTowardsCenter(Frame frame, EntityRef entity, Transform2D* transform, PhysicsBody* physicsBody, FPVector2 middlePoint) {
      var dir = (middlePoint - physicsBody->ECB.GlobalCenter(transform)).Normalized;
      var velocity = AttractVelocity;
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out var speedRunnersCharacter)) {
        if (speedRunnersCharacter->IsFrozen(frame)) {
          velocity = FrozenAttractVelocity;
        }
      }
      physicsBody->SetVelocity(frame, dir * velocity);
    }
    /// <summary>
    /// Unlike the tongue's first call, this always applies the slide, side and distance filters and
    /// picks the best-aligned character, leaving None if no dot product exceeds zero.
    /// </summary>
    private unsafe void FindTarget(Frame frame, CachedEntityData targetEntityData, GoldenHook* goldenHook) {
      var nearestCharacter = EntityRef.None;
      var bestFacing = FP._0;
      var filter = frame.Filter<SpeedRunnersCharacter, GameEntity, Transform2D>();
      while (filter.NextUnsafe(out var entityRef, out var speedRunnersCharacter, out var gameEntity, out var transform2D)) {
        if (entityRef == targetEntityData.GameEntity->OriginalOwner || entityRef == targetEntityData.GameEntity->Owner) continue;
        if (!speedRunnersCharacter->Alive) continue;
        if (speedRunnersCharacter->IsSliding) continue;
        if (speedRunnersCharacter->IsInWallSlide) continue;
        // Only characters on the side the hook's entity faces are considered; facing 1 means
        // right.
        if (targetEntityData.GameEntity->FacingDirection == 1 && transform2D->Position.X < targetEntityData.Transform->Position.X) continue;
        if (targetEntityData.GameEntity->FacingDirection != 1 && transform2D->Position.X > targetEntityData.Transform->Position.X) continue;
        if (FPVector2.Distance(transform2D->Position, targetEntityData.Transform->Position) <= 2) continue;
        var dirToTargetMiddlePoint = (transform2D->Position - targetEntityData.Transform->Position).Normalized;
        // Higher dot products mean closer alignment with the launch direction; ties keep the
        // earlier candidate.
        var facing = FPVector2.Dot(dirToTargetMiddlePoint, goldenHook->LastDirection);
        if (facing > bestFacing) {
          bestFacing = facing;
          nearestCharacter = entityRef;
        }
      }
      goldenHook->TargetEntity = nearestCharacter;
      // Resets the no-target counter so the timeout counts from this selection.
      goldenHook->FramesWithoutTarget = 0;
    }
  }
}
