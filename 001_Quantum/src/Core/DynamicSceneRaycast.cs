/*
 * Provides line, ray and shape queries over the broadphase grid. Linecast walks the cells the
 * segment crosses and tests each entity in them once, using the overlap sequence stamp. Circles,
 * boxes and polygons are then intersected exactly in world or local space. OverlapShape wraps the
 * query shape in a reusable scratch entity and runs the same narrowphase solvers used by the
 * simulation.
 */
using System;
using Photon.Deterministic;

namespace Quantum.Core {
  public partial class DynamicScene {
    /// <summary>
    /// Bit flags that can be combined to skip normal computation, static entities or dynamic
    /// entities.
    /// </summary>
    [Flags]
    public enum LinecastOptions {
      SkipNormal       = 1 << 0,
      SkipStatic       = 1 << 1,
      SkipDynamic      = 1 << 2
    }
    
    private ProfilerStopwatch _profiler = new ProfilerStopwatch("Physics2D");
    /// <summary>
    /// Scratch arrays for LineBoxLocalSpace, reused by every call on this scene.
    /// </summary>
    private FP[] _lineBoxLocalSpaceP = new FP[4];
    private FP[] _lineBoxLocalSpaceQ = new FP[4];
    
    /// <summary>
    /// Finds all the shapes intersected by a line defined by pointA and pointB using the
    /// supplied length.
    /// </summary>
    public DynamicHits Raycast(FPVector2 origin, FPVector2 direction, FP distance, Int32 layermask = -1, LinecastOptions options = 0) {
      // The target is origin + direction · distance. The direction is not normalized here, so its
      // length scales the reach. For example, (0.5, 0) with distance 10 reaches 5 units.
      FPVector2 target = default;
      target.X.RawValue = origin.X.RawValue + ((direction.X.RawValue * distance.RawValue) >> 16);
      target.Y.RawValue = origin.Y.RawValue + ((direction.Y.RawValue * distance.RawValue) >> 16);
      return Linecast(origin, target, FP._0, layermask, options);
    }

    /// <summary>
    /// Finds all the shapes intersected by a line defined by pointA and pointB using the
    /// supplied length.
    /// </summary>
    public DynamicHits Raycast(FPVector2 origin, FPVector2 direction, FP distance, FP verticalOffset, Int32 layermask = -1, LinecastOptions options = 0) {
      FPVector2 target = default;
      target.X.RawValue = origin.X.RawValue + ((direction.X.RawValue * distance.RawValue) >> 16);
      target.Y.RawValue = origin.Y.RawValue + ((direction.Y.RawValue * distance.RawValue) >> 16);
      return Linecast(origin, target, verticalOffset, layermask, options);
    }

    public DynamicHits Linecast(FPVector2 start, FPVector2 end, Int32 layermask = -1, LinecastOptions options = 0) {
      return Linecast(start, end, FP._0, layermask, options);
    }
    
    /// <summary>
    /// Walks the grid cells along the segment and tests each entity found once. Hits are gathered
    /// in cell order.
    /// </summary>
    public DynamicHits Linecast(FPVector2 start, FPVector2 end, FP verticalOffset, Int32  layermask = -1, LinecastOptions options = 0) {
      _contextData._overlapSequence++;

      // The unmodified world endpoints are kept for the exact shape tests, because start and end
      // are turned into grid coordinates below.
      var realStart = start;
      var realEnd   = end;

      var result = DynamicHits.Alloc();
      var checkNormal = (options & LinecastOptions.SkipNormal) == 0;
      
      // Step 1: Rasterise Line using Bresenham Line Algorithm
      start += _contextData._broadphaseData2D._worldOffsetInverse;
      end += _contextData._broadphaseData2D._worldOffsetInverse;
    
      // After removing the world offset, dividing by the node size turns world units into cell
      // units.
      start /= _contextData._broadphaseData2D._gridNodeSize;
      end /= _contextData._broadphaseData2D._gridNodeSize;

      FP endX   = end.X;
      FP startX = start.X;
      FP endY   = end.Y;
      FP startY = start.Y;
      
      FP dx = FPMath.Abs( endX - startX );
      FP dy = FPMath.Abs( endY - startY );

      var xx = startX.AsInt;
      var yy = startY.AsInt;

      // Cells to visit: 1 plus every X and Y boundary crossed. For example, (0.5, 0.5) to (2.5,
      // 1.5) gives 1 + 2 + 1 = 4.
      Int32 n = 1;
          
      Int32 x_inc, y_inc;
      FP Error;

      // Zero dx = Vertical Line
      if (dx == 0) {
        x_inc = 0;
        // With no X movement, the huge error always chooses a Y step.
        Error = FP.MaxValue;
      } else if (endX > startX) { // End is bigger
        x_inc =  1;
        n += endX.AsInt - xx;
        // Distance to the next X cell boundary, scaled by dy. Error compares the X and Y boundary
        // distances, each scaled by the other axis's length.
        Error = ((startX.AsInt + 1 - startX) * dy);
      } else { // Start is bigger
        x_inc =  -1;
        n += xx - endX.AsInt;
        Error = ((startX - startX.AsInt) * dy);
      }

      // Zero dy = Horizontal line
      if (dy == 0) {
        y_inc = 0;
        // With no Y movement, Error is forced negative so only X steps happen. If both dx and dy
        // are zero, n stays 1 and only the start cell is visited.
        Error = FP.MinValue;
      } else if (endY > startY) { // Positive slope
        y_inc =  1;
        n   +=  endY.AsInt - yy;
        // For the example above, Error = 0.5·1 - 0.5·2 = -0.5. The steps then go X, Y, X, visiting
        // (0,0), (1,0), (1,1) and (2,1).
        Error -= ((startY.AsInt + 1 - startY) * dx);
      } else { // Negative slope
        y_inc = -1;
        n   +=  yy - endY.AsInt;
        Error -= ((startY - startY.AsInt) * dx);
      }
          
      for (; n > 0; --n) {
        var ind = xx + yy * _contextData._broadphaseData2D._gridSize;
        // Out of bounds checking
        if (ind >= 0 && ind < _contextData._broadphaseData2D.BroadphaseCells.Length) {
          var c = _contextData._broadphaseData2D.BroadphaseCells[ind];
          var cc = _contextData._broadphaseData2D._broadphaseCellsDynamicCount[ind];

          if ((options & LinecastOptions.SkipDynamic) == 0) {
            for (var i = cc - 1; i >= 0; --i) {
              DynamicSceneEntity b = c.DynamicEntities[i];
              if (b.OverlapSequence != _contextData._overlapSequence) {
                b.OverlapSequence = _contextData._overlapSequence;
              
                // Dynamic Collider
                LinecastBody(result, b, realStart, realEnd, verticalOffset, layermask, checkNormal);
              }
            }
          }

          if ((options & LinecastOptions.SkipStatic) == 0) {
            for (var i = c.StaticEntitiesCount - 1; i >= 0; --i) {
              DynamicSceneEntity b = c.StaticEntities[i];
              
              if (b.OverlapSequence != _contextData._overlapSequence) {
                b.OverlapSequence = _contextData._overlapSequence;
                
                // Static Collider
                LinecastBody(result, b, realStart, realEnd, verticalOffset, layermask, checkNormal);
              }
            }
          }
        }

        // A positive error means the Y boundary is crossed first. Each step moves to exactly one
        // neighbouring cell.
        if (Error > 0) {
          yy += y_inc;
          Error -= dx;
        } else {
          xx += x_inc;
          Error += dy;
        }
      }
      
      return result;
    }

    /// <summary>
    /// Tests one entity against the world-space segment. It applies the layer mask, then the
    /// vertical filter, then a shape-specific test, and appends a hit with a world point and, if
    /// requested, a normal.
    /// </summary>
    private unsafe void LinecastBody(DynamicHits hits, DynamicSceneEntity b, FPVector2 start, FPVector2 end, FP verticalOffset, Int32 layermask, Boolean calculateNormal) {
      if (((1 << (*b.DynamicBody).Layer) & layermask) == 0) {
        return;
      }

      DynamicHit hit = new DynamicHit();
      if ((*_settings).UseVerticalTransform) {
        var bVertical = b.Transform2DVertical;
        if (bVertical != null) {
          // The offset must lie within [Position, Position + Height], edges included. For example,
          // Position 0 and Height 2 accept offset 1 and reject offset 3.
          if (!(verticalOffset.RawValue >= bVertical->Position.RawValue && bVertical->Position.RawValue + bVertical->Height.RawValue >= verticalOffset.RawValue)) {
            return;
          }
        }
      }
      
      var shape = (*b.DynamicBody).Shape.Type;
      switch (shape) {
        case DynamicShapeType.Circle: {
          if (FPCollision.LineIntersectsCircle(start, end, (*b.Transform2D).Position, (*b.DynamicBody).Shape.Circle.Radius, out var intersection)) {
            hit.Point = intersection;
            if (calculateNormal) {
              hit.Normal  = FPVector2.Normalize(intersection - (*b.Transform2D).Position);
            } else {
              hit.Normal = default;
            }

            hit.Entity = b.Entity;
            hit.StaticData = b.StaticData;
            hits.Add(hit);
          }

          break;
        }
        case DynamicShapeType.Box: {
          // The segment is moved into the box's local frame so the axis-aligned slab test applies.
          // The point and normal are rotated back afterwards.
          var localStart = start - (*b.Transform2D).Position;
          localStart = FPVector2.Rotate(localStart, b.RotSinInverse, b.RotCosInverse);

          var localEnd = end - (*b.Transform2D).Position;
          localEnd = FPVector2.Rotate(localEnd, b.RotSinInverse, b.RotCosInverse);
          
          if (LineBoxLocalSpace(localStart, localEnd, -(*b.DynamicBody).Shape.Box.Extents, (*b.DynamicBody).Shape.Box.Extents, out var intersection, out var normal)) {
            hit.Point = FPVector2.Rotate(intersection, b.RotSin, b.RotCos);
            hit.Point.X.RawValue += (*b.Transform2D).Position.X.RawValue;
            hit.Point.Y.RawValue += (*b.Transform2D).Position.Y.RawValue;

            if (calculateNormal) {
              hit.Normal = FPVector2.Rotate(normal, b.RotSin, b.RotCos);
              hit.Normal = FPVector2.Normalize(hit.Normal);
            } else {
              hit.Normal = default;
            }

            hit.Entity = b.Entity;
            hit.StaticData = b.StaticData;
            hits.Add(hit);
          }
          
          break;
        }
        case DynamicShapeType.Polygon: {
          var vertices = b.PolygonCollider.Vertices;
          var normals = b.PolygonCollider.Normals;
          var localStart = start - (*b.Transform2D).Position;
          localStart = FPVector2.Rotate(localStart, b.RotSinInverse, b.RotCosInverse);
          var localEnd = end - (*b.Transform2D).Position;
          localEnd = FPVector2.Rotate(localEnd, b.RotSinInverse, b.RotCosInverse);
          // Clips the segment against each face half-plane in the polygon's local frame. tFirst is
          // the latest entry parameter and tLast the earliest exit, both in raw units from 0 to 1.
          FPVector2 dt = default;
          dt.X.RawValue = localEnd.X.RawValue - localStart.X.RawValue;
          dt.Y.RawValue = localEnd.Y.RawValue - localStart.Y.RawValue;
          
          Int64 tFirst = 0;
          Int64 tLast = FP.RAW_ONE;
          var index = -1;
        
          for (var i = 0; i < vertices.Length; ++i) {
            FPVector2 v = default;
            v.X.RawValue = vertices[i].X.RawValue - localStart.X.RawValue;
            v.Y.RawValue = vertices[i].Y.RawValue - localStart.Y.RawValue;
            var n = normals[i];
            var numerator = ((n.X.RawValue * v.X.RawValue >> 16) + (n.Y.RawValue * v.Y.RawValue >> 16) );
            var denominator = ((n.X.RawValue * dt.X.RawValue >> 16) + (n.Y.RawValue *dt.Y.RawValue >> 16));
            // A segment parallel to a face that starts outside it can never enter.
            if (denominator == 0) {
              if (numerator < 0) {
                return;
              }
            } else if (denominator < 0 && numerator < (((tFirst * denominator) >> 16))) {
              tFirst = (numerator<<16)/denominator;
              index = i;
            } else if (denominator > 0 && numerator < (((tLast * denominator) >> 16))) {
              tLast = (numerator<<16)/denominator;
            }
            
            // An entry after the exit means the segment misses the polygon.
            if (tLast < tFirst) {
              return;
            }
          }

          // index stays -1 when no face raised the entry parameter, which happens when the segment
          // starts inside the polygon, so no hit is reported then.
          if (index >= 0 && 0 <= tFirst && tFirst <= FP.RAW_ONE) {
            // The parameter is the same in local and world space, so the hit point is interpolated
            // between the world endpoints.
            hit.Point.X.RawValue = start.X.RawValue + (((end.X.RawValue - start.X.RawValue) * tFirst) >> 16);
            hit.Point.Y.RawValue = start.Y.RawValue + (((end.Y.RawValue - start.Y.RawValue) * tFirst) >> 16);

            if (calculateNormal) {
              hit.Normal = FPVector2.Rotate(normals[index], b.RotSin, b.RotCos);
            } else {
              hit.Normal = default;
            }

            hit.Entity = b.Entity;
            hit.StaticData = b.StaticData;
            hits.Add(hit);
          }
          
          break;
        }
      }
    }

    /// <summary>
    /// Liang–Barsky slab test against an axis-aligned box. p holds the direction components and q
    /// the start's distance to each side. f0 is the entry parameter, and the side it enters through
    /// gives the normal.
    /// </summary>
    private Boolean LineBoxLocalSpace(FPVector2 localStart, FPVector2 localEnd, FPVector2 min, FPVector2 max, out FPVector2 contact, out FPVector2 normal) {
      contact = default;
      normal = default;

      FPVector2 localEndMinusStart = default;
      localEndMinusStart.X.RawValue = localEnd.X.RawValue - localStart.X.RawValue;
      localEndMinusStart.Y.RawValue = localEnd.Y.RawValue - localStart.Y.RawValue;
      FP[] p = _lineBoxLocalSpaceP;
      FP[] q = _lineBoxLocalSpaceQ;

      p[0].RawValue = -localEndMinusStart.X.RawValue;
      p[1].RawValue = +localEndMinusStart.X.RawValue;
      p[2].RawValue = -localEndMinusStart.Y.RawValue;
      p[3].RawValue = +localEndMinusStart.Y.RawValue;

      q[0].RawValue = (localStart.X - min.X).RawValue;
      q[1].RawValue = (max.X - localStart.X).RawValue;
      q[2].RawValue = (localStart.Y - min.Y).RawValue;
      q[3].RawValue = (max.Y - localStart.Y).RawValue;

      FP f0 = FP.MinValue;
      FP f1 = FP.MaxValue;

      for (Int32 i = 0; i < 4; ++i) {
        // A zero p means the segment runs parallel to that side. A negative q then places it
        // outside, so it cannot intersect.
        if (p[i].RawValue == 0) {
          if (q[i].RawValue < 0) {
            // if in a parallel line to some of the sides of the  box and outside it -> no intersect
            return false;
          }
        } else {
          var r = (q[i].RawValue << 16) / p[i].RawValue;
          if (p[i].RawValue < 0 && f0.RawValue < r) {
            f0.RawValue = r;
            // Index 0 enters through the min X side (normal -X), 1 through max X (+X), 2 through
            // min Y (-Y) and 3 through max Y (+Y).
            var x = i == 1 ? FP._1 : i == 0 ? -FP._1: FP._0;
            var y = i == 3 ? FP._1 : i == 2 ? -FP._1: FP._0;
            normal = new FPVector2(x, y);
          } else if (p[i].RawValue > 0 && f1.RawValue > r) {
            f1.RawValue = r;
          }
        }
      }

      // Rejects an entry after the exit or outside the segment. A start inside the box gives a
      // negative f0, so it reports no hit. For example, (-3, 0) to (3, 0) against ±1 gives f0 =
      // 1/3, normal (-1, 0) and contact (-1, 0).
      if (f0 > f1 || f0 > FP._1 || f0 < FP._0) {
        return false;
      }

      contact.X.RawValue = localStart.X.RawValue + ((f0.RawValue * localEndMinusStart.X.RawValue) >> 16);
      contact.Y.RawValue = localStart.Y.RawValue + ((f0.RawValue * localEndMinusStart.Y.RawValue) >> 16);
      return true;
    }

    #region Shape

    /// <summary>
    /// Overloads without a vertical transform pass a zero offset and height.
    /// </summary>
    public DynamicHits OverlapShape(Transform2D transform, DynamicShapeConfig shapeConfig, Int32 layermask = -1, OverlapOptions options = 0) {
      return OverlapShape(transform.Position, transform.Rotation, FP._0, FP._0, shapeConfig.CreateShape(), layermask, options);
    }
    
    public DynamicHits OverlapShape(Transform2D transform, DynamicShape shape, Int32 layermask = -1, OverlapOptions options = 0) {
      return OverlapShape(transform.Position, transform.Rotation, FP._0, FP._0, shape, layermask, options);
    }

    public DynamicHits OverlapShape(Transform2D transform, Transform2DVertical verticalTransform, DynamicShapeConfig shapeConfig, Int32 layermask = -1, OverlapOptions options = 0) {
      return OverlapShape(transform.Position, transform.Rotation, verticalTransform.Position, verticalTransform.Height, shapeConfig.CreateShape(), layermask, options);
    }
    
    public DynamicHits OverlapShape(Transform2D transform, Transform2DVertical verticalTransform, DynamicShape shape, Int32 layermask = -1, OverlapOptions options = 0) {
      return OverlapShape(transform.Position, transform.Rotation, verticalTransform.Position, verticalTransform.Height, shape, layermask, options);
    }

    public DynamicHits OverlapShape(FPVector2 center, FP rotation, DynamicShapeConfig shapeConfig, Int32 layermask = -1, OverlapOptions options = 0) {
      return OverlapShape(center, rotation, FP._0, FP._0, shapeConfig.CreateShape(), layermask, options);
    }
    
    public DynamicHits OverlapShape(FPVector2 center, FP rotation, DynamicShape shape, Int32 layermask = -1, OverlapOptions options = 0) {
      return OverlapShape(center, rotation, FP._0, FP._0, shape, layermask, options);
    }

    /// <summary>
    /// Reusable scratch entity that stands for the query shape. Its pointers are valid only during
    /// an OverlapShape call.
    /// </summary>
    private DynamicSceneEntity _overlapEntity = new DynamicSceneEntity {};
    
    /// <summary>
    /// Builds the query's transform, vertical transform and body as locals and points the scratch
    /// entity at them. It then tests the entities in the cells covered by the shape's broad radius,
    /// each once per query.
    /// </summary>
    public unsafe DynamicHits OverlapShape(FPVector2 center, FP rotation, FP verticalOffset, FP height, DynamicShape shape, Int32 layermask = -1, OverlapOptions options = 0) {
      _contextData._overlapSequence++;
      
      Transform2D transform2D = new Transform2D {
        Position = center,
        Rotation = rotation,
      }; 
      Transform2DVertical transform2DVertical = new Transform2DVertical {
        Position = verticalOffset,
        Height   = height,
      }; 
      DynamicBody dynamicBody = new DynamicBody();
      dynamicBody.SetShape(shape);
      if (shape.Type == DynamicShapeType.Polygon) {
        // The polygon collider asset is loaded only for polygon shapes, because only the polygon
        // solvers read it.
        _overlapEntity.PolygonCollider = DB.FastUnsafe<PolygonCollider>(shape.Polygon.AssetId);
      }
      
      _overlapEntity.Transform2D = &transform2D;
      _overlapEntity.Transform2DVertical = &transform2DVertical;
      _overlapEntity.DynamicBody = &dynamicBody;
      // The solvers read the cached sine and cosine values, so they must match this query's
      // rotation.
      _overlapEntity.CalculateRotations();
      
      var result = DynamicHits.Alloc();
      
      MinMax minMax = _contextData._broadphaseData2D.GetBounds(center, shape.BroadRadius);
      
      int minX = minMax.MinX;
      int minY = minMax.MinY;
      int maxX = minMax.MaxX;
      int maxY = minMax.MaxY;
      
      for (var i = minX; i <= maxX; ++i) {
        for (var j = minY; j <= maxY; ++j) {
          var ind = i + j * _contextData._broadphaseData2D._gridSize;
          var cell = _contextData._broadphaseData2D.BroadphaseCells[ind];
          var dynamicCount = _contextData._broadphaseData2D._broadphaseCellsDynamicCount[ind];
          var checkNormal = (options & OverlapOptions.SkipNormal) == 0;

          // Output all body intersecting from this cells dynamic bodies
          if ((options & OverlapOptions.SkipDynamic) == 0) {
            for (var k = dynamicCount - 1; k >= 0; --k) {
              DynamicSceneEntity b = cell.DynamicEntities[k];
              
              if (b.OverlapSequence != _contextData._overlapSequence) {
                b.OverlapSequence = _contextData._overlapSequence;
                // The query entity is always passed as A, so solver normals point from the query
                // shape toward the scene entity.
                CheckOverlapSceneEntities(_overlapEntity, b, result, layermask, checkNormal);
              }
            }
          }
          
          // Output all body intersecting from this cells static bodies
          if ((options & OverlapOptions.SkipStatic) == 0) {
            for (var k = cell.StaticEntitiesCount - 1; k >= 0; --k) {
              DynamicSceneEntity b = cell.StaticEntities[k];

              if (b.OverlapSequence != _contextData._overlapSequence) {
                b.OverlapSequence = _contextData._overlapSequence;
                CheckOverlapSceneEntities(_overlapEntity, b, result, layermask, checkNormal);
              }
            }
          }
        }
      }

      return result;
    }

    [Flags]
    public enum OverlapOptions {
      SkipNormal       = 1 << 0,
      SkipStatic       = 1 << 1,
      SkipDynamic      = 1 << 2
    }

    /// <summary>
    /// Applies the layer mask and the inclusive vertical interval test, then runs the narrowphase
    /// solver for the two shape types on a pooled manifold. A hit is recorded if it overlaps, and
    /// the manifold is released in either case.
    /// </summary>
    private unsafe void CheckOverlapSceneEntities(DynamicSceneEntity a, DynamicSceneEntity b, DynamicHits hits, Int32 layermask, Boolean detailedManifold) {
      if (((1 << (*b.DynamicBody).Layer) & layermask) == 0) {
        return;
      }
      
      if ((*_settings).UseVerticalTransform) {
        var aVertical = a.Transform2DVertical;
        var bVertical = b.Transform2DVertical;
        if (aVertical != null && bVertical != null) {
          // Intervals that only touch count as overlapping. For example, [0, 2] and [2, 3] pass.
          if (!((*aVertical).Position.RawValue + (*aVertical).Height.RawValue >= (*bVertical).Position.RawValue && (*bVertical).Position.RawValue + (*bVertical).Height.RawValue >= (*aVertical).Position.RawValue)) {
            return;
          }
        }
      }
      
      Manifold m = GetPair();
      
      // Queries always use the first thread-local slot.
      _collisionSolvers[(int) (*a.DynamicBody).Shape.Type][(int) (*b.DynamicBody).Shape.Type](_contextData.DynamicSceneThreadLocals[0], a, b, detailedManifold, m);

      if (m.Ignore == false) {
        DynamicHit hit = new DynamicHit {
        };
        hit.Entity = b.Entity;
        
        if (detailedManifold) {
          if (m.HasContactPoint2) {
            // With two contacts the reported point is their midpoint.
            hit.Point.X.RawValue = ((m.ContactPoint.X.RawValue + m.ContactPoint2.X.RawValue) * FP._0_50.RawValue >> 16);
            hit.Point.Y.RawValue = ((m.ContactPoint.Y.RawValue + m.ContactPoint2.Y.RawValue) * FP._0_50.RawValue >> 16);
          } else {
            hit.Point.X.RawValue = m.ContactPoint.X.RawValue;
            hit.Point.Y.RawValue = m.ContactPoint.Y.RawValue;  
          }
          // The normal is negated so it points from the found entity back toward the query shape.
          hit.Normal.X.RawValue = -m.ContactNormal.X.RawValue;
          hit.Normal.Y.RawValue = -m.ContactNormal.Y.RawValue;
        } else {
          hit.Point = default;
          hit.Normal = default;
        }

        hit.StaticData = b.StaticData;
        hits.Add(hit);
      }
      
      ReleasePair(m);
    }

    #endregion
  }
}
