// Stand-in for the deterministic library: unmanaged memory (allocators, raw copy/clear/compare).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  public static unsafe class Native {
    /// <summary>
    /// Rounds size up to a multiple of alignment, e.g. (13, 8) gives 16.
    /// </summary>
    public static Int32 RoundUpToAlignment(Int32 size, Int32 alignment) {
      return (size + alignment - 1) / alignment * alignment;
    }

    /// <summary>
    /// Unmanaged memory source. Everything allocated must be freed through the same allocator;
    /// Dispose releases whatever is still allocated.
    /// </summary>
    public abstract class Allocator : IDisposable {
      public const Int32 DefaultAlignment = 16;

      public abstract void* Alloc(Int32 count, Int32 alignment);
      public abstract void Free(void* ptr);
      public abstract void Dispose();

      public void* Alloc(Int32 count) => Alloc(count, DefaultAlignment);

      public void* AllocAndClear(Int32 count) => AllocAndClear(count, DefaultAlignment);

      public void* AllocAndClear(Int32 count, Int32 alignment) {
        var ptr = Alloc(count, alignment);
        Utils.Clear(ptr, count);
        return ptr;
      }

      public T* AllocAndClear<T>() where T : unmanaged => (T*)AllocAndClear(sizeof(T));

      /// <summary>
      /// New cleared buffer of newSize holding the first currentSize bytes of buffer (which may be
      /// null); the old buffer is freed.
      /// </summary>
      public void* Expand(void* buffer, Int32 currentSize, Int32 newSize) {
        var ptr = AllocAndClear(newSize);
        if (buffer != null) {
          Utils.Copy(ptr, buffer, Math.Min(currentSize, newSize));
          Free(buffer);
        }
        return ptr;
      }

      public T* ExpandArray<T>(T* buffer, Int32 currentCount, Int32 newCount) where T : unmanaged {
        return (T*)Expand(buffer, sizeof(T) * currentCount, sizeof(T) * newCount);
      }
    }

    /// <summary>
    /// Allocator on the process heap (NativeMemory) that keeps track of its live blocks; thread safe.
    /// </summary>
    public sealed class HeapAllocator : Allocator {
      readonly HashSet<IntPtr> _live = new HashSet<IntPtr>();

      public override void* Alloc(Int32 count, Int32 alignment) {
        var ptr = NativeMemory.AlignedAlloc((nuint)Math.Max(count, 1), (nuint)alignment);
        lock (_live) {
          _live.Add((IntPtr)ptr);
        }
        return ptr;
      }

      /// <summary>
      /// Null is ignored.
      /// </summary>
      public override void Free(void* ptr) {
        if (ptr == null) {
          return;
        }
        lock (_live) {
          if (_live.Remove((IntPtr)ptr) == false) {
            throw new InvalidOperationException($"Pointer {(IntPtr)ptr} was not allocated by this allocator or was freed already");
          }
        }
        NativeMemory.AlignedFree(ptr);
      }

      public override void Dispose() {
        lock (_live) {
          foreach (var ptr in _live) {
            NativeMemory.AlignedFree((void*)ptr);
          }
          _live.Clear();
        }
      }
    }

    public static class Utils {
      public static void Clear(void* dst, Int32 count) {
        NativeMemory.Clear(dst, (nuint)count);
      }

      public static void Copy(void* dst, void* src, Int32 count) {
        Buffer.MemoryCopy(src, dst, count, count);
      }

      /// <summary>
      /// Byte-wise comparison like memcmp: negative, zero or positive.
      /// </summary>
      public static Int32 Compare(void* a, void* b, Int32 count) {
        return new ReadOnlySpan<Byte>(a, count).SequenceCompareTo(new ReadOnlySpan<Byte>(b, count));
      }
    }

    /// <summary>
    /// Imported with <c>using static</c> by the 3D broadphase buckets, which take nothing from it.
    /// </summary>
    public static class BufferHelper {
    }
  }

  /// <summary>
  /// Only named through an alias by the project's frame printer.
  /// </summary>
  public struct Pointer {
  }
}
