/*
 * No-op allocation trackers, a struct and a class, that record nothing and report every allocation
 * check as passing, so heap code can call the tracker interface without any bookkeeping cost.
 */
namespace Quantum.Allocator {
  using System.Collections.Generic;

  internal struct DisabledHeapAllocTrackerStruct : IHeapAllocationTracker {
    public void Reset() { }
    void IHeapAllocationTracker.TrackAlloc(Ptr ptr) { }

    void IHeapAllocationTracker.TrackFree(Ptr ptr) { }

    bool IHeapAllocationTracker.CheckAllocations(ICollection<Ptr> ptrs) { return true; }
  }

  internal class DisabledHeapAllocTracker : IHeapAllocationTracker {
    public void Reset() { }

    void IHeapAllocationTracker.TrackAlloc(Ptr ptr) { }

    void IHeapAllocationTracker.TrackFree(Ptr ptr) { }

    bool IHeapAllocationTracker.CheckAllocations(ICollection<Ptr> ptrs) { return true; }
  }
}
