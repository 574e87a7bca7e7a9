/*
 * Describes one input condition, either a button or a stick direction in a given state within a
 * frame window, and tests it against an InputBuffer. Button checks go straight to the buffer's
 * button queries. Direction checks first build AxisSettings for grounded or air, then pick the
 * deadzone, threshold and angle window for the requested direction. They apply any per-checker
 * overrides before calling the matching direction query. eventIndex is filled by button queries
 * and by just-pressed or just-released direction queries; direction hold checks leave it at -1.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public class InputBufferEventChecker
  {
    public int Frames;
    public InputActionTypes ActionType;
    public ButtonState State;
    public InputFlag Button;
    public InputDirection Direction;
    public bool UseFacingDirection;
    public DirectionOverride DirectionOverrides;
    public FP Deadzone;
    public FP DetectionThreshold;
    public FP MinAngle;
    public FP MaxAngle;
    public FP OutputValue = 1;

    /// <summary>
    /// Flags that let one checker replace the angle window, the deadzone and threshold pair, or
    /// both, with its own fields.
    /// </summary>
    [Flags]
    public enum DirectionOverride
    {
      None = 0,
      DetectionThreshold = 1 << 0,
      Angle = 1 << 1,
    }

    public enum InputActionTypes
    {
      Button,
      Direction,
    }

    public enum ButtonState
    {
      NotPressed,
      JustPressed,
      JustReleased,
      Hold,
    }

    /// <summary>
    /// startFrame, Frames, invertX and spendAction are passed through to the buffer unchanged.
    /// grounded and invertX matter only for direction checks, and spendAction is not given to
    /// either hold query.
    /// </summary>
    public unsafe bool Check(GameplayInputSettingsData gameplayInputSettingsData, InputBuffer* inputBuffer, out int eventIndex, int startFrame = -1, bool grounded = true, bool invertX = false, bool spendAction = true)
    {
      eventIndex = -1;

      if (this.ActionType == InputActionTypes.Button)
      {
        switch (this.State)
        {
          case ButtonState.JustPressed:
            return inputBuffer->WasButtonJustPressed(this.Button, out eventIndex, startFrame, this.Frames, spendAction);

          case ButtonState.JustReleased:
            return inputBuffer->WasButtonJustReleased(this.Button, out eventIndex, startFrame, this.Frames, spendAction);

          case ButtonState.Hold:
            return inputBuffer->WasButtonHeld(this.Button, out eventIndex, startFrame, this.Frames);

          // NotPressed succeeds when no hold is found in the window. eventIndex still comes from
          // the hold query, even though the result is inverted.
          case ButtonState.NotPressed:
            return inputBuffer->WasButtonHeld(this.Button, out eventIndex, startFrame, this.Frames) == false;
        }
      }
      else
      {
        // Settings are rebuilt on every call, so a change to the settings data or the grounded
        // flag takes effect on the next check.
        AxisSettings axisSettings = new();
        axisSettings.Initialize(gameplayInputSettingsData, grounded);

        InputDirection direction = InputDirection.None;
        FP deadzone = 0;
        FP detection = 0;
        FP minAngle = 0;
        FP maxAngle = 0;

        // Any direction other than Up, Down, Left or Right leaves direction as None and every
        // threshold and angle at zero unless an override sets them.
        switch (this.Direction)
        {
          case InputDirection.Up:
            direction = InputDirection.Up;
            deadzone = axisSettings.AxisDeadzone;
            detection = axisSettings.AxisDetectionThreshold;
            minAngle = axisSettings.UpMinAngle;
            maxAngle = axisSettings.UpMaxAngle;
            break;

          case InputDirection.Down:
            direction = InputDirection.Down;
            deadzone = axisSettings.AxisDeadzone;
            detection = axisSettings.AxisDetectionThreshold;
            minAngle = axisSettings.DownMinAngle;
            maxAngle = axisSettings.DownMaxAngle;
            break;

          case InputDirection.Left:
            direction = InputDirection.Left;
            deadzone = axisSettings.AxisDeadzone;
            detection = axisSettings.AxisDetectionThreshold;
            // Left mirrors the forward window around 180: a forward window of 30 to 60 becomes 150
            // to 120, so minAngle ends up larger than maxAngle.
            minAngle = 180 - axisSettings.ForwardMinAngle;
            maxAngle = 180 - axisSettings.ForwardMaxAngle;
            break;

          case InputDirection.Right:
            direction = InputDirection.Right;
            deadzone = axisSettings.AxisDeadzone;
            detection = axisSettings.AxisDetectionThreshold;
            minAngle = axisSettings.ForwardMinAngle;
            maxAngle = axisSettings.ForwardMaxAngle;
            break;
        }

        // Overrides are applied after the per-direction defaults, so they take precedence, and
        // they apply even when direction is None.
        if ((this.DirectionOverrides & DirectionOverride.Angle) != 0)
        {
          minAngle = this.MinAngle;
          maxAngle = this.MaxAngle;
        }

        // The threshold override replaces the deadzone and the detection threshold together.
        if ((this.DirectionOverrides & DirectionOverride.DetectionThreshold) != 0)
        {
          deadzone = this.Deadzone;
          detection = this.DetectionThreshold;
        }

        switch (this.State)
        {
          case ButtonState.NotPressed:
            return inputBuffer->WasDirectionHold(
              direction: direction,
              deadzone: deadzone,
              detectionThreshold: detection,
              minAngle: minAngle,
              maxAngle: maxAngle,
              invertX: invertX,
              startFrame: startFrame,
              framesToCheck: this.Frames) == false;

          case ButtonState.JustPressed:
            return inputBuffer->WasDirectionJustPressed(
              direction: direction,
              outEventIndex: out eventIndex,
              deadzone: deadzone,
              detectionThreshold: detection,
              minAngle: minAngle,
              maxAngle: maxAngle,
              invertX: invertX,
              startFrame: startFrame,
              framesToCheck: this.Frames,
              spendAction);

          case ButtonState.JustReleased:
            return inputBuffer->WasDirectionJustReleased(
              direction: direction,
              outEventIndex: out eventIndex,
              deadzone: deadzone,
              detectionThreshold: detection,
              minAngle: minAngle,
              maxAngle: maxAngle,
              invertX: invertX,
              startFrame: startFrame,
              framesToCheck: this.Frames,
              spendAction);

          case ButtonState.Hold:
            return inputBuffer->WasDirectionHold(
              direction: direction,
              deadzone: deadzone,
              detectionThreshold: detection,
              minAngle: minAngle,
              maxAngle: maxAngle,
              invertX: invertX,
              startFrame: startFrame,
              framesToCheck: this.Frames);
        }
      }

      // Reached only when State holds a value that none of the cases above handle.
      return false;
    }
  }
}
