/*
 * Forwards the end of a dialogue to a RaceTutorialGameMode or a MechanicTutorialGameMode,
 * whichever is running. Other modes ignore it, and the command carries no data.
 */
namespace Quantum
{
    public class CommandDialogueFinished : BaseCommand
    {
        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame,out var mode))
            {
                // The race tutorial check returns after its call, so only one OnDialogueFinished
                // runs per execution.
                if(mode is RaceTutorialGameMode speedTutorialGameMode)
                {
                    speedTutorialGameMode.OnDialogueFinished(frame);
                    return;
                }
                
                if(mode is MechanicTutorialGameMode mechanicTutorialGameMode)
                {
                    mechanicTutorialGameMode.OnDialogueFinished(frame);
                }
            }
        }

        public override void Serialize(Photon.Deterministic.BitStream stream) { }
    }
}
