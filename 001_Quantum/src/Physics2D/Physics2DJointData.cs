/*
 * 2D joint kinds and per-joint solver records. Each record starts with the shared JointConstraint
 * at offset 0, so a pointer to any of them can be read as a JointConstraint. The type-specific
 * fields start at byte 128, where JointConstraint ends.
 */
namespace Quantum.Physics2D {
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  public enum JointType : ushort {
    None,
    DistanceJoint,
    SpringJoint,
    HingeJoint,
  }

  [StructLayout(LayoutKind.Explicit)]
  internal struct HingeJointConstraint {
    [FieldOffset(0)]    public JointConstraint JointConstraint;
    /// <summary>
    /// Two 4-byte ints fill bytes 128 to 136, so the FP fields after them start 8-byte aligned.
    /// </summary>
    [FieldOffset(128)]  public int SolveMotor;
    [FieldOffset(132)]  public int SolveAngleLimits;
    [FieldOffset(136)]  public FP ActiveInertiaInv;
    [FieldOffset(144)]  public FP LowerAngVelBounds;
    [FieldOffset(152)]  public FP UpperAngVelBounds;
    [FieldOffset(160)]  public FP MaxMotorImpulse;
    [FieldOffset(168)]  public FP AccMotorImpulse;
    /// <summary>
    /// The last field. Moving any field here means updating every offset after it.
    /// </summary>
    [FieldOffset(176)]  public FPMatrix2x2 K;
  }

  [StructLayout(LayoutKind.Explicit)]
  internal struct DistanceJointConstraint {
    [FieldOffset(0)]    public JointConstraint JointConstraint;
    [FieldOffset(128)]  public FP LowerVelBounds;
    [FieldOffset(136)]  public FP UpperVelBounds;
    [FieldOffset(144)]  public FP ActiveMassInverse;
    /// <summary>
    /// Direction at 152 ends the distance record at 168 bytes.
    /// </summary>
    [FieldOffset(152)]  public FPVector2 Direction;
  }


  [StructLayout(LayoutKind.Explicit)]
  internal struct SpringJointConstraint {
    [FieldOffset(0)]    public JointConstraint JointConstraint;
    [FieldOffset(128)]  public FP Gamma;
    [FieldOffset(136)]  public FP Bias;
    [FieldOffset(144)]  public FP AccumulatedImpulsesMag;
    [FieldOffset(152)]  public FP ActiveMassInverse;
    /// <summary>
    /// Direction at 160 ends the spring record at 176 bytes.
    /// </summary>
    [FieldOffset(160)]  public FPVector2 Direction;
  }
}
