/*
 * On verified frames, counts consecutive frames in which each player's input is flagged as not
 * present. At 15 such frames the player's entity is eliminated and destroyed, unless it is
 * AI-controlled or the runtime config allows reconnecting.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class DisconnectSystem : SystemMainThread, IRoundReset
    {
        public void OnReset(Frame f)
        {
        }

        public override unsafe void Update(Frame f)
        {
            if (!f.IsVerified)
            {
                return;
            }

            var fallGirls = f.Unsafe.GetComponentBlockIterator<FallGirl>();
            foreach (var (entity, fp) in fallGirls)
            {
                // Any frame with input present resets the count to zero, so the 15 missing frames
                // must be consecutive.
                if ((f.GetPlayerInputFlags((int)fp->Player) & DeterministicInputFlags.PlayerNotPresent) == DeterministicInputFlags.PlayerNotPresent)
                {
                    fp->DisconnectedTicks++;
                }
                else
                {
                    fp->DisconnectedTicks = 0;
                }

                if (fp->DisconnectedTicks >= 15 && !fp->AIControl && !f.RuntimeConfig.AllowReconnect)
                {
                    MovementSystem.EliminatePlayer(f, fp, entity);
                    f.Destroy(entity);
                }

                // Copies the updated counter back into the entity's FallGirl component.
                f.Set(entity, *fp);
            }
        }
    }
}
