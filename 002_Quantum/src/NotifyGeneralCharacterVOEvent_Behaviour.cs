/*
 * On execute, forwards up to two voice-over notifications as frame events: a character event tied
 * to the target entity and an announcer event with no entity. Each one left at None is skipped, so
 * a state can send either one, both or neither.
 */
namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class NotifyGeneralCharacterVOEvent_Behaviour : StateBehaviour {
        
        /// <summary>
        /// Sent together with the target entity, unlike the announcer event.
        /// </summary>
        public GameplayCharacterVOEvent CharacterVOEvent;
        public GameplayAnnouncerVOEvent AnnouncerVOEvent;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            if (CharacterVOEvent != GameplayCharacterVOEvent.None) {
                frame.Events.NotifyVOCharacterEvent(targetEntityData.Entity, CharacterVOEvent);
            }

            if (AnnouncerVOEvent != GameplayAnnouncerVOEvent.None) {
                frame.Events.NotifyVOAnnouncerEvent(AnnouncerVOEvent);
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
        }
    }
}
