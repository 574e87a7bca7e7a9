/*
 * Releases the target's edge grab when executed by calling StopEdgeGrab on its EdgeGrab component.
 * Entities without that component are left alone, and the other hooks do nothing.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class StopEdgeGrab_Behaviour : StateBehaviour {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      EdgeGrab* edgeGrab;
      if (frame.TryGetEdgeGrab(targetEntityData.Entity, out edgeGrab)) {
        edgeGrab->StopEdgeGrab(frame);
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
