using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum {
  /// <summary>
  /// The struct which represents a simple a Shape3D.
  /// Always use this struct to create shapes conservatively to reuse it as many times as needed in more complex and composite shapes, or configurations.
  /// Shape3D can easily compose other shapes, which will create a CompoundShape3D at this case.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Shape3D {
    /// <summary>
    /// Size in bytes of the explicit layout: 8 bytes of header, the overlapped transform or
    /// compound region from 8, and the per-type data from 64. Field offsets below must stay within
    /// it.
    /// </summary>
    public const int SIZE = 96;
    [FieldOffset(0)] internal Shape3DType _type;
    [FieldOffset(1)] byte _padding1;

    /// <summary>
    /// This value can be used to store a custom enum or any other user value.
    /// After raising a TriggerInfo3D or CollisionInfo3D callback, it is possible to compare which Shape3D was used checking this property value.
    /// </summary>
    [FieldOffset(2)] public ushort UserTag;

    /// <summary>
    /// Pads the header so the overlapped region at offset 8 is 8-byte aligned for the FP fields it
    /// holds.
    /// </summary>
    [FieldOffset(4)] int _padding2;
    /// <summary>
    /// This transform is always applied to this struct.
    /// </summary>
    [FieldOffset(8), FieldOverlap(8)]
    public Transform3D LocalTransform;
    /// <summary>
    /// Centroid overlaps the start of LocalTransform, so for non-compound shapes it reads the local
    /// position. Writing either one changes the other.
    /// </summary>
    [FieldOffset(8), FieldOverlap(8)]
    public FPVector3 Centroid;
    /// <summary>
    /// Compound overlaps LocalTransform, so a compound shape has no local transform of its own. Its
    /// _centroid is also what Centroid reads.
    /// </summary>
    [FieldOffset(8), FieldOverlap(8), FramePrinter.PrintIf(nameof(_type), (int)Shape3DType.Compound, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public CompoundShape3D Compound;
    private const int SHAPE_START = 64;
    /// <summary>
    /// BroadRadius overlaps the first 8 bytes of every per-type struct: BoxShape._broadRadius and
    /// SphereShape.Radius. For a compound it is CompoundShape3D._broadRadius at 8 + 56 = 64.
    /// </summary>
    [FieldOffset(64), FieldOverlap(8)]
    public FP BroadRadius;
    [FieldOffset(64), FieldOverlap(8), FramePrinter.PrintIf(nameof(_type), (int)Shape3DType.Mesh, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public MeshShape Mesh;
    [FieldOffset(64), FieldOverlap(8), FramePrinter.PrintIf(nameof(_type), (int)Shape3DType.Sphere, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public SphereShape Sphere;
    [FieldOffset(64), FieldOverlap(8), FramePrinter.PrintIf(nameof(_type), (int)Shape3DType.Box, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public BoxShape Box;
    [FieldOffset(64), FieldOverlap(8), FramePrinter.PrintIf(nameof(_type), (int)Shape3DType.Terrain, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public TerrainShape Terrain;

    /// <summary>
    /// Get the <see cref="Shape3DType"/> this object holds.
    /// </summary>
    public Shape3DType Type => _type;

    /// <summary>
    /// A compound writes its own fields and then its shapes (nested compounds recurse); any other
    /// type writes LocalTransform and its 32 bytes of per-type data as four 8-byte words.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (Shape3D*)ptr;
      serializer.Stream.Serialize((Byte*)&p->_type);
      serializer.Stream.Serialize(&p->UserTag);
      if (p->_type == Shape3DType.Compound) {
        var c = &p->Compound;
        FPVector3.Serialize(&c->_centroid, serializer);
        FP.Serialize(&c->_broadRadius, serializer);
        FP.Serialize(&c->_volume, serializer);
        serializer.Stream.Serialize(&c->_count);
        serializer.Stream.Serialize(&c->_capacity);
        serializer.Stream.Serialize(&c->_isPersistent);
        if (serializer.PointerSerialize(&c->_shapesBuffer, out var key)) {
          var shapes = (Shape3D*)serializer.PointerResolve(key, sizeof(Shape3D) * c->_capacity);
          for (Int32 i = 0; i < c->_count; ++i) {
            Serialize(shapes + i, serializer);
          }
        }
      } else {
        Transform3D.Serialize(&p->LocalTransform, serializer);
        serializer.Stream.SerializeBuffer((UInt64*)&p->BroadRadius, 4);
      }
    }

    /// <summary>
    /// Create a sphere shape with its radius and an offset position.
    /// </summary>
    /// <param name="radius">The radius of the sphere.</param>
    /// <param name="posOffset">The shape position offset.</param>
    /// <returns>A transient structure which holds the information of the sphere.</returns>
    public static Shape3D CreateSphere(FP radius, FPVector3? posOffset = null) {
      // Rotation is set to Identity because a sphere's rotation has no effect. A default
      // quaternion would be all zero, not identity.
      return new Shape3D {
        _type = Shape3DType.Sphere,
        Sphere = new SphereShape() { Radius = radius },
        LocalTransform = new Transform3D { Position = posOffset ?? FPVector3.Zero, Rotation = FPQuaternion.Identity }
      };
    }

    /// <summary>
    /// Create a box shape with its extents, a local offset position and an optional offset rotation.<br></br>
    /// </summary>
    /// <param name="extents">The half extents of the box in each respective axis.</param>
    /// <param name="posOffset">The shape position offset.</param>
    /// <param name="rotOffset">The shape rotation offset.</param>
    /// <returns>A transient structure which holds the information of the box.</returns>
    public static Shape3D CreateBox(FPVector3 extents, FPVector3? posOffset = null, FPQuaternion? rotOffset = null) {
      // The broad radius is the distance from the center to a corner. For extents (1,2,2) it is 3.
      return new Shape3D {
        _type = (Shape3DType.Box),
        Box = new BoxShape { _extents = extents, _broadRadius = extents.Magnitude },
        LocalTransform = new Transform3D { Position = posOffset ?? FPVector3.Zero, Rotation = rotOffset ?? FPQuaternion.Identity }
      };
    }

    /// <summary>
    /// Create a mesh collider shape with an optional position and rotation offset.<br></br>
    /// </summary>
    /// <param name="meshIndex">The mesh index of the static collider mesh to use.</param>
    /// <param name="posOffset">The shape position offset.</param>
    /// <param name="rotOffset">The shape rotation offset.</param>
    /// <returns>A transient structure which holds the information of the mesh.</returns>
    internal static Shape3D CreateMesh(int meshIndex, FPVector3? posOffset = null, FPQuaternion? rotOffset = null) {
      return new Shape3D {
        _type = Shape3DType.Mesh,
        Mesh = new MeshShape { MeshIndex = meshIndex },
        LocalTransform = new Transform3D { Position = posOffset ?? FPVector3.Zero, Rotation = rotOffset ?? FPQuaternion.Identity }
      };
    }

    /// <summary>
    /// Create a persistent compound shape heap object.<br/>
    /// Use this method if the compound shape is too big or if it is desired to share the shapes between multiple entities.<br/>
    /// All child shapes might be added to it through the <see cref="CompoundShape3D.AddShape(FrameBase, ref Shape3D, bool)"/> method.
    /// </summary>
    /// <returns>A shape holding an empty persistent compound.</returns>
    public static Shape3D CreatePersistentCompound() {
      // Only the persistent flag is set, so count, capacity and the buffer start at zero. The
      // first AddShape allocates the buffer.
      return new Shape3D {
        _type = Shape3DType.Compound,
        Compound = new CompoundShape3D { _isPersistent = 1 }
      };
    }

    /// <summary>
    /// Volume in fixed point, with raw value = real value * 65536. Mesh and terrain fall through to
    /// the error and return zero.
    /// </summary>
    FP GetVolume() {
      switch (_type) {
        case Shape3DType.Sphere:
          // The raw r^3 is multiplied by pi*4 before dividing by 3 to keep precision. Large radii
          // can overflow the long.
          return new FP { RawValue = ((((Sphere.Radius.RawValue * Sphere.Radius.RawValue) >> 16) * Sphere.Radius.RawValue) >> 16) * FP.Pi.RawValue * 4 / FP._3.RawValue }; // 4/3 * pi * r^3
        case Shape3DType.Box:
          // The shift by 13 instead of 16 multiplies by 8, since full edges are twice the half
          // extents. Extents (1,1,1) give volume 8.
          return new FP { RawValue = ((Box._extents.X.RawValue * Box._extents.Y.RawValue) >> 16) * Box._extents.Z.RawValue >> 13, }; // 8 * x*y*z
        case Shape3DType.Compound:
          return Compound._volume;
      }

      Log.Error($"Shape type {_type} doesn't have a volume.");
      return default;
    }

    /// <summary>
    /// Returns per-axis moment of inertia per unit mass about com, using the parallel axis term
    /// plus the shape's own term.
    /// </summary>
    internal FPVector3 CalculateInertiaTensorFactor(FrameBase f, FPVector3 com) {
      FPVector3 tIFactor = default;
      // Offset of the shape's centroid from com, squared per axis for the parallel axis theorem.
      var centroidOffset = com - Centroid;
      centroidOffset.X.RawValue = (centroidOffset.X.RawValue * centroidOffset.X.RawValue) >> 16; //x²
      centroidOffset.Y.RawValue = (centroidOffset.Y.RawValue * centroidOffset.Y.RawValue) >> 16; //y²
      centroidOffset.Z.RawValue = (centroidOffset.Z.RawValue * centroidOffset.Z.RawValue) >> 16; //z²

      tIFactor.X.RawValue = centroidOffset.Y.RawValue + centroidOffset.Z.RawValue;
      tIFactor.Y.RawValue = centroidOffset.X.RawValue + centroidOffset.Z.RawValue;
      tIFactor.Z.RawValue = centroidOffset.X.RawValue + centroidOffset.Y.RawValue;

      // Each case can be find at https://en.wikipedia.org/wiki/List_of_moments_of_inertia
      switch (_type) {
        case Shape3DType.Sphere:
          // 2r^2/5 for a solid sphere: r^2 * 2 / 5 in raw fixed point.
          FP sphereRadiusFactor = new FP { RawValue = ((Sphere.Radius.RawValue * Sphere.Radius.RawValue) << 1) / FP._5.RawValue };
          tIFactor.X.RawValue += sphereRadiusFactor.RawValue;
          tIFactor.Y.RawValue += sphereRadiusFactor.RawValue;
          tIFactor.Z.RawValue += sphereRadiusFactor.RawValue;
          return tIFactor;

        case Shape3DType.Box:
          FP boxEx = new FP { RawValue = (Box.Extents.X.RawValue * Box.Extents.X.RawValue) >> 16 };
          FP boxEy = new FP { RawValue = (Box.Extents.Y.RawValue * Box.Extents.Y.RawValue) >> 16 };
          FP boxEz = new FP { RawValue = (Box.Extents.Z.RawValue * Box.Extents.Z.RawValue) >> 16 };
          // 21845 is about 1/3 in raw fixed point (65536/3). With half extents e, the box term is
          // (ey^2 + ez^2)/3.
          tIFactor.X.RawValue += ((boxEy.RawValue + boxEz.RawValue) * 21845L) >> 16; // 1/3 * (y² + z²)
          tIFactor.Y.RawValue += ((boxEx.RawValue + boxEz.RawValue) * 21845L) >> 16; // 1/3 * (x² + z²)
          tIFactor.Z.RawValue += ((boxEx.RawValue + boxEy.RawValue) * 21845L) >> 16; // 1/3 * (x² + y²)
          return tIFactor;

        case Shape3DType.Compound: {
          if (Compound.GetShapes(f, out var shapes, out var count)) {
            // GetShapes returns true only when the count is above zero, so this check holds
            // whenever the branch is taken.
            Assert.Check(count > 0, count);

            // For compound shapes, if it has only one shape, we specialize. This will avoid accumulative rounding errors from fixed point to integral arithmetic.
            if (count == 1) {
              return shapes->CalculateInertiaTensorFactor(f, com);
            }

            // Each child's factor is weighted by its volume. The sum is divided by the total
            // compound volume below.
            FPVector3 weightInertiaFactor = default;
            for (var i = 0; i < count; ++i, shapes++) {
              FP volume = shapes->GetVolume();
              FPVector3 shapeIT = shapes->CalculateInertiaTensorFactor(f, com);
              weightInertiaFactor.X.RawValue += (volume.RawValue * shapeIT.X.RawValue) >> 16;
              weightInertiaFactor.Y.RawValue += (volume.RawValue * shapeIT.Y.RawValue) >> 16;
              weightInertiaFactor.Z.RawValue += (volume.RawValue * shapeIT.Z.RawValue) >> 16;
            }

            // Compute how many integers the _volume can fit
            long reciprocalVolume = ((1L << 32) / Compound._volume.RawValue);

            tIFactor.X.RawValue = (weightInertiaFactor.X.RawValue * reciprocalVolume) >> 16;
            tIFactor.Y.RawValue = (weightInertiaFactor.Y.RawValue * reciprocalVolume) >> 16;
            tIFactor.Z.RawValue = (weightInertiaFactor.Z.RawValue * reciprocalVolume) >> 16;

            return tIFactor;
          }
          // An empty compound has no inertia contribution.
          return default;
        }
      }

      Log.Error($"Can't compute the inertia factor of shape type {_type}.");
      return default;
    }

    /// <summary>
    /// Calculates a hash over all public Shape3D members.
    /// </summary>
    public override Int32 GetHashCode() {
      var hashCode = 17;
      hashCode = hashCode * 31 + _type.GetHashCode();
      hashCode = hashCode * 31 + UserTag.GetHashCode();
      // For compounds, the overlapped region holds compound data, so the transform and box fields
      // are skipped.
      if (_type == (Shape3DType.Compound)) {
        hashCode = hashCode * 31 + Compound.GetHashCode();
      } else {
        hashCode = hashCode * 31 + LocalTransform.GetHashCode();
        // These read the per-type region through Box whatever the real type is, so sphere radius
        // and mesh or terrain bytes are hashed too.
        hashCode = hashCode * 31 + Box._broadRadius.GetHashCode();
        hashCode = hashCode * 31 + Box._extents.GetHashCode();
      }
      return hashCode;
    }

    /// <summary>
    /// This struct is used to represent a compound shape, or, a shape which is composed by multiple overlapping shapes.<br/>
    /// To create a compound shape, use <see cref="Shape3D.CreatePersistentCompound"/>.<br/>
    /// A compound shape must be structured as a tree, since it might have other compounds as children.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CompoundShape3D {
      /// <summary>
      /// Size in bytes, matching the overlapped region in Shape3D from offset 8 up to 96.
      /// </summary>
      public const int SIZE = 88;

      /// <summary>
      /// The default capacity used when a new shape is added to it.
      /// </summary>
      const int DEFAULT_CAPACITY = 4;

      /// <summary>
      /// Offsets 24 to 55 are unused by named fields, which keeps _broadRadius at Shape3D offset
      /// 64, where BroadRadius reads it.
      /// </summary>
      [FieldOffset(0)] internal FPVector3 _centroid;

      [FieldOffset(56)] internal FP _broadRadius;
      [FieldOffset(64)] internal FP _volume;

      [FieldOffset(72)]
      [FramePrinter.Ptr(typeof(Shape3D))] internal Ptr _shapesBuffer;
      [FieldOffset(76)] internal ushort _count;
      [FieldOffset(78)] internal ushort _capacity;
      [FieldOffset(80)] internal byte _isPersistent;
      [FieldOffset(84)] Int32 _padding;


      /// <summary>
      /// Add a shape to a compound shape collider. Mesh and terrain shapes are not allowed.<br/>
      /// If <paramref name="updateCompoundMeta"/> is true, the following fields will be recalculated:<br/>
      /// <see cref="_centroid"/>, <see cref="_broadRadius"/>, <see cref="_volume"/>.
      /// </summary>
      /// <param name="f">A valid Frame instance.</param>
      /// <param name="shape">Any Shape3D instance to be added to the compound list.</param>
      /// <param name="updateCompoundMeta">A boolean value to indicate if the compound meta should be updated.</param>
      public void AddShape(FrameBase f, ref Shape3D shape, bool updateCompoundMeta = true) {
        // Mesh and terrain have no volume or inertia in GetVolume or CalculateInertiaTensorFactor.
        Assert.Check(shape._type != Shape3DType.Mesh, "Mesh shapes cannot be added to compound shapes");
        Assert.Check(shape._type != Shape3DType.Terrain, "Terrain shapes cannot be added to compound shapes");

        // An empty child compound has no buffer yet, so there is nothing to compare against.
        if (shape._type == Shape3DType.Compound && shape.Compound._count > 0) {
          /// When adding a parent compound shape, we assert that there isn't another reference to the same shape.
          /// Raise an error otherwise manually destroying the shape is mandatory.
          AssertExistingReference(f, shape.Compound._shapesBuffer);
        }

        // Growing the buffer must come before the write, because _count may equal _capacity.
        Shape3D* shapesBuffer = EnsureCapacity(f);
        // The child is copied by value. A child compound's buffer pointer is shared, not
        // duplicated.
        shapesBuffer[_count++] = shape;

        // When meta updates are skipped, _volume, _centroid and _broadRadius go stale until a
        // later add updates them.
        if (!updateCompoundMeta) {
          return;
        }
        // -- update compound meta fields

        // Scaling the current center of mass using the volume is an approximation, since that
        // the centroid is weighted using the inertia tensor factor of each shape (see: CalculateInertiaTensorFactor()),
        // instead of the volume, but we don't have any way to weight the the order-2 moment of the compound shape yet.
        // Is approximation works well enough in most cases.
        var shapesCentroidWithProduct = new FPVector3 {
          X = new FP { RawValue = (_centroid.X.RawValue * _volume.RawValue) >> 16 },
          Y = new FP { RawValue = (_centroid.Y.RawValue * _volume.RawValue) >> 16 },
          Z = new FP { RawValue = (_centroid.Z.RawValue * _volume.RawValue) >> 16 },
        };
        // Add volume contribution of shape
        var shapeVolume = shape.GetVolume();
        // For a non-compound child this is its local position. For a compound child it is that
        // compound's own centroid.
        var shapeCentroid = shape.Centroid;

        _volume.RawValue += shapeVolume.RawValue;
        if (_volume.RawValue == 0) {
          // If the total _volume ended up being zero (one or more children have zero volume),
          // centroid should also be zero (not defined).
          _centroid = FPVector3.Zero;
        } else {
          // New centroid = (old centroid * old volume + child centroid * child volume) / total.
          // The << 16 restores fixed point before the raw divide.
          _centroid.X.RawValue = (shapesCentroidWithProduct.X.RawValue + ((shapeCentroid.X.RawValue * shapeVolume.RawValue) >> 16) << 16) / _volume.RawValue;
          _centroid.Y.RawValue = (shapesCentroidWithProduct.Y.RawValue + ((shapeCentroid.Y.RawValue * shapeVolume.RawValue) >> 16) << 16) / _volume.RawValue;
          _centroid.Z.RawValue = (shapesCentroidWithProduct.Z.RawValue + ((shapeCentroid.Z.RawValue * shapeVolume.RawValue) >> 16) << 16) / _volume.RawValue;
        }

        // Do not do the laborious job of finding the adequate position/radius and just overwrite what it has
        var shapeNeedRadius = shape.BroadRadius.RawValue;
        // For compound children the offset is not added, since their broad radius overlaps their
        // centroid rather than a position.
        if ((shape._type != Shape3DType.Compound) && ((shape.LocalTransform.Position.X.RawValue != 0) || (shape.LocalTransform.Position.Y.RawValue != 0) || shape.LocalTransform.Position.Z.RawValue != 0)) {
          shapeNeedRadius += shape.LocalTransform.Position.Magnitude.RawValue;
        }

        // The broad radius only grows as children are added. It is never reduced here.
        if (shapeNeedRadius > _broadRadius.RawValue) {
          _broadRadius.RawValue = shapeNeedRadius;
        }
      }

      /// <summary>
      /// Get a pointer to the shape buffer and its length<br/>
      /// </summary>
      /// <param name="f">A valid Frame instance.</param>
      /// <param name="shapesBuffer">The address to the beginning of the list.</param>
      /// <param name="count"><c>The number of shapes in the list.</c></param>
      /// <returns><c>true</c> if the buffer is not empty, otherwise <c>false</c>.</returns>
      public bool GetShapes(FrameBase f, out Shape3D* shapesBuffer, out Int32 count) {
        count = _count;
        if (_count > 0) {
          // The Ptr is resolved against the frame's tracked heap, so the pointer is valid only for
          // that frame.
          shapesBuffer = (Shape3D*)f.TrackedHeap.Void(_shapesBuffer);
          return true;
        }

        shapesBuffer = null;

        return false;
      }

      /// <summary>
      /// Adds every child of the compound <paramref name="shape"/> to this compound, recomputing the
      /// compound meta fields as each one is added.
      /// </summary>
      public void CopyFrom(FrameBase f, ref Shape3D shape) {
        Assert.Check(shape._type == Shape3DType.Compound);
        if (shape.Compound.GetShapes(f, out var shapes, out Int32 count)) {
          for (var i = 0; i < count; ++i) {
            AddShape(f, ref shapes[i]);
          }
        }
      }

      /// <summary>
      /// Frees the persistent shapes of this compound.<br/>
      /// </summary>
      /// <param name="f">A valid Frame instance.</param>
      /// <param name="freeNestedPersistent">Specifies if any nested persistent compound broth by recursion should be freed.</param>
      /// <remarks>This operation will free only compound shapes which are uniquely referenced,<br/>
      /// in other words, persistent compound which has more than one reference will be ignored</remarks>
      public void FreePersistent(FrameBase f, bool freeNestedPersistent = true) {

        // free only if an allocation has been made
        if (_shapesBuffer.Offset != 0) {
          // Nested compounds are released first, while this buffer still exists to reach them.
          if (freeNestedPersistent) {
            GetShapes(f, out var shapes, out Int32 count);
            for (var i = 0; i < count; ++i) {
              var shape = shapes + i;
              if (shape->_type == Shape3DType.Compound) {
                shape->Compound.FreePersistent(f);
              }
            }
          }

          // Non-persistent compounds keep their buffer and fields.
          if (_isPersistent == 1) {
            f.TrackedHeap.Free(_shapesBuffer);
            _shapesBuffer = default;
            _count = 0;
            _capacity = 0;
            _broadRadius = default;
            _centroid = default;
            _volume = default;
          }
        }
      }

      /// <summary>
      /// This method guarantees that <see cref="_shapesBuffer"/> will have at least <paramref name="capacity"/> elements allocated.
      /// </summary>
      /// <param name="f">A valid Frame instance.</param>
      /// <param name="capacity">Specifies how big should be the allocated list.</param>
      /// <returns>A valid pointer to the beginning of the list buffer.</returns>
      Shape3D* EnsureCapacity(FrameBase f, int? capacity = null) {
        // no valid element
        var capacityValue = capacity ?? (_count + 1);

        // check if list contains valid elements

        if (_capacity < capacityValue) {
          // if does contain valid elements, should resize
          if (_shapesBuffer.Offset != 0) {
            // there should be more elements in _list than capacity in this case
            // it means that a user had added a new element to the list
            Assert.Check(_count > 0);
            // The buffer is non-null here only after an earlier allocation, which left count and
            // capacity above zero.
            Assert.Check(_capacity > 0);

            var oldData = (Shape3D*)f.TrackedHeap.Void(_shapesBuffer);
            // Doubles the capacity, e.g. 4 grows to 8, unless more is requested.
            var newCapacity = Math.Max(_capacity * 2, capacityValue);

            // free old chunk of data
            f.FrameMetaData->TrackAllocationInternal(f, _shapesBuffer);

            // provide a bigger chunk of data
            var newData = (Shape3D*)f.TrackedHeap.AllocateAndClear(sizeof(Shape3D) * newCapacity);
            // Copies the whole old capacity. Slots past _count are zeros from AllocateAndClear.
            Photon.Deterministic.Native.Utils.Copy(newData, oldData, sizeof(Shape3D) * _capacity);

            // From here the old chunk is no longer referenced. Only the new one is stored back.
            oldData = newData;
            _capacity = (UInt16)newCapacity;

            _shapesBuffer = f.TrackedHeap.Void(oldData);
          } else {
            // if no data was allocated before, there is no need to copy it
            // just provide a new chunk of data
            Assert.Check(_count == 0);
            Assert.Check(_capacity == 0);

            // At least 4 slots on the first allocation, to avoid growing on each early add.
            var newCapacity = Math.Max(DEFAULT_CAPACITY, capacityValue);
            // Shape3D.SIZE must equal sizeof(Shape3D) for this allocation to match the resize
            // path.
            _shapesBuffer = f.TrackedHeap.AllocateAndClearPtr(Shape3D.SIZE * newCapacity);
            _capacity = (UInt16)newCapacity;
          }
        }

        // When capacity was already enough, nothing was allocated, and this still returns the
        // current buffer.
        Assert.Check(_capacity >= capacityValue);

        return (Shape3D*)f.TrackedHeap.Void(_shapesBuffer);
      }

      /// <summary>
      /// Assert on existing reference and Error on existing reference in the compound hierarchy.
      /// </summary>
      /// <param name="f">A valid Frame instance.</param>
      /// <param name="ptr">An arbitrary pointer instance to be compared with.</param>
      [System.Diagnostics.Conditional("DEBUG")]
      void AssertExistingReference(FrameBase f, Ptr ptr) {
        // Runs only in DEBUG builds, since calls are removed otherwise.
        if (_count == 0) {
          return;
        }

        // Matches on the heap offset only, so it detects the same buffer anywhere in this
        // hierarchy.
        if (_shapesBuffer.Offset == ptr.Offset) {
          Log.Error($"Another reference to the same shapes buffer was found in the compound shape hierarchy.");
          return;
        }

        var shapesBuffer = (Shape3D*)f.TrackedHeap.Void(_shapesBuffer);
        for (int i = 0; i < _count; ++i) {
          var child = shapesBuffer + i;
          if (child->_type == Shape3DType.Compound) {
            child->Compound.AssertExistingReference(f, ptr);
          }
        }
      }

      /// <summary>
      /// Calculates a hash over all CompoundShape3D members.
      /// </summary>
      public override Int32 GetHashCode() {
        var hashCode = 17;
        hashCode = hashCode * 31 + _isPersistent.GetHashCode();
        hashCode = hashCode * 31 + _centroid.GetHashCode();
        hashCode = hashCode * 31 + _volume.GetHashCode();
        hashCode = hashCode * 31 + _broadRadius.GetHashCode();
        hashCode = hashCode * 31 + _count.GetHashCode();
        hashCode = hashCode * 31 + _capacity.GetHashCode();
        // The pointer is hashed, not the children, so equal children in different buffers hash
        // differently.
        hashCode = hashCode * 31 + _shapesBuffer.GetHashCode();
        return hashCode;
      }
    }

    /// <summary>
    /// Represents a box shape which can be created from <see cref="CreateBox(FPVector3, FPVector3?, FPQuaternion?)"/>.<br/>
    /// The rotation from a shape can't be represented using this structure.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct BoxShape {
      /// <summary>
      /// 8 bytes of broad radius plus 24 bytes of extents, at Shape3D offset 64.
      /// </summary>
      public const int SIZE = 32;
      [FieldOffset(0 * sizeof(Int64))] internal FP _broadRadius;
      [FieldOffset(1 * sizeof(Int64))] internal FPVector3 _extents;
      public FPVector3 Extents => _extents;
    }

    /// <summary>
    /// Represent a mesh shape which can be created using <see cref="CreateMesh(int, FPVector3?, FPQuaternion?)"/>.<br/>
    /// Only a reference index is stored in this structure.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct MeshShape {
      /// <summary>
      /// MeshIndex sits at offset 12, after the 8 bytes that overlap BroadRadius, so writing it
      /// does not change that field.
      /// </summary>
      public const int SIZE = 16;
      [FieldOffset(3 * sizeof(Int32))] public Int32 MeshIndex;
    }

    /// <summary>
    /// Represent a sphere shape which can be created using <see cref="CreateSphere(Photon.Deterministic.FP, Photon.Deterministic.FPVector3?)"/>
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SphereShape {
      /// <summary>
      /// Radius is at offset 0, so BroadRadius of a sphere reads its radius.
      /// </summary>
      public const int SIZE = sizeof(Int64);
      [FieldOffset(0 * sizeof(Int64))] public FP Radius;
    }

    /// <summary>
    /// Represent a terrain shape which can be created with a <see cref="AssetRefTerrainCollider"/>.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct TerrainShape {
      /// <summary>
      /// The collider reference is at offset 8, clear of the BroadRadius slot.
      /// </summary>
      public const int SIZE = 16;
      [FieldOffset(1 * sizeof(Int64))] public AssetRefTerrainCollider TerrainCollider;
    }
  }
}
