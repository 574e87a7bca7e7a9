/*
 * On each update while grounded on a slope, accelerates the body along X toward the downhill side,
 * which is the sign of the ground normal's X. It then clamps the X velocity with MaxVelocity.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public class SlideOnDownSlope_Behaviour : StateBehaviourWithEndFrame
  {
    public FP MaxVelocity;
    public FP Acceleration;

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

    protected unsafe override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      if (!targetEntityData.PhysicsBody->Grounded)
        return;

      // Normals whose X is under 0.05 in magnitude count as flat and get no acceleration.
      if (FPMath.Abs(targetEntityData.PhysicsBody->GroundNormal.X) < FP._0_05)
        return;
      
      // Only happens if on a non-flat slope
      targetEntityData.PhysicsBody->AddVelocityX(frame, GameTimeManager.DeltaTime(frame) * Acceleration * FPMath.Sign(targetEntityData.PhysicsBody->GroundNormal.X));
      // The clamp follows every addition, so repeated frames of acceleration stay bounded by
      // MaxVelocity.
      targetEntityData.PhysicsBody->ClampVelocityX(MaxVelocity);
    }
  }
}
