/*
 * Runs the speed-runner movement state: OnEnter sets up the body's runtime physics, OnUpdate calls
 * UpdateVelocity each frame, and OnExit turns the state's flags and boost sound off.
 * UpdateVelocity works in a fixed order. UseBoost and CalculateAcceleration run first, unless the
 * character is in a wall slide. A super boost then overrides the velocity and returns. After that
 * come jump bookkeeping, a terminal-velocity clamp, facing, the slide lock and ledge stepping.
 * CalculateAcceleration does not move the body itself. It writes TargetVelocity.X plus one pair of
 * acceleration and friction rates, which the physics body then uses. The Sliding and Swinging
 * flags are set per state asset and steer most branches.
 */
using System;
using Photon.Deterministic;


namespace Quantum
{
    [Serializable]
    public class SpeedRunnerMovement_Behaviour : StateBehaviour
    {
        public Boolean Sliding;
        public Boolean Swinging;
        public FacingDirectionUpdateMode FacingDirectionMode;


        protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // Set before the early return, so it holds even when the entity has no speed-runner
            // character.
            HasUpdateLogic = true;

            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var speedRunnerCharacter))
            {
                return;
            }

            speedRunnerCharacter->UsingSR1Physics = true;

            // Gravity and fall speed come from the shared settings only when not swinging and not
            // wall sliding; otherwise the body keeps whatever values it already had.
            var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

            if (Swinging == true && targetEntityData.PhysicsBody->Grounded == false 
                && EntityUtils.TryGetPlayerStats(frame, targetEntityData.Entity, out var playerStats))
            {
                //Check if the players have done a short hook by landing without entering the sliding state first.
                playerStats->RegisteredGrappleSwingsInAir++;
            }

            if (Swinging == false && speedRunnerCharacter->IsInWallSlide == false)
            {
                targetEntityData.PhysicsBody->RuntimePhysics.Gravity = speedRunnersSettings.Gravity;
                targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed = speedRunnersSettings.MaxFallSpeed;
                targetEntityData.PhysicsBody->RuntimePhysics.HitStunGravity = speedRunnersSettings.Gravity;
                targetEntityData.PhysicsBody->RuntimePhysics.HitStunFallSpeed = speedRunnersSettings.MaxFallSpeed;
            }

            // The acceleration and friction values below are starting values only.
            // CalculateAcceleration rewrites the ground or air pair each frame, and the wall-slide
            // and swing paths zero them.
            targetEntityData.PhysicsBody->RuntimePhysics.CrowdPushEnabled = false;
            
            targetEntityData.PhysicsBody->CanLeaveEdges = true;
            targetEntityData.PhysicsBody->SetGroundedOnlyWhenGoingDown = false;
            targetEntityData.PhysicsBody->TargetVelocity.X = 0;

            targetEntityData.PhysicsBody->RuntimePhysics.GroundAcceleration = 0;
            targetEntityData.PhysicsBody->RuntimePhysics.AirAcceleration = 0;
            targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed = 9999;
            targetEntityData.PhysicsBody->RuntimePhysics.GroundExtraFrictionThresholdMax = -1;
            targetEntityData.PhysicsBody->RuntimePhysics.GroundExtraFrictionThresholdMin = -1;
            targetEntityData.PhysicsBody->RuntimePhysics.GroundExtraFrictionFactor = 1;
            targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = 0;
            targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = 0;
            targetEntityData.PhysicsBody->RuntimePhysics.AirExtraFrictionThresholdMax = -1;
            targetEntityData.PhysicsBody->RuntimePhysics.AirExtraFrictionThresholdMin = -1;
            targetEntityData.PhysicsBody->RuntimePhysics.AirExtraFrictionFactor = 1;

            targetEntityData.PhysicsBody->SlideOnGround = true;
            targetEntityData.PhysicsBody->SlideOnWalls = false;
            targetEntityData.PhysicsBody->SlideOnCeiling = false;

            // Turned off on entry; nothing in OnExit turns it back on.
            targetEntityData.Combat->AffectedByFlinchlessHits = false;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        /// <summary>
        /// Stops the boost sound here because UseBoost only stops it on a later update, which never
        /// runs once the state is left.
        /// </summary>
        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var speedRunnerCharacter))
            {
                return;
            }

            speedRunnerCharacter->UsingSR1Physics = false;

            if (speedRunnerCharacter->IsBoostActive == true)
            {
                frame.Events.StopSFX(frame.SimulationConfig.GetSpeedRunnersSettingsData(frame).BoostSFX_ID, targetEntityData.Entity);
            }

            speedRunnerCharacter->IsBoostActive = false;
        }

        /// <summary>
        /// Editor-only fly mode needs three things at once: an editor runtime config,
        /// FlyModeEnabled and Taunt held. It sets the velocity straight from the stick, for example
        /// stick (1, 0.5) with Boost held gives (50, 25). It then returns, so boost, jumping and
        /// acceleration are all skipped that frame.
        /// </summary>
        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var speedRunnerCharacter))
            {
                return;
            }

            if (frame.RuntimeConfig.IsEditor && speedRunnerCharacter->FlyModeEnabled
                && targetEntityData.InputBuffer->IsButtonHold(InputFlag.Taunt))
            {
                var flySpeed = (FP)25;

                if (targetEntityData.InputBuffer->IsButtonHold(InputFlag.Boost))
                {
                    flySpeed = 50;
                }

                targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2(
                    targetEntityData.InputBuffer->CurrentLeftStickX, targetEntityData.InputBuffer->CurrentLeftStickY) * flySpeed);

                return;
            }

            UpdateVelocity(frame, targetEntityData, currentFrame);
        }

        /// <summary>
        /// Fetches the character again instead of taking it from OnUpdate; it bails out the same
        /// way if the character is missing.
        /// </summary>
        private unsafe void UpdateVelocity(Frame frame, CachedEntityData targetEntityData, Int32 currentFrame)
        {
            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var speedRunnerCharacter))
            {
                return;
            }

            var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            var deltaTime = GameTimeManager.DeltaTime(frame);

            // During a wall slide, boost is neither used nor drained, and the rates are zeroed so
            // stick input has no effect.
            if (speedRunnerCharacter->IsInWallSlide == false)
            {
                UseBoost(frame, targetEntityData, speedRunnerCharacter, speedRunnersSettings, deltaTime);
                CalculateAcceleration(frame, targetEntityData, speedRunnerCharacter, speedRunnersSettings, deltaTime);
            }
            else
            {
                //Don't allow partial control while in wall slide
                targetEntityData.PhysicsBody->RuntimePhysics.GroundAcceleration = 0;
                targetEntityData.PhysicsBody->RuntimePhysics.AirAcceleration = 0;
                targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = 0;
                targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = 0;
            }

            // A super boost overwrites the velocity with direction × MaxSuperBoostVelocity every
            // frame. The return then skips jump handling, the terminal-velocity clamp, facing and
            // ledge stepping.
            if (speedRunnerCharacter->IsInSuperBoost == true)
            {
                var superBoostVelocity = speedRunnerCharacter->GetSuperBoostDirectionVector() * speedRunnersSettings.MaxSuperBoostVelocity;

                targetEntityData.PhysicsBody->SetVelocity(frame, superBoostVelocity);
                targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, (Int32)FPMath.Sign(targetEntityData.PhysicsBody->Velocity.X));

                return;
            }

            var roundedJumpFrames = FrameCountUtils.RoundFrame(speedRunnerCharacter->CurrentJumpFrames); //Uses time until jump is registered

            // A jump keeps going only while Jump is held. Swinging, sliding or hitting a ceiling
            // cancels it and clears both jump velocities and the slide lock. Releasing Jump ends
            // the jump but clears only the bonus, not JumpVelocity.
            if (targetEntityData.InputBuffer->IsButtonHold(InputFlag.Jump))
            {
                if (speedRunnerCharacter->IsJumping == true)
                {
                    if (Swinging || Sliding || targetEntityData.PhysicsBody->OnCeiling)
                    {
                        speedRunnerCharacter->IsJumping = false;
                        speedRunnerCharacter->CurrentJumpFrames = 0;
                        targetEntityData.PhysicsBody->CanEnterGroundedState = true;

                        speedRunnerCharacter->JumpVelocity = FPVector2.Zero;
                        speedRunnerCharacter->JumpVelocityBonus = FPVector2.Zero;

                        speedRunnerCharacter->SlideLocked = false;
                    }
                    else
                    {
                        speedRunnerCharacter->IntegrateJumping(frame, speedRunnersSettings, targetEntityData);
                    }
                }
            }
            else
            {
                speedRunnerCharacter->IsJumping = false;
                speedRunnerCharacter->JumpVelocityBonus = FPVector2.Zero;
            }

            // ClearAirJump is a one-shot flag, cleared as it is consumed. It resets the jump to
            // full settings power aimed straight up with no horizontal part.
            if (speedRunnerCharacter->ClearAirJump == true)
            {
                speedRunnerCharacter->ClearAirJump = false;
                speedRunnerCharacter->JumpPower = speedRunnersSettings.JumpPower;
                speedRunnerCharacter->JumpDirection = new FPVector2(0, 1);
                speedRunnerCharacter->JumpVelocity.X = FP._0;
            }

            // roundedJumpFrames is the frame count of the current jump, so a jump can never outlast
            // JumpDuration frames.
            if (roundedJumpFrames > speedRunnerCharacter->JumpDuration)
            {
                speedRunnerCharacter->IsJumping = false;
            }

            // The body may not enter its grounded state while IsJumping is set, so a rising jump
            // is not cut off by ground contact.
            targetEntityData.PhysicsBody->CanEnterGroundedState = !speedRunnerCharacter->IsJumping;

            speedRunnerCharacter->CurrentJumpFrames = FrameCountUtils.UpdateFrameCounter(frame, speedRunnerCharacter->CurrentJumpFrames);

            // Reduced to -1, 0 or 1, so analog stick strength does not matter past this point.
            var horizontalInput = (Int32)FPMath.SignZero(targetEntityData.InputBuffer->NormalizedLeftStickX(frame));

            var currentVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);

            // Scales the velocity back onto the TerminalVelocity circle and keeps its direction.
            // For example, a limit of 20 turns (30, 40), which has magnitude 50, into (12, 16).
            if (currentVelocity.Magnitude > speedRunnersSettings.TerminalVelocity)
            {
                targetEntityData.PhysicsBody->SetVelocity(frame, currentVelocity.Normalized * speedRunnersSettings.TerminalVelocity);
            }

            switch (this.FacingDirectionMode)
            {
                case FacingDirectionUpdateMode.FromVelocity:
                    // Uses the pre-clamp velocity; the clamp keeps the sign of X, so the facing
                    // result is the same.
                    targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, (Int32)FPMath.Sign(currentVelocity.X));
                    break;

                case FacingDirectionUpdateMode.FromInput:
                    // Skipped right after hanging, so the facing set on leaving the hang is not
                    // flipped at once by stick input.
                    if (speedRunnerCharacter->WasJustHanging == false && horizontalInput != 0)
                    {
                        //Only update facing direction if key is pressed
                        targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, horizontalInput);
                    }
                    break;

                case FacingDirectionUpdateMode.None:
                default:
                    //Do nothing
                    break;
            }

            // The slide lock lasts only while both Jump and Slide are held; releasing either one
            // clears it.
            if (speedRunnerCharacter->SlideLocked)
            {
                if (!targetEntityData.InputBuffer->IsButtonHold(InputFlag.Jump) || !targetEntityData.InputBuffer->IsButtonHold(InputFlag.Slide))
                {
                    speedRunnerCharacter->SlideLocked = false;
                }
            }

            //Update step up
            if (speedRunnerCharacter->IsSteppingOverLedge)
            {
                // Ticks the step-up countdown down each frame while the step is active.
                speedRunnerCharacter->SteppingOverLedgeFrames = FrameCountUtils.UpdateFrameCountdown(frame, speedRunnerCharacter->SteppingOverLedgeFrames);

                var direction = speedRunnerCharacter->SteppingTargetPosition - targetEntityData.Transform->Position;
                var distanceToStepTarget = direction.Magnitude;
                direction = direction.Normalized;

                if (distanceToStepTarget > speedRunnersSettings.DistanceToStepUp)
                {
                    // 160 / 32 is integer division giving exactly 5, so the body moves toward the
                    // step target at 5 units per second.
                    targetEntityData.PhysicsBody->SetVelocity(frame, (160 / 32) * direction);
                }

                var frameCountIsFinished = FrameCountUtils.IsFrameCountDownComplete(speedRunnerCharacter->SteppingOverLedgeFrames);
                // The step ends on timeout, on landing, or on getting within DistanceToStepUp of
                // the target. It snaps onto the target only when it did not time out. In every
                // case it leaves with horizontal speed 5 in the facing direction and no vertical
                // speed.
                if (frameCountIsFinished || targetEntityData.PhysicsBody->Grounded || distanceToStepTarget <= speedRunnersSettings.DistanceToStepUp)
                {
                    if (!frameCountIsFinished)
                    {
                        PhysicsSystem.TeleportEntity(frame, targetEntityData.Entity, speedRunnerCharacter->SteppingTargetPosition, true);
                    }

                    targetEntityData.PhysicsBody->SetVelocityX(frame, targetEntityData.GameEntity->FacingDirection * (160 / 32));
                    targetEntityData.PhysicsBody->SetVelocityY(frame, 0);

                    speedRunnerCharacter->IsSteppingOverLedge = false;
                }
            }
        }

        /// <summary>
        /// Boost is spent when it is held or always active and the character has charge or infinite
        /// boost. Spending drains BoostDepletionRate × delta, so a rate of 30 at delta 1/60 costs
        /// 0.5 per frame. The sound starts only on the frame boost turns on and stops on the frame
        /// it turns off. WasJustBoosting is set here but never cleared here.
        /// </summary>
        private unsafe void UseBoost(Frame frame, CachedEntityData targetEntityData, 
                              SpeedRunnersCharacter* speedRunnerCharacter, SpeedRunnersSettingsData speedRunnersSettingsData, FP delta)
        {
            if (speedRunnerCharacter->IsBoostAlwaysActive || targetEntityData.InputBuffer->IsButtonHold(InputFlag.Boost))
            {
                // Any positive charge allows a full frame of boost, even a remainder smaller than
                // one frame's drain.
                if (speedRunnerCharacter->Boost > 0 || speedRunnerCharacter->HasInfiniteBoost)
                {
                    if (speedRunnerCharacter->IsBoostActive == false)
                    {
                        frame.Events.PlaySFX(speedRunnersSettingsData.BoostSFX_ID, targetEntityData.Transform->Position, UpdateSoundPosition: true, EntityRef: targetEntityData.Entity);
                    }

                    speedRunnerCharacter->AddBoost(frame, -speedRunnersSettingsData.BoostDepletionRate * delta);
                    speedRunnerCharacter->IsBoostActive = true;
                    speedRunnerCharacter->WasJustBoosting = true;
                    return;
                }
            }

            if (speedRunnerCharacter->IsBoostActive == true)
            {
                frame.Events.StopSFX(speedRunnersSettingsData.BoostSFX_ID, targetEntityData.Entity);
            }

            speedRunnerCharacter->IsBoostActive = false;
        }

        /// <summary>
        /// Calculates the extra positive max velocity vector that must be performed when the player is moving faster per slope the player is going against.
        /// </summary>
        private FP SlopeMaxVelocityCorrection(FPVector2 movDirection, Int32 facingDirection)
        {
            // Flips the direction so it points down the slope. The factor depends on how much the
            // facing direction points away from downhill, capped at 1.75. Flat ground, normal (0,
            // 1), gives direction (1, 0), which has Y = 0 and returns 1. Normal (-0.6, 0.8) gives
            // (0.8, 0.6), flipped to (-0.8, -0.6). Facing 1, the dot is -0.8 and 1 + min(0.75,
            // 1.8) = 1.75; facing -1, the dot is 0.8, giving 1.2.
            if (movDirection.Y > 0)
            {
                movDirection = movDirection * -1;
            }

            if (movDirection.Y < 0)
            {
                return 1 + FPMath.Min(FP._0_50 + FP._0_25, 1 - FPVector2.Dot(new FPVector2(facingDirection, 0), movDirection));
            }

            return 1;
        }

        private unsafe void CalculateAcceleration(Frame frame, CachedEntityData targetEntityData,
                                                  SpeedRunnersCharacter* speedRunnersCharacter, SpeedRunnersSettingsData speedRunnersSettings, FP delta)
        {
            // Works out to 0.8, the fraction of MaxRunVelocity below which airborne steering is
            // still allowed.
            var airAccelerationAfterWallJumpThreshold = FP._0_50 + FP._0_20 + FP._0_10;

            var horizontalInput = FPMath.SignZero(targetEntityData.InputBuffer->NormalizedLeftStickX(frame));

            var movingDirection = targetEntityData.PhysicsBody->GlobalVelocity;
            var movSpeed = movingDirection.Magnitude;

            // The first matching branch below sets a speed cap, an acceleration and a friction.
            // The airborne block further down may replace them, and the end of the method writes
            // them to the body.
            var maxSpeedThreshold = speedRunnersSettings.MaxRunVelocity;

            var accelerationRate = FP._0;
            var frictionRate = FP._0;
            // bonusFriction stays 1 throughout, so each product with it equals the bare rate.
            var bonusFriction = FP._1;

            // Zero input or zero horizontal velocity never counts as opposite.
            var isGoingInOppositeDirectionAsVelocity =
                (movingDirection.X > FP._0 && horizontalInput < FP._0) || (movingDirection.X < FP._0 && horizontalInput > FP._0);

            var hasInviciDrill = !FrameCountUtils.IsFrameCountDownComplete(speedRunnersCharacter->InviciDrillFrames);

            // Grounded default friction; later branches overwrite it only where they assign
            // frictionRate.
            if (targetEntityData.PhysicsBody->Grounded == true)
            {
                //Apply ground deceleration to stop player
                frictionRate = speedRunnersSettings.GroundDeceleration;
            }

            // Braking has the highest priority. It targets zero speed and uses BrakeDeceleration
            // for both rates, raised 1.5× on an upslope, so a rate of 40 becomes 60.
            if (isGoingInOppositeDirectionAsVelocity == true)
            {
                //Please see the following variables in the physics asset for speed calculation: RunThresholdMax, GroundExtraFriction(Max,Min,Factor), AirExtraFriction(Max,Min,Factor)
                maxSpeedThreshold = 0;
                accelerationRate = speedRunnersSettings.BrakeDeceleration;
                frictionRate = accelerationRate;

                //extra friction is applied for upslopes only.
                if (targetEntityData.PhysicsBody->Grounded == true &&
                    PhysicsUtils.IsGoingUpSlope(FPMath.SignZero(movingDirection.X), targetEntityData.PhysicsBody->GroundNormal))
                {
                    accelerationRate = accelerationRate * FP._1_50;
                    frictionRate = frictionRate * FP._1_50;
                }
            }
            else if (hasInviciDrill == true)
            {
                maxSpeedThreshold = speedRunnersSettings.MaxBoostVelocity;

                if (movSpeed < speedRunnersSettings.MaxWalkVelocity)
                {
                    accelerationRate = speedRunnersSettings.BoostWalkAcceleration;
                }
                else if (movSpeed < speedRunnersSettings.MaxRunVelocity)
                {
                    accelerationRate = speedRunnersSettings.BoostRunAcceleration;
                }
                else if (movSpeed < speedRunnersSettings.MaxBoostVelocity)
                {
                    accelerationRate = speedRunnersSettings.BoostAcceleration;
                }
                else if (movSpeed > speedRunnersSettings.MaxBoostVelocity)
                {
                    frictionRate = speedRunnersSettings.BoostDeceleration * bonusFriction;
                }
            }
            else if (speedRunnersCharacter->IsBoostActive == true && targetEntityData.PhysicsBody->Grounded == true)
            {
                maxSpeedThreshold = speedRunnersSettings.MaxBoostVelocity;

                if (Sliding == true)
                {
                    frictionRate = speedRunnersSettings.SlideDecelerationForBoost * bonusFriction;
                }
                else if (movSpeed < speedRunnersSettings.MaxWalkVelocity)
                {
                    accelerationRate = speedRunnersSettings.BoostWalkAcceleration;
                }
                else if (movSpeed < speedRunnersSettings.MaxRunVelocity)
                {
                    accelerationRate = speedRunnersSettings.BoostRunAcceleration;
                }
                else if (movSpeed < speedRunnersSettings.MaxBoostVelocity)
                {
                    accelerationRate = speedRunnersSettings.BoostAcceleration;
                }
                else if (movSpeed > speedRunnersSettings.MaxBoostVelocity)
                {
                    frictionRate = speedRunnersSettings.BoostDeceleration * bonusFriction;
                }
                else
                {
                    // Don't accelerate if the player has reached max boost velocity.
                    accelerationRate = 0;
                }
            }
            else if (Sliding == false || (Swinging == true && movSpeed > speedRunnersSettings.MaxRunVelocity))
            {
                var groundDirection = new FPVector2(targetEntityData.PhysicsBody->GroundNormal.Y, -targetEntityData.PhysicsBody->GroundNormal.X);
                maxSpeedThreshold = speedRunnersSettings.MaxRunVelocity;

                // Only slow movement above the maximum speed using friction
                if (movSpeed > speedRunnersSettings.MaxBoostVelocity)
                {
                    if (targetEntityData.PhysicsBody->Grounded == false)
                    {
                        frictionRate = speedRunnersSettings.SuperBoostDeceleration * bonusFriction;
                    }
                }
                else if (movSpeed > speedRunnersSettings.MaxRunVelocity * SlopeMaxVelocityCorrection(groundDirection, targetEntityData.GameEntity->FacingDirection))
                {
                    //Handle max speed golf slopes
                    if (targetEntityData.PhysicsBody->Grounded == false) //Speed is nerfed while moving on the ground.
                    {
                        frictionRate = speedRunnersSettings.BoostDeceleration * bonusFriction;
                    }
                }
                else if (movSpeed > speedRunnersSettings.MaxWalkVelocity) //Note that friction will be applied when accelerationRate is zero.
                {
                    accelerationRate = speedRunnersSettings.RunAcceleration;
                }
                else
                {
                    accelerationRate = speedRunnersSettings.WalkAcceleration;
                }
            }
            else if (Swinging)
            {
                //Will remove velocity on any applied force when the player has no control over the character.
                maxSpeedThreshold = 0;
                accelerationRate = 0;
                frictionRate = 0;
            }
            else if (Sliding)
            {
                var groundDirection = new FPVector2(targetEntityData.PhysicsBody->GroundNormal.Y, -targetEntityData.PhysicsBody->GroundNormal.X);
                maxSpeedThreshold = 0;
                accelerationRate = 0;

                //Adding extra momentum when sliding downhill
                if (movSpeed > speedRunnersSettings.MaxRunVelocity * SlopeMaxVelocityCorrection(groundDirection, targetEntityData.GameEntity->FacingDirection))
                {
                    //Players can build boost when sliding, this extra deceleration will also serve to ensure the slide is meaningful.
                    frictionRate = speedRunnersSettings.SlideDecelerationPostBoosting * bonusFriction;
                }
                else if (targetEntityData.PhysicsBody->Grounded == true)
                {
                    //Apply friction while on ground to ensure controlled slide
                    frictionRate = speedRunnersSettings.SlideDeceleration * bonusFriction;
                }
            }
            else if (targetEntityData.PhysicsBody->Grounded == true)
            {
                maxSpeedThreshold = speedRunnersSettings.MaxRunVelocity;
                accelerationRate = speedRunnersSettings.RunAcceleration;
                frictionRate = speedRunnersSettings.GroundDeceleration * bonusFriction;
            }

            // In the air and not swinging, this block replaces the ground-style rates. It resets
            // the cap to MaxRunVelocity; only the boost and drill paths raise it again. Its
            // branches set friction too, except where they only zero accelerationRate.
            if (targetEntityData.PhysicsBody->Grounded == false && Swinging == false)
            {
                maxSpeedThreshold = speedRunnersSettings.MaxRunVelocity;

                // After boosting ends mid-air above run speed, the character only decelerates,
                // unless the drill is active.
                if (speedRunnersCharacter->WasJustBoosting == true
                    && FPMath.Abs(movingDirection.X) > speedRunnersSettings.MaxRunVelocity
                    && speedRunnersCharacter->IsBoostActive == false
                    && hasInviciDrill == false)
                {
                    accelerationRate = 0;
                    frictionRate = speedRunnersSettings.BoostDeceleration * bonusFriction;
                }
                else if (speedRunnersCharacter->WasJustHanging == true)
                {
                    // After hanging, steering helps only when moving the same way as the velocity
                    // and slower than 0.8 × run speed, for example under 8 at a run speed of 10.
                    // Otherwise both rates are zero.
                    if (FPMath.Abs(movingDirection.X) < speedRunnersSettings.MaxRunVelocity * airAccelerationAfterWallJumpThreshold &&
                       ((movingDirection.X > FP._0 && horizontalInput > FP._0) || (movingDirection.X < 0 && horizontalInput < FP._0)))
                    {
                        accelerationRate = speedRunnersSettings.AirAccelerationAfterWallJump;
                        frictionRate = accelerationRate * bonusFriction;
                    }
                    else
                    {
                        accelerationRate = 0;
                        frictionRate = 0;
                    }
                }
                else if (speedRunnersCharacter->IsBoostActive)
                {
                    maxSpeedThreshold = speedRunnersSettings.MaxBoostVelocity;

                    // Airborne boost bands use only horizontal speed, unlike the grounded bands,
                    // which use the full 2D speed.
                    if (FPMath.Abs(movingDirection.X) < speedRunnersSettings.MaxRunVelocity)
                    {
                        accelerationRate = speedRunnersSettings.BoostRunAcceleration;
                        frictionRate = accelerationRate * bonusFriction;
                    }
                    else if (FPMath.Abs(movingDirection.X) < speedRunnersSettings.MaxBoostVelocity)
                    {
                        accelerationRate = speedRunnersSettings.BoostAcceleration;
                        frictionRate = accelerationRate * bonusFriction;
                    }
                    else if (isGoingInOppositeDirectionAsVelocity == true)
                    {
                        accelerationRate = speedRunnersSettings.BoostAcceleration;
                        frictionRate = accelerationRate * bonusFriction;
                    }
                    else
                    {
                        accelerationRate = 0;
                    }
                }
                else if (hasInviciDrill == true)
                {
                    maxSpeedThreshold = speedRunnersSettings.MaxBoostVelocity;

                    if (FPMath.Abs(movingDirection.X) < speedRunnersSettings.MaxRunVelocity)
                    {
                        accelerationRate = speedRunnersSettings.BoostRunAcceleration;
                        frictionRate = accelerationRate * bonusFriction;
                    }
                    else if (FPMath.Abs(movingDirection.X) < speedRunnersSettings.MaxBoostVelocity)
                    {
                        accelerationRate = speedRunnersSettings.BoostAcceleration;
                        frictionRate = accelerationRate * bonusFriction;
                    }
                    else
                    {
                        accelerationRate = 0;
                    }
                }
                else if (isGoingInOppositeDirectionAsVelocity == true ||
                         FPMath.Abs(movingDirection.X) < speedRunnersSettings.MaxRunVelocity * airAccelerationAfterWallJumpThreshold)
                {
                    accelerationRate = speedRunnersSettings.AirAcceleration;
                    frictionRate = accelerationRate;
                }
                else
                {
                    accelerationRate = 0;
                    frictionRate = 0;
                }

                // These nudges change velocity directly, on top of the air rates written at the
                // end. At AirAcceleration 30 and delta 1/60, each frame adds 0.5 toward the input
                // side.
                if (horizontalInput < FP._0)
                {
                    if (speedRunnersCharacter->WasJustHanging == true
                        && movingDirection.X < FP._0
                        && movingDirection.X > -speedRunnersSettings.MaxRunVelocity * airAccelerationAfterWallJumpThreshold)
                    {
                        //Revert to pre swing physics limitations
                        targetEntityData.PhysicsBody->AddVelocityX(frame, -speedRunnersSettings.AirAccelerationAfterWallJump * delta);
                    }
                    else
                    {
                        targetEntityData.PhysicsBody->AddVelocityX(frame, -speedRunnersSettings.AirAcceleration * delta);
                    }
                }
                else if (horizontalInput > FP._0)
                {
                    if (speedRunnersCharacter->WasJustHanging == true
                        && movingDirection.X > FP._0
                        && movingDirection.X < speedRunnersSettings.MaxRunVelocity * airAccelerationAfterWallJumpThreshold)
                    {
                        //Revert to pre swing physics limitations
                        targetEntityData.PhysicsBody->AddVelocityX(frame, speedRunnersSettings.AirAccelerationAfterWallJump * delta);
                    }
                    else
                    {
                        targetEntityData.PhysicsBody->AddVelocityX(frame, speedRunnersSettings.AirAcceleration * delta);
                    }
                }

                //Apply drag of the players air velocity
                if (FPMath.Abs(movingDirection.X) > speedRunnersSettings.MaxSwingSpeed)
                {
                    targetEntityData.PhysicsBody->AddVelocityX(frame, FPMath.Sign(movingDirection.X) * -speedRunnersSettings.BoostDeceleration * bonusFriction * delta);
                }
                else if (FPMath.Abs(movingDirection.X) > speedRunnersSettings.MinVelocityForDrag)
                {
                    targetEntityData.PhysicsBody->AddVelocityX(frame, FPMath.Sign(movingDirection.X) * -speedRunnersSettings.AirDeceleration * bonusFriction * delta);
                }
            }

            // Input -1 with a cap of 10 targets -10; zero input targets 0 whatever the cap.
            targetEntityData.PhysicsBody->TargetVelocity.X = horizontalInput * maxSpeedThreshold;

            // Only the pair matching the current grounded state is written; the other pair keeps
            // its earlier value. Swinging zeroes all four.
            if (Swinging == false)
            {
                if (targetEntityData.PhysicsBody->Grounded == true)
                {
                    targetEntityData.PhysicsBody->RuntimePhysics.GroundAcceleration = accelerationRate;
                    targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = frictionRate;
                }
                else
                {
                    targetEntityData.PhysicsBody->RuntimePhysics.AirAcceleration = accelerationRate;
                    targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = frictionRate;
                }
            }
            else
            {
                targetEntityData.PhysicsBody->RuntimePhysics.GroundAcceleration = 0;
                targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = 0;
                targetEntityData.PhysicsBody->RuntimePhysics.AirAcceleration = 0;
                targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = 0;
            }
        }
    }
}
