/*
 * Holds the settings of a distance joint in a fixed 72-byte layout and wraps them in a Joint3D
 * tagged as a distance joint. The constructor orders the two limits so that the stored minimum
 * never exceeds the stored maximum, and GetHashCode mixes every field.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum.Physics3D {
  [StructLayout(LayoutKind.Explicit)]
  public struct DistanceJoint3D {

    [FieldOffset(0)] public FPVector3 Anchor;
    [FieldOffset(24)] public FPVector3 ConnectedAnchor;
    [FieldOffset(48)] public EntityRef ConnectedEntity;
    /// <summary>
    /// The offsets follow from 24-byte FPVector3 fields and 8-byte EntityRef and FP fields.
    /// </summary>
    [FieldOffset(56)] internal FP _minDistance;
    [FieldOffset(64)] internal FP _maxDistance;

    public DistanceJoint3D(FP minDistance, FP maxDistance, EntityRef connectedEntity, FPVector3 anchor, FPVector3 connectedAnchor) {
      Anchor          = anchor;
      ConnectedAnchor = connectedAnchor;
      ConnectedEntity = connectedEntity;
      // Swapped limits are accepted: minDistance 5 with maxDistance 2 stores 2 and 5.
      _minDistance    = FPMath.Min(minDistance, maxDistance);
      _maxDistance    = FPMath.Max(minDistance, maxDistance);
    }

    /// <summary>
    /// Omitted anchors default to the zero vector, and an omitted connected entity defaults to a
    /// default EntityRef.
    /// </summary>
    public static Joint3D CreateJoint(FP minDistance, FP maxDistance, EntityRef connectedEntity = default, 
      FPVector3 anchor = default, FPVector3 connectedAnchor = default) {
      return new Joint3D {
        _type         = JointType3D.DistanceJoint,
        DistanceJoint = new DistanceJoint3D(minDistance, maxDistance, connectedEntity, anchor, connectedAnchor)
      };
    }

    public override int GetHashCode() {
      unchecked {
        var hashCode = 17;
        hashCode = hashCode * 31 + Anchor.GetHashCode();
        hashCode = hashCode * 31 + ConnectedAnchor.GetHashCode();
        hashCode = hashCode * 31 + ConnectedEntity.GetHashCode();
        hashCode = hashCode * 31 + _minDistance.GetHashCode();
        hashCode = hashCode * 31 + _maxDistance.GetHashCode();
        return hashCode;
      }
    }
  }
}
