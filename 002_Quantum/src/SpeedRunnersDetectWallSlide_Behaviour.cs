/*
 * Each frame, once the wall-slide cooldown is over, looks for a wall beside the character and
 * switches the state machine into the configured wall-slide state if one qualifies. It casts a
 * horizontal line to the right at a set height and, only if that hit does not qualify, a second
 * one to the left. A hit qualifies when its normal passes the wall test, its layer belongs to the
 * chosen layer group and the character is moving toward it. The layer group depends on whether the
 * character is airborne and falling. A hit records the snap point and side, turns the character to
 * face away from the wall, starts an animation blend and changes state.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
    [Serializable]
    public class SpeedRunnersDetectWallSlide_Behaviour : StateBehaviourWithEndFrame
    {
        [DrawWithLabel] public EntityVariable LinecastHeight;
        [DrawWithLabel] public EntityVariable LinecastLength;
        public ColorRGBA DebugColor;
        /// <summary>
        /// Threshold of 0.98, passed to IsValidWall with each hit normal.
        /// </summary>
        public FP MinWallNormal = FP._1 - FP._0_02;
        /// <summary>
        /// Target state looked up by name hash; its TransitionFrames value of 5 sets the length of
        /// the animator blend.
        /// </summary>
        public ChangeStateEvent WallSlideState = new ChangeStateEvent(new HashString("Wall Slide"), 5);
        /// <summary>
        /// Both groups start empty; the layer filter is applied after the cast, which itself uses
        /// the default layer mask.
        /// </summary>
        [Space(10)] public CollisionLayer[] DefaultLinecastLayers = new CollisionLayer[0];
        public CollisionLayer[] OnGoingDownLinecastLayers = new CollisionLayer[0];


        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            HasUpdateLogic = true;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
            if (!frame.TryFindAsset(targetEntityData.PhysicsBody->DefaultPhysicsData, out PhysicsData physicsData))
            {
                return;
            }

            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var speedRunnerCharacter))
            {
                return;
            }

            // No wall check runs while the cooldown is counting down, so the snap fields keep
            // their old values during that time.
            if (FrameCountUtils.IsFrameCountDownComplete(speedRunnerCharacter->WallSlideCooldownFrames) == false)
            {
                return;
            }

            // Cleared each frame past the cooldown, so it reads None unless this frame finds a
            // wall.
            targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.None;

            bool wallInteraction = false;
            Int32 horizontalDirection = 1;
            FPVector2 start = FPVector2.Zero;
            FPVector2 end = FPVector2.Zero;

            var characterPosition = targetEntityData.Transform->Position;

            // For example, position (10, 2) with height 1 and length 0.5 casts from (10, 3) to
            // (10.5, 3).
            FPVector2 linecastOrigin = new FPVector2(characterPosition.X, characterPosition.Y + this.LinecastHeight.GetValue(frame, targetEntityData));
            start = linecastOrigin;
            end = new FPVector2(linecastOrigin.X + this.LinecastLength.GetValue(frame, targetEntityData), linecastOrigin.Y);

            var layerMask = PhysicsUtils.GetDefaultLayerMask(frame);
            var wallLinecast = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, start, end, start, layerMask);

            if (frame.RuntimeConfig.IsEditor)
            {
                frame.Events.DrawDebugLine(start, end, this.DebugColor);
            }

            CollisionLayer[] collisionLayers = null;
            // Falling, airborne characters use the going-down layer group; any other case uses the
            // default group.
            if (targetEntityData.PhysicsBody->Grounded == false && targetEntityData.PhysicsBody->GetTotalVelocity(frame).Y < 0)
            {
                collisionLayers = OnGoingDownLinecastLayers;
            }
            else
            {
                collisionLayers = DefaultLinecastLayers;
            }

            // A right-side wall that passes these checks blocks the left cast even when the
            // character is not moving right, in which case nothing is recorded.
            if (wallLinecast.Hit != null
                && PhysicsUtils.IsValidWall(wallLinecast.Hit.Value.Normal, MinWallNormal)
                && PhysicsUtils.TryGetCollisionLayer(frame, wallLinecast.Hit, out var layerIndex)
                && PhysicsUtils.IsLayerIndexInCollisionLayersGroup(layerIndex, collisionLayers))
            {
                if (targetEntityData.PhysicsBody->GetTotalVelocity(frame).X > FP._0)
                {
                    targetEntityData.PhysicsBody->InitialWallSnapPoint = wallLinecast.Hit.Value.Point;
                    targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.Right;
                    wallInteraction = true;

                    // The wall is on the right, so the character is turned to face left.
                    horizontalDirection = -1;
                }
            }
            else
            {
                end = new FPVector2(linecastOrigin.X - this.LinecastLength.GetValue(frame, targetEntityData), linecastOrigin.Y);

                wallLinecast = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, start, end, start, layerMask);

                if (frame.RuntimeConfig.IsEditor)
                {
                    frame.Events.DrawDebugLine(start, end, this.DebugColor);
                }

                if (wallLinecast.Hit != null
                    && PhysicsUtils.IsValidWall(wallLinecast.Hit.Value.Normal, MinWallNormal)
                    && PhysicsUtils.TryGetCollisionLayer(frame, wallLinecast.Hit, out var layerIndex2)
                    && PhysicsUtils.IsLayerIndexInCollisionLayersGroup(layerIndex2, collisionLayers)
                    && targetEntityData.PhysicsBody->GetTotalVelocity(frame).X < FP._0)
                {
                    targetEntityData.PhysicsBody->InitialWallSnapPoint = wallLinecast.Hit.Value.Point;
                    targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.Left;
                    wallInteraction = true;
                    horizontalDirection = 1;
                }
            }

            if (wallInteraction == true)
            {
                targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, horizontalDirection);

                // The blend is skipped for entities without an animator; the state change still
                // happens.
                if (targetEntityData.CustomAnimator != null)
                {
                    targetEntityData.CustomAnimator->StartTransitionBlend(frame, WallSlideState.TransitionFrames);
                }

                targetEntityData.StateMachine->ChangeState(frame, WallSlideState.StateName.Hash);
            }
        }
    }
}
