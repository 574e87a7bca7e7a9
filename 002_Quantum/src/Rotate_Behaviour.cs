/*
 * Spins an entity continuously while the state updates: each update adds RotationSpeed times the
 * frame's delta time to the rotation and normalizes the result.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class Rotate_Behaviour : StateBehaviourWithEndFrame
  {
    [DrawWithLabel]
    public EntityVariable RotationSpeed;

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

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      // Example: a speed of 90 with a delta time of 1/60 adds 1.5 per update before normalization.
      targetEntityData.GameEntity->Rotation = MathUtils.NormalizedAngle(targetEntityData.GameEntity->Rotation + RotationSpeed.GetValue(frame, targetEntityData) * GameTimeManager.DeltaTime(frame));
    }
  }

}
