/*
 * Detects the start of a slope surf on execute. A character that is rising fast enough while
 * moving up a slope, with its notification cooldown finished, gets a visual effect, an optional
 * sound and, in a mechanic tutorial, a cleared goal. The cooldown stored on the character stops
 * this from firing again until it counts down.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class CheckSlopeSurfSetup_Behaviour : StateBehaviour {

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            // Entities without a SpeedRunnersCharacter component are ignored.
            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out SpeedRunnersCharacter* speedRunnersCharacter)) {
                return;
            }

            SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

            FPVector2 velocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
            // All three must hold: the cooldown has elapsed, upward speed is at least the
            // configured threshold, and the ground normal is a rising slope in the direction of
            // horizontal travel (the sign of X velocity).
            if (FrameCountUtils.IsFrameCountDownComplete(speedRunnersCharacter->SlopeSurfNotificationCooldown)
                && velocity.Y >= speedRunnersSettingsData.SlopeSurfVerticalVelocityThreshold
                && PhysicsUtils.IsGoingUpSlope(FPMath.Sign(velocity.X), targetEntityData.PhysicsBody->GroundNormal)) {

                // Rearming the cooldown first means later executes in the same window skip
                // everything below.
                speedRunnersCharacter->SlopeSurfNotificationCooldown = speedRunnersSettingsData.SlopeSurfCooldown;
                frame.Events.PlayVFX(speedRunnersSettingsData.SlopeSurfActivationVFX_ID.Hash, targetEntityData.Entity, default(VFXPlayAttributes));

                // Play Sound
                if (speedRunnersSettingsData.SlopeSurfActivationSFX_ID != 0) {
                    frame.Events.PlaySFX(speedRunnersSettingsData.SlopeSurfActivationSFX_ID.Value, targetEntityData.Transform->Position, FP._0, false, targetEntityData.Entity);
                }

                // Notify Tutorial that we did a Slope Surf :D
                if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode) && gameMode is MechanicTutorialGameMode) {
                    // The type test above has already confirmed the game mode, so this cast yields
                    // the tutorial mode.
                    MechanicTutorialGameMode mechanicGameMode = gameMode as MechanicTutorialGameMode;
                    mechanicGameMode?.ClearGoal(frame, speedRunnersSettingsData.SlopeSurfGoalID.Hash);
                }
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
        }
    }
}
