/*
 * Starts an impulse on the target's physics body when the state executes, passing this behaviour,
 * which carries ImpulseData. It can also cancel that impulse when the state is left.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class ApplyImpulse_Behaviour : StateBehaviour
  {
    public ImpulseData ImpulseData;
    public bool StopImpulseOnExit = false;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->StartImpulse(frame, this, targetEntityData);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // With StopImpulseOnExit false, the impulse is not stopped here and may outlast the state.
      if (StopImpulseOnExit)
      {
        targetEntityData.PhysicsBody->StopImpulse(frame);
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }

}
