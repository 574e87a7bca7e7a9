/*
 * Holds a character on a wall. OnExecute sets the slide flags, starts wall snapping, shapes the
 * entry velocity and faces the character away from the wall. OnUpdate halves gravity unless the
 * character is rising. Once neither side touches a valid wall from WallLayers, it runs
 * OnLeaveWallGroup and switches to IdleAirState. OnExit clears the slide and snap values but
 * leaves WasJustHanging true.
 */
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
    [System.Serializable]
    public class SpeedRunnersWallSlide_Behaviour : StateBehaviour
    {
        /// <summary>
        /// Passed to PhysicsUtils.IsValidWall for both sides; the default is 0.98.
        /// </summary>
        public FP MinWallNormal = FP._1 - FP._0_02; // - 2% tolerance
        
        [Space(10f)]
        public ChangeStateEvent IdleAirState = new ChangeStateEvent(new HashString("Idle Air"), 10);
        public ExecuteGroupEvent OnLeaveWallGroup;
        
        /// <summary>
        /// Layers a touching wall must belong to for the slide to continue.
        /// </summary>
        public CollisionLayer[] WallLayers = new CollisionLayer[0];
        
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // Enables OnUpdate, which checks each frame whether the wall is still there.
            HasUpdateLogic = true;
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // Set wall slide flag
            if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out var jump))
            {
                jump->OnWallSlide = true;
            }

            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character)) return;
            
            character->IsInWallSlide = true;
            character->WasJustHanging = true;
            targetEntityData.PhysicsBody->StartWallSnap(frame, targetEntityData.Transform->Position);
            
            // Normalize downwards speed
            FPVector2 totalVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
            
            // Never cap upwards wall slide velocity, else this breaks jump
            if (targetEntityData.PhysicsBody->Grounded)
            {
                // Grounded on entry: no horizontal speed and an upward speed of 12.5 (400/32).
                targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2(0, (FP)400 / 32));
            }
            else if (totalVelocity.Y > -FP._100 / 32)
            {
                // Rising or falling slower than 3.125 (100/32): Y becomes the total speed capped
                // at 25 (800/32), so a slow fall turns upward; e.g. (6, -2) gives Y of about 6.32.
                targetEntityData.PhysicsBody->SetVelocity(frame,
                    new FPVector2(-targetEntityData.GameEntity->FacingDirection * (FP._3 / 32),
                        FPMath.Min((FP)800 / 32, totalVelocity.Magnitude)));
            }
            else
            {
                // Falling faster: downward speed is halved, e.g. -10 becomes -5.
                targetEntityData.PhysicsBody->SetVelocity(frame, 
                    new FPVector2((-targetEntityData.GameEntity->FacingDirection * (FP._3 / 32)), totalVelocity.Y * FP._0_50));
            }

            // Special case - wall slide under slope surf
            if (character->IsJumping && !FrameCountUtils.IsFrameCountDownComplete(character->CaterpillarWindowFrames))
            {
                var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
                // The window only applies while jumping and still counting down; zeroing it makes
                // the boost and effects fire only once.
                character->CaterpillarWindowFrames = 0;
                targetEntityData.PhysicsBody->AddVelocityY(
                    frame, speedRunnersSettings.CaterpillarSpeedBoost);

                frame.Events.PlayVFX(
                    speedRunnersSettings.SlopeSurfActivationVFX_ID.Hash, targetEntityData.Entity);

                // The SFX plays only for a nonzero ID, while the VFX event is always sent.
                if (speedRunnersSettings.SlopeSurfActivationSFX_ID != 0)
                {
                    frame.Events.PlaySFX(
                        speedRunnersSettings.SlopeSurfActivationSFX_ID.Value,
                        targetEntityData.Transform->Position, FP._0, false, targetEntityData.Entity);
                }
            }

            // Clear acceleration to avoid slide
            targetEntityData.PhysicsBody->SetVelocityX(frame, 0);
            // Both the X velocity and TargetVelocity.X are zeroed here, after the entry cases
            // above set their own X.
            targetEntityData.PhysicsBody->TargetVelocity.X = 0;

            // Update facing direction
            if (targetEntityData.PhysicsBody->OnLeftWall)
            {
                // A left wall makes the character face right (1), and a right wall face left (-1).
                targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, 1);    
            }
            else if (targetEntityData.PhysicsBody->OnRightWall)
            {
                targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, -1);
            }
        }

        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
            {
                // Not wall slide anymore
                character->IsInWallSlide = false;
                // Only IsInWallSlide is cleared; WasJustHanging stays true on exit as well.
                character->WasJustHanging = true;
            }
            
            // Clear jump flag
            if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out var jump))
            {
                jump->OnWallSlide = false;
            }
            
            // Clear snapping values
            targetEntityData.PhysicsBody->SnapToWall = false;
            // Clears the snap that StartWallSnap began in OnExecute.
            targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.None;
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character)) return;
            // Needs the body's default physics asset to reset gravity; without it, the update does
            // nothing.
            if (!frame.TryFindAsset(targetEntityData.PhysicsBody->DefaultPhysicsData, out PhysicsData data)) return;
            
            character->WasJustHanging = true;
            
            // Slide has reduced gravity applied to prevent roll off falling
            var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            // The wall counts as lost until one side proves to be a valid wall.
            bool sideChange = true;
                
            // Rising keeps the asset's full gravity; falling or at rest uses half of it.
            if (targetEntityData.PhysicsBody->GetTotalVelocity(frame).Y > 0)
            {
                // Use original gravity to avoid boosting upwards jumps
                targetEntityData.PhysicsBody->RuntimePhysics.Gravity = data.Gravity;
            }
            else
            {
                targetEntityData.PhysicsBody->RuntimePhysics.Gravity = FP._0_50 * data.Gravity;
            }

            // A side counts when it is touching, its layer is in WallLayers and it passes
            // MinWallNormal; either side is enough.
            if (targetEntityData.PhysicsBody->OnLeftWall &&
                PhysicsUtils.IsLayerIndexInCollisionLayersGroup(targetEntityData.PhysicsBody->LeftWallLayerIndex, WallLayers) &&
                PhysicsUtils.IsValidWall(targetEntityData.PhysicsBody->LeftWallNormal, MinWallNormal))
            {
                sideChange = false;
            }
            else if (targetEntityData.PhysicsBody->OnRightWall &&
                     PhysicsUtils.IsLayerIndexInCollisionLayersGroup(targetEntityData.PhysicsBody->RightWallLayerIndex, WallLayers) &&
                     PhysicsUtils.IsValidWall(targetEntityData.PhysicsBody->RightWallNormal, MinWallNormal))
            {
                sideChange = false;
            }

            if (sideChange)
            {
                // The slide cooldown restarts only when the wall is left while moving down.
                if (targetEntityData.PhysicsBody->GetTotalVelocity(frame).Y < 0)
                {
                    // Reset wall slide cooldown
                    character->WallSlideCooldownFrames = speedRunnersSettings.WallSlideCooldownFrames;
                }
                
                ExecuteGroup(frame, targetEntityData, OnLeaveWallGroup);

                // The blend starts only when an animator exists; the state change happens either
                // way.
                if (targetEntityData.CustomAnimator != null)
                {
                    targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleAirState.TransitionFrames);
                }
                targetEntityData.StateMachine->ChangeState(frame, IdleAirState.StateName.Hash, false);
            }
        }
    }
}
