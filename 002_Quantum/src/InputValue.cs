/*
 * Holds one input reading: an input flag and an ignore flag, the left stick axes as FP values, and
 * a spent flag for each axis.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct InputValue {
    [FieldOffset(0)]
    public InputFlag IgnoreFlag;
    [FieldOffset(4)]
    public InputFlag InputFlag;
    [FieldOffset(16)]
    public FP LeftStickX;
    [FieldOffset(8)]
    public QBoolean LeftStickXSpent;
    [FieldOffset(24)]
    public FP LeftStickY;
    [FieldOffset(12)]
    public QBoolean LeftStickYSpent;

    /// <summary>
    /// Writes the struct's full byte image, so the field offsets define the serialized form.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(InputValue));
    }
    /// <summary>
    /// Hashes both flags as int, then each axis followed by its spent flag, from seed 353.
    /// </summary>
    public override int GetHashCode() {
      var hash = 353;
      hash = hash * 31 + (int)IgnoreFlag;
      hash = hash * 31 + (int)InputFlag;
      hash = hash * 31 + LeftStickX.GetHashCode();
      hash = hash * 31 + LeftStickXSpent.GetHashCode();
      hash = hash * 31 + LeftStickY.GetHashCode();
      hash = hash * 31 + LeftStickYSpent.GetHashCode();
      return hash;
    }
  }
}
