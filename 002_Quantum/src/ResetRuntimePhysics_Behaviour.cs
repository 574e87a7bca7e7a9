/*
 * Restores the target's runtime physics values once, when the state executes, by calling
 * ResetRuntimePhysics on its physics body; the enter, exit and update hooks do nothing.
 */
namespace Quantum
{
  using Photon.Deterministic;

  [System.Serializable]
  public unsafe class ResetRuntimePhysics_Behaviour : StateBehaviour
  {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->ResetRuntimePhysics(frame);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }

}
