/*
 * Puts the target into a flinch reaction on execute, driven by the last hit stored on its Combat
 * component. It stretches the playing animation when hitstun outlasts the clip, starts a launch
 * along the hit direction, turns the entity according to the hit's victim direction and asks
 * CombatDI to calculate DI. OnEnter turns on update logic, and OnUpdate finishes the behaviour and
 * runs HitStunEndGroup once hitstun is over.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class Flinch_Behaviour : StateBehaviour
    {
        public Int32 FrameToExtendAnimation = 5;
        public ExecuteGroupEvent HitStunEndGroup;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            HasUpdateLogic = true;
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // The duration in seconds of the highest-weight clip is converted to frames and
            // truncated by the cast; its layer index is reused later for the speed change.
            Int32 clipDurationInFrames = (Int32)(targetEntityData.CustomAnimator->GetHighestWeightClip(out Int32 layerIndex).ClipDuration * MathUtils.SecondsToFrame);

            if (targetEntityData.Combat->HitStunFrames > clipDurationInFrames)
            {
                AnimationSpeedElement slowdownAnim = new AnimationSpeedElement();
                slowdownAnim.Frame = FrameToExtendAnimation;
                // Example: a 30 frame clip, 40 hitstun frames and a FrameToExtendAnimation of 5
                // give a speed of (30 - 5) / 40 = 0.625.
                slowdownAnim.Speed = (FP)(clipDurationInFrames - FrameToExtendAnimation) / targetEntityData.Combat->HitStunFrames;

                targetEntityData.CustomAnimator->AddAnimationSpeedData(frame, slowdownAnim, layerIndex);
            }

            targetEntityData.PhysicsBody->StartLaunch(frame, targetEntityData.PhysicsBody, targetEntityData.Combat->LastReceivedHit.Direction);

            // Example: a hit direction with a positive X gives 1, so FaceTowards sets the facing
            // to -1 and FaceAway sets it to 1. Any other victim direction leaves the facing
            // unchanged.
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

            if(EntityUtils.TryGetCombatDI(frame, targetEntityData.Entity, out CombatDI* DI))
            {
                DI->CalculateDI = true;
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {
            if (!targetEntityData.Combat->IsHitStunned())
            {
                MarkAsFinished(frame, stateMachineOwner);
                ExecuteGroup(frame, targetEntityData, HitStunEndGroup);
            }
        }
    }
}
