/*
 * Adds a configured status effect to the target entity when the behaviour executes, with the
 * origin entity resolved from the state machine owner rather than the target. OnExecute needs both
 * a status effects holder on the target and a resolvable origin, and does nothing if either is
 * missing. Unless AffectOriginEntity is set, IsOriginEntity blocks the effect in two cases: when
 * the target is the origin itself, or when the target belongs to the same pair of characters as
 * the origin, found through the partners manager. OnEnter, OnExit and OnUpdate are empty.
 */
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using System;
using System.Linq;

namespace Quantum
{
    [Serializable]
    public class AddStatusEffect_Behaviour : StateBehaviour
    {

        public HashString StatusEffectId;

        [Quantum.Inspector.Tooltip("If is set to true the status effect can be applied to the entity creating the effect or its partner")]
        public Boolean AffectOriginEntity = false;

        [Quantum.Inspector.Header("Origin entity is taken from the entity that executes this behaviour, not the target entity, in other words from the state machine owner entity")]
        [Quantum.Inspector.Tooltip("Origin entity is taken from the entity that executes this behaviour, not the target entity, in other words from the state machine owner entity")]
        public BehaviourTargetEntity OriginEntity = BehaviourTargetEntity.Self;
        /// <summary>
        /// Only read when OriginEntity is FindByIndex, and the inspector hides it otherwise; it is
        /// passed together with OriginEntity to EntityUtils.TryGetTargetEntity.
        /// </summary>
        [Quantum.Inspector.DrawIf("OriginEntity", (Int32)BehaviourTargetEntity.FindByIndex, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public HashString OriginIndexParameterID;

        /// <summary>
        /// Passed to AddStatusEffect as the origin id, alongside the origin entity; it defaults to
        /// a hash of this class's name.
        /// </summary>
        public HashString OriginId = new HashString("AddStatusEffect_Behaviour");


        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (EntityUtils.TryGetStatusEffectsHolder(frame, targetEntityData.Entity, out StatusEffectsHolder* holder) && EntityUtils.TryGetTargetEntity(frame, stateMachineOwner, OriginEntity, OriginIndexParameterID, out CachedEntityData originEntity))
            {
                // The origin check runs only when AffectOriginEntity is false, so setting that
                // flag lets the effect land on the origin or its partner.
                if (!AffectOriginEntity && IsOriginEntity(frame, originEntity, targetEntityData))
                {
                    return;
                }

                holder->AddStatusEffect(frame, StatusEffectId, OriginId, originEntity.Entity);
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {

        }

        private unsafe Boolean IsOriginEntity(Frame frame, CachedEntityData originEntity, CachedEntityData targetEntityData)
        {
            if(originEntity.Entity == targetEntityData.Entity)
            {
                return true;
            }

            EntityRef targetEntityRef;
            // A target that is not a character is matched through its Owner, so the partner lookup
            // starts from the character that owns it.
            if (targetEntityData.GameEntity->EntityType != GameEntityType.Character)
            {
                targetEntityRef = targetEntityData.GameEntity->Owner;
            }
            else
            {
                targetEntityRef = targetEntityData.Entity;
            }

            if (PartnersManager.TryFind(frame, targetEntityRef, out PartnersManager* partnersManager, out EntityRef _) && frame.TryResolveList(partnersManager->CharacterEntities, out QList<EntityRef> characters))
            {
                // idx is the other of slots 0 and 1: a current index of 0 gives 1, and any other
                // current index gives 0. This way the current character and one partner slot are
                // both tested.
                Int32 idx = partnersManager->CurrentCharacterIndex == 0 ? 1 : 0;
                Int32 currentIdx = partnersManager->CurrentCharacterIndex;

                // Origins are resolved the same way as targets: an origin that is not a character
                // is compared by its Owner, and a character is compared by its own entity.
                if (originEntity.GameEntity->EntityType != GameEntityType.Character)
                {
                    if (characters[idx] == originEntity.GameEntity->Owner || characters[currentIdx] == originEntity.GameEntity->Owner)
                    {
                        return true;
                    }
                }
                else
                {
                    if (characters[idx] == originEntity.Entity || characters[currentIdx] == originEntity.Entity)
                    {
                        return true;
                    }
                }
            }

            // Also reached when no partners manager is found or its character list cannot be
            // resolved, so in that case only a direct entity match counts.
            return false;
        }

    }
}
