/*
 * Tells the target's Combat component that it has been knocked out when the behaviour executes,
 * returning early if the target has no Combat component; every other hook is empty.
 */
using System;

namespace Quantum
{
    [Serializable]
    public class KnockOut_Behaviour : StateBehaviour
    {
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if(targetEntityData.Combat == null)
            {
                return;
            }

            targetEntityData.Combat->NotifyKnockOut(frame);
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
