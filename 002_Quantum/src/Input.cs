using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  
  /// <summary>
  /// Input data that the players can use.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe partial struct Input {
    /// <summary>
    /// The maximimal count of the player input.
    /// </summary>
    public const int MAX_COUNT = 12;
    
    /// <summary>
    /// Gets the size of the input struct in bytes.
    /// </summary>
    public const int SIZE = 8;
    
    /// <summary>
    /// Gets the alignment of the input struct.
    /// </summary>
    public const int ALIGNMENT = 4;

    [FieldOffset(4)]
    public InputFlag InputFlag;
    /// <summary>
    /// Stick axes are signed bytes, so each ranges from -128 to 127.
    /// </summary>
    [FieldOffset(0)]
    public sbyte LeftStickX;
    [FieldOffset(1)]
    public sbyte LeftStickY;

    public override int GetHashCode() {
      var hash = 347;
      hash = hash * 31 + (int)InputFlag;
      hash = hash * 31 + LeftStickX.GetHashCode();
      hash = hash * 31 + LeftStickY.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Creates a deserialized instance by reading from the frame serializer.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    public static Input Read(FrameSerializer serializer) {
      Input e = new Input();
      Input.Serialize(&e, serializer);
      return e;
    }

    /// <summary>
    /// Writes the Input by writing to the frame serializer.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <param name="i">The input.</param>
    public static void Write(FrameSerializer serializer, Input i) {
      Input.Serialize(&i, serializer);
    }

    /// <summary>
    /// The stick axes as one byte each, then the flags as an int.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (Input*)ptr;
      serializer.Stream.Serialize((byte*)&p->LeftStickX);
      serializer.Stream.Serialize((byte*)&p->LeftStickY);
      serializer.Stream.Serialize((int*)&p->InputFlag);
    }
  }
}
