/*
 * Passes SectionIndex to a MechanicTutorialGameMode's OnSectionInfoSetup, and does nothing under
 * any other mode or when no mode is found. The index is the command's only serialized field.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandSetupMechanicTutorialSection : BaseCommand
    {
        public int SectionIndex;

        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame, out var mode))
            {
                if (mode is MechanicTutorialGameMode tutorialGameMode)
                {
                    tutorialGameMode.OnSectionInfoSetup(frame, SectionIndex);
                }
            }
        }

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref SectionIndex);
        }
    }
}
