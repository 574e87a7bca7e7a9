/*
 * Drives a homing rocket. On execute it launches the rocket and picks or keeps a target; on each
 * update it counts down a retarget timer and steers the velocity toward a point just above the
 * target. FindTarget chooses the living character, other than the rocket's original owner, that
 * lies most in line with the rocket's current flight direction. Steering adds a fraction of the
 * gap between the desired and current velocity, and that fraction grows over time, so turns start
 * soft and get sharper. Target, steering fraction and retarget countdown live on the Rocket
 * component and are shared by all three methods.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class Rocket_Behaviour : StateBehaviour {

        /// <summary>
        /// Steering fraction per second for a rocket that had no target when it was executed.
        /// </summary>
        public FP InitialInterpolationSpeed = FP._2;
        /// <summary>
        /// Added to the steering fraction for each second of flight.
        /// </summary>
        public FP InterpolationSpeedIncrease = FP._0_50;
        public FP InitialSpeed = 20;
        /// <summary>
        /// Height of the aim point above the target's position, 1.5 by default.
        /// </summary>
        public FP TargetVerticalOffset = FP._1 + FP._0_50;
        /// <summary>
        /// Frames between target re-checks; FindTarget and an already set target both reset the
        /// countdown to this.
        /// </summary>
        public int FramesForNewTargetCheck = 30;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            HasUpdateLogic = true;
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            if (!EntityUtils.TryGetRocket(frame, targetEntityData.Entity, out Rocket* rocket)) {
                return;
            }

            bool hasTarget = false;
            if (rocket->Target == EntityRef.None) {
                // Launch at 45 degrees toward the facing side; e.g. with the default speed of 20
                // and facing 1 the velocity is (20, 20), which FindTarget then uses as the flight
                // direction.
                targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2(InitialSpeed * targetEntityData.GameEntity->FacingDirection, InitialSpeed));
                FindTarget(frame, targetEntityData, rocket, 0);
                rocket->InterpolationSpeed = InitialInterpolationSpeed;
            } else {
                // A target already set before execute starts with zero steering and a fresh
                // re-check countdown.
                hasTarget = true;
                rocket->InterpolationSpeed = FP._0;
                rocket->ReCheckTargetFrames = FramesForNewTargetCheck;
            }

            if (rocket->Target == EntityRef.None) {
                // With still no target, the launch velocity is set again and execute ends.
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.GameEntity->OriginalOwner, out SpeedRunnersCharacter* speedRunnersCharacter)) {
                    targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2(InitialSpeed * targetEntityData.GameEntity->FacingDirection, InitialSpeed));
                    return;
                }
            } else {
                if (EntityUtils.TryGetTransform(frame, rocket->Target, out Transform2D* targetTransform)) {
                    FPVector2 targetPosition = targetTransform->Position;
                    targetPosition.Y += TargetVerticalOffset;
                    FPVector2 virtualTargetDirection = (targetPosition - targetEntityData.Transform->Position).Normalized;
                    // hasTarget is false here only when the target was found just now; then only
                    // the target's side is used, giving (±1, 1.5) normalised, about (0.55, 0.83),
                    // times InitialSpeed.
                    if (!hasTarget) {
                        //no target, fly forwards!
                        if (virtualTargetDirection.X > 0) {
                            virtualTargetDirection = new FPVector2(FP._1, FP._1_50).Normalized;
                        } else {
                            virtualTargetDirection = new FPVector2(-FP._1, FP._1_50).Normalized;
                        }
                    }
                    
                    // Otherwise the direction points straight at the aim point; either way the
                    // speed becomes InitialSpeed.
                    targetEntityData.PhysicsBody->SetVelocity(frame, virtualTargetDirection * InitialSpeed);
                }
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
            if (!EntityUtils.TryGetRocket(frame, targetEntityData.Entity, out Rocket* rocket)) {
                return;
            }

            FP deltaTime = GameTimeManager.DeltaTime(frame);
            // The countdown ticks on every update, and having no target or a completed countdown
            // triggers a fresh search.
            rocket->ReCheckTargetFrames = FrameCountUtils.UpdateFrameCountdown(frame, rocket->ReCheckTargetFrames);
            if (rocket->Target == EntityRef.None || FrameCountUtils.IsFrameCountDownComplete(rocket->ReCheckTargetFrames)) {
                FindTarget(frame, targetEntityData, rocket, currentFrame);
            }

            if (rocket->Target != EntityRef.None) {
                if (EntityUtils.TryGetTransform(frame, rocket->Target, out Transform2D* targetTransform)
                    && EntityUtils.TryGetPhysicsBody(frame, rocket->Target, out PhysicsBody* targetPhysicsBody)) {
                    // The steering fraction climbs linearly; e.g. starting at 2 with the default
                    // 0.5 per second, it is 3 after two seconds.
                    rocket->InterpolationSpeed += InterpolationSpeedIncrease * deltaTime;

                    FPVector2 targetVelocity = targetPhysicsBody->GetTotalVelocity(frame);
                    // The aim point leads the target by one step of its velocity and is lifted by
                    // TargetVerticalOffset.
                    FPVector2 virtualTargetDirection = ((targetTransform->Position + FPVector2.Up * TargetVerticalOffset + targetVelocity * deltaTime) - targetEntityData.Transform->Position).Normalized;
                    virtualTargetDirection *= InitialSpeed;
                    FPVector2 currentVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
                    FPVector2 targetChange = virtualTargetDirection - currentVelocity;
                    // Only a share of the gap is added each step; e.g. a fraction of 2 at a delta
                    // of 1/60 closes 1/30 of the difference between desired and current velocity.
                    FPVector2 velocity = targetChange * rocket->InterpolationSpeed * deltaTime;
                    targetEntityData.PhysicsBody->AddVelocity(frame, velocity);
                }
            }
        }

        private unsafe void FindTarget(Frame frame, CachedEntityData rocketEntityData, Rocket* rocket, int currentFrame) {
            ComponentFilter<SpeedRunnersCharacter, Transform2D> componentFilter = frame.Filter<SpeedRunnersCharacter, Transform2D>();

            // Starting below any possible dot product lets the first eligible character win unless
            // a later one lines up better; a tie keeps the earlier one.
            FP currentLargestDot = FP.MinValue;
            EntityRef bestTargetEntityRef = EntityRef.None;
            while (componentFilter.NextUnsafe(out EntityRef entityRef, out SpeedRunnersCharacter* character, out Transform2D* transform)) {
                if (rocketEntityData.GameEntity->OriginalOwner == entityRef) {
                    continue;
                }
                if (character->Alive == false) {
                    continue;
                }

                FPVector2 virtualTargetDirection = (transform->Position - rocketEntityData.Transform->Position).Normalized;

                // The rocket's current flight direction; right after launch this is the 45 degree
                // velocity set in execute.
                FPVector2 currentMovingDirection = rocketEntityData.PhysicsBody->GetTotalVelocity(frame).Normalized;

                FP dot = FPVector2.Dot(virtualTargetDirection, currentMovingDirection);
                if (dot > currentLargestDot) {
                    currentLargestDot = dot;
                    bestTargetEntityRef = entityRef;
                }
            }
            // With no eligible character, Target becomes None; the countdown is reset in either
            // case.
            rocket->Target = bestTargetEntityRef;
            rocket->ReCheckTargetFrames = FramesForNewTargetCheck;
        }
    }
}
