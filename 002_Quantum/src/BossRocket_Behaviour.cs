/*
 * Steers a rocket entity toward a living character that is not its original owner. Entering the
 * state seeds the rocket's interpolation speed and target recheck countdown, then launches it
 * diagonally up and forward at InitialSpeed. Each update, once HomingCooldown has passed, the
 * countdown ticks and a new target is chosen when none is set or the countdown ends. A velocity
 * correction then pulls the rocket toward a lead point above that target, and the correction grows
 * stronger the longer the rocket flies.
 */
namespace Quantum
{
  using Photon.Deterministic;
  
  [System.Serializable]
  public class BossRocket_Behaviour : StateBehaviour
  {
    /// <summary>
    /// Checked with FrameCountUtils.IsFrameCounterComplete against the currentFrame given to
    /// OnUpdate; no homing or retargeting happens until it completes.
    /// </summary>
    public FP HomingCooldown = 40;
    public FP InitialInterpolationSpeed = 2;
    public FP InterpolationSpeedIncrease = FP._0_50;
    public FP InitialSpeed = 20;
    /// <summary>
    /// 1 + 0.5 puts the aim point 1.5 units above the target's position.
    /// </summary>
    public FP TargetVerticalOffset = 1 + FP._0_50;
    public int FramesForNewTargetCheck = 30;

    protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // Set before the rocket lookup, so the behaviour is flagged for updates even if the entity
      // has no Rocket component.
      HasUpdateLogic = true;

      Rocket* rocket;
      if (!EntityUtils.TryGetRocket(frame, targetEntityData.Entity, out rocket))
      {
        return;
      }

      rocket->InterpolationSpeed = InitialInterpolationSpeed;
      rocket->ReCheckTargetFrames = FramesForNewTargetCheck;

      // Equal X and Y components give a 45 degree launch: facing 1 gives (20, 20) and facing -1
      // gives (-20, 20).
      targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2(InitialSpeed * targetEntityData.GameEntity->FacingDirection, InitialSpeed));
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      Rocket* rocket;
      if (!EntityUtils.TryGetRocket(frame, targetEntityData.Entity, out rocket))
      {
        return;
      }

      if (!FrameCountUtils.IsFrameCounterComplete(currentFrame, HomingCooldown))
      {
        return;
      }

      FP deltaTime = GameTimeManager.DeltaTime(frame);

      rocket->ReCheckTargetFrames = FrameCountUtils.UpdateFrameCountdown(frame, rocket->ReCheckTargetFrames);

      // With no target, FindTarget runs on every homing update until an eligible character exists.
      if (rocket->Target == EntityRef.None || FrameCountUtils.IsFrameCountDownComplete(rocket->ReCheckTargetFrames))
      {
        FindTarget(frame, targetEntityData, rocket, currentFrame);
      }

      Transform2D* targetTransform;
      PhysicsBody* targetPhysicsBody;
      if (rocket->Target != EntityRef.None && EntityUtils.TryGetTransform(frame, rocket->Target, out targetTransform) && EntityUtils.TryGetPhysicsBody(frame, rocket->Target, out targetPhysicsBody))
      {
        // The pull strengthens over time: starting at 2 with an increase of 0.5, it reaches 3
        // after 2 units of accumulated delta time.
        rocket->InterpolationSpeed += InterpolationSpeedIncrease * deltaTime;

        FPVector2 targetVelocity = targetPhysicsBody->GetTotalVelocity(frame);

        // Leads the target by one step of its own velocity. The result is normalized, so only the
        // direction matters before scaling to InitialSpeed.
        FPVector2 direction = (targetTransform->Position + FPVector2.Up * TargetVerticalOffset + targetVelocity * deltaTime - targetEntityData.Transform->Position).Normalized;
        // This makes sure that the actual velocity is the desired speed.
        direction *= InitialSpeed;

        FPVector2 currentVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
        FPVector2 targetDeltaVelocity = direction - currentVelocity;

        // Closes a fraction of the gap between current and desired velocity each step; with
        // interpolation speed 2 and delta 1/60, about 1/30 of the gap is added.
        FPVector2 addVelocity = targetDeltaVelocity * rocket->InterpolationSpeed * deltaTime;

        targetEntityData.PhysicsBody->AddVelocity(frame, addVelocity);
      }
    }

    private unsafe void FindTarget(Frame frame, CachedEntityData rocketEntityData, Rocket* rocket, int currentFrame)
    {
      var filter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
      // Starting at the minimum lets the first eligible character win. If none qualify, Target
      // becomes EntityRef.None.
      FP bestDirectionValue = FP.MinValue;
      EntityRef newTarget = EntityRef.None;
      while (filter.NextUnsafe(out EntityRef entity, out SpeedRunnersCharacter* speedRunnersChar, out Transform2D* transform2D))
      {
        if (rocketEntityData.GameEntity->OriginalOwner == entity)
        {
          continue;
        }

        if (!speedRunnersChar->Alive)
        {
          continue;
        }

        FPVector2 toTarget = (transform2D->Position - rocketEntityData.Transform->Position).Normalized;

        FPVector2 rocketVelocity = rocketEntityData.PhysicsBody->GetTotalVelocity(frame).Normalized;

        // Both vectors are unit length, so the score runs from -1 to 1, where 1 is straight ahead.
        // The character most in line with the current flight direction wins, not the nearest one.
        FP directionValue = FPVector2.Dot(toTarget, rocketVelocity);

        if (directionValue > bestDirectionValue)
        {
          bestDirectionValue = directionValue;
          newTarget = entity;
        }
      }


      rocket->Target = newTarget;
      // Restarts the recheck countdown whether or not a target was found.
      rocket->ReCheckTargetFrames = FramesForNewTargetCheck;
    }
  }
}
