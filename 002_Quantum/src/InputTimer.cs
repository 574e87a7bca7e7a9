/*
 * Counts frames since a button was pressed and since it was released, serialized as one raw byte
 * block.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct InputTimer {
    [FieldOffset(0)]
    public int FramesSinceButtonPress;
    [FieldOffset(4)]
    public int FramesSinceButtonRelease;

    /// <summary>
    /// Copies both counters together as the struct's byte image.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(InputTimer));
    }
    /// <summary>
    /// Hashes the press counter, then the release counter, from seed 349.
    /// </summary>
    public override int GetHashCode() {
      var hash = 349;
      hash = hash * 31 + FramesSinceButtonPress.GetHashCode();
      hash = hash * 31 + FramesSinceButtonRelease.GetHashCode();
      return hash;
    }
  }
}
