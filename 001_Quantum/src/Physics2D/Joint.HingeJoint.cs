/*
 * Stores hinge joint settings with optional angle limits and an optional motor, each switched on
 * by an int flag, and builds a Joint tagged as a hinge.
 */
namespace Quantum.Physics2D {
  using Photon.Deterministic;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public struct HingeJoint {
    [FieldOffset(0)]
    public FPVector2 Anchor;
    [FieldOffset(16)]
    public FPVector2 ConnectedAnchor;
    [FieldOffset(32)]
    public EntityRef ConnectedEntity;   

    [FieldOffset(40)]
    internal int _useAngleLimits;
    [FieldOffset(44)]
    internal int _useMotor;
    [FieldOffset(48)]
    public FP LowerLimitRad;
    [FieldOffset(56)]
    public FP UpperLimitRad;
    [FieldOffset(64)]
    public FP MotorSpeed;
    [FieldOffset(72)]
    public FP MaxMotorTorque;

    public HingeJoint(NullableFP lowerLimitRad, NullableFP upperLimitRad, NullableFP motorSpeed, NullableFP maxMotorTorque,
        EntityRef connectedEntity, FPVector2 anchor, FPVector2 connectedAnchor) {
      Anchor = anchor;
      ConnectedAnchor = connectedAnchor;
      ConnectedEntity = connectedEntity;

      // Limits switch on if either bound is given. A missing lower bound becomes FP.UseableMin and
      // a missing upper bound becomes FP.UseableMax, so giving only upper = 1 yields the range
      // UseableMin to 1. With neither bound given, the flag and both bounds are zero.
      if (lowerLimitRad.HasValue || upperLimitRad.HasValue) {
        _useAngleLimits = 1;
        LowerLimitRad = lowerLimitRad.ValueOrDefault(FP.UseableMin);
        UpperLimitRad = upperLimitRad.ValueOrDefault(FP.UseableMax);
      } else {
        _useAngleLimits = 0;
        LowerLimitRad = default;
        UpperLimitRad = default;
      }

      // The motor switches on if either speed or torque is given. A missing speed becomes zero and
      // a missing torque becomes FP.UseableMax. With neither given, the flag, speed and torque are
      // all zero.
      if (motorSpeed.HasValue || maxMotorTorque.HasValue) {
        _useMotor = 1;
        MotorSpeed = motorSpeed.ValueOrDefault(default);
        MaxMotorTorque = maxMotorTorque.ValueOrDefault(FP.UseableMax);
      } else {
        _useMotor = 0;
        MotorSpeed = default;
        MaxMotorTorque = default;
      }
    }

    public static Joint CreateJoint(NullableFP lowerLimitRad, NullableFP upperLimitRad, NullableFP motorSpeed,
        NullableFP maxMotorTorque, EntityRef connectedEntity = default, FPVector2 anchor = default, FPVector2 connectedAnchor = default) {
      return new Joint {
        _type = JointType.HingeJoint,
        HingeJoint = new HingeJoint(lowerLimitRad, upperLimitRad, motorSpeed, maxMotorTorque, connectedEntity, anchor, connectedAnchor)
      };
    }

    /// <summary>
    /// Both flags are hashed alongside the values, so the on/off state of limits and motor takes
    /// part in the hash.
    /// </summary>
    public override int GetHashCode() {
      int hash = 17;
      hash = hash * 31 + Anchor.GetHashCode();
      hash = hash * 31 + ConnectedAnchor.GetHashCode();
      hash = hash * 31 + ConnectedEntity.GetHashCode();
      hash = hash * 31 + _useAngleLimits.GetHashCode();
      hash = hash * 31 + _useMotor.GetHashCode();
      hash = hash * 31 + LowerLimitRad.GetHashCode();
      hash = hash * 31 + UpperLimitRad.GetHashCode();
      hash = hash * 31 + MotorSpeed.GetHashCode();
      hash = hash * 31 + MaxMotorTorque.GetHashCode();
      return hash;
    }
  }
}
