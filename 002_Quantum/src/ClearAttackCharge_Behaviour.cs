/*
 * Clears the target's attack charge state on execute. If the target has a CombatCharge component,
 * the charge multiplier is turned off and its multiplier id and power are set to zero; without the
 * component nothing changes. The other hooks are empty.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class ClearAttackCharge_Behaviour : StateBehaviour
    {
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (EntityUtils.TryGetCombatCharge(frame, targetEntityData.Entity, out CombatCharge* charge))
            {
                charge->UseChargeMultiplier = false;
                charge->ChargeAttackMultiplierID = 0;
                charge->ChargeAttackPower = 0;
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
