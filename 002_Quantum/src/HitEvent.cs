/*
 * Pairs a HitType with the EntityRef of the owning player, and serializes it as one raw byte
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
  public unsafe struct HitEvent {
    [FieldOffset(0)]
    public HitType HitType;
    [FieldOffset(8)]
    public EntityRef PlayerOwner;

    /// <summary>
    /// Writes the struct's full byte image, including padding between the two fields.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(HitEvent));
    }
    /// <summary>
    /// Hashes the enum as its int value, then the owner, from seed 317.
    /// </summary>
    public override int GetHashCode() {
      var hash = 317;
      hash = hash * 31 + (int)HitType;
      hash = hash * 31 + PlayerOwner.GetHashCode();
      return hash;
    }
  }
}
