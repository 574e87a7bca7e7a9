/*
 * Clears the Combat component's record of entities hit, at chosen points in the state.
 * ClearOnExecute clears it once on execute. OnUpdate clears it on every update whose currentFrame
 * equals an entry of FramesToRefreshAttack, so an empty array means no clearing during updates.
 * Targets without a Combat component are skipped.
 */
using System;

namespace Quantum
{
    [Serializable]
    public class RefreshAttack_Behaviour : StateBehaviour
    {
        public Int32[] FramesToRefreshAttack = new Int32[0];

        public Boolean ClearOnExecute = false;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            HasUpdateLogic = true;
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (ClearOnExecute && targetEntityData.Combat != null)
            {
                targetEntityData.Combat->ClearEntitiesHit(frame);
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {
            for(Int32 i = 0; i < FramesToRefreshAttack.Length; i++)
            {
                if(currentFrame == FramesToRefreshAttack[i] && targetEntityData.Combat != null)
                {
                    targetEntityData.Combat->ClearEntitiesHit(frame);
                }
            }
        }
    }
}
