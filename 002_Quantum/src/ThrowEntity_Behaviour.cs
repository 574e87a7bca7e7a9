/*
 * Throws the entity the target is grabbing when the state executes. It can first shift the held
 * entity by StartPosition, then moves it from the thrower's ECB centre to its own position. It
 * records the throw direction on the held entity's Grab component and marks the throw strong if a
 * matching flick was just input. Finally it sends the held entity to its thrown state and ends the
 * grab.
 */
namespace Quantum
{
  using Photon.Deterministic;

  [System.Serializable]
  public unsafe class ThrowEntity_Behaviour : StateBehaviour
  {
    public ThrowDirection ThrowDirection;
    public bool OverrideStartPosition = false;
    public FPVector2 StartPosition = FPVector2.Zero;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (targetEntityData.Grab->GrabbedEntity != EntityRef.None)
      {
        EntityUtils.TryGetTransform(frame, targetEntityData.Grab->GrabbedEntity, out Transform2D* grabbedEntityTransform);
        if (OverrideStartPosition)
        {
          // StartPosition is an offset added to the held entity's current position, not an
          // absolute point.
          PhysicsSystem.MoveEntity(frame, targetEntityData.Grab->GrabbedEntity, grabbedEntityTransform->Position + StartPosition, grabbedEntityTransform->Position, true);
        }

        if (EntityUtils.TryGetGrab(frame, targetEntityData.Grab->GrabbedEntity, out Grab* grabbedComponent))
        {
          // The move runs from the thrower's ECB centre, ownerPosition, to the held entity's
          // current position.
          FPVector2 ownerPosition = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform);
          FPVector2 newPosition = ownerPosition;
          newPosition = grabbedEntityTransform->Position;

          // Wrapping is requested only when the held entity is level with or above that centre.
          bool useWrapping = (newPosition - ownerPosition).Y >= FP._0;

          PhysicsSystem.MoveEntity(frame, targetEntityData.Grab->GrabbedEntity, newPosition, ownerPosition, useWrapping);

          GameplayInputSettingsData gameplayInputSettings = frame.SimulationConfig.GetGameplayInputSettingsData(frame);

          InputDirectionSettings directionInfo = default;
          bool isGrounded = false;
          if (targetEntityData.PhysicsBody != null)
          {
            isGrounded = targetEntityData.PhysicsBody->Grounded;
          }

          // Passed to each direction check. Forward is tested as InputDirection.Right together
          // with this flag.
          bool shouldInvertDirection = InputUtils.ShouldInvertDirection(targetEntityData.GameEntity);
          int framesSinceBuffered = -1;
          switch (ThrowDirection)
          {
            case ThrowDirection.Up:
              grabbedComponent->ThrowDirection = new FPVector2(0, 1);
              directionInfo = gameplayInputSettings.GenerateDirectionSettings(InputDirection.Up, flick: true, grounded: isGrounded);
              // The check window is StartFrame plus the buffer frames from the generated direction
              // settings.
              if (targetEntityData.InputBuffer->WasDirectionJustPressed(InputDirection.Up, out framesSinceBuffered, directionInfo.Deadzone, directionInfo.Threshold, directionInfo.MinAngle, directionInfo.MaxAngle, shouldInvertDirection, startFrame: -1, framesToCheck: StartFrame + directionInfo.BufferFrames))
              {
                // Only a detected flick changes StrongThrow; otherwise its existing value is kept.
                grabbedComponent->StrongThrow = true;
              }
              break;
            case ThrowDirection.Down:
              grabbedComponent->ThrowDirection = new FPVector2(0, -1);
              directionInfo = gameplayInputSettings.GenerateDirectionSettings(InputDirection.Down, flick: true, grounded: isGrounded);
              if (targetEntityData.InputBuffer->WasDirectionJustPressed(InputDirection.Down, out framesSinceBuffered, directionInfo.Deadzone, directionInfo.Threshold, directionInfo.MinAngle, directionInfo.MaxAngle, shouldInvertDirection, startFrame: -1, framesToCheck: StartFrame + directionInfo.BufferFrames))
              {
                grabbedComponent->StrongThrow = true;
              }
              break;
            case ThrowDirection.Forward:
              grabbedComponent->ThrowDirection = new FPVector2(1, 0);
              directionInfo = gameplayInputSettings.GenerateDirectionSettings(InputDirection.Right, flick: true, grounded: isGrounded);
              if (targetEntityData.InputBuffer->WasDirectionJustPressed(InputDirection.Right, out framesSinceBuffered, directionInfo.Deadzone, directionInfo.Threshold, directionInfo.MinAngle, directionInfo.MaxAngle, shouldInvertDirection, startFrame: -1, framesToCheck: StartFrame + directionInfo.BufferFrames))
              {
                grabbedComponent->StrongThrow = true;
              }
              break;
          }

          // The thrown state comes from the held entity's own GrabData. The grab ends below even
          // if no state event was sent.
          if (frame.TryFindAsset(grabbedComponent->GrabData, out GrabData grabData) && EntityUtils.TryGetStateMachine(frame, targetEntityData.Grab->GrabbedEntity, out StateMachine* grabbedStateMachineComp))
          {
            grabbedStateMachineComp->NotifyStateEvent(frame, grabData.ThrownNotificationMode, grabData.ThrownState.Hash, out _, out _);
          }
          // Runs after the direction and strength are written, so they are already set on the held
          // entity when the grab ends.
          targetEntityData.Grab->StopGrab(frame, false);
        }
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
