/*
 * Sets a shockwave's Power in two phases: InitialPower when the state is entered, then
 * DefaultPower on every update after that. InitialPower therefore holds only until the first
 * OnUpdate call. Entities without a Shockwave component are left untouched.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class ShockwavePower_Behaviour : StateBehaviour {

        public FP InitialPower;
        public FP DefaultPower;

        protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            HasUpdateLogic = true;
            if (!EntityUtils.TryGetShockwave(frame, targetEntityData.Entity, out Shockwave* shockwave)) {
                return;
            }
            shockwave->Power = InitialPower;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
            if (!EntityUtils.TryGetShockwave(frame, targetEntityData.Entity, out Shockwave* shockwave)) {
                return;
            }
            // Reassigned on every update, so DefaultPower stays in force for as long as the state
            // keeps updating.
            shockwave->Power = DefaultPower;
        }
    }
}
