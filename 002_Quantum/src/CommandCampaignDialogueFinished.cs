/*
 * Reports the end of a campaign dialogue to whichever of five campaign-style game modes is
 * running, through each mode's own OnCampaignDialogueFinished. If no game mode is found or it
 * matches none of the types, nothing happens. The command carries no payload.
 */
namespace Quantum
{
    public class CommandCampaignDialogueFinished : BaseCommand
    {
        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame,out var mode))
            {
                // Types are tested in this order and the first match returns, so a mode that
                // matched more than one type would be handled only by the earliest check.
                if(mode is CampaignRaceGameMode race)
                {
                    race.OnCampaignDialogueFinished(frame);
                    return;
                }
                
                if(mode is EscapeRoomGameMode escapeRoom)
                {
                    escapeRoom.OnCampaignDialogueFinished(frame);
                    return;
                }
                
                if(mode is BossFightGameMode bossFight)
                {
                    bossFight.OnCampaignDialogueFinished(frame);
                    return;
                }
                
                if(mode is EndlessBossFightGameMode endless)
                {
                    endless.OnCampaignDialogueFinished(frame);
                    return;
                }
                
                if(mode is CampaignLapsRaceGameMode lapsRace)
                {
                    lapsRace.OnCampaignDialogueFinished(frame);
                }
            }
        }
        
        public override void Serialize(Photon.Deterministic.BitStream stream) { }
    }
}
