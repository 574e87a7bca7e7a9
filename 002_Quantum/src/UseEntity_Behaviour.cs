/*
 * Notifies the entity held by the target's grab that it is being used. When the state executes, it
 * sends that entity's state machine to the used state named in the entity's own GrabData.
 */
namespace Quantum
{
  using Photon.Deterministic;

  [System.Serializable]
  public unsafe class UseEntity_Behaviour : StateBehaviour
  {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      EntityRef grabbedEntity = targetEntityData.Grab->GrabbedEntity;

      // All three lookups must succeed: a Grab component on the held entity, its GrabData asset
      // and its state machine. Otherwise nothing happens.
      if (EntityUtils.TryGetGrab(frame, grabbedEntity, out Grab* grabbedComponent) && frame.TryFindAsset(grabbedComponent->GrabData, out GrabData grabData) && EntityUtils.TryGetStateMachine(frame, grabbedEntity, out StateMachine* grabbedStateMachineComp))
      {
        grabbedStateMachineComp->NotifyStateEvent(frame, grabData.UsedNotificationMode, grabData.UsedState.Hash, out _, out _);
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
