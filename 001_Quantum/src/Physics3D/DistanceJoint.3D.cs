/*
 * Extends the shared joint record, which fills the first 176 bytes, with velocity bounds, an
 * inverse mass and a direction placed right after it.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using Photon.Deterministic;
  using System.Runtime.InteropServices;
  
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct DistanceJointConstraint {
    [FieldOffset(0)]
    public JointConstraint JointConstraint;
    [FieldOffset(176)]
    public FP LowerVelBounds;
    [FieldOffset(184)]
    public FP UpperVelBounds;
    [FieldOffset(192)]
    public FP ActiveMassInverse;
    [FieldOffset(200)]
    public FPVector3 Direction;
  }
}
