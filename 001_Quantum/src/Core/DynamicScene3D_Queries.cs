/*
 * Answers spatial queries against the physics scene: shape overlaps, and line and ray casts. Each
 * query finds the broadphase grid cells it covers and visits the dynamic entities and then the
 * static ones in each cell. A per-query sequence number is stamped on each entity so that an
 * entity listed in several cells is tested only once. Overlaps reuse a scratch entity and the pair
 * collision solvers with a pooled manifold, while line casts test spheres and boxes directly. Hits
 * collect in a DynamicHits3D taken from DynamicHits3D.Alloc.
 */
using Photon.Deterministic;

namespace Quantum.Core {
  using Math = Photon.Deterministic.FPMath;

  public unsafe partial class DynamicScene3D {
    
    /// <summary>
    /// Overlaps a shape against all scene entities.
    /// </summary>
    /// <returns><see cref="DynamicHits3D"/> that contains all overlaps.</returns>
    public DynamicHits3D OverlapShape(Transform3D transform, DynamicShape3D shape, int layermask = ~0, OverlapOptions options = 0) {
      return OverlapShape(transform.Position, transform.Rotation, shape, layermask, options);
    }

    private const int LAYER_COUNT = 32;

    /// <summary>
    /// Overlaps a shape against all scene entities.
    /// </summary>
    /// <returns><see cref="DynamicHits3D"/> that contains all overlaps.</returns>
    public DynamicHits3D OverlapShape(FPVector3 center, FPQuaternion rotation, DynamicShape3D shape, int layermask = ~0, OverlapOptions options = 0) {
      // Raising the counter makes every entity's stored OverlapSequence stale, so the checks below
      // test each entity at most once in this query, even when it appears in several cells.
      _contextData._overlapSequence3D++;
      Transform3D transform = new Transform3D {
        Position =  center,
        Rotation = rotation
      };
      DynamicBody3D body = new DynamicBody3D();
      body.SetShape(shape);
      
      // The scratch entity points at the stack locals transform and body, so these pointers are
      // only meaningful until this method returns.
      _overlapEntity.Transform3D = &transform;
      _overlapEntity.DynamicBody = &body;
      
      // ChangeBase reads RotationInverse from the reference entity when a box solver runs, so it
      // must be filled before any solver call.
      _overlapEntity.CalculateRotations();

      DynamicHits3D hits = DynamicHits3D.Alloc();
      var gmm = _contextData._broadphaseData3D.GetBounds(center, shape.BroadRadius);

      int minX = gmm.MinX;
      int minY = gmm.MinY;
      int maxX = gmm.MaxX;
      int maxY = gmm.MaxY;

      for (int x = minX; x <= maxX; x++) {
        for (int y = minY; y <= maxY; y++) {
          // Cells are stored row by row. For example, with a grid size of 64, cell (3, 2) is index
          // 3 + 2 * 64 = 131.
          int i = x + y * _contextData._broadphaseData3D._gridSize;
          var cell = _contextData._broadphaseData3D.BroadphaseCells[i];

          // The number of valid dynamic entries in a cell is kept in a separate count array, so
          // the loop reads only that many slots of cell.DynamicEntities.
          int dynamicSize = _contextData._broadphaseData3D._broadphaseCellsDynamicCount[i];

          if ((options & OverlapOptions.SkipDynamic) == 0) {
            for (int r = dynamicSize - 1; r >= 0; r--) {
              var e = cell.DynamicEntities[r];

              if (e.OverlapSequence != _contextData._overlapSequence3D) {
                e.OverlapSequence = _contextData._overlapSequence3D;
                // The query entity is always passed as A, so the solver is chosen by [query
                // shape][scene entity shape].
                CheckOverlapSceneEntities(_overlapEntity, e, hits, layermask, false);
              }
            }
          }

          if ((options & OverlapOptions.SkipStatic) == 0) {
            for (int r = cell.StaticEntitiesCount - 1; r >= 0; r--) {
              var e = cell.StaticEntities[r];
              if (e.OverlapSequence != _contextData._overlapSequence3D) {
                e.OverlapSequence = _contextData._overlapSequence3D;
                CheckOverlapSceneEntities(_overlapEntity, e, hits, layermask, false);
              }
            }
          }
        }
      }

      return hits;
    }

    // Checks whether the query entity overlaps a scene entity and records a hit
    private unsafe void CheckOverlapSceneEntities(DynamicScene3DEntity a, DynamicScene3DEntity e, DynamicHits3D hits, int layermask, bool detailedManifold) {
      // If colliders are on layer which arent being interested
      if (((1 << e.DynamicBody->Layer) & layermask) == 0) {
        // Layer is a bit index into the mask. With the default mask ~0 every layer passes, and a
        // body on layer 3 needs bit 8 set.
        return;
      }

      // cache pool
      Manifold3D m = GetPair();

      // No detailed manifold is requested. The solver only has to decide whether Ignore gets set.
      _collisionSolvers[(int)a.DynamicBody->Shape.Type][(int)e.DynamicBody->Shape.Type](a, e, detailedManifold, m);

      if (!m.Ignore) {
        DynamicHit3D hit;
        hit.Entity = e.Entity;
        // Overlap hits carry a zero Point. Only Entity and StaticData describe the hit.
        hit.Point = new FPVector3();
        hit.StaticData = e.StaticData;
        hits.Add(hit);
      }

      // The manifold goes back to the pool whether or not a hit was recorded.
      ReleasePair(m);
    }

    public DynamicHits3D Raycast(FPVector3 origin, FPVector3 direction,FP distance, int layermask = ~0, LinecastOptions options = 0) {
      FPVector3 end = new FPVector3();
      // The end point is origin + direction * distance in raw fixed point, with >> 16 rescaling
      // the product. Because direction is not normalized here, the segment length is |direction| *
      // distance. For example, direction (1,0,0) with distance 5 gives end = origin + (5,0,0).
      end.X.RawValue = origin.X.RawValue + ((direction.X.RawValue * distance.RawValue) >> 16);
      end.Y.RawValue = origin.Y.RawValue + ((direction.Y.RawValue * distance.RawValue) >> 16);
      end.Z.RawValue = origin.Z.RawValue + ((direction.Z.RawValue * distance.RawValue) >> 16);
      return Linecast(origin, end, layermask, options);
    }
    public DynamicHits3D Linecast(FPVector3 start, FPVector3 end, int layermask = ~0, LinecastOptions options = 0) {
      _contextData._overlapSequence3D++;

      // The untouched world-space endpoints are kept for the exact shape tests, because start and
      // end are converted to grid units below.
      FPVector3 start1 = start;
      FPVector3 end1 = end;

      DynamicHits3D res = DynamicHits3D.Alloc();

      bool normal = (options & LinecastOptions.SkipNormal) == 0;

      // The grid spans X and Z only, and the offset's Y component shifts world Z. After dividing
      // by the node size, the integer part of each coordinate is the cell coordinate.
      start.X = start.X + _contextData._broadphaseData3D._worldOffsetInverse.X;
      start.Z = start.Z + _contextData._broadphaseData3D._worldOffsetInverse.Y;

      end.X = end.X + _contextData._broadphaseData3D._worldOffsetInverse.X;
      end.Z = end.Z + _contextData._broadphaseData3D._worldOffsetInverse.Y;

      start = start /_contextData._broadphaseData3D._gridNodeSize;
      end = end /_contextData._broadphaseData3D._gridNodeSize;

      // The walk visits 1 + |cell dx| + |cell dz| cells, counted in ierror. For example, going
      // from cell (2,3) to cell (5,1) visits 1 + 3 + 2 = 6 cells.
      FP differenceX = end.X - start.X, differenceY = end.Z - start.Z;
      FP differenceXAbs = Math.Abs(differenceX), differenceYAbs = Math.Abs(differenceY);

      int x = start.X.AsInt;
      int z = start.Z.AsInt;
      FP error;
      int ierror = 1;
      int stepX, stepY;

      if (differenceX == 0) {
        stepX = 0;
        // With no X movement, error stays very large, so every step moves along Z.
        error = FP.MaxValue;
      }
      else if (end.X > start.X) {
        stepX = 1;
        ierror += end.X.AsInt - x;
        // error compares (distance to the next X boundary * |dz|) with (distance to the next Z
        // boundary * |dx|). For example, from (0.5, 0.2) to (2.5, 0.9): error = 0.5 * 0.7 - 0.8 *
        // 2 = -1.25, so the walk steps in X first.
        error = (start.X.AsInt + 1 - start.X) * differenceYAbs;
      }
      else {
        stepX = -1;
        ierror += x - end.X.AsInt;
        error = (start.X - start.X.AsInt) * differenceYAbs;
      }

      if (differenceYAbs == 0) {
        stepY = 0;
        // With no Z movement, error is forced to the minimum, so every step moves along X. If
        // neither axis moves, ierror is 1 and only the start cell is visited.
        error = FP.MinValue;
      }
      else {
        if (end.Z > start.Z) {
          stepY = 1;
          ierror += end.Z.AsInt - z;
          error -= (start.Z.AsInt + 1 - start.Z) * differenceXAbs;
        }
        else {
          stepY = -1;
          ierror += z - end.Z.AsInt;
          error -= (start.Z - start.Z.AsInt) * differenceXAbs;
        }
      }

      while (ierror > 0) {
        int i = x + z * _contextData._broadphaseData3D._gridSize;

        // Cells outside the grid are skipped instead of indexed. The walk still steps over them and
        // counts them toward ierror.
        if (i >= 0 && i < _contextData._broadphaseData3D.BroadphaseCells.Length) {
          var cell = _contextData._broadphaseData3D.BroadphaseCells[i];
          var dynamicSize = _contextData._broadphaseData3D._broadphaseCellsDynamicCount[i];

          if ((options & LinecastOptions.SkipDynamic) == 0) {
            for (int r = dynamicSize - 1; r >= 0; r--) {
              var e = cell.DynamicEntities[r];

              if (e.OverlapSequence != _contextData._overlapSequence3D) {
                e.OverlapSequence = _contextData._overlapSequence3D;
                // Shape tests use the world-space endpoints, not the grid-space ones.
                LinecastBody(res, e, start1, end1, layermask, normal);
              }
            }
          }

          if ((options & LinecastOptions.SkipStatic) == 0) {
            for (int r = cell.StaticEntitiesCount - 1; r >= 0; r--) {
              var e = cell.StaticEntities[r];

              if (e.OverlapSequence != _contextData._overlapSequence3D) {
                e.OverlapSequence = _contextData._overlapSequence3D;
                LinecastBody(res, e, start1, end1, layermask, normal);
              }
            }
          }
        }

        // Steps across whichever cell boundary the line reaches first, inside the grid or not. This
        // visits every cell the segment touches.
        if (error > 0) {
          z = z + stepY;
          error -= differenceXAbs;
        }
        else {
          x = x + stepX;
          error += differenceYAbs;
        }

        --ierror;
      }

      return res;
    }

    /// <summary>
    /// Only sphere and box bodies can produce a hit. Any other shape type falls through the switch
    /// without adding one.
    /// </summary>
    private unsafe void LinecastBody(DynamicHits3D hits, DynamicScene3DEntity b, FPVector3 start, FPVector3 end, int layermask, bool normal) {
      // Reject by layer
      if (((1 << b.DynamicBody->Layer) & layermask) == 0) {
        return;
      }

      DynamicHit3D hit;
      switch (b.DynamicBody->Shape.Type) {
        case DynamicShape3DType.Sphere:
          if (RaySphere(b.Transform3D->Position, b.DynamicBody->Shape.Sphere.Radius, start, end, out FPVector3 isecSphere)) {
            hit.Point = isecSphere;
            hit.Entity = b.Entity;
            hit.StaticData = b.StaticData;
            hits.Add(hit);
          }

          break;
        case DynamicShape3DType.Box:
          FPVector3 min = -b.DynamicBody->Shape.Box.Extents;
          FPVector3 max = b.DynamicBody->Shape.Box.Extents;

          FPVector3 dir = end - start;

          // The segment is moved into the box's local space, so the box becomes axis-aligned and
          // centred at the origin. The direction is normalized there.
          FPQuaternion q = FPQuaternion.Inverse(b.Transform3D->Rotation);
          FPVector3 origin = q * (start - b.Transform3D->Position);
          FPVector3 d = q * dir.Normalized;

          if (HitBoundingBox(min, max, origin, d, out FPVector3 isecBox)) {
            isecBox = b.Transform3D->Rotation * isecBox + b.Transform3D->Position;
            // Box hits lying farther from start than the segment length are rejected by comparing
            // squared distances.
            if ((isecBox - start).SqrMagnitude.RawValue <= dir.SqrMagnitude.RawValue) {
              hit.Point = isecBox;
              hit.Entity = b.Entity;
              hit.StaticData = b.StaticData;
              hits.Add(hit);
            }
          }

          break;
      }
    }

    /// <summary>
    /// For each axis the origin lies outside of, the box face nearest the origin becomes a
    /// candidate plane. The largest distance along the ray to these planes picks the plane where
    /// the ray enters the box, and the other two coordinates at that distance must lie within the
    /// box. An origin inside the box returns false.
    /// </summary>
    private static bool HitBoundingBox(FPVector3 minB, FPVector3 maxB, FPVector3 origin, FPVector3 dir, out FPVector3 coord) {
      bool inside = true;
      bool xt = false, yt = false, zt = false;
      coord = new FPVector3();
      
      FPVector3 candidate = new FPVector3();
      
      if (origin.X < minB.X) {
        candidate.X = minB.X;
        inside = false;
      } else if (origin.X > maxB.X) {
        candidate.X = maxB.X;
        inside = false;
      } else {
        xt = true;
      }

      if (origin.Y < minB.Y) {
        candidate.Y = minB.Y;
        inside = false;
      } else if (origin.Y > maxB.Y) {
        candidate.Y = maxB.Y;
        inside = false;
      } else {
        yt = true;
      }

      if (origin.Z < minB.Z) {
        candidate.Z = minB.Z;
        inside = false;
      } else if (origin.Z > maxB.Z) {
        candidate.Z = maxB.Z;
        inside = false;
      } else {
        zt = true;
      }

      if (inside) {
        coord = origin;
        return false;
      }

      FPVector3 dist;
      if (dir.X != 0 && !xt) {
        dist.X = (candidate.X - origin.X) / dir.X;
      }
      else {
        // -1 marks an axis that cannot be the entry plane. If every axis is -1 or negative, maxT <
        // 0 and the box is behind the origin.
        dist.X = -1;
      }

      if (dir.Y != 0 && !yt) {
        dist.Y = (candidate.Y - origin.Y) / dir.Y;
      }
      else {
        dist.Y = -1;
      }

      if (dir.Z != 0 && !zt) {
        dist.Z = (candidate.Z - origin.Z) / dir.Z;
      }
      else {
        dist.Z = -1;
      }

      int whichPlane = 0;
      FP maxT = dist.X;
      if (maxT < dist.Y) {
        whichPlane = 1;
        maxT = dist.Y;
      }

      if (maxT < dist.Z) {
        whichPlane = 2;
        maxT = dist.Z;
      }

      if (maxT < 0) {
        return false;
      }

      if (whichPlane != 0) {
        coord.X = origin.X + maxT * dir.X;
        if (coord.X < minB.X || coord.X > maxB.X) {
          return false;
        }
      }
      else {
        coord.X = candidate.X;
      }

      if (whichPlane != 1) {
        coord.Y = origin.Y + maxT * dir.Y;
        if (coord.Y < minB.Y || coord.Y > maxB.Y) {
          return false;
        }
      }
      else {
        coord.Y = candidate.Y;
      }

      if (whichPlane != 2) {
        coord.Z = origin.Z + maxT * dir.Z;
        if (coord.Z < minB.Z || coord.Z > maxB.Z) {
          return false;
        }
      }
      else {
        coord.Z = candidate.Z;
      }

      return true;
    }

    public bool RaySphere(FPVector3 center, FP radius, FPVector3 start, FPVector3 end, out FPVector3 intersection) {
      intersection = new FPVector3();
      FPVector3 direction = end - start;
      FPVector3 e = start - center;
      FP a, b;
      FPVector3 normal = direction.Normalized;
      // a is the near intersection distance along the unit direction. A hit beyond the segment
      // length is rejected.
      if (RaySphereIntersect(e, normal, radius, out a, out b)) {
        if (a.RawValue > direction.Magnitude.RawValue) {
          return false;
        }
        intersection = start + (normal * a);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Solves |p + t d|^2 = r^2 for a unit d, giving t = b ± sqrt(b^2 - |p|^2 + r^2) with b = -p·d.
    /// For example, p = (-5,0,0), d = (1,0,0), r = 1 gives b = 5, a = 1, i1 = 4 and i2 = 6. Because
    /// a negative i1 returns false, a start point inside the sphere reports no hit.
    /// </summary>
    private bool RaySphereIntersect(FPVector3 p, FPVector3 d, FP r, out FP i1, out FP i2) {
      i1 = 0;
      i2 = 0;
      FP a;
      FP b = -FPVector3.Dot(p, d);
      a = b * b - FPVector3.Dot(p, p) + r * r;
      if (a < 0) return false;
      a = Math.Sqrt(a);

      i1 = b - a;
      i2 = b + a;
      if (i2 < 0) return false;
      if (i1 < 0) return false;
      return true;
    }
  }
}
