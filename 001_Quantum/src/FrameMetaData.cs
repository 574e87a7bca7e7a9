/*
 * Holds per-frame bookkeeping at fixed byte offsets: two QHashCollectionList fields and an
 * allocation tracker. QHashCollectionList keeps an array of QHashCollection headers in the frame
 * heap and fills them one after another. GetCurrentQHashCollection returns the last used
 * collection until it is full and then moves to the next, and Find searches all used ones. Reset
 * rewinds to the first collection and frees a spare one that stays unused too long. Allocate must
 * come first, since the other calls assert a non-zero pointer.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  public struct FrameMetaData {
    /// <summary>
    /// Total size in bytes; the two 16-byte lists sit at offsets 0 and 16 and the tracker at 32.
    /// </summary>
    public const Int32 SIZE = 40;

    [FieldOffset(0)]
    internal FrameMetaData.QHashCollectionList _entityDestroyList;
    [FieldOffset(16)]
    internal FrameMetaData.QHashCollectionList _componentRemovalList;
    [FieldOffset(32)]
    Allocator.Heap.AllocationTracker _trackedInternal;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void TrackAllocationInternal(Core.FrameBase f, Ptr ptr) {
      _trackedInternal.TrackAllocation(f, ptr);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void FreeAllTrackedInternal(Core.FrameBase f) {
      _trackedInternal.FreeAllTracked(f);
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct QHashCollectionList {
      public const Int32 SIZE = 16;

      const int DEFAULT_LIST_CAPACITY = 4;
      const int DEFAULT_ENTRY_CAPACITY = 128;

      const int DISPOSE_BLOCK_AGE = 30;

      /// <summary>
      /// Number of collections handed out since the last Reset; it is 1 after Allocate.
      /// </summary>
      [FieldOffset(0)]
      UInt16 _qHashListUsedCount;
      /// <summary>
      /// Length of the header array; it doubles when every slot is in use.
      /// </summary>
      [FieldOffset(2)]
      UInt16 _qHashListCapacity;

      /// <summary>
      /// Number of collections whose buckets are allocated; slots between the used count and this
      /// count are kept for reuse.
      /// </summary>
      [FieldOffset(4)]
      Int32 _qHashListAllocatedCount;
      /// <summary>
      /// Counts the resets in which the last allocated collection went unused.
      /// </summary>
      [FieldOffset(8)]
      Int32 _qHashListLastBlockAge;

      [FieldOffset(12)]
      [FramePrinter.PtrBuffer(typeof(Collections.QHashCollection), nameof(QHashCollectionList._qHashListUsedCount))]
      Ptr _qHashListPtr;

      /// <summary>
      /// Frees any previous list first, then allocates four headers by default but buckets for the
      /// first one only, leaving the used and allocated counts at 1. If the heap returns null, the
      /// list stays in the disposed state.
      /// </summary>
      internal unsafe void Allocate<T, THeap>(THeap heap, Int32 qHashEntryCapacity = DEFAULT_ENTRY_CAPACITY, Int32 qHashListCapacity = DEFAULT_LIST_CAPACITY)
      where T : unmanaged
      where THeap : Allocator.IFrameHeap {
        Dispose(heap);

        // Alloc
        var ptr = (Collections.QHashCollection*)heap.AllocateAndClear(sizeof(Collections.QHashCollection) * qHashListCapacity);
        if (ptr == null) {
          return;
        }

        _qHashListPtr = heap.Void(ptr);
        _qHashListCapacity = (UInt16)qHashListCapacity;
        _qHashListUsedCount = 1;
        _qHashListAllocatedCount = 1;

        Collections.QHashCollection.Allocate<T, THeap>(heap, ptr, qHashEntryCapacity);
      }

      internal unsafe void Dispose<THeap>(THeap heap) where THeap : Allocator.IFrameHeap {
        // Offset 0 marks a list that was never allocated or was already disposed; only the first
        // `_qHashListAllocatedCount` headers have buckets to free.
        if (_qHashListPtr.Offset != 0) {
          var ptr = heap.Void<Collections.QHashCollection>(_qHashListPtr);
          for (Int32 i = 0; i < _qHashListAllocatedCount; ++i) {
            var block = ptr + i;
            Assert.Check(block->Buckets.Offset != 0);

            Collections.QHashCollection.Free(heap, block);
          }

          heap.Free(_qHashListPtr);
        }

        _qHashListPtr = default;
        _qHashListCapacity = 0;
        _qHashListUsedCount = 0;
        _qHashListAllocatedCount = 0;
      }

      internal unsafe void Reset<THeap>(THeap heap) where THeap : Allocator.IFrameHeap {
        Assert.Check(_qHashListPtr.Offset != 0);
        Assert.Check(_qHashListUsedCount > 0);
        Assert.Check(_qHashListAllocatedCount > 0);

        // With 3 allocated and 2 used, each reset adds 1 to the age. The reset that takes it to 31
        // frees the third collection, leaving 2 allocated, and the age starts again at 0. At most
        // one collection is freed per reset.
        if (_qHashListUsedCount < _qHashListAllocatedCount) {
          _qHashListLastBlockAge += 1;
          if (_qHashListLastBlockAge > DISPOSE_BLOCK_AGE) {
            var ptr = heap.Void<Collections.QHashCollection>(_qHashListPtr);
            var block = ptr + (_qHashListAllocatedCount - 1);
            Assert.Check(block->Buckets.Offset != 0);

            _qHashListAllocatedCount -= 1;
            Collections.QHashCollection.Free(heap, block);

            _qHashListLastBlockAge = 0;
          }
        }

        // reset used counter to 1
        _qHashListUsedCount = 1;
      }

      /// <summary>
      /// Searches the used collections in order and returns the first match. When no collection
      /// holds the value, the result is null, because the last Find result is what is kept.
      /// </summary>
      internal unsafe Collections.QHashCollection.Entry* Find<T, THeap>(THeap heap, T value, UInt32 valueHash)
      where T : unmanaged, IEquatable<T>
      where THeap : Allocator.IFrameHeap {
        Assert.Check(_qHashListPtr.Offset != 0);

        Collections.QHashCollection.Entry* entry = null;
        var listPtr = heap.Void<Collections.QHashCollection>(_qHashListPtr);
        for (Int32 i = 0; i < _qHashListUsedCount; ++i) {
          // find an entry if collection is not empty
          entry = Collections.QHashCollection.Find(heap, listPtr, value, valueHash);
          if (entry != null) {
            break;
          }

          ++listPtr;
        }

        return entry;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal unsafe void GetQHashCollections<THeap>(THeap heap, out Collections.QHashCollection* qHash, out Int32 count)
      where THeap : Allocator.IFrameHeap {
        Assert.Check(_qHashListPtr.Offset != 0);

        // Returns the array base and the number in use, so callers iterate only over the used
        // collections.
        qHash = heap.Void<Collections.QHashCollection>(_qHashListPtr);
        count = _qHashListUsedCount;
      }

      internal unsafe Collections.QHashCollection* GetCurrentQHashCollection<T, THeap>(THeap heap) where T : unmanaged where THeap : Allocator.IFrameHeap {
        Assert.Check(_qHashListPtr.Offset != 0);
        Assert.Check(_qHashListUsedCount > 0);

        var listPtr = heap.Void<Collections.QHashCollection>(_qHashListPtr);
        var qHashPtr = listPtr + (_qHashListUsedCount - 1);
        // Live entries are UsedCount minus FreeCount; while they are fewer than Entries.Length,
        // the current collection still has room.
        if ((qHashPtr->UsedCount - qHashPtr->FreeCount) < qHashPtr->Entries.Length) {
          return qHashPtr;
        }

        // The next collection gets the same entry capacity as the full one.
        return GetNextQHashCollection<T, THeap>(heap, qHashPtr->Entries.Length);
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      unsafe Collections.QHashCollection* GetNextQHashCollection<T, THeap>(THeap heap, Int32 entriesCapacity) where T : unmanaged where THeap : Allocator.IFrameHeap {
        Assert.Check(_qHashListUsedCount <= _qHashListCapacity);

        var listPtr = heap.Void<Collections.QHashCollection>(_qHashListPtr);

        // need to realoacte the list
        if (_qHashListUsedCount == _qHashListCapacity) {
          // Realloc list of QHashes
          var prevPtr = listPtr;
          // Capacity 4 with all 4 slots used becomes 8. The old headers are copied byte for byte,
          // so their buckets stay where they were, and only the old header array is freed.
          var newCapacity = _qHashListCapacity * 2;
          listPtr = (Collections.QHashCollection*)heap.AllocateAndClear(sizeof(Collections.QHashCollection) * newCapacity);
          _qHashListPtr = heap.Void(listPtr);
          Native.Utils.Copy(listPtr, prevPtr, sizeof(Collections.QHashCollection) * _qHashListCapacity);
          _qHashListCapacity = (UInt16)newCapacity;
          heap.Free(prevPtr);
        }

        Assert.Check(_qHashListUsedCount < _qHashListCapacity);
        var collectionPtr = listPtr + _qHashListUsedCount++;
        // Slots already allocated in an earlier round are reused without new buckets; the asserts
        // below expect them to be empty.
        if (_qHashListUsedCount > _qHashListAllocatedCount) {
          _qHashListAllocatedCount += 1;
          Collections.QHashCollection.Allocate<T, THeap>(heap, collectionPtr, entriesCapacity);
        }

        Assert.Check(_qHashListUsedCount <= _qHashListAllocatedCount);
        Assert.Check(collectionPtr->Buckets.Offset != 0);
        Assert.Check(collectionPtr->UsedCount == 0);

        return collectionPtr;
      }
    }
  }
}
