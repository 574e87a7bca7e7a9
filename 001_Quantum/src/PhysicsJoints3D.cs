using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Physics3D;

namespace Quantum {
  /// <summary>
  /// Fixed 8-byte layout: a 4-byte heap pointer, then 16-bit count and capacity. SIZE must match
  /// the offsets below.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct PhysicsJoints3D : IComponent {
    public const Int32 SIZE = 8;

    private const Int32 DEFAULT_CAPACITY = 4; 

    [FramePrinter.PtrBuffer(typeof(Joint3D), "_count"), FieldOffset(0)]
    private Ptr _jointsBuffer;
    [FieldOffset(4)]
    private UInt16 _count;
    [FieldOffset(6)]
    private UInt16 _capacity;

    public UInt16 Count {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _count;
    }

    public void AddJoint(FrameBase f, ref Joint3D joint) {
      Joint3D* ptr = EnsureCapacity(f);
      // Count grows by one after the write, so count never exceeds the capacity that
      // EnsureCapacity guaranteed.
      ptr[_count++] = joint;
    }

    public Joint3D* GetJoints(FrameBase f, out Int32 count) {
      // Offset 0 means no joint was ever added, or the component was removed.
      if (_jointsBuffer.Offset == 0) {
        throw new NullReferenceException("The joints buffer is not allocated.");
      }
      count = _count;
      return (Joint3D*)f.TrackedHeap.Void(_jointsBuffer);
    }

    private Joint3D* EnsureCapacity(FrameBase f) {
      
      // Growth happens only when the buffer is full, so a buffer with free slots is reused as is.
      if (_count == _capacity) {

        if (_jointsBuffer.Offset != 0) {
          Assert.Check(_count > 0);
          Assert.Check(_capacity > 0);

          // 1. Hand the old buffer over to the frame's allocation tracking
          var oldJointsPtr = (Joint3D*)f.TrackedHeap.Void(_jointsBuffer);
          // The old buffer is handed to frame tracking instead of freed at once, so it can still
          // be read for the copy below.
          f.FrameMetaData->TrackAllocationInternal(f, _jointsBuffer);

          // 2. Double the capacity
          int newCapacity = _capacity * 2;
          // Capacity doubles from 4: 4, 8, 16 and so on. The UInt16 cast below wraps once the
          // doubled value passes 65535.
          var newJointsPtr = (Joint3D*)f.TrackedHeap.AllocateAndClear(sizeof(Joint3D) * newCapacity);

          // 3. Copy the old data to the new buffers
          Photon.Deterministic.Native.Utils.Copy(newJointsPtr, oldJointsPtr, sizeof(Joint3D) * _capacity);
          // From here on only the new buffer is referenced. The old pointer is not used again.
          oldJointsPtr = newJointsPtr;

          // 4. Set the new capacities
          _capacity = (UInt16)newCapacity;

          // 5. Update the frame buffer pointers
          _jointsBuffer = f.TrackedHeap.Void(oldJointsPtr);
        } else {
          Assert.Check(_count == 0);
          Assert.Check(_capacity == 0);

          // set initial capacity
          _capacity = DEFAULT_CAPACITY;
          // The first allocation is cleared, so slots past count read as zero.
          _jointsBuffer = f.TrackedHeap.AllocateAndClearPtr(sizeof(Joint3D) * DEFAULT_CAPACITY);
        }
      }

      Assert.Check(_count < _capacity);
      return (Joint3D*)f.TrackedHeap.Void(_jointsBuffer);
    }

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (PhysicsJoints3D*)ptr;
      serializer.Stream.Serialize(&p->_count);
      serializer.Stream.Serialize(&p->_capacity);
      // The whole buffer, as raw bytes of its joints.
      if (serializer.PointerSerialize(&p->_jointsBuffer, out var key)) {
        var size = sizeof(Joint3D) * p->_capacity;
        serializer.Stream.SerializeBuffer((Byte*)serializer.PointerResolve(key, size), size);
      }
    }

    // This method gets called by the ECS when the component is added
    internal static void OnAdded(FrameBase f, EntityRef entity, void* component) {
    }

    // This method gets called by the ECS when the component is removed
    internal static void OnRemoved(FrameBase f, EntityRef entity, void* component) {

      var joints = (PhysicsJoints3D*)component;

      // A buffer is freed only if it was allocated, so a component that never held joints is left
      // alone.
      if (joints->_jointsBuffer.Offset != 0) {
        f.TrackedHeap.Free(joints->_jointsBuffer);
        joints->_jointsBuffer = default;
      }

      // empty joint data
      joints->_capacity     = 0;
      // Count and capacity reset together, so a later AddJoint goes down the first-allocation
      // path.
      joints->_count        = 0;
    }
  }
}
