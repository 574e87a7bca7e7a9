/*
 * Holds editor-set values for one 2D shape and turns them into a Shape2D for a given frame.
 * CreateShape picks the Shape2D factory matching ShapeType, passing PositionOffset and a rotation
 * scaled from RotationOffset, then copies UserTag onto the result. A compound is built as a
 * persistent compound and filled in order from CompoundShapes, whose entries convert the same way
 * but have no compound case, so nesting stops at one level.
 */
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Core;
  using Quantum.Inspector;
  
  [Serializable]
  public class Shape2DConfig {
    [DisplayName("Type")]
    public Shape2DType ShapeType;
    [DisplayName("Asset")]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Polygon, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public AssetRefPolygonCollider PolygonCollider;
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Circle, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DisplayName("Radius")]
    public FP CircleRadius;
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Edge, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DisplayName("Extents")]
    public FP EdgeExtent;
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Box, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DisplayName("Extents")]
    public FPVector2 BoxExtents;
    /// <summary>
    /// Hidden for Compound and None, matching CreateShape, which passes the offset only to the
    /// non-compound factories.
    /// </summary>
    [DisplayName("Center")]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public FPVector2 PositionOffset;
    /// <summary>
    /// Also hidden for Circle, whose factory takes no rotation.
    /// </summary>
    [DisplayName("Rotation")]
    [Quantum.Inspector.Degrees]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Circle, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public FP RotationOffset;
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public UInt16 UserTag;
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DisplayName("Shapes")]
    public CompoundShapeData2D[] CompoundShapes;

    /// <summary>
    /// As for now, only persistent compound shapes are supported on the editor.
    /// </summary>
    [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [Quantum.Inspector.Tooltip("As for now, only persistent compound shapes are supported on the editor.")]
    [ReadOnly]
    public Boolean IsPersistent = true;
    [HideInInspector]
    public Boolean IsSetFromSourceCollider = false;

    /// <summary>
    /// A None or unknown type gives a default Shape2D, which still receives UserTag.
    /// </summary>
    public Shape2D CreateShape(FrameBase f) {
      Shape2D resultShape;
      switch (ShapeType) {
        case Shape2DType.Box:
          // The raw rotation is scaled by 1143/65536: a RotationOffset of 90 (raw 5898240) becomes
          // raw 102870, about 1.57.
          resultShape = Shape2D.CreateBox(BoxExtents, PositionOffset, FP.FromRaw(RotationOffset.RawValue * 1143 >> 16));
          break;
        case Shape2DType.Circle:
          resultShape = Shape2D.CreateCircle(CircleRadius, PositionOffset);
          break;
        case Shape2DType.Edge:
          resultShape = Shape2D.CreateEdge(EdgeExtent, PositionOffset, FP.FromRaw(RotationOffset.RawValue * 1143 >> 16));
          break;
        case Shape2DType.Polygon:
          // The asset found by id goes straight to CreatePolygon, which reads its Radius and
          // Centroid, so the reference must resolve in this frame.
          var asset = f.FindAsset<PolygonCollider>(PolygonCollider.Id);
          resultShape = Shape2D.CreatePolygon(asset, PositionOffset, FP.FromRaw(RotationOffset.RawValue * 1143 >> 16));
          break;
        case Shape2DType.Compound:
          resultShape = Shape2D.CreatePersistentCompound();
          // CompoundShapes must be non-null here; each child is added with metadata updates, so
          // the compound's area, centroid and broad radius cover every entry in order.
          foreach (var shape in CompoundShapes) {
            var compoundShape = shape.CreateShape(f);
            resultShape.Compound.AddShape(f, ref compoundShape);
          }
          break;
        default:
          resultShape = default;
          break;
      }
      resultShape.UserTag = UserTag;
      return resultShape;
    }

    [Serializable]
    public struct CompoundShapeData2D {
      [DisplayName("Type")]
      public Shape2DType ShapeType;
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Polygon, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
      [DisplayName("Asset")]
      public AssetRefPolygonCollider PolygonCollider;
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Circle, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
      [DisplayName("Radius")]
      public FP CircleRadius;
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Edge, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
      [DisplayName("Extents")]
      public FP EdgeExtent;
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Box, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
      [DisplayName("Extents")]
      public FPVector2 BoxExtents;
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      [DisplayName("Center")]
      public FPVector2 PositionOffset;
      [Quantum.Inspector.Degrees]
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Circle, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      [DisplayName("Rotation")]
      public FP RotationOffset;
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.Compound, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      [DrawIf("ShapeType", (Int64) Quantum.Shape2DType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
      public UInt16 UserTag;
      [HideInInspector]
      public Boolean IsSetFromSourceCollider;

      /// <summary>
      /// Matches the outer CreateShape, including the rotation scaling; a Compound type falls to
      /// the default case and yields a default Shape2D, which the parent's AddShape then stores
      /// with zero area.
      /// </summary>
      public Shape2D CreateShape(FrameBase f) {
        Shape2D resultShape;
        switch (ShapeType) {
          case Shape2DType.Box:
            resultShape = Shape2D.CreateBox(BoxExtents, PositionOffset, FP.FromRaw(RotationOffset.RawValue * 1143 >> 16));
            break;
          case Shape2DType.Circle:
            resultShape = Shape2D.CreateCircle(CircleRadius, PositionOffset);
            break;
          case Shape2DType.Edge:
            resultShape = Shape2D.CreateEdge(EdgeExtent, PositionOffset, FP.FromRaw(RotationOffset.RawValue * 1143 >> 16));
            break;
          case Shape2DType.Polygon:
            resultShape = Shape2D.CreatePolygon(f.FindAsset<PolygonCollider>(PolygonCollider.Id), PositionOffset, FP.FromRaw(RotationOffset.RawValue * 1143 >> 16));
            break;
          default:
            resultShape = default;
            break;
        }
        resultShape.UserTag = UserTag;
        return resultShape;
      }
    }
  }
}
