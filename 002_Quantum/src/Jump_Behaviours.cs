/*
 * Implements jumping as three state behaviours that share the entity's Jump component. The
 * anticipation behaviour clears DoShortJump on execute and sets it if the jump button is released
 * during anticipation. When anticipation ends, it switches to the back-jump or forward-jump state
 * depending on the stick. Jump_Behaviour then reads DoShortJump to choose a short or full ground
 * jump, or performs an air or wall jump, adjusting horizontal velocity from the stick.
 * StopJump_Behaviour ends the jump.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class JumpAnticipation_Behaviour : StateBehaviour
  {
    public ChangeStateEvent JumpState = new ChangeStateEvent(new HashString("Ground Jump"), default);
    public ChangeStateEvent JumpBackState = new ChangeStateEvent(new HashString("Ground Jump Back"), default);
    /// <summary>
    /// Must be set: with None, OnEnter logs an error and OnUpdate returns at once, so this
    /// behaviour never changes state.
    /// </summary>
    public InputFlag JumpButton;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;

      if (JumpButton == InputFlag.None)
      {
        Log.Error("No Jump Button specified for the Jump Anticipation behaviour");
      }
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out Jump* jumpComponent))
      {
        // Reset on execute so that DoShortJump is decided afresh by this anticipation's updates.
        jumpComponent->DoShortJump = false;
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      if (JumpButton == InputFlag.None)
      {
        return;
      }

      if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out Jump* jumpComponent))
      {
        if (targetEntityData.InputBuffer == null || targetEntityData.StateMachine == null)
        {
          return;
        }

        // Once set, DoShortJump stays true even if the button is pressed again before anticipation
        // ends.
        if (targetEntityData.InputBuffer->IsButtonHold(JumpButton) == false)
        {
          jumpComponent->DoShortJump = true;
        }

        // The state change happens on the update where the counter for JumpAnticipationFrames
        // reports completion.
        if (FrameCountUtils.IsFrameCounterComplete(currentFrame, jumpComponent->JumpAnticipationFrames))
        {
          // Any nonzero backward stick picks the back jump. Each branch starts the animator blend
          // with its own event's transition frames before changing state.
          if (targetEntityData.InputBuffer->NormalizedLeftStickBack(frame) != FP._0)
          {
            if (targetEntityData.CustomAnimator != null)
            {
              targetEntityData.CustomAnimator->StartTransitionBlend(frame, JumpBackState.TransitionFrames);
            }

            targetEntityData.StateMachine->ChangeState(frame, JumpBackState.StateName.Hash);
            return;
          }

          if (targetEntityData.CustomAnimator != null)
          {
            targetEntityData.CustomAnimator->StartTransitionBlend(frame, JumpState.TransitionFrames);
          }

          targetEntityData.StateMachine->ChangeState(frame, JumpState.StateName.Hash);
        }
      }
    }
  }

  [System.Serializable]
  public unsafe class Jump_Behaviour : StateBehaviour
  {
    public JumpBehaviourType JumpToExecute;
    public bool StopActiveImpulse = false;
    public bool OverrideXVelocity = false;

    [DrawWithLabel]
    [DrawIf("OverrideXVelocity", 1, compareOperator: DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
    public EntityVariable XVelocity;

    public bool OverrideYVelocity = false;

    [DrawWithLabel]
    [DrawIf("OverrideYVelocity", 1, compareOperator: DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
    public EntityVariable YVelocity;

    public bool StopJumpOnExit = false;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out Jump* jumpComponent))
      {
        // The impulse stop and velocity overrides run before the jump starts. As a result, an
        // overridden X velocity is the starting value that ExecuteJump adjusts.
        if (StopActiveImpulse)
        {
          targetEntityData.PhysicsBody->StopImpulse(frame);
        }

        if (OverrideXVelocity)
        {
          targetEntityData.PhysicsBody->SetVelocityX(frame, XVelocity.GetValue(frame, targetEntityData));
        }

        if (OverrideYVelocity)
        {
          targetEntityData.PhysicsBody->SetVelocityY(frame, YVelocity.GetValue(frame, targetEntityData));
        }

        // Without a JumpSettingsData asset, the overrides above still apply but no jump starts.
        if (frame.TryFindAsset(jumpComponent->JumpData, out JumpSettingsData jumpData) == false)
        {
          return;
        }

        switch (JumpToExecute)
        {
          case JumpBehaviourType.Ground:
            // DoShortJump is set by JumpAnticipation_Behaviour when the button is released during
            // anticipation.
            if (jumpComponent->DoShortJump)
            {
              ExecuteJump(frame, targetEntityData, jumpComponent, jumpData.GroundShortJump, JumpType.GroundShort);
            }
            else
            {
              ExecuteJump(frame, targetEntityData, jumpComponent, jumpData.GroundJump, JumpType.Ground);
            }
            break;
          case JumpBehaviourType.Air:
            ExecuteJump(frame, targetEntityData, jumpComponent, jumpData.AirJump, JumpType.Air);
            break;
          case JumpBehaviourType.Wall:
            // The wall jump ignores DoShortJump.
            ExecuteWallJump(frame, targetEntityData, jumpComponent, jumpData.WallJump);
            break;
        }
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out Jump* jumpComponent))
      {
        // Without StopJumpOnExit, the jump is not stopped when this state ends.
        if (StopJumpOnExit)
        {
          jumpComponent->StopJump(frame, targetEntityData.PhysicsBody);
        }
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }

    /// <summary>
    /// Starts the jump, then adds the stick-scaled HorizontalForce to the current X velocity while
    /// holding it to HorizontalMaxVelocity, as traced in the two branches below.
    /// </summary>
    private void ExecuteJump(Frame frame, CachedEntityData targetEntityData, Jump* jump, JumpData JumpData, JumpType jumpType)
    {
      jump->StartJump(frame, targetEntityData, jumpType);

      FP maxHorizontalVelocity = JumpData.HorizontalMaxVelocity;
      FP horizontalForce = JumpData.HorizontalForce * targetEntityData.InputBuffer->CurrentLeftStickX;

      FP currentVelocity = targetEntityData.PhysicsBody->GetVelocity().X;

      // If the current velocity is smaller than the max horizontal velocity, check if adding the force will result in a velocity larger than the maximum.
      // If so, enforce the maximum velocity. If not, simply add it to the walk speed.
      if (FPMath.Abs(currentVelocity) <= FPMath.Abs(maxHorizontalVelocity))
      {
        // Example with max 5: velocity 2 and force 2 give 4. Velocity 3 and force 4 would give 7,
        // so the result becomes 5 with the sign of the current velocity.
        if (FPMath.Abs(currentVelocity + horizontalForce) > FPMath.Abs(maxHorizontalVelocity))
        {
          currentVelocity = maxHorizontalVelocity * FPMath.Sign(currentVelocity);
        }
        else
        {
          currentVelocity += horizontalForce;
        }
      }
      // Else, if the current velocity is larger than the max horizontal velocity, and the force applied is the opposite direction of the current velocity, apply the force. If not, do nothing.
      else if (FPMath.Abs(currentVelocity) > FPMath.Abs(maxHorizontalVelocity))
      {
        // Example with max 5: velocity 7 and force -2 give 5, because the force opposes the
        // motion. Velocity 7 and force 1 keep 7.
        if (FPMath.Sign(currentVelocity * -1) == FPMath.Sign(horizontalForce) || FPMath.Abs(currentVelocity + horizontalForce) <= FPMath.Abs(maxHorizontalVelocity))
        {
          currentVelocity += horizontalForce;
        }
      }

      targetEntityData.PhysicsBody->SetVelocityX(frame, currentVelocity);
    }

    /// <summary>
    /// Turns the entity around if it is touching a front wall, then starts a wall jump. X velocity
    /// becomes the larger of the stick-scaled maximum velocity and HorizontalForce, signed by the
    /// resulting facing. Example: max 8 with stick forward 0.5 gives 4, which beats a force of 3,
    /// so X velocity is 4 times the facing direction.
    /// </summary>
    private void ExecuteWallJump(Frame frame, CachedEntityData targetEntityData, Jump* jump, JumpData JumpData)
    {
      if (jump->TouchingFrontWall)
      {
        targetEntityData.GameEntity->InvertFacingDirection(frame, targetEntityData.GameEntity);
      }

      jump->StartJump(frame, targetEntityData, JumpType.Wall);

      FP horizontalForce = JumpData.HorizontalMaxVelocity * targetEntityData.InputBuffer->NormalizedLeftStickForward(frame);

      FP value = FPMath.Max(horizontalForce, JumpData.HorizontalForce);

      targetEntityData.PhysicsBody->SetVelocityX(frame, value * targetEntityData.GameEntity->FacingDirection);
    }
  }

  [System.Serializable]
  public unsafe class StopJump_Behaviour : StateBehaviour
  {
    public bool PreventVelocityInheritance = false;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out Jump* jumpComponent))
      {
        // PreventVelocityInheritance is passed straight through to StopJump, which decides how it
        // is used.
        jumpComponent->StopJump(frame, targetEntityData.PhysicsBody, PreventVelocityInheritance);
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
