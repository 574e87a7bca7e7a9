/*
 * Holds a map asset with its baked scene names, static colliders, navmesh links and physics
 * broad-phase settings, plus typed references to maps and navmeshes. Loaded clamps the physics
 * settings, prepares polygon collider buffers, reads static 3D collider triangles from a linked
 * BinaryData asset and builds name lookups for regions and navmeshes. Disposed releases the
 * polygon buffers again. SerializeStaticColliderTriangles writes or reads the triangle table in
 * one format, chosen by its flag. The NonSerialized dictionaries stay null until Loaded, or a
 * triangle write, fills them.
 */
#pragma warning disable 1591

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using System.Collections.Generic;
  using Photon.Deterministic;

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefMap : IEquatable<AssetRefMap> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    // implicit operators
    public static implicit operator AssetRefMap(Map value) {
      return value == null ? default(AssetRefMap) : new AssetRefMap {
        Id = value.Guid,
      };
    }

    public override String ToString() => AssetRef.ToString(Id);

    #region IEquatable<AssetRefMap> interface
    public Boolean Equals(AssetRefMap other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefMap && Equals((AssetRefMap)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    /// <summary>
    /// Of the two reference structs in this file, only AssetRefMap has == and != operators; both
    /// compare the guids.
    /// </summary>
    public static Boolean operator ==(AssetRefMap a, AssetRefMap b) => a.Id == b.Id;
    public static Boolean operator !=(AssetRefMap a, AssetRefMap b) => a.Id != b.Id;
    #endregion
  }

  [Serializable]
  public class Map : AssetObject, IBuiltInAssetObject {
    [Quantum.Inspector.Tooltip("An optional generic asset reference that the map can be associated with.")]
    public AssetRef UserAsset;
    [Quantum.Inspector.Tooltip("The Unity scene name is baked into the map. It's loaded automatically if Simulation.AutoLoadSceneFromMap is enabled.")]
    public String Scene;
    [Quantum.Inspector.Tooltip("The Unity scene path is baked into the map for conveinience.")]
    public String ScenePath;
    [Quantum.Inspector.Tooltip("The Unity scene guid is baked into the map for conveinience.")]
    public System.String SceneGuid;
    [Quantum.Inspector.Tooltip("Binary 3D triangle data is saved on an addition Quantum asset.")]
    public AssetRefBinaryData StaticColliders3DTrianglesData;
    [Quantum.Inspector.HideInInspector]
    [Obsolete("Use StaticColliders3DTrianglesData instead")]
    public String StaticColliders3DTrianglesBinaryFile;
    [Quantum.Inspector.Tooltip("Number of navmesh grid cells in x-dimension. Toggle debug rendering using Map.DrawGridMode.")]
    [Quantum.Inspector.Header("NavMesh Settings")]
    public Int32 GridSizeX;
    [Quantum.Inspector.Tooltip("Number of navmesh grid cells in y-dimension. Toggle debug rendering using Map.DrawGridMode.")]
    public Int32 GridSizeY;
    [Quantum.Inspector.Tooltip("The number of Unity units per navmesh grid cell. Must be multiple of 2.")]
    public Int32 GridNodeSize;
    [Quantum.Inspector.Tooltip("The list not navmesh assets baked into this map.")]
    [Quantum.Inspector.Space(8)]
    public AssetRefNavMesh[] NavMeshLinks;
    [Quantum.Inspector.Tooltip("The list of navmesh region names baked into this map.")]
    public String[] Regions;
    [Quantum.Inspector.Tooltip("All static 2D colliders baked into this map.")]
    public MapStaticCollider2D[] StaticColliders2D;
    [Quantum.Inspector.Tooltip("All static 3D colliders baked into this map.")]
    public MapStaticCollider3D[] StaticColliders3D;
    public EntityPrototypeContainer[] MapEntities;

    /// <summary>
    /// SortedDictionary keeps keys in ascending order, so a write emits the same entry order for
    /// the same content.
    /// </summary>
    [NonSerialized] public SortedDictionary<Int32, TriangleCCW[]> StaticColliders3DTriangles;
    /// <summary>
    /// Filled by InitNavMeshes from NavMeshLinks, keyed by each navmesh's Name.
    /// </summary>
    [NonSerialized] public Dictionary<String, NavMesh> NavMeshes;
    /// <summary>
    /// Maps each region name to its position in Regions.
    /// </summary>
    [NonSerialized] public Dictionary<String, Int32> RegionMap;

    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);

    /// <summary>
    /// Half the grid width with integer division: GridSizeX 100 and GridNodeSize 2 give 200 / 2 =
    /// 100, while an odd product such as 101 gives 50.
    /// </summary>
    public Int32 WorldExtentX {
      get {
        return (GridSizeX * GridNodeSize) / 2;
      }
    }

    public Int32 WorldExtentY {
      get {
        return (GridSizeY * GridNodeSize) / 2;
      }
    }

    /// <summary>
    /// Negated extents centre the grid on the origin; with extents 100 and 50 the offset is (-100,
    /// -50).
    /// </summary>
    public FPVector2 WorldOffset {
      get {
        return new FPVector2(-WorldExtentX, -WorldExtentY);
      }
    }

    /// <summary>
    /// Format: entry count, then for each entry its key, its triangle count and the triangles.
    /// Writing creates an empty table if none exists and sets the optional-metadata flag on this
    /// map, which the read branch checks.
    /// </summary>
    public void SerializeStaticColliderTriangles(ByteStream stream, Boolean write) {
      if (write) {
        if (StaticColliders3DTriangles == null) {
          StaticColliders3DTriangles = new SortedDictionary<Int32, TriangleCCW[]>();
        }
        stream.WriteInt(StaticColliders3DTriangles.Count);

        // Ensure that all meshes serialize the triangle metadata now
        OptionalTriangleMetadataSerializationEnabled = true;
        foreach (var kvp in StaticColliders3DTriangles) {
          stream.WriteInt(kvp.Key);
          stream.WriteInt(kvp.Value.Length);
          for (Int32 j = 0; j < kvp.Value.Length; j++) {
            kvp.Value[j].Serialize(stream, write, SerializeTrianglesMetadata);
          }
        }
      } else {
        // A read always starts from a new table, discarding any triangles loaded earlier; a
        // repeated key makes SortedDictionary.Add throw.
        StaticColliders3DTriangles = new SortedDictionary<Int32, TriangleCCW[]>();
        Int32 len = stream.ReadInt();
        for (Int32 i = 0; i < len; i++) {
          Int32 hash = stream.ReadInt();
          var triangles = new TriangleCCW[stream.ReadInt()];
          for (Int32 j = 0; j < triangles.Length; j++) {
            // When the flag is false, true is passed, so every triangle is read with metadata
            // regardless of SerializeTrianglesMetadata.
            triangles[j].Serialize(stream, write, OptionalTriangleMetadataSerializationEnabled ? SerializeTrianglesMetadata : true);
          }
          StaticColliders3DTriangles.Add(hash, triangles);
        }
      }
    }

    /// <summary>
    /// Frees the native buffers that Loaded created for polygon colliders; only polygons got
    /// buffers there, so only they are visited.
    /// </summary>
    public override void Disposed(IResourceManager resourceManager, Photon.Deterministic.Native.Allocator allocator) {
      if (StaticColliders2D != null) {
        for (int i = 0; i < StaticColliders2D.Length; ++i) {
          if (StaticColliders2D[i].ShapeType == Shape2DType.Polygon) {
            StaticColliders2D[i].PolygonCollider.FreeNativeBuffers(allocator);
          }
        }
      }
    }

    /// <summary>
    /// Performs the minimum asset initialization of an asset needed to be run headless. 
    /// </summary>
    public override void Loaded(IResourceManager resourceManager, Photon.Deterministic.Native.Allocator allocator) {
      EnsurePhysicsWorldSizeInValidRange();

      // Each value below 1, including negatives, is raised to 1, e.g. 0 buckets becomes 1.
      BucketsCount = Math.Max(1, BucketsCount);
      BucketsSubdivisions = Math.Max(1, BucketsSubdivisions);
      TriangleMeshCellSize = Math.Max(1, TriangleMeshCellSize);
      
      if (StaticColliders2D != null) {
        for (Int32 i = 0; i < StaticColliders2D.Length; i++) {
          // Each static collider must sit at the index its StaticData records; Assert.Check tests
          // this for both the 2D and 3D arrays.
          Assert.Check(StaticColliders2D[i].StaticData.ColliderIndex == i);
          if (StaticColliders2D[i].ShapeType == Shape2DType.Polygon) {
            // The radius is recomputed from the vertices on every load, before the native buffers
            // are created.
            StaticColliders2D[i].PolygonCollider.Radius = FPVector2.CalculatePolygonRadius(StaticColliders2D[i].PolygonCollider.Vertices);
            StaticColliders2D[i].PolygonCollider.InitializeNativeBuffers(allocator);
          }
        }
      }

      if (StaticColliders3D != null) {
        for (Int32 i = 0; i < StaticColliders3D.Length; i++) {
          Assert.Check(StaticColliders3D[i].StaticData.ColliderIndex == i);
        }
      }

      if (StaticColliders3DTrianglesData.Id.IsValid) {
        // A null result logs a warning and leaves the table to be created empty below.
        BinaryData binaryData = (BinaryData)resourceManager.GetAsset(StaticColliders3DTrianglesData.Id, true);
        if (binaryData != null) {
          try {
            using (var stream = binaryData.CreateByteStream()) {
              SerializeStaticColliderTriangles(stream, false);
            }
          }
          finally {
            // Placed in finally so a non-dynamic data asset is released even if reading its
            // triangles throws; dynamic ones, with the sign bit set, stay loaded.
            if (StaticColliders3DTrianglesData.Id.IsDynamic == false) {
              resourceManager.DisposeAsset(StaticColliders3DTrianglesData.Id);
            }
          }
        } else {
          Log.Warn("NavMesh cannot load data file from " + StaticColliders3DTrianglesData.Id);
        }
      }

      // Guarantees a non-null table after Loaded even when no data asset was linked or it could
      // not be found.
      if (StaticColliders3DTriangles == null) {
        StaticColliders3DTriangles = new SortedDictionary<Int32, TriangleCCW[]>();
      }

      InitNavMeshes(resourceManager);
    }

    /// <summary>
    /// Each region gets its array position as a Byte index; an error is logged from index 64 up,
    /// but the entry is still added. A repeated region name or navmesh Name makes Dictionary.Add
    /// throw.
    /// </summary>
    void InitNavMeshes(IResourceManager resourceManager) {
      RegionMap = new Dictionary<String, Int32>();
      if (Regions != null) {
        for (Byte i = 0; i < Regions.Length; ++i) {
          RegionMap.Add(Regions[i], i);
          if (i >= sizeof(UInt64) * 8) {
            Log.Error("NavMesh has too many regions. Only 64 allowed.");
          }
        }
      }

      NavMeshes = new Dictionary<String, NavMesh>();
      if (NavMeshLinks != null) {
        foreach (var pair in NavMeshLinks) {
          var navMesh = (NavMesh)resourceManager.GetAsset(pair.Id, true);
          NavMeshes.Add(navMesh.Name, navMesh);
        }
      }
    }

    /// <summary>
    /// Returns null for a null name, for an unknown name, or when called before Loaded has built
    /// NavMeshes.
    /// </summary>
    public NavMesh GetNavMesh(String name) {
      NavMesh result = null;
      if (NavMeshes != null && name != null) {
        NavMeshes.TryGetValue(name, out result);
      }
      return result;
    }

    /// <summary>
    /// Values below 1 become 1. Above FP.UseableMax / 2, the size is cut to that half when the
    /// bucketing and sorting axes match (both X or both Y); otherwise it is cut to FP.UseableMax
    /// only if it exceeds that. Values in range are left alone.
    /// </summary>
    public void EnsurePhysicsWorldSizeInValidRange() {
      if (WorldSize < 1) {
        WorldSize = 1;
      } else if (WorldSize > FP.UseableMax / 2) {
        if ((BucketingAxis == PhysicsCommon.BucketAxis.X && SortingAxis == PhysicsCommon.SortAxis.X) ||
            (BucketingAxis == PhysicsCommon.BucketAxis.Y && SortingAxis == PhysicsCommon.SortAxis.Y))
        {
          WorldSize = (FP.UseableMax / 2).AsInt;
        }
        else if (WorldSize > FP.UseableMax)
        {
          WorldSize = FP.UseableMax.AsInt;
        }
      }
    }

    [Quantum.Inspector.Tooltip(
      "The physics scene size in the bucketing axis. The broad phase is clamped by a bounding box of all physics entries between -WorldSize/2 to WorldSize/2. " +
      "It is therefore crucial to ensure the world is big enough to encompass all entities. If an entity is outside the world, it will cost you performance as it is added to either " +
      "the first or last bucket. Everything outside the bounding box is considered to be at the world's edge, from the physics engine perspective, which will result in false collision candidates. " + 
      "In the non bucketing axis, the physics world is only limited by the value range of FP.UsableMin to FP.UsableMax.")]
    [Quantum.Inspector.Header("Physics Settings")]
    public Int32 WorldSize = 256;

    [Quantum.Inspector.Tooltip(
      "The amount of buckets used in the broad phase, which are resolved in parallel. Use a reasonable amount according to how many physics entries (colliders) you have. " +
      "Too many buckets and the handling overhead increases without any performance gain because there are only few entries in each one; too few buckets and " +
      "there will be an excessive amount of entries in each, slowing down the broad phase performance.")]
    public Int32 BucketsCount = 16;
    
    [Quantum.Inspector.Tooltip("Regular queries (overlaps and raycasts) use a stabbing approach for checking as few entries as possible in the buckets subdivisions. " +
    "Tweak the number in accordance with the expected amount of entries and regular queries you perform. Too many subdivisions will add overhead without " +
    "performance, while too few will result in queries taking longer to resolve, because they will have to check too many entries.")]
    public Int32 BucketsSubdivisions = 8;

    [Quantum.Inspector.Tooltip("Physics entries are put into buckets according to their position in the bucketing axis.")]
    public PhysicsCommon.BucketAxis BucketingAxis = PhysicsCommon.BucketAxis.X;
    
    [Quantum.Inspector.Tooltip("The queries in a bucket are sorted according to their position in the sorting axis.")]
    public PhysicsCommon.SortAxis SortingAxis = PhysicsCommon.SortAxis.Y;

    [Quantum.Inspector.Tooltip(
      "Defines the size of the cells into which the 3D triangle soup is divided. This number should be adapted based on how dense the meshes' triangles density to get a " +
      "reasonable amount of triangles per cell. For better visualization enable related fields in the QuantumEditorSettings asset's Collider gizmos section." +
      "This will affect the performance of both the broad phase and regular queries." +
      "Use the Task Profiler to analyse the performance and find the most suitable number for your game. ")]
    public Int32 TriangleMeshCellSize = 4;

    [Obsolete("Added to allow backwards compatibility of the new triangle serialization code.")]
    [Quantum.Inspector.HideInInspector]
    public Boolean OptionalTriangleMetadataSerializationEnabled = false;
    [Quantum.Inspector.Tooltip("If triangles metadata should be serialized (true) or recomputed (false)")]
    public Boolean SerializeTrianglesMetadata = false;
  }

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefNavMesh : IEquatable<AssetRefNavMesh> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    // implicit operators
    public static implicit operator AssetRefNavMesh(NavMesh value) {
      // A null navmesh yields the default reference, whose zero Id is invalid.
      return value == null ? default(AssetRefNavMesh) : new AssetRefNavMesh {
        Id = value.Guid,
      };
    }

    public override String ToString() => AssetRef.ToString(Id);
    #region IEquatable<AssetRefNavMesh> interface
    public Boolean Equals(AssetRefNavMesh other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefNavMesh && Equals((AssetRefNavMesh)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    #endregion
  }


  public static class AssetRefNavMeshExt {
    /// <summary>
    /// Tries retrieving an asset of the referenced type.
    /// </summary>
    public static NavMesh FindAsset(this Quantum.Core.FrameBase f, AssetRefNavMesh assetRef) => f.FindAsset<NavMesh>(assetRef.Id);
  }
}
