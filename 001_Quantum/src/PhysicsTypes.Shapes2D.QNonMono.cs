namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  /// <summary>
  /// Serializable description of one 2D static map collider: rotation, position, height and
  /// vertical offset, material, layer, a shape type with per-shape size fields, and the shared
  /// static data.
  /// </summary>
  [Serializable]
  public struct MapStaticCollider2D {
    public FP                   Rotation;
    public FPVector2            Position;
    public FP                   Height;
    public FP                   VerticalOffset;
    public AssetRefPhysicsMaterial PhysicsMaterial;
    public Int32                Layer;
    public Shape2DType          ShapeType;
    public FP                   CircleRadius;
    public FPVector2            BoxExtents;
    public FP                   EdgeExtent;
    public PolygonCollider      PolygonCollider;
    public StaticColliderData   StaticData;
  }
}
