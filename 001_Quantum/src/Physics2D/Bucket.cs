/*
 * Holds one bucket's scratch storage for a 2D physics step. This covers unmanaged endpoint arrays
 * for broadphase entries, stabbing lists, and buffers of collision, solver, trigger and query
 * manifolds, all obtained from the given Allocator. The Ensure methods must size the endpoint
 * arrays before any inserts, because the insert methods only assert bounds and never grow the
 * arrays. Each entry writes its min and max endpoints into two adjacent slots. Immediate inserts
 * and the process counters claim slots with Interlocked increments, while static inserts and query
 * manifold growth use plain increments.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Photon.Deterministic;

namespace Quantum.Physics2D
{
    using Allocator = Photon.Deterministic.Native.Allocator;
    internal unsafe struct Bucket
    {
        public int               Min;
        public int               Max;
        public int*              RadixPref;  
        public int*              RadixCount;
        public Radix.EndPoint*   EndPoints;
        /// <summary>
        /// Allocated, freed and sized together with EndPoints.
        /// </summary>
        public Radix.EndPoint*   EndPointsSortTemp;
        /// <summary>
        /// Counts inserted entries, not endpoints: entry n occupies EndPoints slots 2n and 2n+1.
        /// </summary>
        public int               EndPointsCount;
        public int               EndPointsCapacity;
        public Radix.EndPoint*   EndPointsStatic;
        public int               EndPointsStaticCount;
        public int               EndPointsStaticCapacity;
        public PhysicsCommon.StabbingList     StaticsStabbingList;
        public PhysicsCommon.StabbingList  DynamicsStabbingList;
        public CollisionManifold2D*      CollisionManifolds;
        public int                       CollisionManifoldsCount;
        public int                       CollisionManifoldsCapacity;
        public int                       CollisionManifoldsProcessCount;
        public CollisionManifold2D**     SolverManifolds;
        public int                       SolverManifoldsCount;
        public int                       SolverManifoldsCapacity;
        public PhysicsCommon.UnsafeBuffer      TriggerManifoldsBuffer;
        public int                       TriggerManifoldsProcessCount;
        public QueryManifold*            QueryManifolds;
        public int                       QueryManifoldsCount;
        public int                       QueryManifoldsCapacity;

        /// <summary>
        /// Ensures buffers allocated are big enough to fit immediate and query broadphase entries.
        /// </summary>
        public void EnsureEndPointsCapacity(Allocator allocator, int entryCapacity, int queryCapacity)
        {
            // Capacity is counted in endpoint slots, and two are written per inserted entry.
            var capacity = entryCapacity + queryCapacity;
            // Reallocation frees both arrays and resets EndPointsCount, so any endpoints already
            // inserted are lost. Call this before inserting, not between inserts.
            if (EndPointsCapacity < capacity || EndPoints == null || EndPointsSortTemp == null)
            {
                if (EndPoints != null) allocator.Free(EndPoints);
                if (EndPointsSortTemp != null) allocator.Free(EndPointsSortTemp);
                EndPointsCount = 0;
                EndPointsCapacity = capacity;
                EndPoints = (Radix.EndPoint*) allocator.AllocAndClear(EndPointsCapacity * sizeof(Radix.EndPoint));
                EndPointsSortTemp = (Radix.EndPoint*) allocator.AllocAndClear(EndPointsCapacity * sizeof(Radix.EndPoint));
            }
        }

        public void EnsureEndPointsStaticCapacity(Allocator allocator, int capacity)
        {
            // Unlike EnsureEndPointsCapacity, this leaves EndPointsStaticCount as it was when it
            // reallocates.
            if (EndPointsStaticCapacity < capacity || EndPointsStatic == null)
            {
                if (EndPointsStatic != null) allocator.Free(EndPointsStatic);
                EndPointsStaticCapacity = capacity;
                EndPointsStatic = (Radix.EndPoint*) allocator.AllocAndClear(EndPointsStaticCapacity * sizeof(Radix.EndPoint));
            }
        }

        /// <summary>
        /// Adding new immediate broad phase entry. 
        /// </summary>
        public void InsertEndPoints(Radix.EndPoint min, Radix.EndPoint max)
        {
            // this method must be thread-safe
            var index = (Interlocked.Increment(ref EndPointsCount) - 1) * 2;
            
            // Capacity is only asserted here. These methods never grow the array, so
            // EnsureEndPointsCapacity must have reserved enough slots.
            Assert.Check(index < EndPointsCapacity);
            Assert.Check(index + 1 < EndPointsCapacity);

            EndPoints[index] = min;
            EndPoints[index + 1] = max;
        }

        /// <summary>
        /// Adding new static broad phase entry. 
        /// </summary>
        public void InsertEndPointsStatic(Radix.EndPoint min, Radix.EndPoint max)
        {
            // Uses a plain post-increment, so concurrent calls could claim the same slots.
            var index = (EndPointsStaticCount++) * 2;
            
            Assert.Check(index < EndPointsStaticCapacity);
            Assert.Check(index + 1 < EndPointsStaticCapacity);

            EndPointsStatic[index] = min;
            EndPointsStatic[index + 1] = max;
        }

        /// <summary>
        /// Thread-safe operation.
        /// </summary>
        public ManifoldData2D* GetNextTriggerManifold(Allocator allocator)
        {
            // The buffer entry is not cleared here. Only IsTrigger is set before the pointer is
            // handed out.
            var trigger = TriggerManifoldsBuffer.GetNextEntry<ManifoldData2D>(allocator);
            trigger->IsTrigger = true;
            return trigger;
        }

        /// <summary>
        /// Grows by doubling; earlier query manifold pointers are invalid afterwards.
        /// </summary>
        public QueryManifold* GetNextQueryManifold(Allocator allocator, out int index)
        {
            // For example, with capacity 8 and count 8, the array is expanded to 16 and the index
            // 8 is returned. Indices stay valid across growth, whereas pointers do not.
            if (QueryManifoldsCount == QueryManifoldsCapacity)
            {
                QueryManifolds = allocator.ExpandArray(QueryManifolds, QueryManifoldsCapacity, QueryManifoldsCapacity * 2);
                QueryManifoldsCapacity *= 2;
            }
            index = QueryManifoldsCount++;
            // Clears the slot so no values from an earlier use of the array leak into the new
            // manifold.
            QueryManifolds[index] = default;
            return QueryManifolds + index;
        }

        /// <summary>
        /// Thread-safe operation.
        /// </summary>
        public int GetNextCollisionManifoldToProcess()
        {
            // Each call returns a distinct index, counting from the counter's current value. No
            // bounds check is made, so callers may receive indices beyond CollisionManifoldsCount.
            var i = Interlocked.Increment(ref CollisionManifoldsProcessCount);
            return i - 1;
        }

        /// <summary>
        /// Thread-safe operation.
        /// </summary>
        public int GetNextTriggerManifoldToProcess()
        {
            // Uses the same claim-by-increment scheme as GetNextCollisionManifoldToProcess, here
            // for trigger manifolds.
            var i = Interlocked.Increment(ref TriggerManifoldsProcessCount);
            return i - 1;
        }
    }
}
