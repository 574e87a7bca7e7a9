namespace Quantum.Allocator {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// The frame heap: one block of memory addressed by Ptr offsets from its start, so a heap copied
  /// byte for byte into another frame keeps every Ptr valid. Offset 0 is never handed out and is
  /// the null Ptr. Blocks come in power-of-two size classes (16 bytes and up, header included);
  /// freed blocks go to the free list of their class, which lives in the heap memory itself.
  /// </summary>
  public unsafe struct Heap {
    const Int32 HEADER_SIZE     = 8;
    const Int32 MIN_CLASS_SHIFT = 4;
    const Int32 CLASS_COUNT     = 27;
    const Int32 START_OFFSET    = 16;
    const Int32 USED_MARK       = 0x51A110C;

    Byte* _memory;
    Int32 _capacity;
    Int32 _top;
    Int32 _usedBytes;
    Int32 _allocationCount;
    fixed Int32 _freeHeads[CLASS_COUNT];

    public struct Stats {
      public Int32 UsedBytes;
      public Int32 AllocationCount;
    }

    /// <summary>
    /// Frees, at the start of the next frame simulation, heap blocks a component has replaced
    /// during this one, so readers of the old block stay valid until then. 8 bytes: the Ptr list,
    /// its count and its capacity.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct AllocationTracker {
      public const Int32 SIZE = 8;

      [FieldOffset(0)]
      Ptr _buffer;
      [FieldOffset(4)]
      UInt16 _count;
      [FieldOffset(6)]
      UInt16 _capacity;

      internal void TrackAllocation(Core.FrameBase f, Ptr ptr) {
        var heap = f.TrackedHeap;
        if (_count == _capacity) {
          var newCapacity = Math.Max(8, _capacity * 2);
          var newBuffer   = (Ptr*)heap.AllocateAndClear(sizeof(Ptr) * newCapacity);
          if (_buffer.Offset != 0) {
            Native.Utils.Copy(newBuffer, heap.Void(_buffer), sizeof(Ptr) * _count);
            heap.Free(_buffer);
          }
          _buffer   = heap.Void(newBuffer);
          _capacity = (UInt16)newCapacity;
        }
        heap.Void<Ptr>(_buffer)[_count++] = ptr;
      }

      internal void FreeAllTracked(Core.FrameBase f) {
        if (_count == 0) {
          return;
        }
        var heap   = f.TrackedHeap;
        var buffer = heap.Void<Ptr>(_buffer);
        for (Int32 i = 0; i < _count; ++i) {
          heap.Free(buffer[i]);
        }
        _count = 0;
      }
    }

    /// <summary>
    /// Reserves a heap of the given size (rounded up to 16 bytes) from the allocator.
    /// </summary>
    public static Heap* Create(Native.Allocator allocator, Int32 size) {
      var heap = (Heap*)allocator.AllocAndClear(sizeof(Heap));
      heap->_capacity = Native.RoundUpToAlignment(Math.Max(size, START_OFFSET * 2), Native.Allocator.DefaultAlignment);
      heap->_memory   = (Byte*)allocator.Alloc(heap->_capacity, Native.Allocator.DefaultAlignment);
      heap->Reset();
      return heap;
    }

    public static void Destroy(Native.Allocator allocator, Heap* heap) {
      allocator.Free(heap->_memory);
      allocator.Free(heap);
    }

    /// <summary>
    /// Drops every allocation.
    /// </summary>
    public void Reset() {
      _top             = START_OFFSET;
      _usedBytes       = 0;
      _allocationCount = 0;
      for (Int32 i = 0; i < CLASS_COUNT; ++i) {
        _freeHeads[i] = 0;
      }
    }

    public static Stats GetStats(Heap* heap) {
      return new Stats {
        UsedBytes       = heap->_usedBytes,
        AllocationCount = heap->_allocationCount,
      };
    }

    public static void RegisterInternalTypes(Action<Type, Int32> register) {
      register(typeof(Ptr), Ptr.SIZE);
      register(typeof(AllocationTracker), AllocationTracker.SIZE);
    }

    public void* Allocate<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker {
      var offset = AllocateOffset(size);
      allocTracker.TrackAllocDebug(new Ptr { Offset = offset });
      return _memory + offset;
    }

    public Ptr AllocatePtr<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker {
      var ptr = new Ptr { Offset = AllocateOffset(size) };
      allocTracker.TrackAllocDebug(ptr);
      return ptr;
    }

    public void* AllocateAndClear<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker {
      var offset = AllocateOffset(size);
      Native.Utils.Clear(_memory + offset, size);
      allocTracker.TrackAllocDebug(new Ptr { Offset = offset });
      return _memory + offset;
    }

    public Ptr AllocateAndClearPtr<T>(Int32 size, T allocTracker) where T : IHeapAllocationTracker {
      var ptr = new Ptr { Offset = AllocateOffset(size) };
      Native.Utils.Clear(_memory + ptr.Offset, size);
      allocTracker.TrackAllocDebug(ptr);
      return ptr;
    }

    /// <summary>
    /// Moves the buffer into a new block of newSize bytes; the bytes past currentSize are cleared.
    /// </summary>
    public void* Expand<T>(void* buffer, Int32 currentSize, Int32 newSize, T allocTracker) where T : IHeapAllocationTracker {
      var result = (Byte*)AllocateAndClear(newSize, allocTracker);
      if (buffer != null) {
        Native.Utils.Copy(result, buffer, Math.Min(currentSize, newSize));
        Free(buffer, allocTracker);
      }
      return result;
    }

    /// <summary>
    /// Expand with sizes counted in items of TArray.
    /// </summary>
    public TArray* ExpandArray<TArray, TTracker>(TArray* buffer, Int32 currentSize, Int32 newSize, TTracker allocTracker)
      where TArray : unmanaged
      where TTracker : IHeapAllocationTracker {
      return (TArray*)Expand(buffer, currentSize * sizeof(TArray), newSize * sizeof(TArray), allocTracker);
    }

    public void Free<T>(void* ptr, T allocTracker) where T : IHeapAllocationTracker {
      if (ptr != null) {
        Free(Void(ptr), allocTracker);
      }
    }

    public void Free<T>(Ptr ptr, T allocTracker) where T : IHeapAllocationTracker {
      if (ptr.Offset == 0) {
        return;
      }
      var header = (Int32*)(_memory + ptr.Offset - HEADER_SIZE);
      if (header[1] != USED_MARK) {
        throw new InvalidOperationException($"Heap block {ptr} is not allocated");
      }
      var sizeClass = header[0];
      header[1] = 0;
      *(Int32*)(_memory + ptr.Offset) = _freeHeads[sizeClass];
      _freeHeads[sizeClass] = ptr.Offset;
      _usedBytes -= 1 << (sizeClass + MIN_CLASS_SHIFT);
      _allocationCount -= 1;
      allocTracker.TrackFreeDebug(ptr);
    }

    public Ptr Void(void* ptr) {
      return ptr == null ? default : new Ptr { Offset = (Int32)((Byte*)ptr - _memory) };
    }

    public void* Void(Ptr ptr) {
      return ptr.Offset == 0 ? null : _memory + ptr.Offset;
    }

    public TPtr* Void<TPtr>(Ptr ptr) where TPtr : unmanaged {
      return (TPtr*)Void(ptr);
    }

    /// <summary>
    /// Takes a block from the free list of the size class, or from the untouched end of the heap.
    /// Returns the offset of the usable bytes, just past the block header.
    /// </summary>
    Int32 AllocateOffset(Int32 size) {
      if (size < 0) {
        throw new ArgumentOutOfRangeException(nameof(size));
      }
      var sizeClass = 0;
      while ((1 << (sizeClass + MIN_CLASS_SHIFT)) < size + HEADER_SIZE) {
        sizeClass++;
      }
      if (sizeClass >= CLASS_COUNT) {
        throw new OutOfMemoryException($"Heap allocation of {size} bytes is too large");
      }
      var blockSize = 1 << (sizeClass + MIN_CLASS_SHIFT);
      Int32 offset;
      if (_freeHeads[sizeClass] != 0) {
        offset = _freeHeads[sizeClass];
        _freeHeads[sizeClass] = *(Int32*)(_memory + offset);
      } else {
        if (_capacity - _top < blockSize) {
          throw new OutOfMemoryException($"Frame heap of {_capacity} bytes is full ({_usedBytes} bytes in use, {size} requested)");
        }
        offset = _top + HEADER_SIZE;
        _top  += blockSize;
      }
      var header = (Int32*)(_memory + offset - HEADER_SIZE);
      header[0] = sizeClass;
      header[1] = USED_MARK;
      _usedBytes       += blockSize;
      _allocationCount += 1;
      return offset;
    }
  }
}
