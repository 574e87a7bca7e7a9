/*
 * Watches the use-pickup button on every update and fires the character's item use in one of two
 * modes. One mode fires on a buffered press. The other fires on a buffered release, or
 * automatically once the charge is full when the character allows that. Each use records which way
 * the item should face and then runs the configured event group, and holding the button separately
 * builds up the item charge over time.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class ItemUseCheck_Behaviour : StateBehaviour {

        /// <summary>
        /// Group executed right after every item use, in either mode.
        /// </summary>
        public ExecuteGroupEvent ItemUsedGroup;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            // All the work is in OnUpdate, which is switched on here.
            HasUpdateLogic = true;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
            // Settings 
            GameplayInputSettingsData inputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);

            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out SpeedRunnersCharacter* speedRunnersCharacter)) {
                if (speedRunnersCharacter->ItemUseMode == ItemButtonUseMode.OnButtonPress) {
                    // The press may have happened up to UseItemBufferFrames frames back, so a
                    // press a few frames early still counts.
                    if (targetEntityData.InputBuffer->WasButtonJustPressed(InputFlag.UsePickup, out int _, -1, inputSettingsData.GameSpecificButtonSettings.UseItemBufferFrames, true)) {
                        // Stick direction wins when the stick is off centre; with it centred, the
                        // current facing direction is kept.
                        speedRunnersCharacter->FacingDirectionOnItemUse = (targetEntityData.InputBuffer->CurrentLeftStickX != 0) ? FPMath.SignInt(targetEntityData.InputBuffer->CurrentLeftStickX) : targetEntityData.GameEntity->FacingDirection;
                        speedRunnersCharacter->UseItem(frame);
                        ExecuteGroup(frame, targetEntityData, ItemUsedGroup);
                    }
                } else if (speedRunnersCharacter->ItemUseMode == ItemButtonUseMode.OnButtonRelease) {
                    // Auto-use fires as soon as the charge is at least 1, with no release needed.
                    if ((speedRunnersCharacter->AutoUseItemOnFullCharge == true && speedRunnersCharacter->ItemPowerCharged >= FP._1) || targetEntityData.InputBuffer->WasButtonJustReleased(InputFlag.UsePickup, out int _, -1, inputSettingsData.GameSpecificButtonSettings.UseItemBufferFrames, true)) {
                        speedRunnersCharacter->FacingDirectionOnItemUse = (targetEntityData.InputBuffer->CurrentLeftStickX != 0) ? FPMath.SignInt(targetEntityData.InputBuffer->CurrentLeftStickX) : targetEntityData.GameEntity->FacingDirection;
                        speedRunnersCharacter->UseItem(frame);
                        ExecuteGroup(frame, targetEntityData, ItemUsedGroup);
                    }
                }

                // Charging runs after the use check, so a charge that reaches 1 in this update can
                // only trigger auto-use in the next one.
                if (targetEntityData.InputBuffer->IsButtonHold(InputFlag.UsePickup) == true) {
                    // Charge grows by ItemPowerIncrease per second and is clamped to 0..1; e.g. an
                    // increase of 2 at 60 updates per second adds 1/30 each frame and is full
                    // after 30 held frames.
                    speedRunnersCharacter->ItemPowerCharged = FPMath.Clamp(speedRunnersCharacter->ItemPowerCharged + speedRunnersCharacter->ItemPowerIncrease * GameTimeManager.DeltaTime(frame), 0, 1);
                }
            }
        }
    }
}
