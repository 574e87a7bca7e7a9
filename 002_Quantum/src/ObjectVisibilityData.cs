/*
 * Records whether an object, identified by hashes of its object and rig IDs, is visible, and
 * serializes that record as one raw byte block.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct ObjectVisibilityData {
    [FieldOffset(0)]
    public int ObjectIDHash;
    [FieldOffset(4)]
    public int RigIDHash;
    [FieldOffset(8)]
    public QBoolean Visibility;

    /// <summary>
    /// Writes the struct's full byte image at once.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(ObjectVisibilityData));
    }
    /// <summary>
    /// Hashes the object hash, the rig hash and the flag, in that order, from seed 367.
    /// </summary>
    public override int GetHashCode() {
      var hash = 367;
      hash = hash * 31 + ObjectIDHash.GetHashCode();
      hash = hash * 31 + RigIDHash.GetHashCode();
      hash = hash * 31 + Visibility.GetHashCode();
      return hash;
    }
  }
}
