/*
 * On execute, decides whether the entity that entered the glass's trigger hit it hard and squarely
 * enough, and if so runs OnBreakGroup. The glass normal comes from the glass rotation. The
 * entering body's total speed must reach the glass's VelocityToBreak. Its direction must lie
 * within about 53 degrees of that normal, on either face.
 */
using Photon.Deterministic;

namespace Quantum
{
    [System.Serializable]
    public class BreakableGlassImpact_Behaviour : StateBehaviour
    {
        /// <summary>
        /// Event group that ExecuteGroup runs once every break condition passes.
        /// </summary>
        public ExecuteGroupEvent OnBreakGroup;
        
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (!EntityUtils.TryGetTrigger(frame, targetEntityData.Entity, out var trigger)) return;
            if (!EntityUtils.TryGetBreakableGlass(frame, targetEntityData.Entity, out var glass)) return;
            
            // Only break if the player hits the glass on its length edge
            FP hitAngle = targetEntityData.Transform->Rotation - 90 * FP.Deg2Rad;
            // The normal is the rotation turned back 90 degrees; e.g. a rotation of 90 degrees (in
            // radians) gives angle 0 and normal (1, 0).
            FPVector2 hitNormal = new FPVector2(FPMath.Cos(hitAngle), FPMath.Sin(hitAngle));
            FPVector2 playerVelocity = FPVector2.Zero;
            // If the entering entity has no physics body, velocity stays zero, which fails the
            // speed check for any positive VelocityToBreak.
            if (EntityUtils.TryGetPhysicsBody(frame, trigger->TriggerEnterEntity, out var physicsBody))
            {
                playerVelocity = physicsBody->GetTotalVelocity(frame);
            }
            
            // No imapct, ignore
            if (playerVelocity.Magnitude < glass->VelocityToBreak) return;
            
            // Minimum 60~70% ratio hit (in case player is abusing laser fast turning techniques to avoid breaking glass)
            FP dot = FPMath.Abs(FPVector2.Dot(playerVelocity.Normalized, hitNormal));
            // The threshold is 0.6, the cosine of about 53 degrees. Abs lets a hit from either
            // side of the glass count.
            if (dot < FP._0_50 + FP._0_10) return;

            // If all conditions met, break
            ExecuteGroup(frame, targetEntityData, OnBreakGroup);
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
        }
    }
}
