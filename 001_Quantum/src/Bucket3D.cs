/*
 * Keeps one bucket's broadphase buffers in unmanaged memory: endpoint arrays for radix sorting,
 * stabbing lists, and manifold arrays, each with count and capacity fields. The two capacity
 * helpers free and reallocate their buffers as zeroed memory when these are too small or missing,
 * and they discard the old contents. InsertEndPoints appends min/max pairs and may run on several
 * threads at once, because an atomic counter hands each call its own slots. It does no bounds
 * check, so EnsureEndPointsCapacity must size the buffer before any insert.
 */
using System;
using System.Threading;
using Photon.Deterministic;

namespace Quantum {
  using Core;
  using Collider = PhysicsCommon.Collider;
  using ColliderId = PhysicsCommon.ColliderId;
  using ColliderFlags = PhysicsCommon.ColliderFlags;
  using ColliderInfo = PhysicsCommon.ColliderInfo;

  public unsafe partial class Physics3D {
    partial struct Bucket3D {
      public Int32 Min;
      public Int32 Max;

      public Int32* RadixPref;
      public Int32* RadixCount;
      public Int32 Index;

      public Radix.EndPoint* EndPoints;
      /// <summary>
      /// Scratch buffer for sorting, always allocated and freed together with EndPoints at the same
      /// capacity.
      /// </summary>
      public Radix.EndPoint* EndPointsSortTemp;
      /// <summary>
      /// Counts inserted pairs, not slots: pair k occupies EndPoints[2k] and EndPoints[2k+1].
      /// </summary>
      public Int32           EndPointsCount;
      /// <summary>
      /// Measured in EndPoint slots, so it holds half as many pairs.
      /// </summary>
      public Int32           EndPointsCapacity;

      public Radix.EndPoint* EndPointsStatic;
      public Int32           EndPointsStaticCount;
      public Int32           EndPointsStaticCapacity;

      public PhysicsCommon.StabbingList StaticsStabbingList;
      public PhysicsCommon.StabbingList DynamicsStabbingList;

      public CollisionManifold3D* CollisionManifolds;
      public Int32                CollisionManifoldsCount;
      public Int32                CollisionManifoldsCapacity;
      public Int32                CollisionManifoldsProcessCount;

      public CollisionManifold3D* MeshCollisionManifolds;
      public Int32                MeshCollisionManifoldsCount;
      public Int32                MeshCollisionManifoldsCapacity;
      public Int32                MeshCollisionManifoldsProcessCount;

      public CollisionManifold3D* TriangleCollisionManifolds;
      public Int32                TriangleCollisionManifoldsCount;
      public Int32                TriangleCollisionManifoldsCapacity;
      public Int32                TriangleCollisionManifoldsProcessCount;

      public TriggerManifold3D* TriggerManifolds;
      public Int32              TriggerManifoldsCount;
      public Int32              TriggerManifoldsCapacity;
      public Int32              TriggerManifoldsProcessCount;

      public TriggerManifold3D* TriangleTriggerManifolds;
      public Int32              TriangleTriggerManifoldsCount;
      public Int32              TriangleTriggerManifoldsCapacity;

      public QueryManifold3D* QueryManifolds;
      public Int32            QueryManifoldsCount;
      public Int32            QueryManifoldsCapacity;

      /// <summary>
      /// Capacity is the sum of both counts in slots, e.g. 10 entries plus 4 queries gives 14
      /// slots, room for 7 InsertEndPoints calls. A buffer that is already large enough is kept
      /// with its contents and count.
      /// </summary>
      public void EnsureEndPointsCapacity(Allocator allocator, Int32 entryCapacity, Int32 queryCapacity) {
        Int32 capacity = entryCapacity + queryCapacity;
        if (EndPointsCapacity < capacity || EndPoints == null || EndPointsSortTemp == null) {
          if (EndPoints != null) {
            allocator.Free(EndPoints);
          }

          if (EndPointsSortTemp != null) {
            allocator.Free(EndPointsSortTemp);
          }

          // The new buffers start zeroed and nothing is copied over, so the count must restart at
          // zero.
          EndPointsCount    = 0;
          EndPointsCapacity = capacity;
          EndPoints         = (Radix.EndPoint*)allocator.AllocAndClear(sizeof(Radix.EndPoint) * EndPointsCapacity);
          EndPointsSortTemp = (Radix.EndPoint*)allocator.AllocAndClear(sizeof(Radix.EndPoint) * EndPointsCapacity);
        }
      }

      /// <summary>
      /// Static endpoint counterpart of EnsureEndPointsCapacity. On growth the old contents are
      /// released rather than copied.
      /// </summary>
      public void EnsureEndPointsStaticCapacity(Allocator allocator, Int32 capacity) {
        if (EndPointsStaticCapacity < capacity || EndPointsStatic == null) {
          if (EndPointsStatic != null) {
            allocator.Free(EndPointsStatic);
          }

          EndPointsStaticCapacity = capacity;
          EndPointsStatic         = (Radix.EndPoint*)allocator.AllocAndClear(sizeof(Radix.EndPoint) * EndPointsStaticCapacity);
        }
      }

      public void InsertEndPoints(Radix.EndPoint min, Radix.EndPoint max) {
        // Interlocked.Increment returns the new count, so subtracting one gives this call's pair
        // index, which is doubled into a slot index; e.g. count 3 becomes 4, and the pair goes to
        // slots 6 and 7. Concurrent callers never receive the same slots.
        Int32 index = (Interlocked.Increment(ref EndPointsCount) - 1) * 2;
        EndPoints[index] = min;
        EndPoints[index + 1] = max;
      }
    }
  }
}
