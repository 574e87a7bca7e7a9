/*
 * Writes the sent Active value into FlyModeEnabled on every entity that has a
 * SpeedRunnersCharacter, so all characters switch together. Active is the only payload.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandToggleFlyMode : BaseCommand
    {
        public bool Active;

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref Active);
        }

        public override unsafe void Execute(Frame frame)
        {
            var filter = frame.Filter<SpeedRunnersCharacter>();

            while (filter.NextUnsafe(out var _, out var src))
            {
                src->FlyModeEnabled = Active;
            }
        }
    }
}
