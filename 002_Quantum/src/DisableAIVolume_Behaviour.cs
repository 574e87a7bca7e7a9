/*
 * While its state executes, this marks the AIVolume on the state machine owner as disabled; the
 * other lifecycle hooks do nothing.
 */
using Photon.Deterministic;
using Quantum;
namespace Quantum
{
  [System.Serializable]
  public class DisableAIVolume_Behaviour : StateBehaviour
  {

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      
    }

    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      AIVolume* aiVolume;
      // Uses the owner entity, not the target entity; if the owner has no AIVolume, nothing
      // changes.
      if (EntityUtils.TryGetAIVolume(frame, stateMachineOwner.Entity, out aiVolume))
        aiVolume->Disabled = true;
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
    

  }
}
