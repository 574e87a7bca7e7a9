/*
 * Waits while the glass is broken, then finishes the state. Non-restorable glass finishes at once.
 * Restorable glass finishes once the counter reaches FramesToRestore, and then OnRestoreReadyGroup
 * also runs.
 */
using Photon.Deterministic;

namespace Quantum
{
    [System.Serializable]
    public class BreakableGlassInactive_Behaviour : StateBehaviour
    {
        /// <summary>
        /// Events that run when the restore countdown completes; they never run for non-restorable
        /// glass.
        /// </summary>
        public ExecuteGroupEvent OnRestoreReadyGroup;
        
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // Enables the per-frame OnUpdate that does the waiting.
            HasUpdateLogic = true;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
            if (!EntityUtils.TryGetBreakableGlass(frame, targetEntityData.Entity, out var glass)) return;

            // Finish state if glass is not restorable
            if (!glass->IsRestorable)
            {
                // Finishes on the first update and skips OnRestoreReadyGroup entirely.
                MarkAsFinished(frame, stateMachineOwner);
                return;
            }
            
            // Check if time to finish state and execute new events
            if (FrameCountUtils.IsFrameCounterComplete(currentFrame, glass->FramesToRestore))
            {
                // currentFrame is the counter OnUpdate receives, compared against FramesToRestore;
                // the state is marked finished before the restore group runs.
                MarkAsFinished(frame, stateMachineOwner);
                ExecuteGroup(frame, targetEntityData, OnRestoreReadyGroup);
            }
        }
    }
}
