/*
 * Restarts the match through RestartMatch when the current game mode is a CampaignRaceGameMode.
 * Otherwise it has no effect, and it sends no data.
 */
namespace Quantum
{
    public class CommandCampaignRestartMatch : BaseCommand
    {
        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame,out var mode))
            {
                if(mode is CampaignRaceGameMode campaignRaceGameMode)
                {
                    campaignRaceGameMode.RestartMatch(frame);
                }
            }
        }
        
        public override void Serialize(Photon.Deterministic.BitStream stream) { }
    }
}
