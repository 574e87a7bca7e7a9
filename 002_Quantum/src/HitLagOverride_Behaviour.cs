/*
 * Applies a hitlag frame override to the target's Combat component for the life of the behaviour.
 * OnExecute writes the value of HitlagOverrideFrames, truncated to an integer, and OnExit sets the
 * override back to -1.
 */
using System;

namespace Quantum
{
    [Serializable]
    public class HitLagOverride_Behaviour : StateBehaviourWithEndFrame
    {

        [DrawWithLabel]
        public EntityVariable HitlagOverrideFrames;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // The variable is evaluated against the target entity each time execute runs.
            targetEntityData.Combat->HitlagFramesOverride = (Int32)HitlagOverrideFrames.GetValue(frame, targetEntityData);
        }

        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
           targetEntityData.Combat->HitlagFramesOverride = -1;
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
