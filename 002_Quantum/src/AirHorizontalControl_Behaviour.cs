/*
 * Gives an entity direct horizontal steering while the state is active. Each update sets the
 * physics body's target X velocity from the runtime air speed and the left stick, and leaving the
 * state zeroes that target.
 */
namespace Quantum
{
  using Photon.Deterministic;

  [System.Serializable]
  public unsafe class AirHorizontalControl_Behaviour : StateBehaviourWithEndFrame
  {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->TargetVelocity.X = FP._0;
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      // Example: an AirSpeed of 6 with the stick at -0.5 gives a target X velocity of -3.
      targetEntityData.PhysicsBody->TargetVelocity.X = targetEntityData.PhysicsBody->RuntimePhysics.AirSpeed * targetEntityData.InputBuffer->CurrentLeftStickX;
    }
  }
}
