/*
 * Drives the target's hit boxes from a fixed HitBoxes array for as long as a state runs. Execute
 * sets them up, each update refreshes them with the state's current frame, and exit clears them.
 * Every step does nothing when the entity has no Combat component.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class SetupHitBoxes_Behaviour : StateBehaviour {
    public HitBoxData[] HitBoxes;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Turns on the OnUpdate calls that refresh the hit boxes each frame.
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (targetEntityData.Combat != null) {
        // Scale falls back to 1 for entities without a GameEntity component.
        FP scale = 1;
        if (targetEntityData.GameEntity != null) {
          scale = targetEntityData.GameEntity->Scale;
        }

        targetEntityData.Combat->SetupHitBoxes(frame, HitBoxes, scale, true);
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (targetEntityData.Combat != null) {
        targetEntityData.Combat->ClearHitBoxes(frame);
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      if (targetEntityData.Combat != null) {
        FP scale = 1;
        if (targetEntityData.GameEntity != null) {
          scale = targetEntityData.GameEntity->Scale;
        }

        targetEntityData.Combat->UpdateHitBoxes(frame, HitBoxes, currentFrame, scale);
      }
    }
  }
}
