/*
 * Defines a guid reference to a terrain collider asset, and the collider itself: a square height
 * grid with an optional per-cell hole bitmask. Bake turns each grid cell that is not a hole into
 * two triangles tagged with a static data index and stores them for the Triangles property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum {
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefTerrainCollider : IEquatable<AssetRefTerrainCollider> {
    public const Int32 SIZE = 8;
    [FieldOffset(0)] public AssetGuid Id;

    public override String ToString() {
      return AssetRef.ToString(Id);
    }

    public Boolean Equals(AssetRefTerrainCollider other) {
      return Id.Equals(other.Id);
    }

    public override Boolean Equals(System.Object obj) {
      return obj is AssetRefTerrainCollider assetRef && Equals(assetRef);
    }

    public override Int32 GetHashCode() {
      return Id.GetHashCode();
    }
  }

  [Serializable]
  public class TerrainCollider : AssetObject, IBuiltInAssetObject {
    [HideInInspector] public FP[]   HeightMap;
    [HideInInspector] public ulong[] HoleMask;
    private const            int    HoleMaskBitsPerBlock = 64;

    public FPVector3             Position;
    public FPVector3             Scale;
    public Int32                 Resolution;
    public AssetRefPhysicsMaterial PhysicsMaterial;

    private TriangleCCW[] _triangles;

    public TriangleCCW[] Triangles {
      get { return _triangles; }
    }

    /// <summary>
    /// Cell (x, y) maps to bit idx % 64 of word idx / 64, where idx is x * Resolution + y. With
    /// Resolution 100, cell (1, 30) gives idx 130, which is bit 2 of word 2. A null mask or an
    /// index beyond the mask counts as no hole.
    /// </summary>
    public bool IsHole(int x, int y) {
      var idx = x * Resolution + y;
      if (HoleMask == null || idx < 0 || idx >= HoleMask.Length * HoleMaskBitsPerBlock) {
        return false;
      }
      return (HoleMask[idx / HoleMaskBitsPerBlock] & (1UL << (idx % HoleMaskBitsPerBlock))) != 0;
    }

    /// <summary>
    /// Unlike IsHole, an index outside the mask throws instead of being ignored.
    /// </summary>
    public void SetHole(int x, int y) {
      var idx = x * Resolution + y;
      if (idx < 0 || idx >= HoleMask.Length * HoleMaskBitsPerBlock) {
        throw new System.ArgumentOutOfRangeException($"Index '{x}' and '{y}' are outside of the terrain hole data. Resolution: {Resolution}. Hole data length: {HoleMask.Length}");
      }

      HoleMask[idx / HoleMaskBitsPerBlock] |= (1UL << (idx % HoleMaskBitsPerBlock));
    }
    
    public void Bake(Int32 staticId) {
      var triangles = new List<TriangleCCW>();
      
      // The proportions are 1 / Scale, so x / qcubeProportionX equals x * Scale.X and triSizeX
      // equals Scale.X. With Scale.X = 2, column 3 starts at 6 and ends at 8.
      FP qcubeProportionX = FP._1 / Scale.X;
      FP qcubeProportionZ = FP._1 / Scale.Z;
      
      FP triSizeX         = FP._1 / qcubeProportionX;
      FP triSizeZ         = FP._1 / qcubeProportionZ;
      
      // The loops cover (Resolution - 1) squared cells, since each cell also reads the next row
      // and column. Resolution 3 gives 4 cells and at most 8 triangles.
      for (var x = 0; x < Resolution - 1; ++x)
      for (var z = 0; z < Resolution - 1; ++z) {
        if (IsHole(x, z)) {
          continue;
        }

        // Heights are stored with x as the major index: the height of point (x, z) is HeightMap[z
        // + x * Resolution].
        var vertexBottomLeft  = new FPVector3(x / qcubeProportionX,       HeightMap[z + x * Resolution],       z / qcubeProportionZ) + Position;
        var vertexBottomRight = new FPVector3(x / qcubeProportionX + triSizeX, HeightMap[z + (x + 1) * Resolution], z / qcubeProportionZ) + Position;

        var vertexTopLeft  = new FPVector3(x / qcubeProportionX,       HeightMap[z + 1 + x * Resolution],       z / qcubeProportionZ + triSizeZ) + Position;
        var vertexTopRight = new FPVector3(x / qcubeProportionX + triSizeX, HeightMap[z + 1 + (x + 1) * Resolution], z / qcubeProportionZ + triSizeZ) + Position;

        // The two triangles split the cell along the diagonal from bottom-left to top-right, and
        // both keep counter-clockwise order before their normals are computed.
        var triCCW1 = new TriangleCCW {
          A               = vertexBottomLeft,
          B               = vertexBottomRight,
          C               = vertexTopRight,
          StaticDataIndex = staticId,
        };
        triCCW1.ComputeNormal();

        var triCCW2 = new TriangleCCW {
          A               = vertexTopRight,
          B               = vertexTopLeft,
          C               = vertexBottomLeft,
          StaticDataIndex = staticId,
        };
        triCCW2.ComputeNormal();

        triangles.Add(triCCW1);
        triangles.Add(triCCW2);
      }

      _triangles = triangles.ToArray();
    }

    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);
  }
}
