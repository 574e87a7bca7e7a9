/*
 * Declares a frame heap contract in which allocating, expanding and freeing memory each also take
 * an allocation tracker. Allocate and free come in void* and Ptr forms; expansion works on void*
 * buffers or typed T* arrays.
 */
using Photon.Deterministic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Quantum;
using Quantum.Prototypes;

namespace Quantum.Allocator {
#region ../src/core/csharp/Heaps/ITrackableFrameHeap.cs
    public unsafe interface ITrackableFrameHeap : IFrameHeap {
        /// <summary>
        /// The tracker is a constrained generic parameter, so a struct tracker is passed without
        /// boxing.
        /// </summary>
        void* Allocate<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker;
        Ptr AllocatePtr<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker;
        void* AllocateAndClear<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker;
        Ptr AllocateAndClearPtr<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker;
        T* ExpandArray<T, TTracker>(T* buffer, Int32 currentSize, Int32 newSize, TTracker allocTracker) where T : unmanaged where TTracker : IHeapAllocationTracker;
        void* Expand<T>(void* buffer, Int32 currentSize, Int32 newSize, T allocTracker) where T : IHeapAllocationTracker;
        void Free<T>(void* ptr, T allocTracker) where T : IHeapAllocationTracker;
        void Free<T>(Ptr ptr, T allocTracker) where T : IHeapAllocationTracker;
    }
#endregion
}
