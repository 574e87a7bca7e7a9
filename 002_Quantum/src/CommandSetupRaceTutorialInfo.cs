/*
 * Passes IsInitialSection to a RaceTutorialGameMode's OnInfoSetup, and has no effect under any
 * other mode or without one. The flag is the only serialized field.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandSetupRaceTutorialInfo : BaseCommand
    {
        public bool IsInitialSection;

        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame, out var mode))
            {
                if (mode is RaceTutorialGameMode tutorialGameMode)
                {
                    tutorialGameMode.OnInfoSetup(frame,IsInitialSection);
                }
            }
        }

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref IsInitialSection);
        }
    }
}
