/*
 * Records a player statistic on execute by calling the PlayerStats method that matches the
 * configured event type. Entities without a PlayerStats component are skipped.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class PlayerStat_Behaviour : StateBehaviour {

        [DrawWithLabel]
        public PlayerStatEventType EventType;
        /// <summary>
        /// The inspector shows hitType only while EventType is Grabbed.
        /// </summary>
        [DrawIf("EventType", (long)PlayerStatEventType.Grabbed, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
        public HitType hitType;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            if (!EntityUtils.TryGetPlayerStats(frame, targetEntityData.Entity, out PlayerStats* playerStats)) {
                return;
            }

            // Event types with no branch in this chain make no call.
            if (EventType == PlayerStatEventType.Deflected) {
                playerStats->DeflectedEvent(frame);
            } else if (EventType == PlayerStatEventType.Block) {
                playerStats->BlockEvent(frame);
            } else if (EventType == PlayerStatEventType.Taunt) {
                playerStats->TauntEvent(frame);
            } else if (EventType == PlayerStatEventType.Treasure) {
                playerStats->TreasureEvent(frame);
            } else if (EventType == PlayerStatEventType.Combo) {
                // Combo reads the state machine owner's ComboCount variable rather than anything
                // on the target entity.
                FP comboCount = stateMachineOwner.StateMachine->GetVariable(frame, "ComboCount");
                // Only exact counts of 2 and 3 record a stat; a combo of 1 or 4, for example,
                // records nothing.
                if (comboCount == 2) {
                    playerStats->DoubleCombo(frame);
                } else if (comboCount == 3) {
                    playerStats->TripleCombo(frame);
                }
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
        }
    }
}
