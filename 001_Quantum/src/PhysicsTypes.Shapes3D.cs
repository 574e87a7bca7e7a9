/*
 * 3D shape kinds, the serializable description of a 3D static map collider, and the View component
 * that holds an entity view asset reference. The collider keeps an obsolete nested mode enum and
 * field alongside the mode in StaticData.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  /// <summary>
  /// Each kind is its own bit, though the enum is not marked Flags.
  /// </summary>
  public enum Shape3DType : byte {
    None = 0,
    Sphere = 1 << 0,
    Box = 1 << 1,
    Mesh = 1 << 2,
    Terrain = 1 << 3,
    Compound = 1 << 4,
  }

  [Serializable]
  public struct MapStaticCollider3D {
    public FPQuaternion         Rotation;
    public FPVector3            Position;
    public AssetRefPhysicsMaterial PhysicsMaterial;
    public Shape3DType          ShapeType;
    public FP                   SphereRadius;
    public FPVector3            BoxExtents;
    public Boolean              SmoothSphereMeshCollisions;
    public StaticColliderData   StaticData;
    
    [Obsolete("Use 'PhysicsCommon.StaticColliderMutableMode' instead.")]
    public enum MutableModes {
      Immutable,
      ToggleableStartOn,
      ToggleableStartOff,
    }

    /// <summary>
    /// Marked Obsolete, so any use compiles with a warning pointing to StaticData.MutableMode.
    /// </summary>
    [Obsolete("Use 'StaticData.MutableMode' instead.")]
    public MutableModes MutableMode;
  }

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct View : IComponent {
    [FieldOffset(0)]  public AssetRefEntityView Current;

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      // Only Current.Id.Value goes through the stream.
      serializer.Stream.Serialize(&((View*)ptr)->Current.Id.Value);
    }
  }
}
