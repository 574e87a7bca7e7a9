namespace Quantum
{
  using System;
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;
  using Quantum.Core;
  using static PhysicsCommon;

  /// <summary>
  /// SIZE 16 must cover the flags, heap pointer, count and capacity fields at offsets 0 to 15.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  unsafe struct PhysicsCallbacks3D : IComponent
  {
    public const int SIZE = 16;
    private const int DEFAULT_LIST_CAPACITY = 4;

    [FieldOffset(0)]
    public CallbackFlags Flags;

    [FieldOffset(4)]
    [FramePrinter.PtrBuffer(typeof(CollisionCallbackInfo), "_listCount")]
    private Ptr _listBufferPtr;

    [FieldOffset(8)]
    private Int32 _listCount;

    [FieldOffset(12)]
    private Int32 _listCapacity;

    /// <summary>
    /// Returns the buffer with room for at least one more entry, allocating 4 entries first and
    /// doubling when full.
    /// </summary>
    private CollisionCallbackInfo* EnsureListCapacity(FrameBase f)
    {
      // Ensure list capacity
      if (_listCount == _listCapacity)
      {
        // A zero offset means no buffer has been allocated yet.
        if (_listBufferPtr.Offset != 0)
        {
          // Double the array
          Assert.Check(_listCount > 0);
          Assert.Check(_listCapacity > 0);

          var buffer = (CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
          buffer = f.TrackedHeap.ExpandArray(buffer, _listCapacity, _listCapacity * 2);

          // Capacity is doubled only after the heap array grew, keeping it equal to the real
          // buffer size.
          _listCapacity *= 2;
          _listBufferPtr = f.TrackedHeap.Void(buffer);
        }
        else
        {
          // Allocate first buffer
          Assert.Check(_listCount == 0);
          Assert.Check(_listCapacity == 0);

          _listCapacity = DEFAULT_LIST_CAPACITY;
          _listBufferPtr = f.TrackedHeap.AllocateAndClearPtr(sizeof(CollisionCallbackInfo) * DEFAULT_LIST_CAPACITY);
        }
      }

      return (CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
    }

    /// <summary>
    /// Checks if there is a callback info for entity <paramref name="entity"/>.
    /// </summary>
    /// <param name="f">Game frame.</param>
    /// <param name="entity">Entity to check for collision callback info.</param>
    /// <param name="index">A index[-1; ListCount) indicating where in array collision callback info was found; -1 if Entity doesn't collide.</param>
    /// <returns>True if callback info for Entity exists, false otherwise.</returns>
    public bool IsCollidingWith(FrameBase f, EntityRef entity, out int index)
    {
      if (_listCount > 0)
      {
        Assert.Check(_listBufferPtr.Offset != 0);
        var callbackArray = (CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
        for (int i = 0; i < _listCount; i++, callbackArray++)
        {
          // Entries are compared by raw entity value; a dynamic entry must never be flagged
          // static.
          if (callbackArray->Entity.Raw == entity.Raw)
          {
            Assert.Check(!callbackArray->IsStatic);
            index = i;
            return true;
          }
        }
      }
      index = -1;
      return false;
    }

    public bool IsCollidingWith(FrameBase f, AssetGuid mapGuid, int staticColliderId, out int index)
    {
      if (_listCount > 0)
      {
        Assert.Check(_listBufferPtr.Offset != 0);
        var callbackArray = (CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
        for (int i = 0; i < _listCount; i++, callbackArray++)
        {
          // Static entries are matched by both the collider index and the map GUID, because
          // indices repeat across maps.
          if (callbackArray->IsStatic && callbackArray->StaticColliderIndex == staticColliderId && callbackArray->MapGuid.Value == mapGuid.Value)
          {
            index = i;
            return true;
          }
        }
      }
      index = -1;
      return false;
    }

    /// <summary>
    /// Records an active contact with a dynamic entity.
    /// </summary>
    internal void AddCollision(FrameBase f, EntityRef entity)
    {
      var info = EnsureListCapacity(f) + _listCount++;
      *info = default;
      info->Entity = entity;
      info->IsActive = true;
    }

    /// <summary>
    /// Records an active contact with static collider <paramref name="staticColliderId"/> of the map.
    /// </summary>
    internal void AddCollision(FrameBase f, AssetGuid mapGuid, int staticColliderId, bool isTrigger)
    {
      var info = EnsureListCapacity(f) + _listCount++;
      *info = default;
      info->MapGuid = mapGuid;
      info->StaticColliderIndex = staticColliderId;
      info->IsStaticTrigger = isTrigger;
      info->IsStatic = true;
      info->IsActive = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetEntryIsActive(FrameBase f, int entryIdx, bool isActive)
    {
      // Valid indices are [0, ListCount), not capacity, so unused slots stay untouched.
      if (entryIdx < 0 || entryIdx >= _listCount)
      {
        throw new IndexOutOfRangeException($"Index {entryIdx} is out of valid range: [0, {_listCount}).");
      }

      var callbackArray = (CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
      callbackArray[entryIdx].IsActive = isActive;
    }

    public Int32 ListCount
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _listCount;

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal set
      {
        // The count may only be set within the allocated capacity.
        Assert.Check(value >= 0 && value <= _listCapacity);
        _listCount = value;
      }
    }

    public Ptr ListBufferPtr => _listBufferPtr;

    public static void Serialize(void* ptr, FrameSerializer serializer)
    {
      var p = (PhysicsCallbacks3D*)ptr;
      serializer.Stream.Serialize((Int32*)&p->Flags);
      serializer.Stream.Serialize(&p->_listCount);
      serializer.Stream.Serialize(&p->_listCapacity);
      // The whole buffer, as raw bytes of its entries.
      if (serializer.PointerSerialize(&p->_listBufferPtr, out var key))
      {
        var size = sizeof(CollisionCallbackInfo) * p->_listCapacity;
        serializer.Stream.SerializeBuffer((Byte*)serializer.PointerResolve(key, size), size);
      }
    }

    /// <summary>
    /// The list starts empty: a value copied from another entity must not keep that entity's
    /// buffer, which is freed when that entity's component is removed.
    /// </summary>
    internal static void OnAdded(FrameBase f, EntityRef entity, void* component)
    {
      var callbacks = (PhysicsCallbacks3D*)component;
      callbacks->_listBufferPtr = default;
      callbacks->_listCount = 0;
      callbacks->_listCapacity = 0;
    }

    internal static void OnRemoved(FrameBase f, EntityRef entity, void* component)
    {
      var callbacks = (PhysicsCallbacks3D*)component;
      if (callbacks->_listBufferPtr.Offset != 0)
      {
        f.TrackedHeap.Free(callbacks->_listBufferPtr);
        callbacks->_listBufferPtr = default;
      }
      callbacks->_listCount = 0;
      callbacks->_listCapacity = 0;
    }
  }
}
