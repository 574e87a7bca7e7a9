/*
 * Puts the target into a launched state on execute, using the last hit on its Combat component.
 * Bounce is enabled, a launch starts along the hit direction, the facing is set from the hit's
 * victim direction, DI calculation is requested and tech lock detection is switched on. OnUpdate
 * waits until hitstun ends, then finishes the behaviour, turns bounce off and runs
 * HitStunEndGroup. OnExit also turns bounce and tech lock detection off, so leaving the state
 * early still clears them.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class Launched_Behaviour : StateBehaviour
    {
        public ExecuteGroupEvent HitStunEndGroup;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            HasUpdateLogic = true;
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            targetEntityData.PhysicsBody->BounceEnabled = true;
            targetEntityData.PhysicsBody->StartLaunch(frame, targetEntityData.PhysicsBody, targetEntityData.Combat->LastReceivedHit.Direction);
            
            // Rounding the sign of the hit's X direction gives the side the hit pushes toward.
            // FaceTowards faces against that side and FaceAway faces along it; any other victim
            // direction keeps the current facing.
            Int32 flinchDirection = FPMath.RoundToInt(FPMath.Sign(targetEntityData.Combat->LastReceivedHit.Direction.X));
            switch (targetEntityData.Combat->LastReceivedHit.VictimDirection)
            {
                case AttackVictimDirection.FaceTowards:
                    targetEntityData.GameEntity->FacingDirection = -flinchDirection;
                    break;
                case AttackVictimDirection.FaceAway:
                    targetEntityData.GameEntity->FacingDirection = flinchDirection;
                    break;
            }

            if (EntityUtils.TryGetCombatDI(frame, targetEntityData.Entity, out CombatDI* DI))
            {
                DI->CalculateDI = true;
            }

            if (EntityUtils.TryGetCombatTech(frame, targetEntityData.Entity, out CombatTech* tech))
            {
                tech->DetectTechLock = true;
            }
        }

        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            targetEntityData.PhysicsBody->BounceEnabled = false;

            if (EntityUtils.TryGetCombatTech(frame, targetEntityData.Entity, out CombatTech* tech))
            {
                tech->DetectTechLock = false;
            }
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {
            if (!targetEntityData.Combat->IsHitStunned())
            {
                MarkAsFinished(frame, stateMachineOwner);
                targetEntityData.PhysicsBody->BounceEnabled = false;
                ExecuteGroup(frame, targetEntityData, HitStunEndGroup);
            }
        }
    }
}
