/*
 * Moves a shockwave entity from where it spawned to a point ahead of its owner. Execute fixes both
 * end points from the owner's velocity and item charge. Each update then places the entity along
 * that line, guided by an animation curve, until InterpolationFramesDuration frames have passed,
 * when the state is marked finished.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class Shockwave_Behaviour : StateBehaviour {

        public FPAnimationCurve InterpolationCurve;
        /// <summary>
        /// Seconds of owner velocity added to the spawn point when projecting forward.
        /// </summary>
        public FP ShockwaveDelay = FP._0_50;
        public int InterpolationFramesDuration = 30;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            HasUpdateLogic = true;
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            if (!EntityUtils.TryGetShockwave(frame, targetEntityData.Entity, out Shockwave* shockwave)) {
                return;
            }

            EntityRef ownerEntity = targetEntityData.GameEntity->OriginalOwner;
            SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            // If the owner lacks a physics body or character, the start and target positions are
            // not written here.
            if (EntityUtils.TryGetPhysicsBody(frame, ownerEntity, out PhysicsBody* ownerPhysicsBody)
                && EntityUtils.TryGetSpeedRunnersCharacter(frame, ownerEntity, out SpeedRunnersCharacter* ownerSpeedRunnersCharacter)) {
                FPVector2 ownerVelocity = ownerPhysicsBody->GetTotalVelocity(frame);
                FPVector2 startingPosition = targetEntityData.Transform->Position + ownerVelocity * ShockwaveDelay;
                // Extra push along the owner's direction, up to half the maximum run speed at full
                // charge; e.g. velocity (10, 0), delay 0.5, charge 1 and MaxRunVelocity 12 give a
                // target 5 + 6 = 11 units to the right.
                FPVector2 downforceOffset = ownerSpeedRunnersCharacter->ItemPowerCharged * FP._0_50 * ownerVelocity.Normalized * speedRunnersSettingsData.MaxRunVelocity;
                shockwave->InitialPosition = targetEntityData.Transform->Position;
                shockwave->TargetPosition = startingPosition + downforceOffset;
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
            if (!EntityUtils.TryGetShockwave(frame, targetEntityData.Entity, out Shockwave* shockwave)) {
                return;
            }

            // On the finishing frame the entity is not moved again.
            if (FrameCountUtils.IsFrameCounterComplete(currentFrame, InterpolationFramesDuration)) {
                MarkAsFinished(frame, stateMachineOwner);
                return;
            }

            // Progress runs from 0 toward 1 over the duration; e.g. frame 15 of 30 feeds 0.5 to
            // the curve, whose output sets how far along the line the entity sits.
            FP percentage = (FP)currentFrame / InterpolationFramesDuration;
            FP t = InterpolationCurve.Evaluate(percentage);
            targetEntityData.Transform->Position = FPVector2.Lerp(shockwave->InitialPosition, shockwave->TargetPosition, t);
        }
    }
}
