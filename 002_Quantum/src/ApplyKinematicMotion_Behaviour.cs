/*
 * Drives an entity's velocity from kinematic motion supplied by its custom animator while a state
 * runs. It also manages the physics body's snap-to-ground and correction flags around that motion.
 * Execution sets both flags from the inspector options, and each update turns the animator's
 * motion into a velocity and decides when correction comes back on. Exit restores snap off and
 * correction on. Correction returns either as soon as the body lands on valid ground or, in manual
 * mode, from a chosen frame onward.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class ApplyKinematicMotion_Behaviour : StateBehaviour
  {
    public bool SnapToGround = false;
    public bool PhysicsCorrectionDisabled = false;
    public bool EnablePhysicsCorrectionManually = false;

    /// <summary>
    /// Compared with the update's currentFrame, and only read when EnablePhysicsCorrectionManually
    /// is true.
    /// </summary>
    [DrawIf("EnableBodyCorrectionManually", 1, compareOperator: DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
    public int FrameToEnableCorrection = 0;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->ForceSnapToGround = SnapToGround;
      targetEntityData.PhysicsBody->CorrectionEnabled = !PhysicsCorrectionDisabled;
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->ForceSnapToGround = false;
      targetEntityData.PhysicsBody->CorrectionEnabled = true;
      // Leaving a snapping state while on the floor marks the body grounded.
      if (SnapToGround && targetEntityData.PhysicsBody->OnFloor)
      {
        targetEntityData.PhysicsBody->Grounded = true;
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      ApplyKinematicMotion(frame, targetEntityData, currentFrame);
    }

    private void ApplyKinematicMotion(Frame frame, CachedEntityData targetEntityData, int currentFrame)
    {
      if (targetEntityData.CustomAnimator != null)
      {
        // Stays null if the default physics data asset is not found, and is still passed to the
        // ground validity checks below.
        PhysicsData groundCheckPhysicsData = null;
        frame.TryFindAsset(targetEntityData.PhysicsBody->DefaultPhysicsData, out groundCheckPhysicsData);

        if (targetEntityData.CustomAnimator->TryGetKinematicMotion(frame, out FPVector2 frameMotion))
        {
          FP deltaTime = GameTimeManager.DeltaTime(frame);

          // A zero delta time would be a division by zero below, so the motion is dropped and the
          // velocity set to zero.
          if (deltaTime == FP._0)
          {
            frameMotion = FPVector2.Zero;
          }
          else
          {
            // Per-frame motion is scaled, mirrored on X by facing, then divided by delta time to
            // become a velocity. Example: motion (0.1, 0.05), scale 2, facing -1 and delta time
            // 1/60 give (0.2, 0.1), then (-0.2, 0.1), then (-12, 6).
            frameMotion *= targetEntityData.GameEntity->Scale;
            frameMotion.X *= targetEntityData.GameEntity->FacingDirection;
            frameMotion /= deltaTime;
          }
          targetEntityData.PhysicsBody->SetVelocity(frame, frameMotion);
        }

        // Automatic mode: correction and grounding return as soon as the body touches a floor
        // whose normal counts as valid ground.
        if (EnablePhysicsCorrectionManually == false)
        {
          // Check if the entity went from flying/jumping/falling to grounded, to re-enable snap to ground
          if (targetEntityData.PhysicsBody->OnFloor && PhysicsUtils.IsValidGround(targetEntityData.PhysicsBody->GroundNormal, groundCheckPhysicsData))
          {
            targetEntityData.PhysicsBody->CorrectionEnabled = true;
            targetEntityData.PhysicsBody->Grounded = true;
          }
        }
        else
        {
          // Manual mode: correction is forced on from FrameToEnableCorrection onward. Landing on
          // valid ground from then on also zeroes vertical velocity before grounding.
          if (currentFrame >= FrameToEnableCorrection)
          {
            targetEntityData.PhysicsBody->CorrectionEnabled = true;

            // Check if the entity went from flying/jumping/falling to grounded, to re-enable snap to ground
            if (targetEntityData.PhysicsBody->OnFloor && PhysicsUtils.IsValidGround(targetEntityData.PhysicsBody->GroundNormal, groundCheckPhysicsData))
            {
              targetEntityData.PhysicsBody->SetVelocityY(frame, FP._0);
              targetEntityData.PhysicsBody->Grounded = true;
            }
          }
        }
      }
    }
  }
}
