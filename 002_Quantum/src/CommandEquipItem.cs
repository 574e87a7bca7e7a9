/*
 * Equips or unequips an item on the character at EntityRef. The item is sent as an integer hash,
 * and ItemHash is serialized before EntityRef.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandEquipItem : BaseCommand
    {
        public int ItemHash;
        public EntityRef EntityRef;

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref ItemHash);
            stream.Serialize(ref EntityRef);
        }

        public override unsafe void Execute(Frame frame)
        {
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, EntityRef, out SpeedRunnersCharacter* speedRunnersCharacter))
            {
                // An ItemHash of 0 means no item, so the character is unequipped. Any other hash
                // goes to EquipItem with true as its third argument.
                if (ItemHash == 0)
                {
                    speedRunnersCharacter->UnequipItem(frame);

                }
                else
                {
                    speedRunnersCharacter->EquipItem(frame, ItemHash, true);
                }
            }
        }
    }
}
