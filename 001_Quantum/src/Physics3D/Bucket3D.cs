using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Photon.Deterministic;

using static Photon.Deterministic.Native.BufferHelper;

namespace Quantum.Physics3D {
  using Allocator = Photon.Deterministic.Native.Allocator;
  
  /// <summary>
  /// Per-bucket broadphase and narrowphase lists. Every pointer buffer comes from the Allocator
  /// passed to the Ensure* methods, and that allocator must also free it.
  /// </summary>
  unsafe internal struct Bucket3D {
    /// <summary>
    /// Start index for bucket radix (inclusive)
    /// </summary>
    public Int32 Min;
    /// <summary>
    /// End index for bucket radix (exclusive)
    /// </summary>
    public Int32 Max;

    /// <summary>
    /// Supports up to 2048 buckets
    /// </summary>
    public Int32* RadixPref;
    /// <summary>
    /// Invariant: radixCount[0] == max-min
    /// </summary>
    public Int32* RadixCount;

    /// <summary>
    /// Used for 2D->3D job conversion, mapped by BucketInfoBuffer
    /// Do not use this as an array offset!
    /// </summary>
    public Int32 Index;
    
    public Radix.EndPoint* EndPoints;
    public Radix.EndPoint* EndPointsSortTemp;
    public Int32 EndPointsCount;
    public Int32 EndPointsCapacity;

    public Radix.EndPoint* EndPointsStatic;
    public Int32 EndPointsStaticCount; // debug info, not accurate after InsertCollisionLists
    public Int32 EndPointsStaticCapacity;

    /// <summary>
    /// This list is built in parallel with a SINGLE SimpleJob per bucket, so it's safe to use non-atomically
    /// </summary>
    public PhysicsCommon.StabbingList StaticsStabbingList;
    /// <summary>
    /// This list is built in parallel with a SINGLE SimpleJob per bucket, so it's safe to use non-atomically
    /// </summary>
    public PhysicsCommon.StabbingList DynamicsStabbingList;

    /// <summary>
    /// Regular, non-mesh collisions
    /// </summary>
    public CollisionManifold3D* CollisionManifolds;
    public Int32 CollisionManifoldsCount;
    public Int32 CollisionManifoldsCapacity;
    /// <summary>
    /// Count of collided manifolds that have been processed from this list so far
    /// Invariant: collisionManifoldsProcessCount &lt;= collisionManifoldsCount
    /// </summary>
    public Int32 CollisionManifoldsProcessCount;

    /// <summary>
    /// Mesh vs. non-mesh collisions
    /// </summary>
    public CollisionManifold3D* MeshCollisionManifolds;
    public Int32 MeshCollisionManifoldsCount;
    public Int32 MeshCollisionManifoldsCapacity;
    public Int32 MeshCollisionManifoldsProcessCount;

    /// <summary>
    /// List of constraint solvers that have been processed from BuildContacts jobs
    /// Ready to be iterated upon, i.e., warmstarted and solved.
    /// </summary>
    public CollisionManifold3D** SolverManifolds;
    /// <summary>
    /// Filled from parallel BuildContacts jobs
    /// Invariant: unsolvedCount == 0 when not inside BuildContacts job
    /// </summary>
    public Int32 SolverManifoldsCount;
    public Int32 SolverManifoldsCapacity;

    /// <summary>
    /// Separate manifold references list for Mesh-specific triangle collisions
    /// </summary>
    public CollisionManifold3D* TriangleCollisionManifolds;
    public Int32 TriangleCollisionManifoldsCount;
    public Int32 TriangleCollisionManifoldsCapacity;
    public Int32 TriangleCollisionManifoldsProcessCount;

    /// <summary>
    /// These are appended to countedTriggerManifoldBuffers. Should this expand, the counted buffers are reallocated too.
    /// </summary>
    public PhysicsCommon.UnsafeBuffer TriggerManifoldsBuffer;
    public Int32 TriggerManifoldsProcessCount;

    /// <summary>
    /// Separate buffer for Mesh-specific triggers
    /// </summary>
    public PhysicsCommon.UnsafeBuffer TriangleTriggerManifoldsBuffer;

    /// <summary>
    /// Used for ray/sphere/shape cast and range queries
    /// </summary>
    public QueryManifold3D* QueryManifolds;
    public Int32 QueryManifoldsCount;
    public Int32 QueryManifoldsCapacity;

    #region Step 1: Init 

    /// <summary>
    /// Capacity is counted in endpoints, not entries, so requiredCapacity = entryCapacity +
    /// queryCapacity.
    /// </summary>
    public void EnsureEndPointsCapacity(Allocator allocator, Int32 entryCapacity, Int32 queryCapacity) {
      var requiredCapacity = entryCapacity + queryCapacity;

      // Growing frees both buffers and reallocates them cleared, so everything in them is lost.
      // EndPointsSortTemp always gets the same capacity as EndPoints because the sort uses it as
      // scratch of equal length.
      if (EndPointsCapacity < requiredCapacity || EndPoints == null || EndPointsSortTemp == null) {
        if (EndPoints != null) {
          allocator.Free(EndPoints);
        }

        if (EndPointsSortTemp != null) {
          allocator.Free(EndPointsSortTemp);
        }

        // The count is reset only on reallocation. When capacity already suffices, the existing
        // count stays.
        EndPointsCount = 0;
        EndPointsCapacity = requiredCapacity;

        EndPoints = (Radix.EndPoint*)allocator.AllocAndClear(sizeof(Radix.EndPoint) * EndPointsCapacity);
        EndPointsSortTemp = (Radix.EndPoint*)allocator.AllocAndClear(sizeof(Radix.EndPoint) * EndPointsCapacity);
      }
    }

    /// <summary>
    /// Unlike EnsureEndPointsCapacity, this does not reset EndPointsStaticCount when it
    /// reallocates.
    /// </summary>
    public void EnsureEndPointsStaticCapacity(Allocator allocator, Int32 capacity) {
      if (EndPointsStaticCapacity < capacity || EndPointsStatic == null) {
        if (EndPointsStatic != null) {
          allocator.Free(EndPointsStatic);
        }

        EndPointsStaticCapacity = capacity;
        EndPointsStatic = (Radix.EndPoint*) allocator.AllocAndClear(sizeof(Radix.EndPoint) * EndPointsStaticCapacity);
      }
    }

    #endregion

    #region Step 5: Build (bucket-parallel)

    /// <summary>
    /// Thread safe for multithreaded Radix.Sort&lt;Radix.EndPoint&gt;
    /// Invariant: Max - Min == number of the bucket's entries + queries
    /// Invariant: There exists {i | Entries[i] -> index}
    /// No Invariant: Set[i] == Min
    /// </summary>
    public void InsertEndPoints(Radix.EndPoint min, Radix.EndPoint max) {
      // Interlocked.Increment returns the new count. Subtracting one gives this caller's unique
      // pair slot, and each pair takes two endpoints. Example: the third caller gets 3, so slot 2
      // writes indices 4 and 5. Capacity must therefore be at least twice the number of inserts.
      var write = (Interlocked.Increment(ref EndPointsCount) - 1) * 2;
      Assert.Check(write < EndPointsCapacity);
      Assert.Check(write + 1 < EndPointsCapacity);
      EndPoints[write] = min;
      EndPoints[write + 1] = max;
    }

    /// <summary>
    /// Thread safe for multithreaded Radix.Sort&lt;Radix.EndPoint&gt;
    /// </summary>
    public void InsertEndPointsStatic(Radix.EndPoint min, Radix.EndPoint max) {
      // Same pair layout as InsertEndPoints: the n-th insert writes indices 2(n-1) and 2(n-1)+1.
      // This uses a plain increment rather than Interlocked.
      var write = (++EndPointsStaticCount - 1) * 2;
      Assert.Check(write < EndPointsStaticCapacity);
      Assert.Check(write + 1 < EndPointsStaticCapacity);
      EndPointsStatic[write] = min;
      EndPointsStatic[write + 1] = max;
    }

    #endregion

    #region Step 6: Pairs (bucket-parallel)

    /// <summary>
    /// Slot 0 of every list is the null index, so counts start at 1 (see ResetBucketsAndTls).
    /// A new slot is cleared; pointers taken before a growth are stale afterwards.
    /// </summary>
    public QueryManifold3D* GetNextQueryManifold(Allocator allocator, out Int32 index) {
      return GetNext(allocator, ref QueryManifolds, ref QueryManifoldsCount, ref QueryManifoldsCapacity, out index);
    }

    public CollisionManifold3D* GetNextCollisionManifold(Allocator allocator, out Int32 index) {
      return GetNext(allocator, ref CollisionManifolds, ref CollisionManifoldsCount, ref CollisionManifoldsCapacity, out index);
    }

    public CollisionManifold3D* GetNextMeshCollisionManifold(Allocator allocator, out Int32 index) {
      return GetNext(allocator, ref MeshCollisionManifolds, ref MeshCollisionManifoldsCount, ref MeshCollisionManifoldsCapacity, out index);
    }

    public CollisionManifold3D* GetNextTriangleCollisionManifold(Allocator allocator, out Int32 index) {
      return GetNext(allocator, ref TriangleCollisionManifolds, ref TriangleCollisionManifoldsCount, ref TriangleCollisionManifoldsCapacity, out index);
    }

    static T* GetNext<T>(Allocator allocator, ref T* buffer, ref Int32 count, ref Int32 capacity, out Int32 index) where T : unmanaged {
      if (count == capacity) {
        buffer = allocator.ExpandArray(buffer, capacity, capacity * 2);
        capacity *= 2;
      }
      index = count++;
      buffer[index] = default;
      return buffer + index;
    }

    #endregion

    #region Step 7: Narrow (bucket-parallel)
    /// <summary>
    /// Invariant: collisionManifolds is sorted by invoke_order
    /// </summary>
    public Int32 GetNextCollisionManifoldToProcess() {
      // Each call hands out a distinct index across threads, but the index can run past
      // CollisionManifoldsCount. Callers must stop when it does.
      return Interlocked.Increment(ref CollisionManifoldsProcessCount) - 1;
    }
    /// <summary>
    /// Same claim scheme as above, for the mesh list, bounded by MeshCollisionManifoldsCount.
    /// </summary>
    public Int32 GetNextMeshManifoldToProcess() {
      return Interlocked.Increment(ref MeshCollisionManifoldsProcessCount) - 1;
    }
    /// <summary>
    /// Same claim scheme, bounded by TriangleCollisionManifoldsCount.
    /// </summary>
    public Int32 GetNextTriangleManifoldToProcess() {
      return Interlocked.Increment(ref TriangleCollisionManifoldsProcessCount) - 1;
    }
    /// <summary>
    /// Same claim scheme, for the trigger buffer.
    /// </summary>
    public Int32 GetNextTriggerManifoldToProcess() {
      return Interlocked.Increment(ref TriggerManifoldsProcessCount) - 1;
    }
    #endregion
  }
}
