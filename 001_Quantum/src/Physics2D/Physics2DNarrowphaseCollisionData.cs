/*
 * Fixed-layout records for 2D narrowphase and constraint solving: a raw-int view of a vector, a
 * body's position and rotation stored as sine and cosine, and contact and joint records that refer
 * to other state through 64-bit addresses. The explicit offsets assume 8 bytes per FP and 16 per
 * FPVector2.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using STATEADDRESS = System.Int64;

  /// <summary>
  /// Two Int32 halves at offsets 0 and 4, for an 8-byte struct.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  internal struct FPVector2RawInt {
    [FieldOffset(0)]
    public Int32 XRawInt;
    [FieldOffset(4)]
    public Int32 YRawInt;
  }

  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct NarrowData2D {
    /// <summary>
    /// Matches the layout: a 16-byte position plus two 8-byte FP values.
    /// </summary>
    public const int SIZE = 32;
    [FieldOffset(0)]
    public FPVector2 Position;
    [FieldOffset(16)]
    public FP RotSin;
    [FieldOffset(24)]
    public FP RotCos;
  }

  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct CollisionConstraintData {
    /// <summary>
    /// STATEADDRESS is an alias for Int64, so these address fields are plain 64-bit integers.
    /// </summary>
    [FieldOffset(0)]
    public STATEADDRESS ManifoldAdr;
    [FieldOffset(8)]
    public FP NormalMass;
    [FieldOffset(16)]
    public FP TangentMass;
    [FieldOffset(24)]
    public FPVector2 Ra;
    [FieldOffset(40)]
    public FPVector2 Rb;
  }
  
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct JointConstraint {
    /// <summary>
    /// Four addresses fill bytes 0 to 32, then six 16-byte vectors end the record at 128, the
    /// offset where the joint records place their own fields.
    /// </summary>
    [FieldOffset(0)]
    public STATEADDRESS EntryAdrA;
    [FieldOffset(8)]
    public STATEADDRESS EntryAdrB;
    [FieldOffset(16)]
    public STATEADDRESS TransformAdrB;
    [FieldOffset(24)]
    public STATEADDRESS JointAdr;
    [FieldOffset(32)]
    public FPVector2 AnchorA;
    [FieldOffset(48)]
    public FPVector2 AnchorB;
    [FieldOffset(64)]
    public FPVector2 PositionA;
    [FieldOffset(80)]
    public FPVector2 PositionB;
    [FieldOffset(96)]
    public FPVector2 Ra;
    [FieldOffset(112)]
    public FPVector2 Rb;
  }
}
