namespace Quantum {
  using System;
  using Quantum.Core;

  /// <summary>
  /// Fills a filter struct (see <see cref="ComponentFilterStruct{T}"/>) for one given entity.
  /// </summary>
  public unsafe struct ComponentGetter<T> where T : unmanaged {
    ComponentFilterStructMeta _meta;

    internal ComponentGetter(ComponentFilterStructMeta meta) {
      _meta = meta;
    }

    /// <summary>
    /// False (and the struct untouched) when the entity does not exist or lacks one of the
    /// struct's components.
    /// </summary>
    public bool TryGet(FrameBase frame, EntityRef entity, T* result) {
      if (frame.Exists(entity) == false || frame._componentMasks[entity.Index].IsSupersetOf(_meta.Set) == false) {
        return false;
      }
      var bytes = (byte*)result;
      if (_meta.EntityOffset >= 0) {
        *(EntityRef*)(bytes + _meta.EntityOffset) = entity;
      }
      for (Int32 i = 0; i < _meta.ComponentCount; i++) {
        *(void**)(bytes + _meta.ComponentOffsets[i]) = frame.GetDataBuffer(_meta.ComponentTypes[i])->GetDataPointerFastUnsafe(entity);
      }
      return true;
    }

    public bool TryGet(FrameBase frame, EntityRef entity, out T result) {
      result = default;
      fixed (T* ptr = &result) {
        return TryGet(frame, entity, ptr);
      }
    }
  }
}
