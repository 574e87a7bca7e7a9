/*
 * Holds the anchors, connected entity and distance bounds of a distance joint, and builds a Joint
 * tagged with that type.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// Once this struct sits at offset 8 inside Joint, its first three fields land at 8, 24 and 40,
  /// matching Joint's Anchor, ConnectedAnchor and ConnectedEntity, so either path reads the same
  /// bytes.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct DistanceJoint {
    [FieldOffset(0)]
    public FPVector2 Anchor;
    [FieldOffset(16)]
    public FPVector2 ConnectedAnchor;
    [FieldOffset(32)]
    public EntityRef ConnectedEntity;

    [FieldOffset(40)]
    internal FP _minDistance;
    [FieldOffset(48)]
    internal FP _maxDistance;

    /// <summary>
    /// Reversed bounds are reordered, so passing (5, 2) stores a minimum of 2 and a maximum of 5.
    /// </summary>
    public DistanceJoint(FP minDistance, FP maxDistance, EntityRef connectedEntity, FPVector2 anchor, FPVector2 connectedAnchor) {
      Anchor = anchor;
      ConnectedAnchor = connectedAnchor;
      ConnectedEntity = connectedEntity;
      _minDistance = FPMath.Min(minDistance, maxDistance);
      _maxDistance = FPMath.Max(minDistance, maxDistance);
    }

    public static Joint CreateJoint(FP minDistance, FP maxDistance, EntityRef connectedEntity = default,
        FPVector2 anchor = default, FPVector2 connectedAnchor = default) {
      return new Joint {
        _type = JointType.DistanceJoint,
        DistanceJoint = new DistanceJoint(minDistance, maxDistance, connectedEntity, anchor, connectedAnchor)
      };
    }

    public override int GetHashCode() {
      Int32 hash = 17;
      hash = hash * 31 + Anchor.GetHashCode();
      hash = hash * 31 + ConnectedAnchor.GetHashCode();
      hash = hash * 31 + ConnectedEntity.GetHashCode();
      hash = hash * 31 + _minDistance.GetHashCode();
      hash = hash * 31 + _maxDistance.GetHashCode();
      return hash;
    }
  }
}
