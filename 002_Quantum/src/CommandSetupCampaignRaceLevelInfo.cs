/*
 * Passes HasDialogue to a CampaignRaceGameMode's OnInfoSetup. With no game mode, or a different
 * one, nothing happens. The flag is the only serialized field.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandSetupCampaignRaceLevelInfo : BaseCommand
    {
        public bool HasDialogue;

        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame, out var mode))
            {
                if (mode is CampaignRaceGameMode raceGameMode)
                {
                    raceGameMode.OnInfoSetup(frame, HasDialogue);
                }
            }
        }

        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref HasDialogue);
        }
    }
}
