namespace Quantum.Collections {
  using System;
  using System.Runtime.CompilerServices;
  using Quantum.Allocator;

  /// <summary>
  /// Walks the hash collection in place, so changing the set during iteration is not supported.
  /// </summary>
  public unsafe struct QHashSetIterator<T> where T : unmanaged {
    Int32           _index;
    IFrameHeap      _heap;
    QHashCollection* _hashCollection;
    Byte*           _current;

    internal QHashSetIterator(IFrameHeap heap, QHashCollection* hashCollection) {
    }

    public T Current => default;
    /// <summary>
    /// Points straight into the collection's storage; writes through it change the stored element.
    /// </summary>
    public T* ValuePtrUnsafe {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => default;
    }

    public Boolean MoveNext() {
      return default;
    }
  }
}
