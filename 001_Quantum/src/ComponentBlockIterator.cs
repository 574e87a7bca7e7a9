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
  }
}
