namespace Quantum {
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// Sweep-and-prune end points and their sort. The top bit of an end point's Index marks the
  /// opening (min) end point; Value must be non-negative (31 bits).
  /// </summary>
  public static unsafe class Radix {
    public struct EndPoint {
      public Int32 Value;
      public Int32 Index;
    }

    public struct ActiveEndPoint {
      public Int32 Min;
      public Int32 Max;
      public Int32 Index;
    }

    /// <summary>
    /// The entries whose interval is open during a sweep, in insertion order.
    /// </summary>
    public struct ActiveEndPointList {
      public ActiveEndPoint* Items;
      public Int32 Count;
      public Int32 Capacity;

      public void ResetAndEnsureCapacity(Native.Allocator allocator, Int32 capacity) {
        Count = 0;
        if (capacity <= Capacity) {
          return;
        }
        if (Items != null) {
          allocator.Free(Items);
        }
        Capacity = Math.Max(capacity, Capacity * 2);
        Items = (ActiveEndPoint*)allocator.AllocAndClear(sizeof(ActiveEndPoint) * Capacity);
      }

      public void Add(ActiveEndPoint item) {
        Assert.Check(Count < Capacity);
        Items[Count++] = item;
      }

      /// <summary>
      /// Removes the item with the entry index, keeping the order of the others.
      /// </summary>
      public void Remove(Int32 index) {
        for (Int32 i = 0; i < Count; i++) {
          if (Items[i].Index == index) {
            Native.Utils.Copy(Items + i, Items + i + 1, sizeof(ActiveEndPoint) * (Count - i - 1));
            Count--;
            return;
          }
        }
      }

      public void Free(Native.Allocator allocator) {
        if (Items != null) {
          allocator.Free(Items);
          Items = null;
        }
        Count = Capacity = 0;
      }
    }

    /// <summary>
    /// Stable LSD radix sort on Value, 8 bits per pass; pref and count hold 256 ints each. Equal
    /// values keep their input order, so the result is the same on every machine.
    /// </summary>
    public static void SortEndPoints(EndPoint* points, EndPoint* temp, Int32 count, Int32* pref, Int32* counts) {
      var src = points;
      var dst = temp;
      for (Int32 shift = 0; shift < 32; shift += 8) {
        Native.Utils.Clear(counts, sizeof(Int32) * 256);
        for (Int32 i = 0; i < count; i++) {
          counts[(src[i].Value >> shift) & 0xFF]++;
        }
        pref[0] = 0;
        for (Int32 b = 1; b < 256; b++) {
          pref[b] = pref[b - 1] + counts[b - 1];
        }
        for (Int32 i = 0; i < count; i++) {
          dst[pref[(src[i].Value >> shift) & 0xFF]++] = src[i];
        }
        var t = src; src = dst; dst = t;
      }
      // Four passes leave the result back in points.
    }
  }
}
