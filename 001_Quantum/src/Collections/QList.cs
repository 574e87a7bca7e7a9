/*
 * A growable list of unmanaged values whose header and item storage live in a frame heap, held as
 * a header pointer plus the heap that turns the buffer's stored Ptr into an address. Items sit
 * contiguously from slot 0, and every access goes through QBuffer.Element with the buffer's
 * stride. Add doubles capacity when full, RemoveAt shifts later items down to keep order, and the
 * iterator walks the buffer and count captured when it is created. QListPtr carries the Ptr form
 * of a list's header and compares by it, and QList.Serialize passes the header pointer and item
 * size to the internal serializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Quantum;
using Quantum.Allocator;

namespace Quantum.Collections {
  public unsafe partial struct QList<T> : IEnumerable<T>
    where T : unmanaged {

    /// <summary>
    /// Header holding the count and the item buffer; every mutating call writes through it, so
    /// copies of this struct share one list.
    /// </summary>
    private QListInternal* _list;
    /// <summary>
    /// Resolves the buffer's Ptr to a real address on each access; members other than Count throw
    /// if it or the header is unset.
    /// </summary>
    private IFrameHeap   _heap;

    public int Count => _list->_count;

    public struct Iterator : IEnumerator<T> {
      private T*        _current;
      private int       _index;
      private int       _count;
      /// <summary>
      /// Slot of the first item; modulo Length lets a walk wrap past the buffer end.
      /// </summary>
      private int       _offset;
      private QBuffer   _buffer;
      private IFrameHeap _heap;

      internal Iterator(IFrameHeap heap, QBuffer buffer, int offset, int count) {
        _heap    = heap;
        _index   = -1;
        _count   = count;
        _offset  = offset;
        _buffer  = buffer;
        _current = default;
      }

      public bool MoveNext() {
        _index++;
        if (_index < _count) {
          // With offset 0, index 3 and Length 8 this reads slot 3; Length is never zero here
          // because index < count <= Length.
          _current = (T*)QBuffer.Element(_heap.Void(_buffer.Ptr), (_offset + _index) % _buffer.Length, _buffer.Stride);
          return true;
        }
        _current = default;
        return false;
      }

      public void Reset() {
        _index   = -1;
        _current = default;
      }

      public T Current {
        get {
          // Null before the first MoveNext and after the end, so reading Current then throws.
          if (_current == null) {
            throw new InvalidOperationException();
          }

          return *_current;
        }
      }

      object System.Collections.IEnumerator.Current => Current;

      public void Dispose() {
      }
    }

    // API

    public T this[Int32 index] {
      get => Get(index);
      set => Set(index, value);
    }

    internal QList(IFrameHeap heap, QListInternal * list) {
      _heap = heap;
      _list = list;
    }

    public void Clear() {
      if(_list == default || _heap == default) {
        throw new NullReferenceException();
      }
      
      // Only the count is reset; capacity and the old bytes stay, and later Adds overwrite them.
      _list->_count = 0;
    }

    public void Add(T item) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      var count      = _list->_count;
      var buffer     = _list->_items;

      if (count < buffer.Length) {
        *(T*)QBuffer.Element(_heap.Void(buffer.Ptr), count, buffer.Stride) = item;
        _list->_count = count + 1;
      } else {
        // Capacity doubles, with 2 as the floor: 0 becomes 2, 4 becomes 8.
        SetCapacity(Math.Max(2, buffer.Length * 2));
        // Read again so the write lands in the resized storage rather than the buffer copied
        // before SetCapacity.
        buffer = _list->_items;
        *(T*)QBuffer.Element(_heap.Void(buffer.Ptr), count, buffer.Stride) = item;
        _list->_count = count + 1;
      }
    }

    public T* GetPointer(Int32 index) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      // Casting to uint makes negative indexes huge, so one comparison rejects both below 0 and at
      // or above Count.
      if ((uint)index >= (uint)_list->_count) {
        throw new IndexOutOfRangeException();
      }

      var buffer = _list->_items;

      return (T*)QBuffer.Element(_heap.Void(buffer.Ptr), index, buffer.Stride);
    }

    public void RemoveAt(Int32 index) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      var count = _list->_count;

      if ((uint)index >= (uint)count) {
        // Unlike the other index checks, this one throws ArgumentOutOfRangeException.
        throw new ArgumentOutOfRangeException();
      }

      // Count 5, remove index 1: count becomes 4 and the 3 items in slots 2 to 4 move to 1 to 3;
      // removing the last item moves nothing.
      _list->_count = --count;

      if (index < count) {
        QBuffer.Move<IFrameHeap>(_heap, _list->_items, index + 1, index, count - index);
      }
    }

    public Int32 IndexOf(T item) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      var count  = _list->_count;
      var buffer = _list->_items;

      // Linear scan that returns the first match, or -1 when no item is equal.
      for (Int32 i = 0; i < count; i++) {
        var value = *(T*)QBuffer.Element(_heap.Void(buffer.Ptr), i, buffer.Stride);

        if (value.Equals(item)) {
          return i;
        }
      }
      return -1;
    }

    public Boolean Remove(T item) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      // Only the first equal item is removed; duplicates later in the list remain.
      var index = IndexOf(item);
      if (index < 0) {
        return false;
      }
      RemoveAt(index);

      return true;
    }

    public Iterator GetIterator() {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      // The count is fixed at this point, so items added during the walk are not visited.
      return new Iterator(_heap, _list->_items, 0, _list->_count);
    }

    void Set(Int32 index, T item) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      if ((uint)index >= (uint)_list->_count) {
        throw new IndexOutOfRangeException();
      }

      var buffer = _list->_items;
      *(T*)QBuffer.Element(_heap.Void(buffer.Ptr), index, buffer.Stride) = item;
    }

    T Get(Int32 index) {
      if (_list == default || _heap == default) {
        throw new NullReferenceException();
      }

      if ((uint)index >= (uint)_list->_count) {
        throw new IndexOutOfRangeException();
      }

      var buffer = _list->_items;

      return *(T*)QBuffer.Element(_heap.Void(buffer.Ptr), index, buffer.Stride);
    }

    public Iterator GetEnumerator() => GetIterator();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetIterator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public static QList<T> Allocate<THeap>(THeap heap, Int32 capacity) where THeap : IFrameHeap {
      return new QList<T>(heap, QListInternal.Allocate<T, THeap>(heap, capacity));
    }

    public static implicit operator QListPtr<T>(QList<T> list) {
      if (list._list == default || list._heap == default) {
        // An unbound list converts to the default pointer instead of throwing.
        return default;
      }

      return new QListPtr<T>(list._heap.Void(list._list));
    }
  }

  public unsafe struct QListPtr<T> : IEquatable<QListPtr<T>>
    where T : unmanaged {
    public readonly Ptr Ptr;

    public QListPtr(Ptr ptr) {
      Ptr = ptr;
    }

    // IEquatable<QListPtr<T>>

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override Int32 GetHashCode() {
      return Ptr.GetHashCode();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override Boolean Equals(Object obj) {
      if(!(obj is QListPtr<T>)) {
        return false;
      }
      return Equals((QListPtr<T>)obj);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Boolean Equals(QListPtr<T> other) {
      // Equality is by header pointer alone, so two values referring to the same list are equal.
      return Ptr == other.Ptr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Boolean operator ==(QListPtr<T> a, QListPtr<T> b) {
      return a.Ptr == b.Ptr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Boolean operator !=(QListPtr<T> a, QListPtr<T> b) {
      return a.Ptr != b.Ptr;
    }
  }

  public static class QList {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe static void Serialize<T>(QListPtr<T> p, Ptr* ptr, FrameSerializer serializer, FrameSerializer.Delegate itemSerializer) where T : unmanaged {
      // The item size comes from sizeof(T), so the serializer steps through items by that byte
      // width.
      QListInternal.Serialize(ptr, serializer, sizeof(T), itemSerializer);
    }
  }
}
