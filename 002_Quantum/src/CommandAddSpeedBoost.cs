/*
 * Adds Amount to the boost of the SpeedRunnersCharacter on EntityRef through AddBoost, and skips
 * entities without that component. Amount is serialized before EntityRef, and writing and reading
 * share that order.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandAddSpeedBoost : BaseCommand
    {
        public FP Amount;
        public EntityRef EntityRef;

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref Amount);
            stream.Serialize(ref EntityRef);
        }

        public override unsafe void Execute(Frame frame)
        {
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, EntityRef, out SpeedRunnersCharacter* speedRunnersCharacter))
            {
                speedRunnersCharacter->AddBoost(frame, Amount);
            }
        }
    }
}
