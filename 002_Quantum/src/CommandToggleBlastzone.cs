/*
 * Sets the blastzone's TriggerEnabled to the sent BlastzoneActive flag. If Blastzone.TryFind finds
 * none in the frame, the command does nothing.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandToggleBlastzone : BaseCommand
    {
        public bool BlastzoneActive;
        
        public override unsafe void Execute(Frame frame)
        {
            if (Blastzone.TryFind(frame, out var blastzone))
            {
                blastzone->TriggerEnabled = BlastzoneActive;
            }
        }

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref BlastzoneActive);
        }
    }
}
