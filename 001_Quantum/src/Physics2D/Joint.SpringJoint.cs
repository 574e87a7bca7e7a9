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
