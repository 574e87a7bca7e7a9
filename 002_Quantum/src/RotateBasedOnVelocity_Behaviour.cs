/*
 * Sets an entity's rotation from its total velocity, once when the state executes and again on
 * every update, with RotationOffset added on top. The horizontal and vertical modes map one
 * velocity component from the MinVelocity–MaxVelocity range onto MinRotation–MaxRotation. The
 * combined mode points the rotation along the velocity, mirrored for facing. Rotation can be
 * cleared to zero on exit.
 */
namespace Quantum
{  
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class RotateBasedOnVelocity_Behaviour : StateBehaviour
  {
    public VelocityAxisInfluence AxisInfluence;

    [DrawWithLabel]
    public EntityVariable RotationOffset;

    [DrawIf("AxisInfluence", 2, compareOperator: DrawIfCompareOperator.NotEqual, hideType: DrawIfHideType.Hide)]
    public FP MinVelocity;

    [DrawIf("AxisInfluence", 2, compareOperator: DrawIfCompareOperator.NotEqual, hideType: DrawIfHideType.Hide)]
    public FP MaxVelocity;

    [DrawIf("AxisInfluence", 2, compareOperator: DrawIfCompareOperator.NotEqual, hideType: DrawIfHideType.Hide)]
    public FP MinRotation;

    [DrawIf("AxisInfluence", 2, compareOperator: DrawIfCompareOperator.NotEqual, hideType: DrawIfHideType.Hide)]
    public FP MaxRotation;

    public bool ResetRotationOnExit = false;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      SetRotation(frame, targetEntityData);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (ResetRotationOnExit)
      {
        targetEntityData.GameEntity->Rotation = 0;
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      SetRotation(frame, targetEntityData);
    }

    private void SetRotation(Frame frame, CachedEntityData targetEntityData)
    {
      // Stays zero for any AxisInfluence value not handled below, leaving only the offset.
      FP rotation = 0;
      switch (AxisInfluence)
      {
        case VelocityAxisInfluence.Horizontal:
          // Example: MinVelocity 0, MaxVelocity 10, MinRotation 0, MaxRotation 90 and an X
          // velocity of 5 give a factor of 0.5 and a rotation of 45.
          FP xAxisFactor = FPMath.InverseLerp(MinVelocity, MaxVelocity, targetEntityData.PhysicsBody->GetTotalVelocity(frame).X);
          rotation = FPMath.Lerp(MinRotation, MaxRotation, xAxisFactor);
          break;
        case VelocityAxisInfluence.Vertical:
          FP yAxisFactor = FPMath.InverseLerp(MinVelocity, MaxVelocity, targetEntityData.PhysicsBody->GetTotalVelocity(frame).Y);
          rotation = FPMath.Lerp(MinRotation, MaxRotation, yAxisFactor);
          break;
        case VelocityAxisInfluence.Both:
          FPVector2 velocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
          // X is multiplied by facing so the angle is measured relative to the facing direction.
          // Example: velocity (-3, 3) while facing -1 gives atan2(3, 3), which is 45 degrees.
          rotation = FP.Rad2Deg * FPMath.Atan2(velocity.Y, velocity.X * targetEntityData.GameEntity->FacingDirection);
          break;

      }

      targetEntityData.GameEntity->Rotation = rotation + RotationOffset.GetValue(frame, targetEntityData);
    }
  }
}
