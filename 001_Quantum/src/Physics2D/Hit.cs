namespace Quantum.Physics2D
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Quantum.Core;
  using Photon.Deterministic;

  /// <summary>
  /// This struct is used by the physics queries to pass the hit result.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct Hit {
    /// <summary>
    /// Must equal the explicit layout: the last field, Normal, sits at 48 and is 16 bytes, so the
    /// total is 64.
    /// </summary>
    public const int SIZE = 64;

    /// <summary>
    /// Hit flags specify whether a hit is a trigger or not. The check is implemented also for static colliders.
    /// </summary>
    [FieldOffset(0)]
    ushort _isTrigger;

    /// <summary>
    /// Contact's shape user tag.
    /// </summary>
    [FieldOffset(2)]
    public ushort ShapeUserTag;

    /// <summary>
    /// Static collider index of a hit, -1 if no static collider is hit.
    /// </summary>
    [FieldOffset(4)]
    internal int _staticColliderIndex;

    /// <summary>
    /// OverlapPenetration and CastDistanceNormalized share these 8 bytes; which one is meaningful
    /// depends on whether the query was an overlap or a cast.
    /// </summary>
    const int PenetrationOffset = 8;
    /// <summary>
    /// The distance of the collider body overlap, 0 if no overlap is detected.
    /// </summary>
    [FieldOffset(PenetrationOffset)]
    [FieldOverlap(PenetrationOffset)]
    public FP OverlapPenetration;
    /// <summary>
    /// The normalized distance of the collider body hit time between the beginning and the end of the cast.
    /// </summary>
    [FieldOffset(PenetrationOffset)]
    [FieldOverlap(PenetrationOffset)]
    public FP CastDistanceNormalized;

    const int EntityOffset = 16;
    /// <summary>
    /// A hit entity.
    /// </summary>
    [FieldOffset(EntityOffset)]
    [FieldOverlap(EntityOffset)]
    internal EntityRef _entity;
    /// <summary>
    /// The entity and the map guid overlap; a hit holds one or the other, presumably selected by
    /// _staticColliderIndex.
    /// </summary>
    [FieldOffset(EntityOffset)]
    [FieldOverlap(EntityOffset)]
    internal AssetGuid _mapGuid;

    [FieldOffset(24)]
    internal Int64 sqrDistance;

    const int FirstVector2 = 32;
    /// <summary>
    /// Contact point of one of the collider's shape bounding boxes. For some hits, like trigger hits, this will be the center of a collider shape.
    /// </summary>
    [FieldOffset(FirstVector2)]
    public FPVector2 Point;
    /// <summary>
    /// Normalized vector of the hit norm.
    /// </summary>
    [FieldOffset(48)]
    public FPVector2 Normal;

    /// <summary>
    /// Sets trigger flag on the hit structure.
    /// </summary>
    public bool IsTrigger {
      // Write-only: any true value is stored as 1, false as 0.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _isTrigger = (ushort)(value ? 1 : 0);
    }

    /// <summary>
    /// The hit entity, or EntityRef.None when a static collider was hit.
    /// </summary>
    public EntityRef Entity {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _staticColliderIndex < 0 ? _entity : EntityRef.None;
    }

    public bool IsStatic {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _staticColliderIndex >= 0;
    }

    /// <summary>
    /// The static collider that was hit, when it belongs to the frame's current map.
    /// </summary>
    public bool TryGetStaticCollider(FrameBase frame, out MapStaticCollider2D staticCollider) {
      var map = frame.Map;
      if (_staticColliderIndex >= 0 && map != null && map.Guid == _mapGuid && map.StaticColliders2D != null && _staticColliderIndex < map.StaticColliders2D.Length) {
        staticCollider = map.StaticColliders2D[_staticColliderIndex];
        return true;
      }
      staticCollider = default;
      return false;
    }

    public override int GetHashCode() {
      Int32 hash = 17;
      hash = hash * 31 + _isTrigger.GetHashCode();
      hash = hash * 31 + ShapeUserTag.GetHashCode();
      hash = hash * 31 + _staticColliderIndex.GetHashCode();
      // CastDistanceNormalized is covered here too, since it shares storage with
      // OverlapPenetration. _mapGuid is covered only as far as _entity's hash spans the same
      // bytes.
      hash = hash * 31 + OverlapPenetration.GetHashCode();
      hash = hash * 31 + _entity.GetHashCode();
      hash = hash * 31 + sqrDistance.GetHashCode();
      hash = hash * 31 + Point.GetHashCode();
      hash = hash * 31 + Normal.GetHashCode();
      return hash;
    }
  }
}
