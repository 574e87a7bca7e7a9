/*
 * When a collector character enters the treasure's trigger, the treasure's value moves into that
 * character's score. The treasure is then zeroed, the trigger disabled and a score-update event
 * raised with the new total.
 */
using System;
using System.Runtime.CompilerServices;

namespace Quantum
{
    [System.Serializable]
    public class CollectorTreasureTriggered_Behaviour : StateBehaviour
    {
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // All three lookups must succeed; an entering entity that is not a collector character
            // leaves the treasure untouched.
            if (EntityUtils.TryGetTrigger(frame, targetEntityData.Entity, out var trigger) &&
                EntityUtils.TryGetCollectorTreasure(frame, targetEntityData.Entity, out var collectorTreasure) &&
                EntityUtils.TryGetCollectorCharacter(frame, trigger->TriggerEnterEntity, out var collectorCharacter))
            {
                collectorCharacter->Score += collectorTreasure->Value;
                // Zeroing the value means any later execution for this treasure adds nothing to a
                // score.
                collectorTreasure->Value = 0;
                trigger->Disable(frame);
                
                // Carries the entering entity and its new total; e.g. a score of 3 plus a treasure
                // value of 5 sends 8.
                frame.Events.OnCollectorScoreUpdate(trigger->TriggerEnterEntity, collectorCharacter->Score);
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
        }
    }
}
