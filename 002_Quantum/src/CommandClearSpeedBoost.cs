/*
 * Sets the boost of the character on EntityRef to 0 through SetBoost, so any stored boost is
 * cleared. An entity without a SpeedRunnersCharacter is ignored, and only the entity reference is
 * serialized.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandClearSpeedBoost : BaseCommand
    {
        public EntityRef EntityRef;

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref EntityRef);
        }

        public override unsafe void Execute(Frame frame)
        {
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, EntityRef, out SpeedRunnersCharacter* speedRunnersCharacter))
            {
                speedRunnersCharacter->SetBoost(frame, 0);
            }
        }
    }
}
