/*
 * Swings a character like a pendulum around the stored HookHitPoint while the grapple button is
 * held. Each update, and once on entry with frame 0, it first ends the swing: through
 * MaxAngleReachGroup on a ceiling or a wall in the direction of travel, or through HookCancelGroup
 * during super boost. Otherwise it redraws the rope, sets the speed, and turns the velocity toward
 * the next point on a circle of radius HookHitDistance. It also tilts the character along the
 * rope. On release it cancels, first performing a reverse grapple inside the early frame window.
 * Exit resets rotation and hides the rope.
 */
namespace Quantum
{
  using Photon.Deterministic;
  
  [System.Serializable]
  public class HookSwing_Behaviour : StateBehaviour
  {
    public FP MaxSwingAngle;
    public FPVector2 HookStartPoint;
    public ExecuteGroupEvent MaxAngleReachGroup;
    public ExecuteGroupEvent HookCancelGroup;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
      // Frame 0 on entry counts inside the reverse grapple window.
      UpdateVelocity(frame, stateMachineOwner, targetEntityData, 0);
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.GameEntity->Rotation = 0;

      SimpleLineRenderer* simpleLineRenderer;
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out simpleLineRenderer))
      {
        simpleLineRenderer->Visible = false;
        simpleLineRenderer->PointA = FPVector2.Zero;
        simpleLineRenderer->PointB = FPVector2.Zero;
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      UpdateVelocity(frame, stateMachineOwner, targetEntityData, currentFrame);
    }

    protected unsafe void UpdateVelocity(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      SpeedRunnersCharacter* speedRunnerCharacter;
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out speedRunnerCharacter))
      {

        if (targetEntityData.PhysicsBody->OnCeiling)
        {
          ExecuteGroup(frame, targetEntityData, MaxAngleReachGroup);
          return;
        }
        else if (targetEntityData.PhysicsBody->GetTotalVelocity(frame).X < 0 && targetEntityData.PhysicsBody->OnLeftWall)
        {
          ExecuteGroup(frame, targetEntityData, MaxAngleReachGroup);
          return;
        }
        else if (targetEntityData.PhysicsBody->GetTotalVelocity(frame).X > 0 && targetEntityData.PhysicsBody->OnRightWall)
        {
          ExecuteGroup(frame, targetEntityData, MaxAngleReachGroup);
          return;
        }

        if (speedRunnerCharacter->IsInSuperBoost)
        {
          ExecuteGroup(frame, targetEntityData, HookCancelGroup);
          return;
        }

        SimpleLineRenderer* simpleLineRenderer;
        if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out simpleLineRenderer))
        {

          FPVector2 startPosition = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, HookStartPoint);
          FPVector2 endPosition = speedRunnerCharacter->HookHitPoint;
          simpleLineRenderer->Visible = true;
          simpleLineRenderer->PointA = startPosition;
          simpleLineRenderer->PointB = endPosition;
        }
        
        SpeedRunnersSettingsData settingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        
        //apply swing speed changes
        FP delta = GameTimeManager.DeltaTime(frame);

        FPVector2 currentVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
        FP velocityMagnitude = currentVelocity.Magnitude;

        if (velocityMagnitude > 0)
        {
          currentVelocity = currentVelocity.Normalized;
        }

        // Speed above the maximum eases down: max 10, speed 14, deceleration 60 and delta 1/60
        // give 13. Any lower nonzero speed is raised to the maximum, and zero speed starts at the
        // maximum in the facing direction.
        if (velocityMagnitude > settingsData.MaxSwingSpeed)
        {
          targetEntityData.PhysicsBody->SetVelocity(frame, currentVelocity * (velocityMagnitude - settingsData.SwingDeceleration * delta));
        }
        else if (velocityMagnitude > 0)
        {
          targetEntityData.PhysicsBody->SetVelocity(frame, currentVelocity * settingsData.MaxSwingSpeed);
        }
        else
        {
          targetEntityData.PhysicsBody->SetVelocity(frame, FPVector2.Right * targetEntityData.GameEntity->FacingDirection * settingsData.MaxSwingSpeed);
        }

        // Read again after SetVelocity so the rope math uses the adjusted speed.
        currentVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
        velocityMagnitude = currentVelocity.Magnitude;

        //correct line length

        FPVector2 hookHitPoint = speedRunnerCharacter->HookHitPoint;
        // Takes X from the transform and only the Y offset from the collision box center.
        FPVector2 playerCenterPoint = targetEntityData.Transform->Position + new FPVector2(0, targetEntityData.PhysicsBody->ECB.Center().Y);

        // Measures the hook distance from where the player will be after one step at the current
        // velocity.
        FP currentlength = (hookHitPoint - (playerCenterPoint + currentVelocity * delta)).Magnitude;
        FPVector2 fulcrum = playerCenterPoint - hookHitPoint;
        FP fulcrumAngle = FPMath.Atan2(fulcrum.Y, fulcrum.X);
        // On the ground, moving closer than the rope length shortens the rope to the current
        // distance instead of pulling the player along the arc.
        if (targetEntityData.PhysicsBody->Grounded && currentlength < speedRunnerCharacter->HookHitDistance)
        {
          speedRunnerCharacter->HookHitDistance = (playerCenterPoint - hookHitPoint).Magnitude;
        }
        else
        {

          if (velocityMagnitude > 0)
          {
            // The factors of 32 cancel, leaving half the step length over the radius. With speed
            // 10, delta 1/60 and length 5, that is about 0.0167. The clamp keeps Asin defined when
            // a step is longer than the circle's diameter.
            FP ropeAngle = FPMath.Clamp(currentVelocity.Magnitude * 32 * FP._0_50 * delta / (speedRunnerCharacter->HookHitDistance * 32), -1, 1);

            // Asin of half-chord over radius, doubled, is the angle a step of that chord length
            // spans, here about 0.033 radians.
            FP swingSize = FPMath.Asin(ropeAngle) * 2;

            // The fulcrum angle points from the hook to the player, about -90 degrees when hanging
            // straight below. Facing 1 turns it counterclockwise, which swings the player to the
            // right.
            FP angle = fulcrumAngle + swingSize * targetEntityData.GameEntity->FacingDirection;
            FP desiredDegreeAngle = MathUtils.NormalizedAngle(angle * FP.Rad2Deg);
            // With MaxSwingAngle 30, any desired angle from 30 through 150 degrees, with the
            // player risen above the hook past 30 degrees from horizontal, ends the swing.
            if (desiredDegreeAngle >= MaxSwingAngle && desiredDegreeAngle <= 180 - MaxSwingAngle)
            {
              //block movement
              ExecuteGroup(frame, targetEntityData, MaxAngleReachGroup);
              return;
            }

            FPVector2 newCenter = new FPVector2(FPMath.Cos(angle), FPMath.Sin(angle)) * speedRunnerCharacter->HookHitDistance;
            newCenter += hookHitPoint;

            // Aims at the next point on the circle while keeping the current speed.
            targetEntityData.PhysicsBody->SetVelocity(frame, (newCenter - playerCenterPoint).Normalized * velocityMagnitude);
          }
        }

        ///////Rotation
        if (targetEntityData.GameEntity->FacingDirection == 1)
        {
          // Hanging straight below gives -90 + 90 = 0 when facing right and 90 - 90 = 0 when
          // facing left, so the character is upright at the bottom of the arc.
          targetEntityData.GameEntity->Rotation = MathUtils.NormalizedAngle((fulcrumAngle) * FP.Rad2Deg + 90);
        }
        else
        {
          targetEntityData.GameEntity->Rotation = MathUtils.NormalizedAngle(-(fulcrumAngle) * FP.Rad2Deg - 90);
        }

        ///////Let go
        if (!targetEntityData.InputBuffer->IsButtonHold(InputFlag.GrappleHook))
        {
          // A reverse grapple needs the hook released before ReverseGrappleWindowFrames, with jump
          // held and the stick pushed back. Negating both axes sends the character the opposite
          // way at the same speed.
          if (currentFrame < settingsData.ReverseGrappleWindowFrames && (targetEntityData.InputBuffer->IsButtonHold(InputFlag.Jump)) && (targetEntityData.InputBuffer->LeftStickBack(frame) != 0))
          {
            targetEntityData.PhysicsBody->MultiplyVelocityX(frame, -1);
            targetEntityData.PhysicsBody->MultiplyVelocityY(frame, -1);
            //Tutorial goal
            BaseGameMode gameMode;
            if (frame.SimulationConfig.TryGetGameMode(frame, out gameMode) && gameMode is MechanicTutorialGameMode)
            {
              MechanicTutorialGameMode mechanicTutorialGameMode = (MechanicTutorialGameMode)gameMode;
              mechanicTutorialGameMode?.ClearGoal(frame, settingsData.ReverseGrappleGoalID.Hash);
            }
          }
          
          // Every release ends the swing, with or without the reverse.
          ExecuteGroup(frame, targetEntityData, HookCancelGroup);
          return;
        }
      }
    }
  }
}
