/*
 * Walks a hash collection's entry slots in index order and exposes the key of each slot in use.
 * Start from a new iterator and call MoveNext before reading Current; Current throws before the
 * first MoveNext and after MoveNext has returned false, while ValuePtrUnsafe returns null in those
 * states instead.
 */
namespace Quantum.Collections {
  using System;
  using System.Runtime.CompilerServices;
  using Quantum.Allocator;

  public unsafe struct QHashSetIterator<T> where T : unmanaged {
    Int32           _index;
    IFrameHeap      _heap;
    QHashCollection* _hashCollection;
    Byte*           _current;

    internal QHashSetIterator(IFrameHeap heap, QHashCollection* hashCollection) {
      _index          = -1;
      _heap           = heap;
      _hashCollection = hashCollection;
      _current        = null;
    }

    public T Current {
      get {
        if (_current == null) {
          throw new InvalidOperationException();
        }
        return *(T*)_current;
      }
    }
    public T* ValuePtrUnsafe {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (T*)_current;
    }

    public Boolean MoveNext() {
      // _index starts at -1, so the first call checks slot 0; slots below UsedCount whose Used is
      // 0 are skipped.
      while (++_index < _hashCollection->UsedCount) {
        var entry = QHashCollection.GetEntry(_heap, _hashCollection, _index);
        if (entry->Used != 0) {
          _current = (Byte*)QHashCollection.GetKey(_hashCollection, entry);
          return true;
        }
      }
      _current = null;
      return false;
    }
  }
}
