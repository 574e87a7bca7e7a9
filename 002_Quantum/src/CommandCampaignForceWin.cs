/*
 * Ends a campaign level as a forced win by calling OnCampaignForceWin on whichever of five
 * campaign-style game modes is running. Any other mode, or no mode, leaves the frame untouched,
 * and nothing is serialized.
 */
namespace Quantum
{
    public class CommandCampaignForceWin : BaseCommand
    {
        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame,out var mode))
            {
                // The first matching type wins and returns at once, so at most one
                // OnCampaignForceWin call happens per execution.
                if(mode is CampaignRaceGameMode race)
                {
                    race.OnCampaignForceWin(frame);
                    return;
                }
                
                if(mode is EscapeRoomGameMode escapeRoom)
                {
                    escapeRoom.OnCampaignForceWin(frame);
                    return;
                }
                
                if(mode is BossFightGameMode bossFight)
                {
                    bossFight.OnCampaignForceWin(frame);
                    return;
                }
                
                if(mode is EndlessBossFightGameMode endless)
                {
                    endless.OnCampaignForceWin(frame);
                    return;
                }
                
                if(mode is CampaignLapsRaceGameMode lapsRace)
                {
                    lapsRace.OnCampaignForceWin(frame);
                }
            }
        }
        
        public override void Serialize(Photon.Deterministic.BitStream stream) { }
    }
}
