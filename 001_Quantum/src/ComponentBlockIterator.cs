namespace Quantum {
  using System;
  using Quantum.Core;

  public struct ComponentBlockIterator<T> where T : unmanaged, IComponent {
    FrameBase         _f;
    ComponentBlockIterator _iterator;

    unsafe internal ComponentBlockIterator(FrameBase f, ComponentDataBuffer* buffer) {
      // Block data is reinterpreted as T*, so the size of T must match the buffer stride.
      Assert.Check(sizeof(T) == buffer->Stride);
      _f = f;
      _iterator = new ComponentBlockIterator(buffer);
    }

    /// <summary>
    /// This is a specialized iteration method, giving you access to the entities
    /// and components in memory blocks.
    /// </summary>
    /// <param name="entities">Pointer to the array of <see cref="EntityRef"/></param>
    /// <param name="components">Pointer to the components</param>
    /// <param name="count">The number of items to iterate</param>
    unsafe internal bool NextBlock(out EntityRef* entities, out T* components, out Int32 count) {
      byte* data;
      var result = _iterator.NextBlock(out data, out entities, out count);
      if (result) {
        // Entities and components are parallel arrays of count items each.
        components = (T*)data;
        return true;
      } else {
        // At the end components is null and the result is false, so the caller stops.
        components = null;
        return false;
      }
    }

    public Enumerator GetEnumerator() {
      return new Enumerator(this);
    }

    /// <summary>
    /// Walks the blocks slot by slot; slots whose entity no longer has T (removal pending) are
    /// skipped.
    /// </summary>
    public unsafe struct Enumerator {
      ComponentBlockIterator<T> _iterator;
      EntityRef*                _entities;
      T*                        _components;
      Int32                     _count;
      Int32                     _index;

      internal Enumerator(ComponentBlockIterator<T> iterator) {
        _iterator   = iterator;
        _entities   = null;
        _components = null;
        _count      = 0;
        _index      = -1;
      }

      public EntityComponentPointerPair<T> Current {
        get {
          EntityComponentPointerPair<T> pair;
          pair.Entity    = _entities[_index];
          pair.Component = _components + _index;
          return pair;
        }
      }

      public bool MoveNext() {
        for (;;) {
          while (++_index < _count) {
            if (_iterator._f.Has(_entities[_index], ComponentTypeId<T>.Id)) {
              return true;
            }
          }
          if (_iterator.NextBlock(out _entities, out _components, out _count) == false) {
            return false;
          }
          _index = -1;
        }
      }
    }
  }

  /// <summary>
  /// Walks the packed slots of one component buffer block by block. Slot 0 is the reserved "no
  /// component" slot and is never returned. The slot range is fixed when the iterator is made, so
  /// components added meanwhile are not visited.
  /// </summary>
  public unsafe struct ComponentBlockIterator {
    ComponentDataBuffer* _buffer;
    Int32                _index;
    Int32                _end;

    internal ComponentBlockIterator(ComponentDataBuffer* buffer) : this(buffer, 0, Int32.MaxValue) {
    }

    /// <summary>
    /// Only the slots from offset to offset + count (counted from the first component) are walked.
    /// </summary>
    internal ComponentBlockIterator(ComponentDataBuffer* buffer, Int32 offset, Int32 count) {
      Assert.Check(offset >= 0 && count >= 0);
      _buffer = buffer;
      _index  = (Int32)Math.Min(1L + offset, buffer->_count);
      _end    = (Int32)Math.Min((Int64)_index + count, buffer->_count);
    }

    internal bool NextBlock(out byte* data, out EntityRef* entities, out Int32 count) {
      if (_index >= _end) {
        data     = null;
        entities = null;
        count    = 0;
        return false;
      }
      var capacity = _buffer->_blockCapacity;
      var block    = _index / capacity;
      var sub      = _index % capacity;
      count    = Math.Min(capacity - sub, _end - _index);
      entities = _buffer->_blocksList[block].PackedHandles + sub;
      data     = _buffer->_blocksList[block].PackedData + _buffer->_stride * sub;
      _index  += count;
      return true;
    }
  }
}
