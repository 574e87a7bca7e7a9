/*
 * Contract for heap allocation trackers, plus extension wrappers whose calls, including argument
 * evaluation, are removed from builds without DEBUG. The wrappers are generic over T, so a struct
 * tracker is called without boxing. CheckAllocationsDebug discards the result.
 */
namespace Quantum.Allocator {
  using System.Collections.Generic;
	using System.Diagnostics;

  public interface IHeapAllocationTracker {
    void Reset();
    void TrackAlloc(Ptr ptr);
    void TrackFree(Ptr ptr);
    bool CheckAllocations(ICollection<Ptr> ptrs);
  }

  public static class HeapAllocationTrackerExt {
		[Conditional("DEBUG")]
		public static void TrackAllocDebug<T>(this T t, Ptr ptr) where T : IHeapAllocationTracker {
			t.TrackAlloc(ptr);
		}

		[Conditional("DEBUG")]
		public static void TrackFreeDebug<T>(this T t, Ptr ptr) where T : IHeapAllocationTracker {
			t.TrackFree(ptr);
		}

		[Conditional("DEBUG")]
		public static void CheckAllocationsDebug<T>(this T t, ICollection<Ptr> ptrs) where T : IHeapAllocationTracker {
			t.CheckAllocations(ptrs);
		}
	}
}
