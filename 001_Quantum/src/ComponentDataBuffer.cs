/*
 * Stores every instance of one component type in fixed-size blocks, found through a
 * sparse-to-dense index map. `_sparse` maps an entity's index to a dense index, where 0 means the
 * entity has no component. A dense index is split into a block number and a slot, and each block
 * holds the entity handles followed by the component bytes. Create sets up an empty block list and
 * ChangeEntityCapacity attaches the sparse array. GetBufferEntry appends new instances at
 * `_count`, and the pointer getters read them back through the same mapping.
 */
namespace Quantum {
  using System;
  using System.Diagnostics;
  using Photon.Deterministic;
  using System.Runtime.CompilerServices;

  internal unsafe partial struct ComponentDataBuffer {

    /// <summary>
    /// Initial number of Block entries reserved in `_blocksList`; no block memory is allocated
    /// until the first component is added.
    /// </summary>
    const int DEFAULT_BLOCK_CAPACITY = 4;

    /// <summary>
    /// Both pointers point into one allocation from AllocateBlock: PackedHandles at its start and
    /// PackedData `_blockDataOffset` bytes later.
    /// </summary>
    internal struct Block {
      public EntityRef* PackedHandles;
      public byte* PackedData;
    }

    internal UInt16 _flags;
    /// <summary>
    /// Dense index of the only instance of a singleton component, or 0 when none exists.
    /// </summary>
    internal UInt16 _singletonSparse;
    /// <summary>
    /// Next free dense index. It starts at 1 because dense index 0 is the "no component" value in
    /// `_sparse`, so with three components stored it is 4.
    /// </summary>
    internal Int32 _count;
    // used in CompleteAllTasks, when tasks is running now we must keep track of components removing and update the version only after
    internal Int32 _pendingRemoval;
    /// <summary>
    /// Bytes per component instance; slot k of a block lives at PackedData + k * _stride.
    /// </summary>
    internal Int32 _stride;
    internal Int32 _version;
    internal Int32 _componentTypeID;

    internal Block* _blocksList;
    internal Int32 _blocksListCapacity;
    internal Int32 _blocksListCount;
    /// <summary>
    /// Components per block; a dense index i maps to block i / _blockCapacity and slot i %
    /// _blockCapacity.
    /// </summary>
    internal Int32 _blockCapacity;
    internal int _blockByteSize;
    internal int _blockDataOffset;
    /// <summary>
    /// Indexed by EntityRef.Index. It holds dense indices as UInt16, so a dense index above 65535
    /// does not fit.
    /// </summary>
    internal UInt16* _sparse;
    internal Int32 _sparseCapacity;

    /// <summary>
    /// Subtracts the reserved index 0.
    /// </summary>
    public Int32 Count => _count - 1;
    public Int32 Version => _version;
    public Int32 Stride => _stride;
    public Int32 BlockListCount => _blocksListCount;
    internal bool IsSingleton {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (_flags & (UInt16)ComponentFlags.Singleton) == (UInt16)ComponentFlags.Singleton;
    }

    /// <summary>
    /// Builds an empty buffer: `_sparse` stays null until ChangeEntityCapacity supplies it, and
    /// `_blocksList` has room for four Block entries but none is allocated yet. The data offset
    /// rounds the handle array up to 8 bytes, so a 36-byte handle array puts data at 40, and the
    /// block size adds _stride * _blockCapacity to that.
    /// </summary>
    internal static ComponentDataBuffer Create(Native.Allocator allocator, Core.FrameBase.EntitiesConfig config, Type type, int dataStride, ComponentFlags flags) {
      ComponentDataBuffer buffer = new ComponentDataBuffer();
      buffer._count = 1;
      buffer._pendingRemoval = 0;
      buffer._stride = dataStride;
      buffer._flags = (UInt16)flags;
      buffer._singletonSparse = 0;
      buffer._sparseCapacity = 0;
      buffer._sparse = null;
      buffer._componentTypeID = ComponentTypeId.GetComponentIndex(type);
      // calculates how many entities we're going to keep in each block
      buffer._blockCapacity = config.GetComponentBlockCapacity(type);
      // calculate the pointer offset of the data
      buffer._blockDataOffset = Native.RoundUpToAlignment(sizeof(EntityRef) * buffer._blockCapacity, 8);
      // calculate how many bytes are required to store the entire block
      buffer._blockByteSize = buffer._blockDataOffset + buffer._stride * buffer._blockCapacity;
      buffer._blocksListCount = 0;
      buffer._blocksListCapacity = DEFAULT_BLOCK_CAPACITY;
      buffer._blocksList = (Block*)allocator.AllocAndClear(sizeof(Block) * buffer._blocksListCapacity);

      return buffer;
    }

    /// <summary>
    /// Requires `_sparse` to be set already and its capacity to equal oldCapacity. Lengths count
    /// UInt16 entries, hence the factor 2 for bytes. Shrinking drops entries past newCapacity.
    /// Afterwards `_sparse` refers to newBuffer; this method does not free oldBuffer.
    /// </summary>
    internal void ChangeEntityCapacity(ushort* oldBuffer, Int32 oldCapacity, ushort* newBuffer, Int32 newCapacity) {
      Assert.Check(_sparse != null);
      Assert.Check(_sparseCapacity == oldCapacity);

      // copy old data. all new capacity will filled with 0 (the row may lie on stale sparse data
      // when the frame grows again within its reserved size)
      Native.Utils.Copy(newBuffer, oldBuffer, 2 * Math.Min(oldCapacity, newCapacity));
      if (newCapacity > oldCapacity) {
        Native.Utils.Clear(newBuffer + oldCapacity, 2 * (newCapacity - oldCapacity));
      }
      _sparse = newBuffer;
      _sparseCapacity = newCapacity;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public byte* GetBlockData(int block) {
      Assert.Check(block >= 0 && block < _blocksListCount);
      return _blocksList[block].PackedData;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public EntityRef* GetBlockEntityRefs(int block) {
      Assert.Check(block >= 0 && block < _blocksListCount);
      return _blocksList[block].PackedHandles;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public EntityRef GetEntityRefByIndex(Int32 index) {
      // Index 0 is reserved, so valid indices run from 1 to _count - 1. With _blockCapacity 128,
      // index 130 gives block 1, slot 2.
      Assert.Check(index > 0 && index < _count);
      var blockIdx = index / _blockCapacity;
      var subIndex = index % _blockCapacity;
      return _blocksList[blockIdx].PackedHandles[subIndex];
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* GetDataPointerByIndex(Int32 index) {
      Assert.Check(index > 0 && index < _count);
      var blockIdx = index / _blockCapacity;
      var subIndex = index % _blockCapacity;
      return _blocksList[blockIdx].PackedData + _stride * subIndex;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* GetDataPointer(EntityRef entityRef) {
      Assert.Check(entityRef.Index < _sparseCapacity);
      var index = _sparse[entityRef.Index];
      if (index == 0) {
        throw new InvalidOperationException($"{entityRef.ToString()} does not have this component type : {ComponentTypeId.GetComponentType(_componentTypeID)}");
      }

      AssertHandleVersion(entityRef);
      return GetDataPointerByIndex(index);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void* GetDataPointerFastUnsafe(EntityRef entityRef) {
      AssertHandleVersion(entityRef);
      
      var index = _sparse[entityRef.Index];

      Assert.Check(index > 0 && index < _count);
        
      var blockIdx = index / _blockCapacity;
      var subIndex = index % _blockCapacity;
      return _blocksList[blockIdx].PackedData + _stride * subIndex;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal T* Set<T>(Native.Allocator allocator, EntityRef entityRef, T value) where T : unmanaged, IComponent {
      var ptr = GetBufferEntry(allocator, entityRef);
      *(T*)ptr = value;
      return (T*)ptr;
    }
    
    /// <summary>
    /// Returns the entity's data slot, appending a new dense entry at `_count` when `_sparse` holds
    /// 0.
    /// </summary>
    void* GetBufferEntry(Native.Allocator allocator, EntityRef entityRef) {
      Assert.Check(entityRef.Index < _sparseCapacity);
      Int32 blockIdx;
      Int32 subIndex;
      // The growth check below fires whenever _count reaches _blockCapacity * _blocksListCount.
      // That happens on the first add (1 >= 0) and again, with one block of 128, when index 128 is
      // next.
      var index = _sparse[entityRef.Index];

      // if create new component
      if (index == 0) {
        // check is buffer still has empty spots
        if (_count >= _blockCapacity * _blocksListCount) {
          // allocate more data
          UseNextBlock(allocator);
        }

        // for singleton component
        if (IsSingleton) {
          // A second singleton instance throws before `_count` changes, but after any new block
          // was taken.
          if (_singletonSparse != 0) {
            throw new InvalidOperationException($"Attempted to create more than one instance of a singleton component : {ComponentTypeId.GetComponentType(_componentTypeID)}");
          }
          
          _singletonSparse = (UInt16)_count;
        }
        
        // Post-increment: the entity takes the current `_count`, and `_count` moves on.
        index = (UInt16)_count++;
        // are in blocks position 
        blockIdx = index / _blockCapacity;
        subIndex = index % _blockCapacity;

        // set entity 
        _blocksList[blockIdx].PackedHandles[subIndex] = entityRef;
        _sparse[entityRef.Index] = index;
      } else  {
        
        // An existing entry is being rewritten. For a singleton whose marker was cleared by
        // RemovalPending, this records it again, and it throws only if another instance holds the
        // marker.
        if (IsSingleton && _singletonSparse != index) {
          if (_singletonSparse != 0) {
            throw new InvalidOperationException($"Attempted to create more than one instance of a singleton component : {ComponentTypeId.GetComponentType(_componentTypeID)}");
          }
          
          _singletonSparse = index;
        }
        
        AssertHandleVersion(entityRef);
        blockIdx = index / _blockCapacity;
        subIndex = index % _blockCapacity;
      }

      return _blocksList[blockIdx].PackedData + _stride * subIndex;
    }

    /// <summary>
    /// Grows `_blocksList` to newCapacity entries and keeps the existing ones; a request that is
    /// smaller or equal does nothing.
    /// </summary>
    void ExpandBlockListCapacity(Native.Allocator allocator, int newCapacity) {
      if (newCapacity <= _blocksListCapacity) {
        return;
      }

      _blocksList = (Block*)allocator.Expand(_blocksList, sizeof(Block) * _blocksListCapacity, sizeof(Block) * newCapacity);
      _blocksListCapacity = newCapacity;
    }
    
    /// <summary>
    /// Allocate a new block
    /// </summary>
    /// <param name="allocator"></param>
    /// <returns> New block entry </returns>
    internal Block AllocateBlock(Native.Allocator allocator) {
      // The memory is zeroed and 8-byte aligned, so the data at `_blockDataOffset`, a multiple of
      // 8, is also 8-aligned.
      byte* ptr = (byte*)allocator.AllocAndClear(_blockByteSize, 8);
      return new Block {
        PackedHandles = (EntityRef*)ptr,
        PackedData = ptr + _blockDataOffset
      };
    }

    /// <summary>
    /// Assert that entity ref exists in the buffer
    /// </summary>
    /// <param name="entityRef"></param>
    [Conditional("DEBUG")]
    internal void AssertHandleVersion(EntityRef entityRef) {
      // get component index
      UInt16 index = _sparse[entityRef.Index];
      // calculate block index and sub index
      var blockIdx = index / _blockCapacity;
      var subIndex = index % _blockCapacity;

      // Compares the full raw handles, so a handle with the same index but a different version
      // fails. Conditional("DEBUG") drops calls to this method from other builds.
      Assert.Check(_blocksList[blockIdx].PackedHandles[subIndex].Raw == entityRef.Raw);
    }
    
    /// <summary>
    /// Counts a pending removal without touching the dense storage. For singletons it clears
    /// `_singletonSparse` at once, so a new singleton can be added while the removal is still
    /// pending; the asserts require the entity to be the current singleton.
    /// </summary>
    internal void RemovalPending(EntityRef entityRef) {
      _pendingRemoval++;

      if (IsSingleton) {
        Assert.Check(_singletonSparse > 0);
        Assert.Check(_sparse[entityRef.Index] == _singletonSparse);
        _singletonSparse = 0;
      }
    }
  }
}
