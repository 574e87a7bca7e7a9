/*
 * Gives the target armor for the life of the behaviour through its CombatArmor component.
 * OnExecute copies SuperArmor, and copies ArmorPoints into Armor only when CumulativeDamageBased
 * is set. OnExit sets SuperArmor to false and, in cumulative mode, sets Armor to 0, rather than
 * restoring earlier values. Without a CombatArmor component, both hooks do nothing.
 */
using System;

namespace Quantum
{
    [Serializable]
    public class SetupArmor_Behaviour : StateBehaviourWithEndFrame
    {
        public Boolean SuperArmor = false;
        public Boolean CumulativeDamageBased = false;
        /// <summary>
        /// The inspector shows ArmorPoints only when CumulativeDamageBased is true, which is the
        /// only case where it is used.
        /// </summary>
        [Quantum.Inspector.DrawIf("CumulativeDamageBased", 1, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public Int32 ArmorPoints = 0;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (EntityUtils.TryGetCombatArmor(frame, targetEntityData.Entity, out CombatArmor* armor))
            {
                armor->SuperArmor = SuperArmor;

                if(CumulativeDamageBased)
                {
                    armor->Armor = ArmorPoints;
                }
            }
        }

        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (EntityUtils.TryGetCombatArmor(frame, targetEntityData.Entity, out CombatArmor* armor))
            {
                armor->SuperArmor = false;

                if (CumulativeDamageBased)
                {
                    armor->Armor = 0;
                }
            }
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
