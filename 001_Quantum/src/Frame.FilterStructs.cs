// ReSharper disable InconsistentNaming

using Quantum.Core;

namespace Quantum {
  /// <summary>
  /// Choose components to filter a list of entities.
  /// </summary>
  public partial struct ComponentFilter<T0> where T0 : unmanaged, IComponent {
    /// <summary>
    /// Both flags start true when their set is empty; they and _cullingSuccess, taken from the
    /// frame's IsVerified, are passed unchanged to IsFilterMatch for every candidate entity.
    /// </summary>
    private bool _anySuccess;
    private bool _withoutSuccess;
    private bool _cullingSuccess;

    /// <summary>
    /// Frame that supplies the component buffers and performs the per-entity match test.
    /// </summary>
    private FrameBase _registry;

    private ComponentSet _any;
    private ComponentSet _with;
    private ComponentSet _without;

    /// <summary>
    /// Storage for T0; the block iterator is built over this buffer, so candidate entities come
    /// only from its blocks.
    /// </summary>
    private readonly unsafe ComponentDataBuffer* _t0;
    private ComponentBlockIterator _blockIterator;

    private int _t0Id;

    /// <summary>
    /// _blockIndex is the next slot to test in the current block and _blockCount is that block's
    /// length; both start at 0, so the first call finds no slots left and fetches the first block.
    /// </summary>
    private int _blockIndex;
    private int _blockCount;
    /// <summary>
    /// Component data and entity handles of the current block are parallel arrays: slot i of each
    /// belongs to the same entity, which NextUnsafe relies on when it offsets the data pointer.
    /// </summary>
    private unsafe byte* _blockComponentData;
    private unsafe EntityRef* _blockEntityHandles;

    internal unsafe ComponentFilter(FrameBase f, ComponentSet with, ComponentSet any, ComponentSet without) {
      _registry = f;
      _t0 = _registry.GetDataBuffer<T0>();

      _any = any;
      _with = with;
      _without = without;

      // An empty any or without set starts as already satisfied; the sets themselves are stored by
      // value.
      _anySuccess = any.IsEmpty;
      _withoutSuccess = without.IsEmpty;

      _cullingSuccess = f.IsVerified;

      _blockIterator = new ComponentBlockIterator(_t0);

      _blockIndex = 0;
      _blockCount = 0;
      _t0Id = ComponentTypeId<T0>.Id;
      _blockComponentData = null;
      _blockEntityHandles = null;

    }

    /// <summary>
    /// Gets the next entity and component in a filter.
    /// When no unfiltered entities are left, this method returns false.
    /// </summary>
    /// <param name="entity">Filtered entity.</param>
    /// <param name="component0">Returned component.</param>
    /// <returns>True if there is another matching entity left to iterate.</returns>
    public unsafe bool Next(out EntityRef entity, out T0 component0) {

      // The component is copied out of frame memory, so writes to component0 do not change the
      // frame; NextUnsafe gives a pointer for in-place edits.
      if (NextUnsafe(out entity, out var component0Ptr)) {
        component0 = *component0Ptr;
        return true;
      }

      // Outputs are defaulted on exhaustion because out parameters must always be assigned.
      component0 = default;
      return false;
    }

    /// <summary>
    /// Gets the next entity and a pointer to its component in frame memory.
    /// </summary>
    public unsafe bool NextUnsafe(out EntityRef entity, out T0* component0) {
      // Tests the remaining slots of the current block and returns at the first entity that passes
      // IsFilterMatch; when the block is used up it fetches the next one and resets the index, and
      // returns false once the iterator has no more blocks. The position lives in the struct, so
      // each call resumes where the previous one stopped.
      for (;;) {
        while (_blockIndex < _blockCount) {
          // The index is advanced before the test, so neither a rejected slot nor a returned one
          // is visited again.
          var index = _blockIndex++;
          entity = _blockEntityHandles[index];
          if (_registry.IsFilterMatch(entity, ref _with, ref _any, ref _without, _anySuccess, _withoutSuccess, _cullingSuccess)) {
            // The block's data is a T0 array, so the component is the base pointer plus index
            // elements; e.g. index 3 gives the fourth T0 after _blockComponentData.
            component0 = (T0*)_blockComponentData + index;
            return true;
          }
        }
        // NextBlock overwrites all three block fields; a block with zero entries just loops to the
        // next fetch.
        if (_blockIterator.NextBlock(out _blockComponentData, out _blockEntityHandles, out _blockCount) == false) {
          entity = default;
          component0 = null;
          return false;
        }
        _blockIndex = 0;
      }
    }
  }


  /// <summary>
  /// Choose components to filter a list of entities.
  /// </summary>
  public struct ComponentFilter<T0, T1> where T0 : unmanaged, IComponent where T1 : unmanaged, IComponent {
    private bool _anySuccess;
    private bool _withoutSuccess;
    private bool _cullingSuccess;

    private FrameBase _registry;

    private ComponentSet _any;
    private ComponentSet _with;
    private ComponentSet _without;


    /// <summary>
    /// One buffer per filtered type; only the buffer chosen in the constructor is walked, the other
    /// is read per entity.
    /// </summary>
    private readonly unsafe ComponentDataBuffer* _t0;
    private readonly unsafe ComponentDataBuffer* _t1;
    
    private ComponentBlockIterator _blockIterator;
    
    private int _t0Id;

    private int _blockIndex;
    private int _blockCount;
    private unsafe byte* _blockComponentData;
    private unsafe EntityRef* _blockEntityHandles;

    internal unsafe ComponentFilter(FrameBase f, ComponentSet with, ComponentSet any, ComponentSet without) {
      _registry = f;
      _t0 = _registry.GetDataBuffer<T0>();
      _t1 = _registry.GetDataBuffer<T1>();

      _any = any;
      _with = with;
      _without = without;

      _anySuccess = any.IsEmpty;
      _withoutSuccess = without.IsEmpty;

      _cullingSuccess = f.IsVerified;

      // Starts from T0's buffer and switches to T1's when it holds fewer components, so the
      // smaller buffer supplies the candidates; e.g. 500 T0 and 20 T1 walk 20 entities. On a tie
      // T0 is kept because the test is strict.
      _blockIterator = new ComponentBlockIterator(_t0);

      var minSize = _t0->Count;

      if (_t1->Count < minSize) {
        _blockIterator = new ComponentBlockIterator(_t1);
        minSize = _t1->Count;
      }

      _blockIndex = 0;
      _blockCount = 0;
      _t0Id = ComponentTypeId<T0>.Id;
      _blockComponentData = null;
      _blockEntityHandles = null;
    }

    /// <summary>
    /// Gets the next entity and copies of its components.
    /// When no unfiltered entities are left, this method returns false.
    /// </summary>
    public unsafe bool Next(out EntityRef entity, out T0 component0, out T1 component1) {
      // Copies both components, so writes to the outputs do not reach frame memory.
      if (NextUnsafe(out entity, out var component0Ptr, out var component1Ptr)) {
        component0 = *component0Ptr;
        component1 = *component1Ptr;
        return true;
      }

      component0 = default;
      component1 = default;
      return false;
    }

    /// <summary>
    /// Gets the next entity and pointers to its components in frame memory.
    /// </summary>
    public unsafe bool NextUnsafe(out EntityRef entity, out T0* component0, out T1* component1) {
      // Same resumable block walk as the single-type filter, but the block may come from either
      // buffer.
      for (;;) {
        while (_blockIndex < _blockCount) {
          entity = _blockEntityHandles[_blockIndex++];
          if (_registry.IsFilterMatch(entity, ref _with, ref _any, ref _without, _anySuccess, _withoutSuccess, _cullingSuccess)) {
            // Because the walked block can belong to T1's buffer, _blockComponentData is not used;
            // each component is looked up by entity in its own buffer.
            component0 = (T0*)_t0->GetDataPointerFastUnsafe(entity);
            component1 = (T1*)_t1->GetDataPointerFastUnsafe(entity);
            return true;
          }
        }
        // When the chosen buffer runs out, all outputs are cleared and false is returned.
        if (_blockIterator.NextBlock(out _blockComponentData, out _blockEntityHandles, out _blockCount) == false) {
          entity = default;
          component0 = null;
          component1 = null;
          return false;
        }
        _blockIndex = 0;
      }
    }
  }


  /// <summary>
  /// Choose components to filter a list of entities.
  /// </summary>
  public struct ComponentFilter<T0, T1, T2> where T0 : unmanaged, IComponent where T1 : unmanaged, IComponent
    where T2 : unmanaged, IComponent {
    private bool _anySuccess;
    private bool _withoutSuccess;
    private bool _cullingSuccess;

    private FrameBase _registry;

    private ComponentSet _any;
    private ComponentSet _with;
    private ComponentSet _without;


    private readonly unsafe ComponentDataBuffer* _t0;
    private readonly unsafe ComponentDataBuffer* _t1;
    private readonly unsafe ComponentDataBuffer* _t2;
    
    private ComponentBlockIterator _blockIterator;

    private int _t0Id;

    private int _blockIndex;
    private int _blockCount;
    private unsafe byte* _blockComponentData;
    private unsafe EntityRef* _blockEntityHandles;

    internal unsafe ComponentFilter(FrameBase f, ComponentSet with, ComponentSet any, ComponentSet without) {
      _registry = f;
      _t0 = _registry.GetDataBuffer<T0>();
      _t1 = _registry.GetDataBuffer<T1>();
      _t2 = _registry.GetDataBuffer<T2>();

      _any = any;
      _with = with;
      _without = without;

      _anySuccess = any.IsEmpty;
      _withoutSuccess = without.IsEmpty;

      _cullingSuccess = f.IsVerified;

      
      // Chooses the smallest buffer in the order T0, T1, T2; a later buffer replaces the choice
      // only when strictly smaller than the current minimum, e.g. counts 10, 10, 5 pick T2 and
      // counts 10, 5, 5 pick T1.
      _blockIterator = new ComponentBlockIterator(_t0);
      var minSize = _t0->Count;

      if (_t1->Count < minSize) {
        _blockIterator = new ComponentBlockIterator(_t1);
        minSize = _t1->Count;
      }

      if (_t2->Count < minSize) {
        _blockIterator = new ComponentBlockIterator(_t2);
        minSize = _t2->Count;
      }
      
      _blockIndex = 0;
      _blockCount = 0;
      _t0Id = ComponentTypeId<T0>.Id;
      _blockComponentData = null;
      _blockEntityHandles = null;
    }

    /// <summary>
    /// Gets the next entity and pointers to its components in frame memory.
    /// </summary>
    public unsafe bool NextUnsafe(out EntityRef entity, out T0* component0, out T1* component1, out T2* component2) {
      for (;;) {
        while (_blockIndex < _blockCount) {
          entity = _blockEntityHandles[_blockIndex++];
          if (_registry.IsFilterMatch(entity, ref _with, ref _any, ref _without, _anySuccess, _withoutSuccess, _cullingSuccess)) {
            // Every pointer is looked up by entity in its own buffer, since the block may belong
            // to any of the three.
            component0 = (T0*)_t0->GetDataPointerFastUnsafe(entity);
            component1 = (T1*)_t1->GetDataPointerFastUnsafe(entity);
            component2 = (T2*)_t2->GetDataPointerFastUnsafe(entity);
            return true;
          }
        }
        if (_blockIterator.NextBlock(out _blockComponentData, out _blockEntityHandles, out _blockCount) == false) {
          entity = default;
          component0 = null;
          component1 = null;
          component2 = null;
          return false;
        }
        _blockIndex = 0;
      }
    }
  }
  
  /// <summary>
  /// Pair containing a pointer to the component and its entity reference.
  /// </summary>
  /// <typeparam name="T">Component type.</typeparam>
  public unsafe struct EntityComponentPointerPair<T> where T : unmanaged, IComponent {
    /// <summary>
    /// Component is a raw pointer, so writes through it change the pointed-to component rather than
    /// a copy.
    /// </summary>
    public EntityRef Entity;
    public T*        Component;

    /// <summary>
    /// Automatically deconstructs the struct.
    /// Entity = Entity;  
    /// Component = Component;
    /// </summary>
    public void Deconstruct(out EntityRef entity, out T* component) {
      // Having Deconstruct lets the pair be split with tuple syntax, e.g. var (e, c) = pair.
      entity    = Entity;
      component = Component;
    }
  }
}
