/*
 * Decides, on a single execute, whether a SpeedRunners character should step up over a ledge in
 * front of it, and if so hands the step-up over to fields on the character. It needs the character
 * to be not falling and pushing the stick toward its facing side. It then casts a line forward
 * above the wall and, only when that line is clear, a line downward to find the top of the ledge.
 * The other three state hooks are empty.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class CheckForLedgeClimb_Behaviour : StateBehaviour {

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            // Entities without a SpeedRunnersCharacter component skip the whole check.
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out SpeedRunnersCharacter* speedRunnersCharacter)) {
                // InvertFacingDirection runs before FacingDirection is read, so the input match
                // and the forward cast below both use the value it leaves.
                targetEntityData.GameEntity->InvertFacingDirection(frame, targetEntityData.GameEntity);

                FPVector2 velocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
                // Only rising or level motion (Y of zero or more) may climb; a falling character
                // leaves here.
                if (velocity.Y < 0) {
                    return;
                }

                // SignZero turns the stick into -1, 0 or 1, so any push counts whatever its
                // strength; no push, or a push away from the facing side, ends the check.
                FP horizontalInput = FPMath.SignZero(targetEntityData.InputBuffer->NormalizedLeftStickX(frame));
                if (horizontalInput == 0 || horizontalInput != targetEntityData.GameEntity->FacingDirection) {
                    return;
                }

                SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
                // Both casts share this floor mask, which is requested with thin platforms
                // ignored.
                int layerMask = PhysicsUtils.GetFloorLayerMask(frame, ignoreThinPlatforms: true);

                FPVector2 aboveWallCheckLinecastStart = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, speedRunnersSettingsData.AboveWallCheckLinecastStart);
                // The forward cast runs toward the facing side; e.g. facing 1 with a distance of 2
                // ends two units to the right of the start point.
                FPVector2 aboveWallCheckLinecastEnd = aboveWallCheckLinecastStart + FPVector2.Right * targetEntityData.GameEntity->FacingDirection * speedRunnersSettingsData.AboveWallCheckLinecastDistance;

                // Debug lines are only sent when running in the editor.
                if (frame.RuntimeConfig.IsEditor) {
                    frame.Events.DrawDebugLine(aboveWallCheckLinecastStart, aboveWallCheckLinecastEnd, speedRunnersSettingsData.StepUpLinecastColor);
                }
                
                LinecastHitInfo hitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, aboveWallCheckLinecastStart, aboveWallCheckLinecastEnd, aboveWallCheckLinecastStart, layerMask, false, null, null);
                // A hit here means the space above the wall is blocked, so no step-up happens.
                if (hitInfo.Hit == null) {
                    // no wall, so do the next check

                    FPVector2 stepUpLinecastStart = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, speedRunnersSettingsData.StepUpLinecastStart);
                    // The second cast points straight down from the step-up start, looking for the
                    // ledge top.
                    FPVector2 stepUpLinecastEnd = stepUpLinecastStart + FPVector2.Down * speedRunnersSettingsData.StepUpLinecastDistance;
                    if (frame.RuntimeConfig.IsEditor) {
                        frame.Events.DrawDebugLine(stepUpLinecastStart, stepUpLinecastEnd, speedRunnersSettingsData.StepUpLinecastColor);
                    }

                    LinecastHitInfo stepUpHitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, stepUpLinecastStart, stepUpLinecastEnd, stepUpLinecastStart, layerMask, false, null, null);
                    if (stepUpHitInfo.Hit != null) {
                        // The hit point becomes the step-up destination and the step lasts a fixed
                        // 40 frames; the movement itself is left to whatever reads these fields.
                        speedRunnersCharacter->IsSteppingOverLedge = true;
                        speedRunnersCharacter->SteppingTargetPosition = stepUpHitInfo.Hit.Value.Point;
                        speedRunnersCharacter->SteppingOverLedgeFrames = 40;
                    }
                }
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
        }
    }
}
