namespace Quantum {
  using System;
  using Photon.Deterministic;

  internal unsafe partial struct ComponentDataBuffer {
    /// <summary>
    /// Puts the next block in use, reusing a block kept from before or allocating one.
    /// </summary>
    void UseNextBlock(Native.Allocator allocator) {
      if (_blocksListCount == _blocksListCapacity) {
        ExpandBlockListCapacity(allocator, _blocksListCapacity * 2);
      }
      if (_blocksList[_blocksListCount].PackedHandles == null) {
        _blocksList[_blocksListCount] = AllocateBlock(allocator);
      }
      _blocksListCount++;
    }

    /// <summary>
    /// Removes the entity's component for good: the last packed component moves into its slot.
    /// </summary>
    internal void Remove(EntityRef entityRef) {
      var index = _sparse[entityRef.Index];
      if (index == 0) {
        // already removed by an earlier entry for the same component
        _pendingRemoval--;
        return;
      }
      var last = _count - 1;
      if (index != last) {
        var moved = GetEntityRefByIndex(last);
        Native.Utils.Copy(GetDataPointerByIndex(index), GetDataPointerByIndex(last), _stride);
        _blocksList[index / _blockCapacity].PackedHandles[index % _blockCapacity] = moved;
        _sparse[moved.Index] = index;
        if (_singletonSparse == last) {
          _singletonSparse = index;
        }
      }
      var lastBlock = last / _blockCapacity;
      _blocksList[lastBlock].PackedHandles[last % _blockCapacity] = default;
      Native.Utils.Clear(_blocksList[lastBlock].PackedData + _stride * (last % _blockCapacity), _stride);
      _sparse[entityRef.Index] = 0;
      _count--;
      _pendingRemoval--;
      _version++;
    }

    internal static void Free(Native.Allocator allocator, ComponentDataBuffer* buffer) {
      if (buffer->_blocksList == null) {
        return;
      }
      for (Int32 i = 0; i < buffer->_blocksListCapacity; ++i) {
        if (buffer->_blocksList[i].PackedHandles != null) {
          allocator.Free(buffer->_blocksList[i].PackedHandles);
        }
      }
      allocator.Free(buffer->_blocksList);
      buffer->_blocksList = null;
      buffer->_blocksListCount = 0;
      buffer->_blocksListCapacity = 0;
    }

    /// <summary>
    /// Makes to hold the same components as from. The sparse table belongs to the frame and is
    /// copied by it; to keeps its own.
    /// </summary>
    internal static void Copy(Native.Allocator allocator, ComponentDataBuffer* to, ComponentDataBuffer* from) {
      Assert.Check(to->_blockByteSize == from->_blockByteSize);
      while (to->_blocksListCount < from->_blocksListCount) {
        to->UseNextBlock(allocator);
      }
      for (Int32 i = 0; i < from->_blocksListCount; ++i) {
        Native.Utils.Copy(to->_blocksList[i].PackedHandles, from->_blocksList[i].PackedHandles, from->_blockByteSize);
      }
      to->_blocksListCount = from->_blocksListCount;
      to->_flags           = from->_flags;
      to->_singletonSparse = from->_singletonSparse;
      to->_count           = from->_count;
      to->_pendingRemoval  = from->_pendingRemoval;
      to->_version         = from->_version;
    }
  }
}
