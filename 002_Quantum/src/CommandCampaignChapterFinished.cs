/*
 * On a CampaignRaceGameMode, reports the end of a chapter through OnCampaignChapterFinished. With
 * no game mode, or any other mode type, it does nothing, and it carries no payload.
 */
namespace Quantum
{
    public class CommandCampaignChapterFinished : BaseCommand
    {
        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame,out var mode))
            {
                if(mode is CampaignRaceGameMode campaignRaceGameMode)
                {
                    campaignRaceGameMode.OnCampaignChapterFinished(frame);
                }
            }
        }
        
        public override void Serialize(Photon.Deterministic.BitStream stream) { }
    }
}
