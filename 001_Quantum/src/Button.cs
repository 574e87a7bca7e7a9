namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  public struct Button {
    /// <summary>
    /// Three Int32 fields at offsets 0, 4 and 8 make 12 bytes.
    /// </summary>
    public const Int32 SIZE = 12;

    [FieldOffset(0)] Int32 _frameUp;
    [FieldOffset(4)] Int32 _frameDown;
    [FieldOffset(8)] Int32 _frameCurrent;

    /// <summary>
    /// This button is down on the current simulation frame.
    /// </summary>
    /// <value>Boolean state.</value>
    public bool IsDown {
      
      get {
        // Down when the last down frame is later than the last up frame. The zeroed state (0, 0)
        // counts as up.
        return _frameDown > _frameUp;
      }
    }

    /// <summary>
    /// This button was pressed (a down transition) exactly on this simulation frame.
    /// </summary>
    /// <value>Boolean state.</value>
    public bool WasPressed {
      get {
        // _frameDown > 0 keeps a zeroed button from reporting a press when the current frame is
        // also 0.
        return _frameDown == _frameCurrent && _frameDown > 0;
      }
    }

    /// <summary>
    /// Mutates this value and also returns a copy of it.
    /// </summary>
    public Button Update(Int32 frame, bool state) {
      _frameCurrent = frame;
      if (state) {
        // The down frame is recorded only on an up→down transition, or on the first press from the
        // zeroed state. If the button is pressed on frame 5 and held to frame 8, _frameDown stays
        // 5 and WasPressed is true only on frame 5.
        if (_frameUp > _frameDown || (_frameDown == 0 && _frameUp == 0)) {
          _frameDown = frame;
        }
      } else {
        // The up frame is recorded only on a down→up transition.
        if (_frameDown > _frameUp) {
          _frameUp = frame;
        }
      }
      return this;
    }

    public static implicit operator bool(Button k) {
      return k.IsDown;
    }

    public static implicit operator Button(bool k) {
      if  (k) {
        // This currently also triggers WasPressed since I can't keep track of frame numbers
        return new Button() { _frameCurrent = 1, _frameDown = 1, _frameUp = 0 };
      } else {
        // Gives IsDown false and WasPressed false.
        return new Button() { _frameCurrent = 1, _frameDown = 0, _frameUp = 1 };
      }
    }

    /// <summary>
    /// Serializes this pressable Button.
    /// </summary>
    /// <param name="ptr"></param>
    /// <param name="serializer"></param>
    public unsafe static void Serialize(Button* ptr, FrameSerializer serializer) {
      // prefer input serialization when available
      if (serializer.InputMode) {
        // button state
        if (serializer.Writing) {
          Button val = *ptr;
          // Input mode carries only the bool, through the implicit conversions. Frame history is
          // lost, and a true value reads back as pressed on frame 1.
          serializer.Stream.WriteBoolean(val);
        } else {
          Button val = (Button)serializer.Stream.ReadBoolean();
          *ptr = val;
        }
      } else {
        // save state
        if (serializer.Writing) {
          // Full state is written as up, down, current. Reading must use the same order.
          serializer.Stream.WriteInt((*ptr)._frameUp);
          serializer.Stream.WriteInt((*ptr)._frameDown);
          serializer.Stream.WriteInt((*ptr)._frameCurrent);
        } else {
          (*ptr)._frameUp = serializer.Stream.ReadInt();
          (*ptr)._frameDown = serializer.Stream.ReadInt();
          (*ptr)._frameCurrent = serializer.Stream.ReadInt();
        }
      }
    }

    public override string ToString() {
      return $"[{nameof(_frameUp)}: {_frameUp}, {nameof(_frameDown)}: {_frameDown}, {nameof(_frameCurrent)}: {_frameCurrent}]";
    }

    public override int GetHashCode() {
      // Unchecked, so overflow wraps instead of throwing.
      unchecked {
        int result = 17;
        result = result * 31 + _frameUp;
        result = result * 31 + _frameDown;
        result = result * 31 + _frameCurrent;
        return result;
      }
    }
  }
}
