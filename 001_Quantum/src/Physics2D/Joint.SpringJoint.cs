/*
 * Holds spring joint parameters and builds a Joint tagged as a spring. Spring and Damper are
 * either given directly or derived from a frequency and damping ratio through ComputeStiffness,
 * which reads the pair's inverse masses.
 */
namespace Quantum.Physics2D {
  using Photon.Deterministic;
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public partial struct SpringJoint {
    [FieldOffset(0)]
    public FPVector2 Anchor;
    [FieldOffset(16)]
    public FPVector2 ConnectedAnchor;
    [FieldOffset(32)]
    public EntityRef ConnectedEntity;

    [FieldOffset(40)]
    public FP Spring;
    [FieldOffset(48)]
    public FP Damper;
    [FieldOffset(56)]
    public FP Distance;

    public SpringJoint(FP spring, FP damper, FP distance, EntityRef connectedEntity,
        FPVector2 anchor, FPVector2 connectedAnchor) {
      Anchor = anchor;
      ConnectedAnchor = connectedAnchor;
      ConnectedEntity = connectedEntity;

      Spring = spring;
      Damper = damper;
      Distance = distance;
    }

    public static Joint CreateJoint(FP spring, FP damper, FP distance, EntityRef connectedEntity = default,
        FPVector2 anchor = default, FPVector2 connectedAnchor = default) {
      return new Joint {
        _type = JointType.SpringJoint,
        SpringJoint = new SpringJoint(spring, damper, distance, connectedEntity, anchor, connectedAnchor)
      };
    }

    /// <summary>
    /// Writes the computed values straight into this instance's Spring and Damper fields;
    /// connectedBody may be left out.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void SetStiffness(FP frequency, FP dampingRatio, PhysicsBody2D* jointBody, PhysicsBody2D* connectedBody = null) {
      ComputeStiffness(
        frequency,
        dampingRatio,
        jointBody,
        connectedBody,
        out Spring,
        out Damper);
    }

    /// <summary>
    /// Spring and damper for an oscillation frequency (Hz) and damping ratio, from the pair's
    /// effective mass: k = m * w^2 and c = 2 * m * ratio * w, with w = 2 * pi * frequency. A missing or
    /// kinematic body adds no inverse mass.
    /// </summary>
    public static unsafe void ComputeStiffness(FP frequency, FP dampingRatio, PhysicsBody2D* jointBody, PhysicsBody2D* connectedBody, out FP spring, out FP damper) {
      // Raw inverse masses are summed. If the sum is not positive (both bodies null or kinematic,
      // or zero inverse mass), both outputs are zero and the division below is skipped.
      long inverseMass = 0;
      if (jointBody != null && jointBody->IsKinematic == false) inverseMass += jointBody->_massInverseRawInt;
      if (connectedBody != null && connectedBody->IsKinematic == false) inverseMass += connectedBody->_massInverseRawInt;
      if (inverseMass <= 0) {
        spring = default;
        damper = default;
        return;
      }
      // 2^32 divided by a raw value with 16 fractional bits gives its reciprocal in the same
      // format: inverse mass 0.5 (raw 32768) gives raw 131072, a mass of 2.
      var mass  = (1L << 32) / inverseMass;
      var omega = FP.PiTimes2.RawValue * frequency.RawValue >> 16;
      // Worked example: mass 2 at 1 Hz gives omega about 6.283 and spring about 2 * 39.48 = 78.96.
      // With ratio 0.5 the damper is about 2 * 2 * 0.5 * 6.283 = 12.57. Each product is shifted
      // back by 16 bits before the next multiply.
      spring.RawValue = (mass * omega >> 16) * omega >> 16;
      damper.RawValue = ((2 * mass * dampingRatio.RawValue) >> 16) * omega >> 16;
    }

    public override int GetHashCode() {
      Int32 hash = 17;
      hash = hash * 31 + Anchor.GetHashCode();
      hash = hash * 31 + ConnectedAnchor.GetHashCode();
      hash = hash * 31 + ConnectedEntity.GetHashCode();
      hash = hash * 31 + Spring.GetHashCode();
      hash = hash * 31 + Damper.GetHashCode();
      hash = hash * 31 + Distance.GetHashCode();
      return hash;
    }
  }
}
