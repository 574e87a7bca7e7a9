/*
 * Describes a 2D collision shape as one 64-byte struct whose per-type views share memory, with the
 * type tag telling which view is meaningful. The Create methods fill one view plus LocalTransform,
 * and GetArea and CalculateInertiaFactor read the matching view, fetching polygon vertices from
 * the frame's assets. A compound keeps its children in a buffer on the frame's tracked heap:
 * AddShape grows that buffer and updates the compound's area, centroid and broad radius,
 * FreePersistent releases it, and Serialize walks it recursively. Math works on FP raw values,
 * whose low 16 bits are the fraction, so raw products are shifted right by 16.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Quantum.Physics2D;
  using Quantum.Physics3D;
  using Quantum.Prototypes;
  using Quantum.Task;
  
  using static Quantum.Shape2D.CompoundShape2D;
  
  [StructLayout(LayoutKind.Explicit)]
  public struct Shape2D {
    /// <summary>
    /// The largest view, Polygon, starts at offset 32 and is 32 bytes long, so the struct ends at
    /// 64 bytes; EnsureCapacity sizes a compound's first buffer with this constant.
    /// </summary>
    public const Int32 SIZE = 64;
    [FieldOffset(0)]
    internal Shape2DType _type;
    [FieldOffset(1)]
    private Byte _padding1;
    [FieldOffset(2)]
    public UInt16 UserTag;
    [FieldOffset(4)]
    private Int32 _padding2;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public Transform2D LocalTransform;
    /// <summary>
    /// Centroid reads the same bytes as the start of LocalTransform and of Compound, whose first
    /// field is _centroid, so for a compound it yields the centroid that AddShape maintains.
    /// </summary>
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public FPVector2 Centroid;
    /// <summary>
    /// Compound spans offsets 8 to 64, covering both LocalTransform and the per-type data block, so
    /// a compound has no local transform of its own.
    /// </summary>
    [FieldOffset(8)]
    [FieldOverlap(8)]
    [FramePrinter.PrintIf("_type", (Int32)Shape2DType.Compound, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public CompoundShape2D Compound;
    const Int32 SHAPE_DATA = 32;
    /// <summary>
    /// BroadRadius is the first 8 bytes of the data block: Radius for a circle, Extent for an edge,
    /// _broadRadius for box and polygon; for a compound these bytes fall inside Compound and hold
    /// its _area, which is why AddShape reads Compound._broadRadius instead.
    /// </summary>
    [FieldOffset(32)]
    [FieldOverlap(8)]
    public FP BroadRadius;
    [FieldOffset(32)]
    [FieldOverlap(8)]
    [FramePrinter.PrintIf("_type", (Int32)Shape2DType.Circle, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public CircleShape Circle;
    [FieldOffset(32)]
    [FieldOverlap(8)]
    [FramePrinter.PrintIf("_type", (Int32)Shape2DType.Box, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public BoxShape Box;
    [FieldOffset(32)]
    [FieldOverlap(8)]
    [FramePrinter.PrintIf("_type", (Int32)Shape2DType.Polygon, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public PolygonShape Polygon;
    [FieldOffset(32)]
    [FieldOverlap(8)]
    [FramePrinter.PrintIf("_type", (Int32)Shape2DType.Edge, FramePrinter.PrintIfAttribute.CompareOperator.Equal)]
    public EdgeShape Edge;

    public Shape2DType Type {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return _type; }
    }

    /// <summary>
    /// A compound writes its own fields and then its shapes; any other type writes LocalTransform
    /// and its 32 bytes of per-type data as four 8-byte words.
    /// </summary>
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      // Only _type and UserTag are written before the type-specific part; the padding fields are
      // never written.
      var p = (Shape2D*)ptr;
      serializer.Stream.Serialize((Byte*)&p->_type);
      serializer.Stream.Serialize(&p->UserTag);
      if (p->_type == Shape2DType.Compound) {
        var c = &p->Compound;
        FPVector2.Serialize(&c->_centroid, serializer);
        FP.Serialize(&c->_area, serializer);
        FP.Serialize(&c->_broadRadius, serializer);
        serializer.Stream.Serialize(&c->_count);
        serializer.Stream.Serialize(&c->_capacity);
        serializer.Stream.Serialize(&c->_isPersistent);
        // When PointerSerialize returns true the buffer is resolved with room for _capacity
        // shapes, but only the first _count are recursed into, so unused slots are not written.
        if (serializer.PointerSerialize(&c->_shapesBuffer, out var key)) {
          var shapes = (Shape2D*)serializer.PointerResolve(key, sizeof(Shape2D) * c->_capacity);
          for (Int32 i = 0; i < c->_count; ++i) {
            Serialize(shapes + i, serializer);
          }
        }
      } else {
        Transform2D.Serialize(&p->LocalTransform, serializer);
        // Four UInt64 words starting at BroadRadius cover the whole 32-byte data block, whatever
        // the type.
        serializer.Stream.SerializeBuffer((UInt64*)&p->BroadRadius, 4);
      }
    }

    /// <summary>
    /// Radius doubles as BroadRadius because both sit at offset 32; rotation stays at default.
    /// </summary>
    public static Shape2D CreateCircle(FP radius, FPVector2 posOffset = default) {
      return new Shape2D { 
        _type = Shape2DType.Circle, 
        Circle = new CircleShape {
          Radius = radius
        }, 
        LocalTransform = new Transform2D {
          Position = posOffset, 
          Rotation = default
        }
      };
    }

    /// <summary>
    /// The asset is dereferenced for Radius and Centroid, so it must not be null; only its
    /// reference is kept, and GetArea and CalculateInertiaFactor look it up again through the
    /// frame.
    /// </summary>
    public static Shape2D CreatePolygon(PolygonCollider asset, FPVector2 posOffset = default, FP rotOffset = default) {
      return new Shape2D { 
        _type = Shape2DType.Polygon, 
        Polygon = new PolygonShape {
          _assetRef = (AssetRefPolygonCollider)asset, 
          _broadRadius = asset.Radius, 
          _centroid = asset.Centroid
        }, 
        LocalTransform = new Transform2D {
          Position = posOffset, 
          Rotation = rotOffset
        }
      };
    }

    /// <summary>
    /// Broad radius is the length of the extents, e.g. extents (3, 4) give 5.
    /// </summary>
    public static Shape2D CreateBox(FPVector2 extents, FPVector2 posOffset = default, FP rotOffset = default) {
      return new Shape2D { 
        _type = Shape2DType.Box, 
        Box = new BoxShape {
          Extents = extents, 
          _broadRadius = extents.Magnitude
        }, 
        LocalTransform = new Transform2D {
          Position = posOffset, 
          Rotation = rotOffset
        }
      };
    }

    /// <summary>
    /// The extent is raised to at least FP.EN3 before it is stored, and since Extent sits at offset
    /// 32 it is also the edge's BroadRadius.
    /// </summary>
    public static Shape2D CreateEdge(FP extent, FPVector2 posOffset = default, FP rotOffset = default) {
      return new Shape2D { 
        _type = Shape2DType.Edge, 
        Edge = new EdgeShape {
          Extent = FPMath.Max(extent, FP.EN3)
        }, 
        LocalTransform = new Transform2D {
          Position = posOffset, 
          Rotation = rotOffset
        }
      };
    }

    /// <summary>
    /// No buffer is allocated here; the first AddShape allocates one, and _isPersistent set to 1
    /// lets FreePersistent release it.
    /// </summary>
    public static Shape2D CreatePersistentCompound() {
      return new Shape2D { 
        _type = Shape2DType.Compound, 
        Compound = new CompoundShape2D {
          _isPersistent = 1
        }
      };
    }

    /// <summary>
    /// Sums the squared distance from comOffset (the origin when null) to Centroid with a term for
    /// the shape's own extent; a compound instead returns the area-weighted mean of its children's
    /// factors.
    /// </summary>
    internal unsafe FP CalculateInertiaFactor(FrameBase f, FPVector2? comOffset = null) {
      FP result = ((comOffset ?? default) - this.Centroid).SqrMagnitude;
      switch (_type) {
        case Shape2DType.Box:
          // The squared extents are scaled by 21845/65536, about one third: extents (1, 1) give
          // raw 131072 * 21845 >> 16 = 43690, about 0.667.
          result.RawValue += ((((Box._extents.X.RawValue * Box._extents.X.RawValue) >> 16) + ((Box._extents.Y.RawValue * Box._extents.Y.RawValue) >> 16)) * 21845) >> 16;
          break;
        case Shape2DType.Circle:
          // Shifting by 17 instead of 16 halves the square: radius 2 (raw 131072) adds raw 131072,
          // that is 2.
          result.RawValue += (Circle.Radius.RawValue * Circle.Radius.RawValue) >> 17;
          break;
        case Shape2DType.Polygon: {
          var asset = AssetRefPolygonColliderExt.FindAsset(f, Polygon.AssetRef);
          FPVector2[] vertices = asset.Vertices;
          result.RawValue += FPVector2.CalculatePolygonInertiaFactor(vertices).RawValue;
          break;
        }
        case Shape2DType.Edge:
          // Dividing the raw square by the raw value of 3 gives Extent squared over three in raw
          // form, e.g. Extent 3 adds 3.
          result.RawValue += Edge.Extent.RawValue * Edge.Extent.RawValue / FP._3.RawValue;
          break;
        case Shape2DType.Compound:
          if ((this.Compound.GetShapes(f, out var shapes,out var count))) {
            Assert.Check(count >  0, count);
            // A single child's factor is returned as is, skipping the area weighting below.
            if (count ==  1) {
              return shapes->CalculateInertiaFactor(f, comOffset);
            }
            FP sum = default;
            for (int i = 0; i < count; ++i) {
              var shape = (shapes + i);
              sum += shape->GetArea(f) * shape->CalculateInertiaFactor(f, comOffset);
            }
            // Each child's factor is weighted by its area and the sum divided by the compound's
            // stored _area, which AddShape accumulated.
            return sum / this.Compound._area;
          }
          return default;
        default:
          Log.Error(string.Format("Can't compute the inertia factor of shape type {0}.", _type));
          return default;
      }
      return result;
    }

    /// <summary>
    /// Returns zero for any type not listed; a compound returns its stored _area rather than
    /// summing its children.
    /// </summary>
    internal FP GetArea(FrameBase frame) {
      switch (_type) {
        case Shape2DType.Compound:
          return Compound._area;
        case Shape2DType.Circle:
          // Squares the radius and multiplies by FP.Pi, shifting each raw product back by 16.
          return new FP { RawValue = ((Circle.Radius.RawValue * Circle.Radius.RawValue) >> 16) * FP.Pi.RawValue >> 16 };
        case Shape2DType.Box:
          // Shifting by 14 instead of 16 multiplies X times Y by 4, e.g. extents (1, 2) give raw
          // 524288, that is 8.
          return new FP { RawValue = (Box._extents.X.RawValue * Box._extents.Y.RawValue) >> 14 };
        case Shape2DType.Polygon: {
          var asset = AssetRefPolygonColliderExt.FindAsset(frame, Polygon.AssetRef);
          FPVector2[] vertices = asset.Vertices;
          return FPVector2.CalculatePolygonArea(vertices);
        }
        case Shape2DType.Edge:
          // Scales the extent by 6553/32768, e.g. Extent 1 (raw 65536) gives raw 13106.
          return new FP { RawValue = Edge.Extent.RawValue * 6553 >> 15 };
      }
      return default;
    }
    
    /// <summary>
    /// Non-compound shapes hash the data block through the Polygon view, the widest of the four, so
    /// the same code serves circles, boxes and edges.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 17;
        hash = hash * 31 + _type.GetHashCode();
        hash = hash * 31 + UserTag.GetHashCode();
        if (_type == Shape2DType.Compound) {
          hash = hash * 31 + Compound.GetHashCode();
        } else {
          hash = hash * 31 + LocalTransform.GetHashCode();
          hash = hash * 31 + Polygon.GetHashCode();
        }
        return hash;
      }
    }

    /// <summary>
    /// _count is the number of stored children and _capacity the slots in _shapesBuffer; _area,
    /// _centroid and _broadRadius are running aggregates that AddShape updates.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CompoundShape2D {
      public const Int32 SIZE = 56;
      [FieldOffset(0)]
      internal FPVector2 _centroid;
      [FieldOffset(24)]
      internal FP _area;
      [FieldOffset(32)]
      internal FP _broadRadius;
      [FieldOffset(40)]
      [FramePrinter.Ptr(typeof(Shape2D))]
      internal Ptr _shapesBuffer;
      [FieldOffset(44)]
      internal UInt16 _count;
      [FieldOffset(46)]
      internal UInt16 _capacity;
      [FieldOffset(48)]
      internal Int32 _isPersistent;
      [FieldOffset(52)]
      private Int32 _padding;

      public bool IsPersistent {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get { return _isPersistent ==  1; }
      }
      private const Int32 DEFAULT_CAPACITY = 4;

      public void AddShape(FrameBase f, ref Shape2D shape, bool updateCompoundMeta = true) {
        // Verify that we are not trying to add a compound shape which references the same shapes buffer. This might cause unwanted re-allocations.
        if (shape._type == Shape2DType.Compound && shape.Compound._count > 0) {
          AssertExistingReference(f, shape.Compound._shapesBuffer);
        }
        // The shape is copied by value, so for a nested compound only its header is copied and
        // both copies refer to the same child buffer.
        var shapesBuffer = EnsureCapacity(f);
        shapesBuffer[_count++] = shape;
        // With updateCompoundMeta false the child is stored but area, centroid and broad radius
        // keep their old values.
        if (updateCompoundMeta == false) {
          return;
        }
        // Update area, broad radius and centroid
        var lastScaledCentroid = new FPVector2();
        // Scaling the old centroid by the old area makes the result an area-weighted mean: adding
        // area 2 at (1, 0) to an empty compound gives (1, 0), and then area 2 at (3, 0) gives (2,
        // 0).
        lastScaledCentroid.X.RawValue = (_centroid.X.RawValue * _area.RawValue) >> 16;
        lastScaledCentroid.Y.RawValue = (_centroid.Y.RawValue * _area.RawValue) >> 16;
        FP newShapeArea = shape.GetArea(f);
        FPVector2 newShapeCentroid = shape.Centroid;
        _area.RawValue += newShapeArea.RawValue;
        // A zero total area, as when only zero-area shapes were added, resets the centroid instead
        // of dividing by zero.
        if (_area.RawValue == 0) {
          _centroid = default;
        }
        else {
          _centroid.X.RawValue = (lastScaledCentroid.X.RawValue + ((newShapeCentroid.X.RawValue * newShapeArea.RawValue) >> 16) << 16) / _area.RawValue;
          _centroid.Y.RawValue = (lastScaledCentroid.Y.RawValue + ((newShapeCentroid.Y.RawValue * newShapeArea.RawValue) >> 16) << 16) / _area.RawValue;
        }
        // Verify if the shape is the furthest from the current position, calculated from its broad radius + its position offset
        var offset = shape._type == Shape2DType.Compound ? 0 : shape.LocalTransform.Position.X.RawValue !=  0 || shape.LocalTransform.Position.Y.RawValue !=  0 ? shape.LocalTransform.Position.Magnitude.RawValue : 0;
        // A nested compound counts with its own _broadRadius and zero offset; the compound radius
        // only grows, e.g. a circle of radius 1 at (3, 4) raises it to 6.
        var shapeMaxRadius = (shape._type == Shape2DType.Compound ? shape.Compound._broadRadius.RawValue : shape.BroadRadius.RawValue) + offset;
        if (shapeMaxRadius > _broadRadius.RawValue) {
          _broadRadius.RawValue = shapeMaxRadius;
        }
      }

      /// <summary>
      /// Adds copies of every shape of the given compound; nested compounds are copied into new
      /// persistent compounds of their own, so no buffer is shared with the source.
      /// </summary>
      public void CopyFrom(FrameBase f, ref Shape2D shape) {
        Assert.Check(shape._type == Shape2DType.Compound);
        if (shape.Compound.GetShapes(f, out var shapes, out var count)) {
          for (int i = 0; i < count; i++) {
            var child = shapes[i];
            if (child._type == Shape2DType.Compound) {
              // Recursing before AddShape means the copy's area and broad radius are final when
              // this compound reads them.
              var copy = CreatePersistentCompound();
              copy.Compound.CopyFrom(f, ref child);
              AddShape(f, ref copy);
            } else {
              AddShape(f, ref child);
            }
          }
        }
      }

      /// <summary>
      /// count is set even when false is returned; a pointer obtained here refers to the old block
      /// once EnsureCapacity moves the buffer.
      /// </summary>
      public bool GetShapes(FrameBase f, out Shape2D* shapesBuffer, out Int32 count) {
        count = _count;
        if (this._count >  0) {
          shapesBuffer = (Shape2D*)f.TrackedHeap.Void(_shapesBuffer);
          return true;
        }
        shapesBuffer = null;
        return false;
      }

      /// <summary>
      /// Note: This is only valid for persistent compounds.
      /// </summary>
      public void FreePersistent(FrameBase f, bool freeNestedPersistent = true) {
        // A zero offset means no buffer was allocated or it was already freed, so repeated calls
        // do nothing.
        if (this._shapesBuffer.Offset !=  0) {
          if (freeNestedPersistent) {
            GetShapes(f, out var shapes, out var count);
            for (Int32 i = 0; i < count; i++) {
              var shape = shapes + i;
              if (shape->_type == Shape2DType.Compound) {
                // Each nested compound is handled recursively, and that call itself skips
                // releasing any that is not persistent.
                shape->Compound.FreePersistent(f);
              }
            }
          }
          // A non-persistent compound keeps its own buffer and metadata here.
          if (_isPersistent ==  1) {
            f.TrackedHeap.Free(this._shapesBuffer);
            // Clearing pointer, counts and aggregates returns the compound to its empty state, so
            // a later AddShape allocates a new buffer; _isPersistent stays set.
            this._shapesBuffer = default;
            this._count = 0;
            this._capacity = 0;
            this._broadRadius = default;
            this._centroid = default;
            this._area = default;
          }
        }
      }

      /// <summary>
      /// Returns the buffer with room for at least capacity shapes, or for one more than _count
      /// when capacity is null.
      /// </summary>
      private Shape2D* EnsureCapacity(FrameBase f, Int32? capacity = null) {
        var capacityRequired = capacity ?? this._count + 1;
        if (_capacity < capacityRequired) {
          if (_shapesBuffer.Offset !=  0) {
            Assert.Check(_count >  0);
            Assert.Check(_capacity >  0);
            var oldMemBlock = (Shape2D*)f.TrackedHeap.Void(this._shapesBuffer);
            // Growth doubles unless more is required: a full buffer of 4 grows to 8.
            var newCapacity = Math.Max(this._capacity * 2, capacityRequired);
            // We need to preserve the track allocation key (offset)
            f.FrameMetaData->TrackAllocationInternal(f, _shapesBuffer); // Re-alloc
            var newMemBlock = (Shape2D*)f.TrackedHeap.AllocateAndClear(sizeof(Shape2D) * newCapacity);
            // All _capacity slots of the old block, used or not, are copied into the cleared new
            // block.
            Native.Utils.Copy(newMemBlock, oldMemBlock, sizeof(Shape2D) * this._capacity);
            oldMemBlock = newMemBlock;
            this._capacity = (UInt16)newCapacity;
            // The new block's raw pointer is converted back to a Ptr and stored as the compound's
            // buffer.
            this._shapesBuffer = f.TrackedHeap.Void(oldMemBlock);
          }
          else {
            Assert.Check(this._count ==  0);
            Assert.Check(this._capacity ==  0);
            // A first allocation gets at least DEFAULT_CAPACITY slots, e.g. 4 when a single shape
            // is added.
            var capacityToAlloc = Math.Max(DEFAULT_CAPACITY, capacityRequired);
            this._shapesBuffer = f.TrackedHeap.AllocateAndClearPtr(Shape2D.SIZE * capacityToAlloc);
            this._capacity = (UInt16)capacityToAlloc;
          }
        }
        Assert.Check(_capacity >= capacityRequired);
        return (Shape2D*)f.TrackedHeap.Void(this._shapesBuffer);
      }

      /// <summary>
      /// The Conditional attribute drops calls to this method from builds without DEBUG defined.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      private void AssertExistingReference(FrameBase f, Ptr ptr) {
        if (this._count ==  0) {
          return;
        }
        // A match is only logged and the search stops; AddShape still adds the shape.
        if (this._shapesBuffer.Offset == ptr.Offset) {
          Log.Error("Another reference to the same shapes buffer was found in the compound shape hierarchy.");
          return;
        }
        var memBlock = (Shape2D*)f.TrackedHeap.Void(this._shapesBuffer);
        // Recursing into nested compounds finds the pointer anywhere in this hierarchy.
        for (Int32 i = 0; i < this._count; i++) {
          var shape = memBlock + i;
          if (shape->_type == Shape2DType.Compound) {
            shape->Compound.AssertExistingReference(f, ptr);
          }
        }
      }
      
      /// <summary>
      /// Hashes the buffer pointer, not the children, so equal children held in different buffers
      /// hash differently.
      /// </summary>
      public override Int32 GetHashCode() {
        unchecked { 
          var hash = 17;
          hash = hash * 31 + _isPersistent.GetHashCode();
          hash = hash * 31 + _centroid.GetHashCode();
          hash = hash * 31 + _area.GetHashCode();
          hash = hash * 31 + _broadRadius.GetHashCode();
          hash = hash * 31 + _count.GetHashCode();
          hash = hash * 31 + _capacity.GetHashCode();
          hash = hash * 31 + _shapesBuffer.GetHashCode();
          return hash;
        }
      }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct CircleShape {
      public const Int32 SIZE = 8;
      [FieldOffset(0)]
      public FP Radius;

      
      public override Int32 GetHashCode() {
        unchecked { 
          var hash = 17;
          hash = hash * 31 + Radius.GetHashCode();
          return hash;
        }
      }
    }

    /// <summary>
    /// _broadRadius and _centroid are copied from the collider asset by CreatePolygon.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PolygonShape {
      public const Int32 SIZE = 32;
      [FieldOffset(0)]
      internal FP _broadRadius;
      [FieldOffset(8)]
      internal AssetRefPolygonCollider _assetRef;
      [FieldOffset(16)]
      internal FPVector2 _centroid;

      
      public AssetRefPolygonCollider AssetRef {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get { return _assetRef; }
      }
      
      public override Int32 GetHashCode() {
        unchecked { 
          var hash = 17;
          hash = hash * 31 + _broadRadius.GetHashCode();
          hash = hash * 31 + _assetRef.GetHashCode();
          hash = hash * 31 + _centroid.GetHashCode();
          return hash;
        }
      }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct BoxShape {
      public const Int32 SIZE = 24;
      [FieldOffset(0)]
      internal FP _broadRadius;
      [FieldOffset(8)]
      internal FPVector2 _extents;

      public FPVector2 Extents {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get { return _extents; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set {
          _broadRadius = value.Magnitude;
          _extents = value;
        }
      }
      
      public override Int32 GetHashCode() {
        unchecked { 
          var hash = 17;
          hash = hash * 31 + _broadRadius.GetHashCode();
          hash = hash * 31 + _extents.GetHashCode();
          return hash;
        }
      }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct EdgeShape {
      public const Int32 SIZE = 8;
      [FieldOffset(0)]
      public FP Extent;

      
      public override Int32 GetHashCode() {
        unchecked { 
          var hash = 17;
          hash = hash * 31 + Extent.GetHashCode();
          return hash;
        }
      }
    }
  }
}
