/*
 * Sets how often a move may be used: MaxUses, a UsesAvailable count hidden in the inspector, and
 * flags for spending grounded or in air and for resetting on hurt.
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
  public unsafe struct MoveLimit {
    /// <summary>
    /// Gets the size of the movelimit struct in bytes.
    /// </summary>
    public const int SIZE = 20;
    /// <summary>
    /// Gets the alignment of the movelimit struct.
    /// </summary>
    public const int ALIGNMENT = 4;

    [FieldOffset(0)]
    public int MaxUses;
    [FieldOffset(8)]
    public QBoolean ResetOnHurt;
    [FieldOffset(12)]
    public QBoolean SpendGrounded;
    [FieldOffset(16)]
    public QBoolean SpendInAir;
    [FieldOffset(4)]
    [HideInInspector]
    public int UsesAvailable;

    /// <summary>
    /// Copies the struct's bytes in one buffer, so the offsets above are the serialized form.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(MoveLimit));
    }
    /// <summary>
    /// Hashes all five fields in declaration order from seed 359.
    /// </summary>
    public override int GetHashCode() {
      var hash = 359;
      hash = hash * 31 + MaxUses.GetHashCode();
      hash = hash * 31 + ResetOnHurt.GetHashCode();
      hash = hash * 31 + SpendGrounded.GetHashCode();
      hash = hash * 31 + SpendInAir.GetHashCode();
      hash = hash * 31 + UsesAvailable.GetHashCode();
      return hash;
    }
  }
}
