/*
 * Counts goals in team football. When a football entity enters a goal trigger before the game
 * ends, a goal with TeamID 1 adds to team A's score and one with TeamID 0 adds to team B's. Other
 * TeamID values change no score.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class FootballGoalSystem : SystemMainThreadFilter<FootballGoals>, IRoundReset, ISignalOnTrigger3D
    {
        public void OnReset(Frame f)
        {
            OnInit(f);
        }

        public override void OnInit(Frame f)
        {
        }

        public override void Update(Frame f, ref FootballGoals filter)
        {
        }

        public unsafe void OnTrigger3D(Frame frame, TriggerInfo3D info)
        {
            // The goal must be info.Entity and the ball info.Other; the game type must also be
            // team football.
            if (!frame.Global->GameEnd && frame.Global->GameType == (int)LevelType.TEAM_FOOTBALL &&
                frame.Unsafe.TryGetPointer(info.Other, out Football* football) &&
                frame.Unsafe.TryGetPointer(info.Entity, out FootballGoal* goal))
            {
                if (goal->TeamID == 1)
                {
                    frame.Global->TeamAScore++;
                }
                else if (goal->TeamID == 0)
                {
                    frame.Global->TeamBScore++;
                }
            }
        }
    }
}
