/*
 * When a runner is knocked out, their golden hook, invincible drill, jump flag and velocity are
 * all cleared. Then an announcer event is raised, chosen from how many runners exist and how many
 * are still alive.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
    [System.Serializable]
    public class SpeedRunnersKnockedOut_Behaviour : StateBehaviour
    {
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            
            // Entities without a SpeedRunnersCharacter get neither the reset nor an announcer
            // event.
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
            {   
                // Clear release check every time we get hit
                // necessary to avoid locking controls while being hit during golden hook
                character->ReleaseGoldenHook(frame, true);
                
                // Stop Inviciblle drill
                character->StopInviciDrill(frame);
                
                // Clear jumping flag
                character->IsJumping = false;

                // Clear velocity
                targetEntityData.PhysicsBody->SetVelocity(frame, FPVector2.Zero);
                // Both the velocity set through SetVelocity and GlobalVelocity are zeroed.
                targetEntityData.PhysicsBody->GlobalVelocity = FPVector2.Zero;

                var totalPlayers = 0;
                var playersAlive = 0;

                // Counts every runner and, separately, the alive ones.
                foreach (var playerCharacter in frame.Unsafe.GetComponentBlockIterator<SpeedRunnersCharacter>())
                {
                    totalPlayers++;
                    if (playerCharacter.Component->Alive) playersAlive++;
                }
                
                // FirstKO needs more than two runners with at most one not alive; e.g. with 4
                // runners, 3 or 4 alive gives FirstKO and 2 alive gives KO. With 2 runners FirstKO
                // never fires.
                if (totalPlayers > 2 && playersAlive >= totalPlayers - 1)
                {
                    frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.FirstKO);
                }
                else if (playersAlive > 1)
                {
                    // No event is raised when one or no runners remain alive.
                    frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.KO);
                }
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
        }
    }
}
