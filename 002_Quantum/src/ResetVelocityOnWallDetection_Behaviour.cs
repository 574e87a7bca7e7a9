namespace Quantum {
    using Quantum;
    using Quantum.Inspector;
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class ResetVelocityOnWallDetection_Behaviour : StateBehaviourWithEndFrame {

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
            HasUpdateLogic = true;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
            // Only motion toward the wall is removed, so moving away from the wall keeps its
            // speed.
            if (targetEntityData.PhysicsBody->OnLeftWall && targetEntityData.PhysicsBody->GetVelocity().X < 0) {
                // rotate the total velocity by the slope angle so the character doesn't get sent flying upwards or keep the downwards speed
                if (targetEntityData.PhysicsBody->Grounded) {
                    // use the ground normal to rotate the velocity to see what the new Y speed will be
                    // https://gamedev.stackexchange.com/a/66531
                    FPVector2 tangent = new FPVector2(targetEntityData.PhysicsBody->GroundNormal.Y, -targetEntityData.PhysicsBody->GroundNormal.X);
                    // The tangent is the ground normal rotated a quarter turn clockwise. On flat
                    // ground with normal (0, 1), the tangent is (1, 0), so Y becomes 0.
                    FPVector2 speedAlongTangent = tangent * targetEntityData.PhysicsBody->GetTotalVelocity(frame).X;
                    // Set velocityY to whatever the speed along the tangent is upwards, so the character doesn't move downwards when going up a ramp
                    //  (since because of how the wall check works, it will always be false when hitting a ramp)
                    targetEntityData.PhysicsBody->SetVelocityY(frame, speedAlongTangent.Y);
                }

                // "hit a wall" so can't keep going in that direction
                targetEntityData.PhysicsBody->SetVelocityX(frame, FP._0);
            }

            // This mirrors the left-wall case for positive X.
            if (targetEntityData.PhysicsBody->OnRightWall && targetEntityData.PhysicsBody->GetVelocity().X > 0) {
                // rotate the total velocity by the slope angle so the character doesn't get sent flying upwards or keep the downwards speed
                if (targetEntityData.PhysicsBody->Grounded) {
                    // use the ground normal to rotate the velocity to see what the new Y speed will be
                    // https://gamedev.stackexchange.com/a/66531
                    FPVector2 tangent = new FPVector2(targetEntityData.PhysicsBody->GroundNormal.Y, -targetEntityData.PhysicsBody->GroundNormal.X);
                    // The result is signed by velocity X, so the vertical speed follows the slope
                    // in the direction of travel.
                    FPVector2 speedAlongTangent = tangent * targetEntityData.PhysicsBody->GetTotalVelocity(frame).X;
                    // Set velocityY to whatever the speed along the tangent is upwards, so the character doesn't move downwards when going up a ramp
                    //  (since because of how the wall check works, it will always be false when hitting a ramp)
                    targetEntityData.PhysicsBody->SetVelocityY(frame, speedAlongTangent.Y);
                }

                // "hit a wall" so can't keep going in that direction
                targetEntityData.PhysicsBody->SetVelocityX(frame, FP._0);
            }
        }
    }
}
