/*
 * Tracks frame heap allocations to find leaks. A mode enum chooses between no tracking, a set of
 * live pointers, or a dictionary that also keeps each allocation's stack trace. FrameHeap wraps a
 * raw Heap pointer and passes its tracker into every allocate, expand and free call, so the
 * tracker sees each block as it is created and released. The set-based trackers create their
 * collections in Reset, so Reset must run before any tracking; both the FrameHeap constructor and
 * GetAllocationTrackerForMode call it. CheckAllocations then compares the live set against a
 * collection of reachable pointers from the caller and logs each tracked pointer missing from it
 * as a leak.
 */
namespace Quantum.Allocator {
  using System;
  using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;

  /// <summary>
  /// Picks the tracker that GetAllocationTrackerForMode builds: Disabled gives the no-op class,
  /// DetectLeaks the pointer set, and TraceAllocations the set with stack traces.
  /// </summary>
  [Serializable]
  public enum HeapTrackingMode : byte {
    Disabled,
    DetectLeaks,
    TraceAllocations
  }

  public class SimpleHeapAllocTracker : IHeapAllocationTracker {
    /// <summary>
    /// Null until the first Reset, so TrackAlloc, TrackFree or CheckAllocations before Reset throws
    /// NullReferenceException.
    /// </summary>
    HashSet<Ptr> _trackedAlloc;
    /// <summary>
    /// Created when the first leak is found and cleared at the start of each check, so it holds
    /// only the latest check's leaks.
    /// </summary>
    List<Ptr>    _leaks;

    public void Reset()
    {
      if (_trackedAlloc == null)
      {
        _trackedAlloc = new HashSet<Ptr>();
      }
      else
      {
        _trackedAlloc.Clear();
      }
      // Ptr.Null is seeded as tracked. Tracking Ptr.Null then throws, freeing it succeeds once,
      // and it is reported as a leak unless the checked collection contains it.
      _trackedAlloc.Add(Ptr.Null);
    }


    void IHeapAllocationTracker.TrackAlloc(Ptr ptr)
    {
      // Tracking a pointer twice without a free in between throws, which catches one address being
      // handed out twice.
      if (_trackedAlloc.Contains(ptr))
      {
        throw new ArgumentException($"Attempting to track Ptr that is already being tracked: {ptr}");
      }
      _trackedAlloc.Add(ptr);
    }

    void IHeapAllocationTracker.TrackFree(Ptr ptr)
    {
      // Remove returns false when the pointer is absent, so a double free or a free of a
      // never-tracked pointer throws.
      if (_trackedAlloc.Remove(ptr) == false)
      {
        throw new Exception($"Tried to free {ptr} which was not allocated");
      }
    }

    /// <summary>
    /// Returns true when every tracked pointer is in ptrs; otherwise it logs one error listing each
    /// leak and returns false. Extra pointers in ptrs are ignored. For example, tracked {Null, A,
    /// B} with ptrs {Null, A} yields one leak, B. ptrs.Contains runs once per tracked pointer, so
    /// its cost depends on the collection type passed in.
    /// </summary>
    bool IHeapAllocationTracker.CheckAllocations(ICollection<Ptr> ptrs)
    {
      // The null-conditional is needed because the list does not exist until a leak has been
      // found.
      _leaks?.Clear();

      foreach (var ptr in _trackedAlloc)
      {
        if (ptrs.Contains(ptr) == false)
        {
          if (_leaks == null)
          {
            _leaks = new List<Ptr>();
          }

          _leaks.Add(ptr);
        }
      }

      // A lifted comparison against a null Count is false, so no leak list means the check passes.
      if (_leaks?.Count > 0)
      {
        var logMessageBuilder = new StringBuilder();
        logMessageBuilder.AppendLine($"Found {_leaks.Count} allocation(s) that leaked memory in the Frame Heap.");
        logMessageBuilder.AppendLine("Remark: allocating a QCollection can normally cause 2 or more separate blocks to be allocated on the heap, which are tracked and flagged individually.");
        logMessageBuilder.AppendLine("Enable Trace Allocations mode in the Simulation Config in order to trace allocations' call stacks (warning: tracing can be very slow).");
        for (int i = 0; i < _leaks.Count; ++i)
        {
          logMessageBuilder.AppendLine($"Leak #{i + 1}, Ptr{_leaks[i]}");
        }
        Log.Error(logMessageBuilder.ToString());
        return false;
      }

      return true;
    }
  }

  /// <summary>
  /// Works like the simple tracker but stores Environment.StackTrace for each allocation, so
  /// duplicate tracks and leaks can report where the block was allocated. Capturing a stack trace
  /// on every allocation is expensive.
  /// </summary>
  public class TracedHeapAllocTracker : IHeapAllocationTracker {
    Dictionary<Ptr, string> _trackedAlloc;
    List<Ptr>               _leaks;

    public void Reset()
    {
      if (_trackedAlloc == null)
      {
        _trackedAlloc = new Dictionary<Ptr, string>();
      }
      else
      {
        _trackedAlloc.Clear();
      }
      // Same Ptr.Null sentinel as the simple tracker, with an empty trace, so the checked
      // collection must contain Ptr.Null here too.
      _trackedAlloc.Add(Ptr.Null, "");
    }


    void IHeapAllocationTracker.TrackAlloc(Ptr ptr)
    {
      if (_trackedAlloc.ContainsKey(ptr))
      {
        throw new ArgumentException($"Attempting to track Ptr that is already being tracked: {ptr}\n" +
                                    $"Previous allocation stack trace: \n{_trackedAlloc[ptr]}");
      }
      // Add would also throw on a duplicate key, but the explicit check above gives a message that
      // includes the earlier trace.
      _trackedAlloc.Add(ptr, Environment.StackTrace);
    }

    void IHeapAllocationTracker.TrackFree(Ptr ptr)
    {
      if (_trackedAlloc.Remove(ptr) == false)
      {
        throw new Exception($"Tried to free {ptr} which was not allocated");
      }
    }

    bool IHeapAllocationTracker.CheckAllocations(ICollection<Ptr> ptrs)
    {
      _leaks?.Clear();

      foreach (var kvp in _trackedAlloc)
      {
        if (ptrs.Contains(kvp.Key) == false)
        {
          if (_leaks == null)
          {
            _leaks = new List<Ptr>();
          }
          _leaks.Add(kvp.Key);
        }
      }

      if (_leaks?.Count > 0)
      {
        Log.Error($"Found {_leaks.Count} allocation(s) that leaked memory in the Frame Heap.\n" +
                  "Remark: allocating a QCollection can normally cause 2 or more separate blocks to be allocated on the heap, which are tracked and flagged individually.");
        for (int i = 0; i < _leaks.Count; ++i)
        {
          // Each leak is logged as a separate error with its allocation stack, after the summary
          // line.
          Log.Error($"Leak #{i + 1}, Ptr{_leaks[i]}, allocated at:\n{_trackedAlloc[_leaks[i]]}\n" +
                    "-------------------------------------------------------------------------");
        }
        return false;
      }

      return true;
    }
  }

  /// <summary>
  /// Binds one unmanaged Heap to one tracker; each allocating or freeing call forwards the tracker
  /// so it records the change.
  /// </summary>
  public class FrameHeap : IFrameHeap {

    /// <summary>
    /// Kept unchanged for the object's lifetime; AssertTrackingFrameHeap compares it against a
    /// frame's heap address.
    /// </summary>
    readonly unsafe Heap* _heap;
    readonly IHeapAllocationTracker _tracker;


    public IHeapAllocationTracker Tracker => _tracker;

    public unsafe FrameHeap(Heap* heap, IHeapAllocationTracker tracker)
    {
      _heap = heap;
      _tracker = tracker;
      // Clears whatever the tracker held before, so a reused tracker starts with only the Ptr.Null
      // sentinel.
      _tracker.Reset();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe void* AllocateAndClear(int size) => _heap->AllocateAndClear(size, _tracker);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe Ptr AllocateAndClearPtr(int size) => _heap->AllocateAndClearPtr(size, _tracker);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe TArray* ExpandArray<TArray>(TArray* buffer, int currentSize, int newSize) where TArray : unmanaged => _heap->ExpandArray(buffer, currentSize, newSize, _tracker);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe void Free(Ptr ptr) => _heap->Free(ptr, _tracker);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe void Free(void* ptr) => _heap->Free(ptr, _tracker);
    /// <summary>
    /// The Void overloads convert between raw pointers and Ptr handles on this heap and do not
    /// involve the tracker.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe Ptr Void(void* ptr) => _heap->Void(ptr);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe void* Void(Ptr p) => _heap->Void(p);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe TPtr* Void<TPtr>(Ptr p) where TPtr : unmanaged => _heap->Void<TPtr>(p);

    /// <summary>
    /// Builds a new tracker for the mode and resets it so it is ready for TrackAlloc. A mode value
    /// outside the three defined ones throws ArgumentOutOfRangeException.
    /// </summary>
    public static IHeapAllocationTracker GetAllocationTrackerForMode(HeapTrackingMode mode)
    {
      IHeapAllocationTracker tracker;
      switch (mode)
      {
        case HeapTrackingMode.Disabled:
          tracker = new DisabledHeapAllocTracker();
          break;
        case HeapTrackingMode.DetectLeaks:
          tracker = new SimpleHeapAllocTracker();
          break;
        case HeapTrackingMode.TraceAllocations:
          tracker = new TracedHeapAllocTracker();
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
      }

      // Required because the set trackers create their collections in Reset; passing the result to
      // the FrameHeap constructor resets it once more.
      tracker.Reset();
      return tracker;
    }
    
		/// <summary>
		/// Calls are removed from builds without DEBUG. The check compares addresses only and
		/// passes both as strings for the assert message.
		/// </summary>
		[Conditional("DEBUG")]
    internal unsafe void AssertTrackingFrameHeap(Core.FrameBase f)
    {
      // warn the usage of an old frame heap
      Assert.Check(new IntPtr(_heap) == new IntPtr(f.Heap), new IntPtr(_heap).ToString(), new IntPtr(f.Heap).ToString());
    }

  }

}
