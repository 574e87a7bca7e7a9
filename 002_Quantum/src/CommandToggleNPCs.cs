/*
 * Visits every entity with a SpeedRunnersNPC that also has a character. For each one whose Rank is
 * not 1, while a game mode is configured, it calls KnockOutLastPlayer on that mode as a
 * RaceGameMode. The command carries no data.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandToggleNPCs : BaseCommand
    {
        public override void Serialize(BitStream stream) { }
        
        public override unsafe void Execute(Frame frame)
        {
            var filter = frame.Filter<SpeedRunnersNPC>();

            while (filter.NextUnsafe(out var e, out var _))
            {
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, e, out var character))
                {
                    if(frame.SimulationConfig.TryGetGameMode(frame,out var mode))
                    {
                        // The call happens once per qualifying NPC. For example, NPCs ranked 2 and
                        // 3 trigger two knockouts, and one ranked 1 triggers none.
                        if (character->Rank != 1)
                        {
                            RaceGameMode gameMode = (RaceGameMode)mode;
                            gameMode.KnockOutLastPlayer(frame);
                        }
                    }
                }
            }
        }
    }
}
