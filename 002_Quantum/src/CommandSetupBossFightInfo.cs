/*
 * Passes HasDialogue and Difficulty to a BossFightGameMode or an EndlessBossFightGameMode through
 * OnBossFightInfoSetup. Any other mode ignores the command.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandSetupBossFightInfo : BaseCommand
    {
        public bool HasDialogue;
        public int Difficulty;
        
        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame, out var mode))
            {
                // The BossFightGameMode test runs first and returns, so a mode matching both types
                // would only receive that call.
                if (mode is BossFightGameMode bossModeGameMode)
                {
                    bossModeGameMode.OnBossFightInfoSetup(frame, HasDialogue, Difficulty);
                    return;
                }
                
                if (mode is EndlessBossFightGameMode endless)
                {
                    endless.OnBossFightInfoSetup(frame, HasDialogue, Difficulty);
                }
            }
        }

        public override void Serialize(BitStream stream)
        {
            // HasDialogue then Difficulty is the wire order, and reading and writing both follow
            // it.
            stream.Serialize(ref HasDialogue);
            stream.Serialize(ref Difficulty);
        }
    }
}
