/*
 * Adds spring terms to the joint record: four FP values at offsets 176, 184, 192 and 200, each 8
 * bytes wide, then a direction vector at offset 208.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct SpringJointConstraint {
    [FieldOffset(0)]
    public JointConstraint JointConstraint;
    [FieldOffset(176)]
    public FP Gamma;
    [FieldOffset(184)]
    public FP Bias;
    [FieldOffset(192)]
    public FP AccumulatedImpulsesMag;
    [FieldOffset(200)]
    public FP ActiveMassInverse;
    [FieldOffset(208)]
    public FPVector3 Direction;
  }
}
