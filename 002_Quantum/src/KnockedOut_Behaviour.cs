/*
 * Puts the target into the knocked-out state on execute. It flags Combat as knocked out, releases
 * any edge grab and grab, halts movement, hides the entity and deactivates its physics body and
 * combat. It then reports the knock-out to the game mode if one is configured, and any entity it
 * was holding in a grab is knocked out as well. OnExit clears only the KnockedOut flag; the end
 * check in Respawn_Behaviour is what turns visibility and the Active flags back on.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class KnockedOut_Behaviour : StateBehaviour
    {
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            targetEntityData.Combat->KnockedOut = true;

            if (EntityUtils.TryGetEdgeGrab(frame, targetEntityData.Entity, out EdgeGrab* edgeGrab))
            {
                edgeGrab->StopEdgeGrab(frame);
            }

            if (targetEntityData.Grab != null)
            {
                // The knock-out is passed on only during an active grab with a held entity, while
                // StopGrab runs whether or not an entity was held.
                if (targetEntityData.Grab->GrabState == GrabState.Grabbing && targetEntityData.Grab->GrabbedEntity != EntityRef.None)
                {
                    if (EntityUtils.TryGetCombat(frame, targetEntityData.Grab->GrabbedEntity, out Combat* grabbedCombat))
                    {
                        grabbedCombat->NotifyKnockOut(frame);
                    }
                }

                targetEntityData.Grab->StopGrab(frame, true);
            }

            targetEntityData.PhysicsBody->StopImpulses(frame, targetEntityData.PhysicsBody, true);
            targetEntityData.PhysicsBody->SetKnockbackVelocity(frame, FPVector2.Zero);

            targetEntityData.GameEntity->UpdateVisibility(frame, false);

            targetEntityData.PhysicsBody->Active = false;
            targetEntityData.Combat->Active = false;

            if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode baseGameMode))
            {
                baseGameMode.OnCharacterKnockOut(frame, targetEntityData.Entity);
            }
        }

        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            targetEntityData.Combat->KnockedOut = false;
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
