/*
 * Fixed-layout records used alongside the solver: per-entry angular and linear impulses chained
 * through an address, a matrix of nine ints, and a static transform paired with its collider.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct EntrySolverImpulses {
    [FieldOffset(0)]
    public long NextAdr;
    [FieldOffset(8)]
    public FPVector3 Angular;
    [FieldOffset(32)]
    public FPVector3 Linear;
  }

  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct FPMatrix3x3RawInt {
    /// <summary>
    /// The nine ints sit four bytes apart from offset 4 to offset 36, in row-major order from M00
    /// to M22.
    /// </summary>
    [FieldOffset(4)]
    public int M00;
    [FieldOffset(8)]
    public int M01;
    [FieldOffset(12)]
    public int M02;
    [FieldOffset(16)]
    public int M10;
    [FieldOffset(20)]
    public int M11;
    [FieldOffset(24)]
    public int M12;
    [FieldOffset(28)]
    public int M20;
    [FieldOffset(32)]
    public int M21;
    [FieldOffset(36)]
    public int M22;
  }

  internal unsafe struct StaticComponents3D {
    public Transform3D Transform3D;
    public PhysicsCollider3D Collider3D;
  }
}
