/*
 * On verified frames, reads every player's command and runs it if it is a round-start or emote
 * command; emotes also receive the player index. Predicted frames run no commands.
 */
namespace Quantum
{
    public class CommandsSystem : SystemMainThread, IRoundReset
    {
        public void OnReset(Frame f)
        {
        }

        public override void Update(Frame f)
        {
            if (f.IsVerified)
            {
                for (int i = 0; i < f.PlayerCount; i++)
                {
                    (f.GetPlayerCommand(i) as CommandRoundStart)?.Execute(f);
                    (f.GetPlayerCommand(i) as CommandEmote)?.Execute(f, i);
                }
            }
        }
    }
}
