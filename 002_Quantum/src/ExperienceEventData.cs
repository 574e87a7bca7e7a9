/*
 * Pairs a QString64 ID with a Count that is hidden in the inspector, and writes both as one raw
 * byte block.
 */
using System;
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct ExperienceEventData {
    [FieldOffset(0)]
    [HideInInspector]
    public int Count;
    [FieldOffset(4)]
    public QString64 ID;

    /// <summary>
    /// Copies the struct's whole byte image at once, so the field offsets define the serialized
    /// form.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(ExperienceEventData));
    }
    /// <summary>
    /// Hashes Count, then ID, from seed 307 with a multiplier of 31.
    /// </summary>
    public override int GetHashCode() {
      var hash = 307;
      hash = hash * 31 + Count.GetHashCode();
      hash = hash * 31 + ID.GetHashCode();
      return hash;
    }
  }
}
