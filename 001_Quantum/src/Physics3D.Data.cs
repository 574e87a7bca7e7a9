/*
 * Holds the per-collider and per-contact records that the 3D physics step works on, mostly as raw
 * pointers into memory owned elsewhere. Entry3D.Init derives a shape's world pose through
 * NarrowData3D.InitFromTransform, recomputes the rotated center of mass for dynamic non-compound
 * bodies, and then builds an integer AABB from that pose, in that order. Islands chain entries and
 * manifolds into intrusive singly linked lists through their NextInIsland pointers. Bucket3D hands
 * out work indices through atomic counters, so concurrent callers each receive a distinct index.
 */
using System;
using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// Partial class with Quantum 3D physics data.
  /// </summary>
  public partial class Physics3D {

    private partial struct Bucket3D {
      /// <summary>
      /// Reserves the next pair slot by bumping EndPointsStaticCount and taking the old count, then
      /// writes min and max side by side. For example, a count of 3 becomes 4, and the pair lands
      /// at slots 6 and 7. Unlike the counters below, this increment is not atomic.
      /// </summary>
      public unsafe void InsertEndPointsStatic(Radix.EndPoint min, Radix.EndPoint max) {
        var idx = (EndPointsStaticCount = EndPointsStaticCount + 1) - 1;
        var insertionIdx = idx * 2;
        EndPointsStatic[insertionIdx] = min;
        EndPointsStatic[insertionIdx + 1] = max;
      }

      /// <summary>
      /// Increment returns the updated value, so subtracting one yields the value from before the
      /// call. A counter at 5 returns 5 and leaves 6 behind, so two concurrent callers can never
      /// claim the same index. The three methods below work the same way on their own counters.
      /// </summary>
      public Int32 GetNextCollisionManifoldToProcess() {
        return System.Threading.Interlocked.Increment(ref CollisionManifoldsProcessCount) - 1;
      }

      public Int32 GetNextMeshManifoldToProcess() {
        return System.Threading.Interlocked.Increment(ref MeshCollisionManifoldsProcessCount) - 1;
      }

      public Int32 GetNextTriangleManifoldToProcess() {
        return System.Threading.Interlocked.Increment(ref TriangleCollisionManifoldsProcessCount) - 1;
      }

      public Int32 GetNextTriggerManifoldToProcess() {
        return System.Threading.Interlocked.Increment(ref TriggerManifoldsProcessCount) - 1;
      }
    }

    internal struct Entry3D {
      /// <summary>
      /// An entry whose Ref has a raw value of zero counts as not dynamic.
      /// </summary>
      public bool IsDynamic => Ref.Raw != 0;
      public int Index;
      public EntityRef Ref;

      public bool Ignore;

      public unsafe PhysicsCollider3D* Collider3D;
      public unsafe Shape3D* Shape;
      public unsafe PhysicsBody3D* Body3D;
      public unsafe Transform3D* Transform3D;
      public unsafe PhysicsCallbacks3D* Callbacks;
      public bool HasStaticTriggerCallbacks;
      public bool HasDynamicTriggerCallbacks;

      /// <summary>
      /// This is the single link used by Island3D.AddEntry, so an entry can sit in only one island
      /// list at a time.
      /// </summary>
      public unsafe Entry3D* NextInIsland;
      public unsafe Island3D* Island;

      public bool IntegrateVelocity;

      public bool HasDynamicBody;
      /// <summary>
      /// Init treats a non-null CompoundRoot as marking a compound child and does not recompute
      /// that entry's rotated center of mass.
      /// </summary>
      public unsafe Entry3D* CompoundRoot;

      // Broad

      public IntAABB AABB;
      public int MinBucket;
      public int MaxBucket;
      public int StaticColliderIndex;

      // Narrow
      public NarrowData3D Narrow;

      /// <summary>
      /// CalculateRotatedCom adds into this field with +=, so it must be zeroed before each
      /// recomputation, which Init does.
      /// </summary>
      public FPVector3 RotatedCenterOfMass;

      public FPVector3 AccumulatedCorrection;

      /// <summary>
      /// Rotates Body3D-&gt;CenterOfMass into world axes as a sum of com.X, com.Y and com.Z times
      /// three rotated axis vectors. Each product of two raw values is shifted right by 16 to
      /// restore the fixed-point scale. For example, an axis component of raw 65536 (1.0) times
      /// com.X of raw 131072 (2.0) gives 2^33, and shifting right by 16 yields 131072 (2.0).
      /// </summary>
      public unsafe void CalculateRotatedCom(FPQuaternion? rotation) {
        var com = Body3D->CenterOfMass;

        // Without an explicit rotation, the rotated Right, Up and Forward axes already stored in
        // Narrow serve as the columns of the rotation matrix.
        if (rotation.HasValue == false) {
          // A zero component adds nothing, so its three multiplications are skipped.
          if (com.X.RawValue != 0) {
            RotatedCenterOfMass.X.RawValue += (Narrow.RotatedRight.X.RawValue * com.X.RawValue) >> 16;
            RotatedCenterOfMass.Y.RawValue += (Narrow.RotatedRight.Y.RawValue * com.X.RawValue) >> 16;
            RotatedCenterOfMass.Z.RawValue += (Narrow.RotatedRight.Z.RawValue * com.X.RawValue) >> 16;
          }

          if (com.Y.RawValue != 0) {
            RotatedCenterOfMass.X.RawValue += (Narrow.RotatedUp.X.RawValue * com.Y.RawValue) >> 16;
            RotatedCenterOfMass.Y.RawValue += (Narrow.RotatedUp.Y.RawValue * com.Y.RawValue) >> 16;
            RotatedCenterOfMass.Z.RawValue += (Narrow.RotatedUp.Z.RawValue * com.Y.RawValue) >> 16;
          }

          if (com.Z.RawValue != 0) {
            RotatedCenterOfMass.X.RawValue += (Narrow.RotatedForward.X.RawValue * com.Z.RawValue) >> 16;
            RotatedCenterOfMass.Y.RawValue += (Narrow.RotatedForward.Y.RawValue * com.Z.RawValue) >> 16;
            RotatedCenterOfMass.Z.RawValue += (Narrow.RotatedForward.Z.RawValue * com.Z.RawValue) >> 16;
          }
          return;
        }
        var orientation = rotation.Value;

        // Doubling the components first makes xx equal to 2x², xy equal to 2xy and so on, which
        // are the terms of the quaternion-to-matrix expansion. Each if-block below adds one matrix
        // column scaled by one center-of-mass component. With the identity quaternion (0,0,0,1),
        // every term is zero, the matrix reduces to identity, and com is added unchanged.
        var x2 = orientation.X.RawValue << 1;
        var y2 = orientation.Y.RawValue << 1;
        var z2 = orientation.Z.RawValue << 1;

        var xx = (orientation.X.RawValue * x2) >> 16;
        var yy = (orientation.Y.RawValue * y2) >> 16;
        var zz = (orientation.Z.RawValue * z2) >> 16;
        var xy = (orientation.X.RawValue * y2) >> 16;
        var xz = (orientation.X.RawValue * z2) >> 16;
        var yz = (orientation.Y.RawValue * z2) >> 16;
        var wx = (orientation.W.RawValue * x2) >> 16;
        var wy = (orientation.W.RawValue * y2) >> 16;
        var wz = (orientation.W.RawValue * z2) >> 16;

        if (com.X.RawValue != 0) {
          RotatedCenterOfMass.X.RawValue += (((FP._1.RawValue - (yy + zz))) * com.X.RawValue) >> 16;
          RotatedCenterOfMass.Y.RawValue += ((xy + wz) * com.X.RawValue) >> 16;
          RotatedCenterOfMass.Z.RawValue += ((xz - wy) * com.X.RawValue) >> 16;
        }

        if (com.Y.RawValue != 0) {
          RotatedCenterOfMass.X.RawValue += ((xy - wz) * com.Y.RawValue) >> 16;
          RotatedCenterOfMass.Y.RawValue += (((FP._1.RawValue - (xx + zz))) * com.Y.RawValue) >> 16;
          RotatedCenterOfMass.Z.RawValue += ((yz + wx) * com.Y.RawValue) >> 16;
        }

        if (com.Z.RawValue != 0) {
          RotatedCenterOfMass.X.RawValue += ((xz + wy) * com.Z.RawValue) >> 16;
          RotatedCenterOfMass.Y.RawValue += ((yz - wx) * com.Z.RawValue) >> 16;
          RotatedCenterOfMass.Z.RawValue += (((FP._1.RawValue - (xx + yy))) * com.Z.RawValue) >> 16;
        }
      }

      /// <summary>
      /// Writes AABB in raw fixed-point units narrowed to int. A box takes, on each axis, the
      /// largest absolute coordinate among the start points of four rotated edges as its
      /// half-extent around position. Any other shape gets a cube whose half-size is radius.
      /// </summary>
      private unsafe void InitBroadData(ref FPVector3 position, ref FP radius) {
        if (Shape->_type == Shape3DType.Box) {
          var ee0 = Narrow.BoxEdgesRotated.e_00.start;
          var ee1 = Narrow.BoxEdgesRotated.e_01.start;
          var ee2 = Narrow.BoxEdgesRotated.e_02.start;
          var ee3 = Narrow.BoxEdgesRotated.e_03.start;

          // abs
          {
            // This is a branchless absolute value. Shifting right by 63 gives -1 for a negative
            // value and 0 otherwise, and (v + mask) ^ mask then negates only negative values. For
            // example, -5 gives (-6) ^ -1 = 5.
            var mask = ee0.X.RawValue >> 63;
            ee0.X.RawValue = (ee0.X.RawValue + mask) ^ mask;
          }
          {
            var mask = ee0.Y.RawValue >> 63;
            ee0.Y.RawValue = (ee0.Y.RawValue + mask) ^ mask;
          }
          {
            var mask = ee0.Z.RawValue >> 63;
            ee0.Z.RawValue = (ee0.Z.RawValue + mask) ^ mask;
          }

          // abs
          {
            var mask = ee1.X.RawValue >> 63;
            ee1.X.RawValue = (ee1.X.RawValue + mask) ^ mask;
          }

          {
            var mask = ee1.Y.RawValue >> 63;
            ee1.Y.RawValue = (ee1.Y.RawValue + mask) ^ mask;
          }

          {
            var mask = ee1.Z.RawValue >> 63;
            ee1.Z.RawValue = (ee1.Z.RawValue + mask) ^ mask;
          }

          // abs
          {
            var mask = ee2.X.RawValue >> 63;
            ee2.X.RawValue = (ee2.X.RawValue + mask) ^ mask;
          }

          {
            var mask = ee2.Y.RawValue >> 63;
            ee2.Y.RawValue = (ee2.Y.RawValue + mask) ^ mask;
          }

          {
            var mask = ee2.Z.RawValue >> 63;
            ee2.Z.RawValue = (ee2.Z.RawValue + mask) ^ mask;
          }

          // abs
          {
            var mask = ee3.X.RawValue >> 63;
            ee3.X.RawValue = (ee3.X.RawValue + mask) ^ mask;
          }
          {
            var mask = ee3.Y.RawValue >> 63;
            ee3.Y.RawValue = (ee3.Y.RawValue + mask) ^ mask;
          }
          {
            var mask = ee3.Z.RawValue >> 63;
            ee3.Z.RawValue = (ee3.Z.RawValue + mask) ^ mask;
          }

          // Takes the per-axis maximum over the four absolute edge starts. For example, X values
          // of 1, 3, 2 and 0 give x = 3.
          var x = ee0.X.RawValue > ee1.X.RawValue ? ee0.X.RawValue : ee1.X.RawValue;
          if (ee2.X.RawValue > x) {
            x = ee2.X.RawValue;
          }
          if (ee3.X.RawValue > x) {
            x = ee3.X.RawValue;
          }

          var y = ee0.Y.RawValue > ee1.Y.RawValue ? ee0.Y.RawValue : ee1.Y.RawValue;
          if (ee2.Y.RawValue > y) {
            y = ee2.Y.RawValue;
          }
          if (ee3.Y.RawValue > y) {
            y = ee3.Y.RawValue;
          }

          var z = ee0.Z.RawValue > ee1.Z.RawValue ? ee0.Z.RawValue : ee1.Z.RawValue;
          if (ee2.Z.RawValue > z) {
            z = ee2.Z.RawValue;
          }
          if (ee3.Z.RawValue > z) {
            z = ee3.Z.RawValue;
          }

          AABB.MinX = (int)(position.X.RawValue - x);
          AABB.MinY = (int)(position.Y.RawValue - y);
          AABB.MinZ = (int)(position.Z.RawValue - z);
          AABB.MaxX = (int)(position.X.RawValue + x);
          AABB.MaxY = (int)(position.Y.RawValue + y);
          AABB.MaxZ = (int)(position.Z.RawValue + z);
        } else {
          AABB.MinX = (int)(position.X.RawValue - radius.RawValue);
          AABB.MinY = (int)(position.Y.RawValue - radius.RawValue);
          AABB.MinZ = (int)(position.Z.RawValue - radius.RawValue);
          AABB.MaxX = (int)(position.X.RawValue + radius.RawValue);
          AABB.MaxY = (int)(position.Y.RawValue + radius.RawValue);
          AABB.MaxZ = (int)(position.Z.RawValue + radius.RawValue);
        }
      }

      /// <summary>
      /// The order of calls matters here. Narrow has to be filled first, because the null-rotation
      /// path of CalculateRotatedCom reads Narrow's rotated axes and InitBroadData reads
      /// Narrow.Position and BoxEdgesRotated.
      /// </summary>
      public unsafe void Init(Quantum.Core.FrameBase frame, ref FPVector3 position, ref FPQuaternion rotation,
        FP radius) {

        Narrow.InitFromTransform(Shape, ref position, ref rotation, out var hasRotationOffset);

        // we have to recalulate rotated center of mass when init'ing, except if it's a compound child
        if (HasDynamicBody && (ulong)(nint)CompoundRoot == 0) {
          RotatedCenterOfMass = default;
          // The combined rotation is passed only when the shape has a local rotation offset.
          // Otherwise null selects the path that uses Narrow's axes.
          CalculateRotatedCom(hasRotationOffset ? (FPQuaternion?)rotation : null);
        }

        // Narrow.Position is used rather than the position argument, so the box is centered on the
        // shape's offset position.
        InitBroadData(ref Narrow.Position, ref radius);
      }
    }

    internal struct Island3D {
      public bool Ignore;
      public bool Solved;

      public unsafe Entry3D* EntryHead;
      public unsafe CollisionManifold3D* ManifoldHead;

      /// <summary>
      /// Pushes onto the front of the list, so walking from ManifoldHead visits manifolds in
      /// reverse insertion order. AddEntry works the same way for entries.
      /// </summary>
      public unsafe void AddManifold(CollisionManifold3D* manifold) {
        manifold->NextInIsland = ManifoldHead;
        ManifoldHead = manifold;
      }

      public unsafe void AddEntry(Entry3D* entry) {
        entry->NextInIsland = EntryHead;
        EntryHead = entry;
      }
    }

    internal struct TriggerManifold3D {
      public unsafe Entry3D* A;
      public unsafe Entry3D* B;
      public unsafe TriangleCCW* Tri;
      public int NextInMesh;
      public bool Ignore;

      /// <summary>
      /// This is true only when both entries carry a non-default Ref, matching Entry3D.IsDynamic on
      /// both sides.
      /// </summary>
      public unsafe bool IsDynamic => A->Ref != default && B->Ref != default;
    }

    internal struct CollisionManifold3D {
      public const int MAX_CONTACT_POINTS = 4;

      public int BucketIndex;
      public unsafe Entry3D* A;
      public unsafe Entry3D* B;
      public unsafe TriangleCCW* Tri;
      public FP Penetration;
      public FPVector3 Normal;
      public bool NormalInverted;

      public bool Ignore;
      public bool Solved;

      public unsafe CollisionManifold3D* NextInIsland;

      public int NextInMesh;

      public int ContactPointsCount;

      /// <summary>
      /// This is a fixed inline buffer, so the struct stays unmanaged with no separate allocation.
      /// Split evenly across MAX_CONTACT_POINTS, its 96 bytes give 24 bytes per slot.
      /// </summary>
      internal unsafe fixed byte _contactPoints[96];

      public unsafe bool IsDynamic => A->Ref != default && B->Ref != default;
    }

    internal partial struct NarrowData3D {
      public FPVector3 Position;
      public FPVector3 RotatedRight;
      public FPVector3 RotatedUp;
      public FPVector3 RotatedForward;
      public FPQuaternion RotationInverse;

      public CustomEdgesBox BoxEdges;
      public CustomPlanesBox BoxPlanes;
      public CustomEdgesBox BoxEdgesRotated;
      public CustomPlanesBox BoxPlanesRotated;

      /// <summary>
      /// Composes the transform with the shape's local transform. The local position is rotated by
      /// tRot and added, and the rotation becomes tRot * offset. For example, with an identity
      /// tRot, tPos (2,0,0) and offset (1,0,0) give position (3,0,0).
      /// </summary>
      public unsafe void InitFromTransform(Shape3D* shape, ref FPVector3 tPos, ref FPQuaternion tRot, out bool hasRotationOffset) {
        // Working on local copies leaves the caller's ref arguments unmodified.
        var position = tPos;
        var rotation = tRot;

        var positionOffset = shape->LocalTransform.Position;
        if (positionOffset != default) {
          position += tRot * positionOffset;
        }

        var rotationOffset = shape->LocalTransform.Rotation;
        // This compares raw values against the identity (0,0,0,1) exactly. Any other quaternion,
        // even the equivalent (0,0,0,-1), counts as an offset and makes Entry3D.Init use the
        // explicit rotation for the center of mass.
        if (rotationOffset.X.RawValue != 0 || rotationOffset.Y.RawValue != 0 || rotationOffset.Z.RawValue != 0 || rotationOffset.W.RawValue != FP._1.RawValue) {
          hasRotationOffset = true;
          rotation *= rotationOffset;
        } else {
          hasRotationOffset = false;
        }

        Init(shape, ref position, ref rotation);
      }
    }
  }
}
