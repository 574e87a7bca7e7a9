/*
 * Groups what one island solves together: pointer buffers of collision manifolds and body entries,
 * an intrusive singly linked list of joint constraints, and flags marking the solve passes done.
 * Init must allocate the buffers before the Add methods write to them. Reset empties the island
 * for reuse, and Dispose releases the buffers through the same allocator.
 */
using System.Diagnostics;

namespace Quantum.Physics2D
{
    using System;
    using Allocator = Photon.Deterministic.Native.Allocator;

    internal struct Island2D
    {
        public bool              Ignore;
        public bool              VelocityConstraintsSolved;
        public bool              PositionConstraintsSolved;
        public PhysicsCommon.UnsafeBuffer  CollisionManifolds;
        public PhysicsCommon.UnsafeBuffer  Entries;
        /// <summary>
        /// Holds the address of the most recently added joint constraint, or 0 when there is none.
        /// </summary>
        public unsafe long JointConstraintHeadAdr;

        public unsafe void Init(Allocator allocator, int initialManifoldCapacity = 1024, int initialEntriesCapacity = 2048)
        {
            CollisionManifolds = PhysicsCommon.UnsafeBuffer.InitBuffer<IntPtr>(allocator, initialManifoldCapacity);
            Entries = PhysicsCommon.UnsafeBuffer.InitBuffer<IntPtr>(allocator, initialEntriesCapacity);
        }
        
        public void Reset()
        {
            Ignore = false;
            VelocityConstraintsSolved = false;
            PositionConstraintsSolved = false;
            // Clearing the head detaches the joint list without touching the constraints
            // themselves.
            JointConstraintHeadAdr = 0;
            CollisionManifolds.Reset();
            Entries.Reset();
        }
        
        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void AssertInitialized()
        {
            CollisionManifolds.AssertBufferInitialized<IntPtr>();
            Entries.AssertBufferInitialized<IntPtr>();
        }

        public void Dispose(Allocator allocator)
        {
            CollisionManifolds.Dispose(allocator);
            Entries.Dispose(allocator);
        }

        public unsafe void AddManifold(Allocator allocator, CollisionManifold2D* manifold)
        {
            *CollisionManifolds.GetNextEntry<IntPtr>(allocator) = (IntPtr)(manifold);
        }
        
        public unsafe void AddJointConstraint(ConstraintData* constraint)
        {
            // Pushes onto the front of the list, so traversal from the head visits the newest
            // constraint first.
            constraint->NextInIslandAdr = JointConstraintHeadAdr;
            JointConstraintHeadAdr = (long)constraint;
        }

        public unsafe void AddEntry(Allocator allocator, Entry2D* entry)
        {
            // Only non-kinematic bodies that are not compound children can join an island.
            Assert.Check(entry->Body != null && !entry->Body->IsKinematic);
            Assert.Check(entry->CompoundRootIndex < 0);
            *Entries.GetNextEntry<IntPtr>(allocator) = (IntPtr)(entry);
        }
    }
}
