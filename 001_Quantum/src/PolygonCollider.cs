/*
 * Defines a guid reference to a polygon collider asset, an extension that looks it up from a
 * frame, and the collider itself. When the asset loads, its shape data is derived from its
 * vertices and copied into native buffers taken from the allocator. Those buffers are freed again
 * when the asset is disposed.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum {

  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefPolygonCollider : IEquatable<AssetRefPolygonCollider> {
    public const Int32 SIZE = 8;

    [FieldOffset(0)]
    public AssetGuid Id;

    /// <summary>
    /// A null collider converts to a reference holding the default guid.
    /// </summary>
    public static implicit operator AssetRefPolygonCollider(PolygonCollider value) {
      var r = new AssetRefPolygonCollider();
      if (value != null) {
        r.Id = value.Guid;
      }

      return r;
    }

    public override String ToString() {
      return AssetRef.ToString(Id);
    }

    public Boolean Equals(AssetRefPolygonCollider other) {
      return Id.Equals(other.Id);
    }

    public override Boolean Equals(System.Object obj) {
      return obj is AssetRefPolygonCollider && Equals((AssetRefPolygonCollider)obj);
    }

    public override Int32 GetHashCode() { 
      return Id.GetHashCode();
    }

  }

  public static class AssetRefPolygonColliderExt {
    public static PolygonCollider FindAsset(this FrameBase f, AssetRefPolygonCollider assetRef) {
      return f.FindAsset<PolygonCollider>(assetRef.Id);
    }

  }

  [Serializable]
  public unsafe class PolygonCollider : AssetObject, IBuiltInAssetObject {
    public FPVector2[] Vertices;
    public FPVector2[] Normals;

    [NonSerialized]
    internal FP Radius;

    [NonSerialized]
    internal FPVector2 Centroid;

    [NonSerialized]
    internal FPVector2* VerticesBuffer;
    [NonSerialized]
    internal FPVector2* NormalsBuffer;

    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);
    /// <summary>
    /// The vertices are made counter-clockwise first, so that radius, normals and centroid all use
    /// that winding; any serialized Normals are overwritten. Native buffers are made only when a
    /// resource manager is given, and Disposed uses the same test.
    /// </summary>
    public override void Loaded(IResourceManager assets, Photon.Deterministic.Native.Allocator allocator) {
      FPVector2.MakeCounterClockWise(Vertices);
      Radius     = FPVector2.CalculatePolygonRadius(Vertices);
      Normals    = FPVector2.CalculatePolygonNormals(Vertices);
      Centroid   = FPVector2.CalculatePolygonCentroid(Vertices);

      if (assets != null) {
        InitializeNativeBuffers(allocator);
      }
    }

    public override void Disposed(IResourceManager assets, Photon.Deterministic.Native.Allocator allocator) {
      if (assets != null) {
        FreeNativeBuffers(allocator);
      }
    }

    /// <summary>
    /// Each buffer is allocated only while its pointer is unset, so a repeated call does not
    /// allocate it twice.
    /// </summary>
    internal void InitializeNativeBuffers(Photon.Deterministic.Native.Allocator allocator) {
      if (VerticesBuffer == default) {
        VerticesBuffer = UnmanagedUtils.ToNativeBuffer(Vertices, allocator);
      }
      if (NormalsBuffer == default) {
        NormalsBuffer = UnmanagedUtils.ToNativeBuffer(Normals, allocator);
      }
    }

    /// <summary>
    /// Each pointer is cleared before its memory is freed, so a second call finds it unset and
    /// frees nothing.
    /// </summary>
    internal void FreeNativeBuffers(Photon.Deterministic.Native.Allocator allocator) {
      if (VerticesBuffer != default) {
        var ptr        = VerticesBuffer;
        VerticesBuffer = default;
        allocator.Free(ptr);
      }

      if (NormalsBuffer != default) {
        var ptr       = NormalsBuffer;
        NormalsBuffer = default;
        allocator.Free(ptr);
      }
    }
  }
}
