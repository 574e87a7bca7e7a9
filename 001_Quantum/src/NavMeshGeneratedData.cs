namespace Quantum {
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// Portals connect 2 neighboring triangles, the correct portal base per border will be calculated later on the fly.
  /// </summary>
  [Serializable]
  public struct NavMeshPortal {
    /// <summary>
    /// Index of the left vertex.
    /// </summary>
    public Int32 LeftVertex;
    
    /// <summary>
    /// Index of the right vertex.
    /// </summary>
    public Int32 RightVertex;

    /// <summary>
    /// Index of the neighboring triangle.
    /// </summary>
    public Int32 Neighbor;

    /// <summary>
    /// Reads and writes share this one method, so the field order here is the wire format;
    /// reordering breaks data written earlier.
    /// </summary>
    public void Serialize(ByteStream stream, Boolean write) {
      LeftVertex = stream.Serialize(write, LeftVertex);
      RightVertex = stream.Serialize(write, RightVertex);
      Neighbor = stream.Serialize(write, Neighbor);
    }
  }

  [Serializable]
  public unsafe struct NavMeshTriangle {

    /// <summary>
    /// Index of the vertex 0, counter-clockwise ordering
    /// </summary>
    public Int32 Vertex0;
    /// <summary>
    /// Index of the vertex 1, counter-clockwise ordering
    /// </summary>
    public Int32 Vertex1;
    /// <summary>
    /// Index of the vertex 2, counter-clockwise ordering
    /// </summary>
    public Int32 Vertex2;

    /// <summary>
    /// Triangle center.
    /// </summary>
    public FPVector3 Center;
    /// <summary>
    /// Triangle normal.
    /// </summary>
    public FPVector3 Normal;

    /// <summary>
    /// The adjacent triangles of this triangle. They are calculated by matching the edges that belong to two triangles.
    /// </summary>
    public NavMeshPortal[] Neighbors;

    /// <summary>
    /// The links that start at this triangle.
    /// </summary>
    public Int32[] Links;

    /// <summary>
    /// Links the border indices.
    /// </summary>
    public Int32[] Borders;
    
    /// <summary>
    /// Navigation layers.
    /// </summary>
    public NavMeshRegionMask Regions;

    /// <summary>
    /// Regions cost.
    /// </summary>
    public FP Cost;
    
    /// <summary>
    /// Field order is the byte layout for both directions; keep it in step with any stored data.
    /// </summary>
    public void Serialize(ByteStream stream, Boolean write) {
      Vertex0 = stream.Serialize(write, Vertex0);
      Vertex1 = stream.Serialize(write, Vertex1);
      Vertex2 = stream.Serialize(write, Vertex2);
      Center = stream.Serialize(write, Center);
      Normal = stream.Serialize(write, Normal);
      // The array length goes first, so on read the array exists (or is null) before the loop
      // fills each portal in place.
      Neighbors = stream.SerializeArrayLength(write, Neighbors);
      // A null neighbor array gets no elements serialized, so empty and null both round-trip
      // without touching the stream further.
      if (Neighbors != null) {
        for(Int32 i = 0; i < Neighbors.Length; ++i) {
          Neighbors[i].Serialize(stream, write);
        }
      }
      Links = stream.SerializeIntArray(write, Links);
      Borders = stream.SerializeIntArray(write, Borders);
      Regions.Serialize(stream, write);
      Cost = stream.Serialize(write, Cost);
    }
  }

  [Serializable]
  public unsafe struct NavMeshVertex {
    /// <summary>
    /// Vertex position.
    /// </summary>
    public FPVector3 Point;
    
    /// <summary>
    /// The ordered borders indices.
    /// </summary>
    public Int32[]Borders;

    public void Serialize(ByteStream stream, Boolean write) {
      Point = stream.Serialize(write, Point);
      Borders = stream.SerializeIntArray(write, Borders);
    }
    
    /// <summary>
    /// Averages the normals of the borders at this vertex that are active for the region mask, then
    /// renormalizes. With no active borders it returns zero.
    /// </summary>
    public static FPVector3 CalculateNormal(Int32 vertexIndex, NavMesh navmesh, NavMeshRegionMask regionMask) {
      FPVector3 normalSum = FPVector3.Zero;
      Int32 active = 0;
      for (Int32 b = 0; b < navmesh.Vertices[vertexIndex].Borders.Length; ++b) {
        Int32 borderIdx = navmesh.Vertices[vertexIndex].Borders[b];
        if (navmesh.IsBorderActive(borderIdx, regionMask)) {
          // Sums raw fixed-point values straight, skipping FP operator overhead; the division by
          // active follows.
          normalSum.X.RawValue += navmesh.Borders[borderIdx].Normal.X.RawValue;
          normalSum.Y.RawValue += navmesh.Borders[borderIdx].Normal.Y.RawValue;
          normalSum.Z.RawValue += navmesh.Borders[borderIdx].Normal.Z.RawValue;
          ++active;
        }
      }

      if (active > 0) {
        normalSum.X.RawValue /= active;
        normalSum.Y.RawValue /= active;
        normalSum.Z.RawValue /= active;

        // Squared length in 16.16 raw units: each product is shifted right 16 to stay in the same
        // scale, so a unit vector gives about 65536.
        Int64 sqrMagnitude = ((normalSum.X.RawValue * normalSum.X.RawValue) >> 16) + ((normalSum.Y.RawValue * normalSum.Y.RawValue) >> 16) + ((normalSum.Z.RawValue * normalSum.Z.RawValue) >> 16);
        if (sqrMagnitude > 0) {
          // Skips the square root when the average is already within 0.001 of unit length, as with
          // a single active border or parallel borders.
          if (Math.Abs(sqrMagnitude - FP._1.RawValue) > FP.EN3.RawValue) {
            // 1<<32 over the raw root yields the inverse magnitude in 16.16 raw form; e.g. a
            // length of 0.5 (raw 32768) gives raw 131072, meaning 2.
            Int64 invMagnitude = ((Int64)1 << 32) / FPMath.SqrtRaw(sqrMagnitude);

            // The product of two 16.16 raw values is shifted right 16 to bring it back to 16.16.
            normalSum.X.RawValue = (normalSum.X.RawValue * invMagnitude) >> 16;
            normalSum.Y.RawValue = (normalSum.Y.RawValue * invMagnitude) >> 16;
            normalSum.Z.RawValue = (normalSum.Z.RawValue * invMagnitude) >> 16;
          }
        }
      }
      return normalSum;
    }
  }

  [Serializable]
  public struct NavMeshBorder {
    
    /// <summary>
    /// Border origin.
    /// </summary>
    public FPVector3 V0;
    
    /// <summary>
    /// Border point 1.
    /// </summary>
    public FPVector3 V1;
    
    /// <summary>
    /// Normalized border, perpendicular to border and surface normal (V0 - V1) x (N)
    /// </summary>
    public FPVector3 Normal;

    /// <summary>
    /// Navigation layers.
    /// </summary>
    public NavMeshRegionMask Regions;
    
    /// <summary>
    /// Offmesh layers.
    /// </summary>
    public NavMeshRegionMask RegionsOffmesh;
    
    /// <summary>
    /// RegionsOffmesh is written before Regions, the reverse of the field declaration order; the
    /// stream format depends on this order.
    /// </summary>
    public void Serialize(ByteStream stream, Boolean write) {
      V0 = stream.Serialize(write, V0);
      V1 = stream.Serialize(write, V1);
      Normal = stream.Serialize(write, Normal);
      RegionsOffmesh.Serialize(stream, write);
      Regions.Serialize(stream, write);
    }
  }
  
  [Serializable]
  public unsafe struct NavMeshBorderNode {
    public Int32[] Borders;
    public void Serialize(ByteStream stream, Boolean write) {
      Borders = stream.SerializeIntArray(write, Borders);
    }
  }
  
  [Serializable]
  public unsafe struct NavMeshTriangleNode {
    public Int32[] Triangles;
    public void Serialize(ByteStream stream, Boolean write) {
      Triangles = stream.SerializeIntArray(write, Triangles);
    }
  }
  
  /// <summary>
  /// Links are settable connections between triangles.
  /// </summary>
  [Serializable]
  public struct NavMeshLink {
    /// <summary>
    /// Starting position.
    /// </summary>
    public FPVector3 Start;

    /// <summary>
    /// Ending position.
    /// </summary>
    public FPVector3 End;

    /// <summary>
    /// Triangle where the link starts from.
    /// </summary>
    public Int32 Triangle;

    /// <summary>
    /// The cost override for traveling this link.
    /// </summary>
    public FP CostOverride;

    /// <summary>
    /// Navigation regions blocking this link.
    /// </summary>
    public NavMeshRegionMask Region;
    public String Name;

    /// <summary>
    /// Name goes last as a variable-length string; every fixed-size field before it is read first.
    /// </summary>
    public void Serialize(ByteStream stream, Boolean write) {
      Start = stream.Serialize(write, Start);
      End = stream.Serialize(write, End);
      Triangle = stream.Serialize(write, Triangle);
      CostOverride = stream.Serialize(write, CostOverride);
      Region.Serialize(stream, write);
      Name = stream.SerializeString(write, Name);
    }
  }
  
  /// <summary>
  /// Used when baking the grid to find the triangles near by a tile.
  /// </summary>
  [Serializable]
  public unsafe struct NavMeshTriangleCenterGridNode {
    /// <summary>
    /// The triangles near by a cube defined by the node position and the cell size.
    /// </summary>
    public Int32[] Triangles;
    public void Serialize(ByteStream stream, Boolean write) {
      Triangles = stream.SerializeIntArray(write, Triangles);
    }
  }
}
