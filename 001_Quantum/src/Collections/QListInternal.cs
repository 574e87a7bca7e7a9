namespace Quantum.Collections {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Allocator;
  using Photon.Deterministic;

  /// <summary>
  /// A heap buffer of Length items of Stride bytes each.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QBuffer {
    public const Int32 SIZE = 12;

    [FieldOffset(0)] public Ptr   Ptr;
    [FieldOffset(4)] public Int32 Length;
    [FieldOffset(8)] public Int32 Stride;

    public static QBuffer Allocate<THeap>(THeap heap, Int32 length, Int32 stride) where THeap : IFrameHeap {
      return new QBuffer {
        Ptr    = length > 0 ? heap.AllocateAndClearPtr(length * stride) : default,
        Length = length,
        Stride = stride,
      };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Byte* Element(void* buffer, Int32 index, Int32 stride) {
      return (Byte*)buffer + index * stride;
    }

    /// <summary>
    /// Moves count items from index from to index to; the ranges may overlap.
    /// </summary>
    public static void Move<THeap>(THeap heap, QBuffer buffer, Int32 from, Int32 to, Int32 count) where THeap : IFrameHeap {
      var data = heap.Void(buffer.Ptr);
      Buffer.MemoryCopy(Element(data, from, buffer.Stride), Element(data, to, buffer.Stride), (buffer.Length - to) * buffer.Stride, count * buffer.Stride);
    }
  }

  /// <summary>
  /// The heap block behind a QList: the item count and the item buffer.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QListInternal {
    public const Int32 SIZE = 16;

    [FieldOffset(0)] public Int32   _count;
    [FieldOffset(4)] public QBuffer _items;

    public static QListInternal* Allocate<T, THeap>(THeap heap, Int32 capacity) where T : unmanaged where THeap : IFrameHeap {
      var list = (QListInternal*)heap.AllocateAndClear(sizeof(QListInternal));
      list->_count = 0;
      list->_items = QBuffer.Allocate(heap, capacity, sizeof(T));
      return list;
    }

    /// <summary>
    /// Replaces the item buffer with one of the given capacity, keeping the first items that fit.
    /// </summary>
    public static void SetCapacity<THeap>(THeap heap, QListInternal* list, Int32 capacity) where THeap : IFrameHeap {
      var oldItems = list->_items;
      var newItems = QBuffer.Allocate(heap, capacity, oldItems.Stride);
      list->_count = Math.Min(list->_count, capacity);
      if (list->_count > 0) {
        Native.Utils.Copy(heap.Void(newItems.Ptr), heap.Void(oldItems.Ptr), list->_count * oldItems.Stride);
      }
      heap.Free(oldItems.Ptr);
      list->_items = newItems;
    }

    /// <summary>
    /// Serializes the list behind ptr: count, capacity, then each item through itemSerializer.
    /// </summary>
    public static void Serialize(Ptr* ptr, FrameSerializer serializer, Int32 itemSize, FrameSerializer.Delegate itemSerializer) {
      if (serializer.PointerSerialize(ptr, out var key) == false) {
        return;
      }
      var heap     = serializer.Frame.TrackedHeap;
      var list     = (QListInternal*)serializer.PointerResolve(key, sizeof(QListInternal));
      var count    = list->_count;
      var capacity = list->_items.Length;
      serializer.Stream.Serialize(&count);
      serializer.Stream.Serialize(&capacity);
      if (serializer.Reading) {
        list->_count = count;
        list->_items = QBuffer.Allocate(heap, capacity, itemSize);
      }
      var items = heap.Void(list->_items.Ptr);
      for (Int32 i = 0; i < count; ++i) {
        itemSerializer(QBuffer.Element(items, i, itemSize), serializer);
      }
    }
  }

  public unsafe partial struct QList<T> {
    /// <summary>
    /// Moves the items into a buffer of the given capacity.
    /// </summary>
    public void SetCapacity(Int32 capacity) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }
      QListInternal.SetCapacity(_heap, _list, capacity);
    }
  }
}
