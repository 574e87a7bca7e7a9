namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Quantum.Core;
  
  public struct ComponentFilterStruct<T> where T : unmanaged {
    bool _anySuccess;
    bool _withoutSuccess;
    /// <summary>
    /// Stores the inverse of UseCulling. Turning culling off marks the culling check as already
    /// passed.
    /// </summary>
    bool _cullingSuccess;
    
    FrameBase                _frame;
    ComponentSet             _any;
    ComponentSet             _with;
    ComponentSet             _without;
    unsafe ComponentDataBuffer*  _buffers;
    ComponentBlockIterator   _blockIterator;
    Int32                    _blockIndex;
    Int32                    _blockCount;
    unsafe byte*             _blockComponentData;
    unsafe EntityRef*        _blockEntityHandles;
    ComponentFilterStructMeta _meta;

    /// <summary>
    /// Culling is enabled with <see cref="ECS.ComponentFilter.Cullable"/>.
    /// </summary>
    public bool UseCulling { set => _cullingSuccess = !value; }

    /// <summary>
    /// Walks the component buffer with the fewest entries among the struct's types; offset and
    /// count limit the walk to a slice of that buffer's slots.
    /// </summary>
    internal unsafe ComponentFilterStruct(FrameBase frame, ComponentFilterStructMeta meta, ComponentSet without, ComponentSet any, Int32? offset, Int32? count) {
      _frame          = frame;
      _meta           = meta;
      _with           = meta.Set;
      _any            = any;
      _without        = without;
      _anySuccess     = any.IsEmpty;
      _withoutSuccess = without.IsEmpty;
      _cullingSuccess = frame.IsVerified;
      _buffers        = frame.GetDataBuffer(0);

      var smallest = frame.GetDataBuffer(meta.ComponentTypes[0]);
      for (Int32 i = 1; i < meta.ComponentCount; i++) {
        var buffer = frame.GetDataBuffer(meta.ComponentTypes[i]);
        if (buffer->Count < smallest->Count) {
          smallest = buffer;
        }
      }
      _blockIterator      = new ComponentBlockIterator(smallest, offset ?? 0, count ?? Int32.MaxValue);
      _blockIndex         = 0;
      _blockCount         = 0;
      _blockComponentData = null;
      _blockEntityHandles = null;
    }

    /// <summary>
    /// Fills the filter struct with the next matching entity and pointers to its components.
    /// When no matching entities are left, this method returns false.
    /// </summary>
    public unsafe bool Next(T* filter) {
      for (;;) {
        while (_blockIndex < _blockCount) {
          var entity = _blockEntityHandles[_blockIndex++];
          if (_frame.IsFilterMatch(entity, ref _with, ref _any, ref _without, _anySuccess, _withoutSuccess, _cullingSuccess)) {
            var bytes = (byte*)filter;
            if (_meta.EntityOffset >= 0) {
              *(EntityRef*)(bytes + _meta.EntityOffset) = entity;
            }
            for (Int32 i = 0; i < _meta.ComponentCount; i++) {
              *(void**)(bytes + _meta.ComponentOffsets[i]) = _buffers[_meta.ComponentTypes[i]].GetDataPointerFastUnsafe(entity);
            }
            return true;
          }
        }
        if (_blockIterator.NextBlock(out _blockComponentData, out _blockEntityHandles, out _blockCount) == false) {
          return false;
        }
        _blockIndex = 0;
      }
    }
  }
}
