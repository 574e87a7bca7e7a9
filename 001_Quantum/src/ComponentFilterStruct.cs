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
  }
}
