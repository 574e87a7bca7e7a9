/*
 * Allocation surface over a frame heap: zeroed allocation, freeing, and conversion between raw
 * pointers and Ptr handles.
 */
namespace Quantum.Allocator {
  public unsafe interface IFrameHeap {
    void* AllocateAndClear(int size);
    Ptr AllocateAndClearPtr(int size);
    void Free(void* ptr);
    void Free(Ptr ptr);
    Ptr Void(void* ptr);
    void* Void(Ptr p);
    TPtr* Void<TPtr>(Ptr p) where TPtr : unmanaged;
  }
}
