using System;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum {
  /// <summary>
  /// An authoring struct to create <see cref="Shape3D"/>.
  /// </summary>
  [Serializable]
  public class Shape3DConfig {
    /// <summary>
    /// Holds the desired <see cref="Shape3DType"/>.
    /// </summary>
    [Inspector.DisplayName("Type")]
    public Shape3DType ShapeType;

    /// <summary>
    /// Holds the sphere desired radius.
    /// </summary>
    [Inspector.DisplayName("Radius")] [Inspector.DrawIf("ShapeType", (int)Shape3DType.Sphere, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)]
    public FP     SphereRadius;

    /// <summary>
    /// Holds the shape position offset.
    /// </summary>
    [Inspector.DrawIf("ShapeType", (int)(Shape3DType.Sphere | Shape3DType.Box), Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Inspector.DrawIfHideType.Hide)]
    [Inspector.DisplayName("Center")]
    public FPVector3 PositionOffset;

    /// <summary>
    /// Holds the box extents.
    /// </summary>
    [Inspector.DrawIf("ShapeType", (int)Shape3DType.Box, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)]
    [Inspector.DisplayName("Extents")]
    public FPVector3 BoxExtents;

    /// <summary>
    /// Holds the rotation offset which will be applied to the Box collider.
    /// </summary>
    [Inspector.DisplayName("Rotation")]
    [Inspector.DrawIf("ShapeType", (int)Shape3DType.Box, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)][Inspector.Degrees]
    public FPVector3 RotationOffset;

    /// <summary>
    /// Bitwise-and on the type flags shows this for both sphere and box, so the types must be
    /// distinct flag bits.
    /// </summary>
    [Inspector.DrawIf("ShapeType", (int)(Shape3DType.Sphere | Shape3DType.Box), Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Inspector.DrawIfHideType.Hide)]
    public UInt16 UserTag;

    /// <summary>
    /// The array of <see cref="CompoundShapeData3D"/> which will be parsed for a compound top level shape.
    /// </summary>
    [Inspector.DisplayName("Shapes")]
    [Inspector.DrawIf("ShapeType", (int)Shape3DType.Compound, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)]
    public CompoundShapeData3D[] CompoundShapes;

    /// <summary>
    /// Specifies if the data is loaded from a source collider.
    /// </summary>
    [Inspector.HideInInspector]
    public bool IsSetFromSourceCollider;


    /// <summary>
    /// As for now, only persistent compound shapes are supported on the editor.
    /// </summary>
    [Inspector.DrawIf("ShapeType", (int)Shape3DType.Compound, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide), Inspector.ReadOnly, Inspector.Tooltip("As for now, only persistent compound shapes are supported on the editor.")]
    public bool IsPersistent = true;


    /// <summary>
    /// Creates a <see cref="Shape3D"/> instance with the specified implementation.
    /// </summary>
    /// <param name="f">A valid Frame.</param>
    /// <returns>A transient <see cref="Shape3D"/> structure with a desired shape data implementation.</returns>
    public Shape3D CreateShape(FrameBase f) {
      // Mesh and terrain fall to default, giving an all-zero shape whose type is the enum's zero
      // value.
      Shape3D shape;
      switch (ShapeType) {
        case Shape3DType.Box:
          // A zero rotation uses Identity directly rather than going through Euler.
          FPQuaternion rotOffset = RotationOffset.Magnitude.RawValue == 0 ? FPQuaternion.Identity : FPQuaternion.Euler(RotationOffset);
          shape = Shape3D.CreateBox(BoxExtents, PositionOffset, rotOffset);

          break;
        case Shape3DType.Sphere:
          shape = Shape3D.CreateSphere(SphereRadius, PositionOffset);
          break;
        case Shape3DType.Compound:
          // Each child is added with a meta update, so volume, centroid and broad radius
          // accumulate in array order. A null CompoundShapes array throws in the loop.
          shape = Shape3D.CreatePersistentCompound();

          foreach (var cs in CompoundShapes) {
            var childShape = cs.CreateShape(f);
            shape.Compound.AddShape(f, ref childShape);
          }
          break;
        default:
          shape = default;
          break;
      }
      // UserTag is applied after creation, so it also overrides the tag for compounds.
      shape.UserTag = UserTag;
      return shape;
    }

    /// <summary>
    /// An authoring struct to create a child <see cref="Shape3D"/> of a compound shape.
    /// </summary>
    [Serializable]
    public struct CompoundShapeData3D {
      /// <summary>
      /// Holds the desired <see cref="Shape3DType"/>.
      /// </summary>
      [Inspector.DisplayName("Type")]
      public Shape3DType ShapeType;

      /// <summary>
      /// Holds the sphere desired radius.
      /// </summary>
      [Inspector.DisplayName("Radius")] [Inspector.DrawIf("ShapeType", (int)Shape3DType.Sphere, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)]
      public FP SphereRadius;

      /// <summary>
      /// Holds the shape position offset.
      /// </summary>
      [Inspector.DisplayName("Center")]
      [Inspector.DrawIf("ShapeType", (int)(Shape3DType.Sphere | Shape3DType.Box), Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Inspector.DrawIfHideType.Hide)]
      public FPVector3 PositionOffset;

      /// <summary>
      /// Holds the box extents.
      /// </summary>
      [Inspector.DisplayName("Extents")]
      [Inspector.DrawIf("ShapeType", (int)Shape3DType.Box, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)]
      public FPVector3 BoxExtents;

      /// <summary>
      /// Holds the rotation offset which will be applied to the Box collider.
      /// </summary>
      [Inspector.Degrees]
      [Inspector.DrawIf("ShapeType", (int)Shape3DType.Box, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Hide)]
      [Inspector.DisplayName("Rotation")]
      public FPVector3 RotationOffset;

      /// <summary>
      /// Children have no compound case, so nesting cannot be authored through this struct.
      /// </summary>
      [Inspector.DrawIf("ShapeType", (int)(Shape3DType.Sphere | Shape3DType.Box), Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Inspector.DrawIfHideType.Hide)]
      public UInt16 UserTag;

      /// <summary>
      /// Specifies if the data is loaded from a source collider.
      /// </summary>
      [Inspector.HideInInspector]
      public bool IsSetFromSourceCollider;

      /// <summary>
      /// Creates a <see cref="Shape3D"/> instance with the specified implementation.
      /// </summary>
      /// <param name="f">A valid Frame.</param>
      /// <returns>A transient <see cref="Shape3D"/> structure with a desired shape data implementation.</returns>
      public Shape3D CreateShape(FrameBase f) {
        // Unsupported child types become a default shape, which AddShape's mesh and terrain checks
        // do not catch.
        Shape3D shape;
        switch (ShapeType) {
          case Shape3DType.Box:
            // A zero rotation skips Euler and uses Identity.
            FPQuaternion rotOffset = RotationOffset.Magnitude.RawValue == 0 ? FPQuaternion.Identity : FPQuaternion.Euler(RotationOffset);
            shape = Shape3D.CreateBox(BoxExtents, PositionOffset, rotOffset);
            break;
          case Shape3DType.Sphere:
            shape = Shape3D.CreateSphere(SphereRadius, PositionOffset);
            break;
          default:
            shape = default;
            break;
        }
        shape.UserTag = UserTag;
        return shape;
      }
    }
  }
}
