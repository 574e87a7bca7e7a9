/*
 * Turns an entity from StartRotation toward TargetRotation across the state's frame window.
 * Execution sets and records the normalized start angle. Each update interpolates from that
 * recorded start to the normalized target by how far currentFrame lies between StartFrame and
 * EndFrame.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class RotateSmooth_Behaviour : StateBehaviourWithEndFrame
  {
    [DrawWithLabel]
    public EntityVariable StartRotation;

    [DrawWithLabel]
    public EntityVariable TargetRotation;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.GameEntity->Rotation = StartRotation.GetValue(frame, targetEntityData);
      targetEntityData.GameEntity->Rotation = MathUtils.NormalizedAngle(targetEntityData.GameEntity->Rotation);
      // Stored on the entity so that every update interpolates from the same start rather than
      // from the previous update's result.
      targetEntityData.GameEntity->SmoothRotationStart = targetEntityData.GameEntity->Rotation;
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      FP targetRotation = MathUtils.NormalizedAngle(TargetRotation.GetValue(frame, targetEntityData));

      if (targetEntityData.GameEntity->Rotation != targetRotation)
      {
        // Example: StartFrame 0, EndFrame 10 and currentFrame 5 give a progress of 0.5, halfway
        // between start and target.
        FP progress = FPMath.InverseLerp(StartFrame, EndFrame, currentFrame);
        FP newRotation = MathUtils.AngleLinearInterpolation(targetEntityData.GameEntity->SmoothRotationStart, targetRotation, progress);

        targetEntityData.GameEntity->Rotation = newRotation;
      }
    }
  }
}
