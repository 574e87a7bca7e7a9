/*
 * Keeps a growable list of Joint values for an entity in a buffer on the frame's tracked heap,
 * referenced by offset so it serializes with the frame. AddJoint goes through EnsureCapacity,
 * which allocates four slots on first use and doubles the buffer whenever it is full, and then
 * appends. GetJoints returns the buffer and the count, and throws if nothing has been allocated.
 * OnRemoved frees the buffer and zeroes the count and capacity, so a later AddJoint starts fresh.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Core;
  using Physics2D;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsJoints2D : IComponent {
    /// <summary>
    /// Four bytes for the buffer reference plus two 2-byte counters, 8 bytes in total, matching the
    /// offsets below.
    /// </summary>
    public const int SIZE = sizeof(int) + sizeof(ushort) * 2;
    const int DEFAULT_CAPACITY = 4;

    [FieldOffset(0)]
    [FramePrinter.PtrBuffer(typeof(Joint), nameof(_count))]
    private Ptr _jointsBuffer;
    [FieldOffset(4)]
    private ushort _count;
    [FieldOffset(6)]
    private ushort _capacity;

    public ushort Count {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _count;
    }

    public unsafe void AddJoint(FrameBase f, ref Joint joint) {
      var jointsPtr = EnsureCapacity(f);
      jointsPtr[_count++] = joint;
    }

    /// <summary>
    /// The pointer is valid only until an AddJoint that grows the buffer, because growth moves the
    /// joints to a new allocation.
    /// </summary>
    public unsafe Joint* GetJoints(FrameBase f, out int count) {
      if (_jointsBuffer.Offset == 0) {
        throw new NullReferenceException("The joints buffer is not allocated.");
      }
      count = _count;
      return (Joint*)f.TrackedHeap.Void(_jointsBuffer);
    }

    unsafe Joint* EnsureCapacity(FrameBase f) {
      // Growth example: a full buffer of 4 is replaced by a new cleared buffer of 8, and the first
      // 4 joints are copied into it.
      if (_count == _capacity) {
        if (_jointsBuffer.Offset != 0) {
          // resize
          Assert.Check(_count > 0);
          Assert.Check(_capacity > 0);
          var oldBuffer = (Joint*)f.TrackedHeap.Void(_jointsBuffer);
          // The old buffer is handed to the frame metadata's allocation tracking rather than freed
          // here.
          f.FrameMetaData->TrackAllocationInternal(f, _jointsBuffer);
          var newCapacity = _capacity * 2;
          var newBuffer = (Joint*)f.TrackedHeap.AllocateAndClear(sizeof(Joint) * newCapacity);
          Native.Utils.Copy(newBuffer, oldBuffer, sizeof(Joint) * _capacity);
          oldBuffer = newBuffer;
          _capacity = (ushort)newCapacity;
          _jointsBuffer = f.TrackedHeap.Void(oldBuffer);
        } else {
          // allocate
          Assert.Check(_count == 0);
          Assert.Check(_capacity == 0);
          _capacity = DEFAULT_CAPACITY;
          _jointsBuffer = f.TrackedHeap.AllocateAndClearPtr(sizeof(Joint) * DEFAULT_CAPACITY);
        }
      }
      Assert.Check(_count < _capacity);
      return (Joint*)f.TrackedHeap.Void(_jointsBuffer);
    }

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (PhysicsJoints2D*)ptr;
      serializer.Stream.Serialize(&p->_count);
      serializer.Stream.Serialize(&p->_capacity);
      // The whole buffer, as raw bytes of its joints.
      if (serializer.PointerSerialize(&p->_jointsBuffer, out var key)) {
        // The size follows capacity, not count, so the cleared unused slots are included. Capacity
        // is serialized before the buffer, so a reader knows the size.
        var size = sizeof(Joint) * p->_capacity;
        serializer.Stream.SerializeBuffer((Byte*)serializer.PointerResolve(key, size), size);
      }
    }

    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component) {
    }

    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component) {
      var ptr = (PhysicsJoints2D*)component;
      // An offset of 0 means no buffer is allocated, and resetting the Ptr to default keeps a
      // second removal from freeing it again.
      if (ptr->_jointsBuffer.Offset != 0) {
        f.TrackedHeap.Free(ptr->_jointsBuffer);
        ptr->_jointsBuffer = default;
      }
      ptr->_capacity = 0;
      ptr->_count = 0;
    }
  }
}
