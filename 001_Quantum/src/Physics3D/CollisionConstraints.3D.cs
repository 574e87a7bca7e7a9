/*
 * Holds per-contact solver data at fixed byte offsets: an 8-byte address, an FP at offset 8, then
 * two 24-byte vectors at offsets 16 and 40.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct CollisionConstraintData {
    [FieldOffset(0)]
    public long ManifoldAdr;
    [FieldOffset(8)]
    public FP NormalMass;
    [FieldOffset(16)]
    public FPVector3 Ra;
    [FieldOffset(40)]
    public FPVector3 Rb;
  }
}
