/*
 * Enumerates the entities that have component T, yielding a copy of each component with its
 * entity. Count and version are captured when the iterator is made. Each MoveNext checks the
 * version and throws if it has changed. Slots whose entity no longer has T are skipped.
 */
namespace Quantum {
  using System;
  using Quantum.Core;

  public struct ComponentIterator<T> where T : unmanaged, IComponent {
    FrameBase         _f;
    Int32             _count;
    Int32             _version;
    unsafe ComponentDataBuffer* _buffer;

    unsafe internal ComponentIterator(FrameBase f, ComponentDataBuffer* buffer) {
      Assert.Check(sizeof(T) == buffer->Stride);
      _f = f;
      _buffer = buffer;
      // Because the count is fixed here, components added during the walk are not visited.
      _count = _buffer->Count;
      _version = _buffer->Version;
    }

    public Enumerator GetEnumerator() {
      return new Enumerator(_f, this);
    }

    unsafe void VerifyVersion() {
      if (_version != _buffer->Version) {
        throw new InvalidOperationException("Can't remove components of a type while iterating over the same type (" + typeof(T).Name + ").");
      }
    }

    public struct Enumerator {
      FrameBase          _f;
      Int32              _index;
      ComponentIterator<T> _iterator;

      public Enumerator(FrameBase f, ComponentIterator<T> iterator) {
        _f = f;
        _index = -1;
        _iterator = iterator;
      }

      public unsafe EntityComponentPair<T> Current {
        get {
          // The unsigned compare rejects both -1 (before the first MoveNext) and any index past
          // the count in one test.
          if ((UInt32)_index >= (UInt32)_iterator._count) {
            throw new InvalidOperationException();
          }
          EntityComponentPair<T> pair;
          // Slot 0 is reserved, so enumerator index i reads slot i + 1. The component is copied
          // out, so writes to it do not reach the buffer.
          pair.Component = *(T*)_iterator._buffer->GetDataPointerByIndex(_index + 1);
          pair.Entity = _iterator._buffer->GetEntityRefByIndex(_index + 1);
          return pair;
        }
      }

      public unsafe bool MoveNext() {
        _iterator.VerifyVersion();
        while (++_index < _iterator._count) {
          if (_f.Has(_iterator._buffer->GetEntityRefByIndex(_index + 1), ComponentTypeId<T>.Id)) {
            return true;
          }
        }

        return false;
      }
    }
  }
}
