/*
 * Holds one 2D character movement result with fixed byte offsets: Type at 0, six FPVector2 fields
 * 16 bytes apart from 8 to 72, then Penetration at 104, Grounded at 112 and Contacts at 116.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CharacterController2DMovement {
    [FieldOffset(0)]  public CharacterMovementType Type;
    [FieldOffset(8)]  public FPVector2 NearestNormal;
    [FieldOffset(24)] public FPVector2 AvgNormal;
    [FieldOffset(40)] public FPVector2 GroundNormal;
    [FieldOffset(56)] public FPVector2 Tangent;
    [FieldOffset(72)] public FPVector2 SlopeTangent;
    [FieldOffset(88)] public FPVector2 Correction;
    [FieldOffset(104)] public FP Penetration;
    [FieldOffset(112)] public Boolean Grounded;
    [FieldOffset(116)] public Int32 Contacts;
  }
}
