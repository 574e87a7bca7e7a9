/*
 * Wraps a raw Heap pointer so it can be used through ITrackableFrameHeap, and forwards every call
 * straight to that heap. Each method comes in two forms: the plain overloads pass a default-valued
 * DisabledHeapAllocTrackerStruct as the tracker, and the generic overloads pass the caller's
 * tracker through unchanged. The struct holds no state besides the pointer, so copies all act on
 * the same Heap. The Void overloads convert between Ptr handles and raw addresses using that heap.
 * QEnumDictionary's obsolete Allocate uses this wrapper to turn a Heap* into an IFrameHeap.
 */
namespace Quantum.Allocator {
  using System.Runtime.CompilerServices;

  readonly unsafe struct HeapInterface : ITrackableFrameHeap {
    /// <summary>
    /// The struct neither allocates nor frees this Heap, and it is not null-checked, so it must
    /// point to a live heap for as long as any copy of the wrapper is used.
    /// </summary>
    readonly Heap* _heap;

    internal HeapInterface(Heap* heap) {
      _heap = heap;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* Allocate(int size) {
      // The same default DisabledHeapAllocTrackerStruct is passed by every non-generic overload
      // here, so all of them reach the same tracker-taking Heap methods as the generic overloads
      // below.
      return _heap->Allocate(size, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Ptr AllocatePtr(int size) {
      return _heap->AllocatePtr(size, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* AllocateAndClear(int size) {
      return _heap->AllocateAndClear(size, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Ptr AllocateAndClearPtr(int size) {
      return _heap->AllocateAndClearPtr(size, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T* ExpandArray<T>(T* buffer, int currentSize, int newSize) where T : unmanaged {
      return _heap->ExpandArray(buffer, currentSize, newSize, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* Expand(void* buffer, int currentSize, int newSize) {
      return _heap->Expand(buffer, currentSize, newSize, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Free(void* ptr) {
      _heap->Free(ptr, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Free(Ptr ptr) {
      _heap->Free(ptr, default(DisabledHeapAllocTrackerStruct));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* Allocate<T>(int size, T allocTracker) where T : IHeapAllocationTracker {
      return _heap->Allocate(size, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Ptr AllocatePtr<T>(int size, T allocTracker) where T : IHeapAllocationTracker {
      return _heap->AllocatePtr(size, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* AllocateAndClear<T>(int size, T allocTracker) where T : IHeapAllocationTracker {
      return _heap->AllocateAndClear(size, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Ptr AllocateAndClearPtr<T>(int size, T allocTracker) where T : IHeapAllocationTracker {
      return _heap->AllocateAndClearPtr(size, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T* ExpandArray<T, TTracker>(T* buffer, int currentSize, int newSize, TTracker allocTracker) where T : unmanaged 
      where TTracker : IHeapAllocationTracker {
      return _heap->ExpandArray(buffer, currentSize, newSize, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* Expand<T>(void* buffer, int currentSize, int newSize, T allocTracker) where T : IHeapAllocationTracker {
      return _heap->Expand(buffer, currentSize, newSize, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Free<T>(void* ptr, T allocTracker) where T : IHeapAllocationTracker {
      _heap->Free(ptr, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Free<T>(Ptr ptr, T allocTracker) where T : IHeapAllocationTracker {
      _heap->Free(ptr, allocTracker);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Ptr Void(void* ptr) {
      return _heap->Void(ptr);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* Void(Ptr p) {
      return _heap->Void(p);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TPtr* Void<TPtr>(Ptr p) where TPtr : unmanaged {
      return _heap->Void<TPtr>(p);
    }
  }
}
