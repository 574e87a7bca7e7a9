/*
 * Finds every enabled entity on the given layers whose shape overlaps a circle. It walks the
 * broadphase cells that cover the circle and tests each cell's dynamic and static entities. The
 * overlap sequence stamp ensures an entity spanning several cells is tested only once per query.
 * Hits carry the entity and its static data, with a zero point and normal.
 */
using System;
using Photon.Deterministic;

namespace Quantum.Core {
  public partial class DynamicScene {
    #region Overlap Shapes
    
    public DynamicHits OverlapCircle(FPVector2 center, FP radius, Int32 layermask = -1, OverlapOptions options = 0) {
      // A new sequence number per query marks entities as visited without a separate clear pass.
      _contextData._overlapSequence++;
      
      var result = DynamicHits.Alloc();
      MinMax minMax = _contextData._broadphaseData2D.GetBounds(center, radius);
      
      int minX = minMax.MinX;
      int minY = minMax.MinY;
      int maxX = minMax.MaxX;
      int maxY = minMax.MaxY;
      
      for (var i = minX; i <=  maxX; ++i) {
        for (var j = minY; j <= maxY; ++j) {
          // Cells are stored row by row, so the index is column + row · gridSize.
          var ind = i + j * _contextData._broadphaseData2D._gridSize;
          var cell = _contextData._broadphaseData2D.BroadphaseCells[ind];
          // Only the first dynamicCount entries of the cell's dynamic list are treated as live.
          var dynamicCount = _contextData._broadphaseData2D._broadphaseCellsDynamicCount[ind];

          // Output all body intersecting from this cells dynamic bodies
          if ((options & OverlapOptions.SkipDynamic) == 0) {
            for (var k = dynamicCount - 1; k >= 0; --k) {
              DynamicSceneEntity b = cell.DynamicEntities[k];

              if (b.OverlapSequence != _contextData._overlapSequence) {
                b.OverlapSequence = _contextData._overlapSequence;
                OverlapCircleBody(result, b, center, radius, layermask);
              }
            }
          }
          
          // Output all body intersecting from this cells static bodies
          if ((options & OverlapOptions.SkipStatic) == 0) {
            for (var k = cell.StaticEntitiesCount - 1; k >= 0; --k) {
              DynamicSceneEntity b = cell.StaticEntities[k];

              if (b.OverlapSequence != _contextData._overlapSequence) {
                b.OverlapSequence = _contextData._overlapSequence;
                OverlapCircleBody(result, b, center, radius, layermask);
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Disabled bodies and bodies whose layer bit is not in the mask are skipped. For example,
    /// layer 3 needs bit value 8 in the mask. Shapes without a case here never produce a hit.
    /// </summary>
    private unsafe void OverlapCircleBody(DynamicHits hits, DynamicSceneEntity b, FPVector2 center, FP radius,Int32 layermask) {
      if ((*b.DynamicBody).Status == DynamicBodyStatus.Disabled) {
        return;
      }
      
      if (((1 << (*b.DynamicBody).Layer) & layermask) == 0) {
        return;
      }
      
      DynamicHit hit = new DynamicHit();
      var shape = (*b.DynamicBody).Shape.Type;
      switch (shape) {
        case DynamicShapeType.Circle: {
          if (FPCollision.CircleIntersectsCircle(center, radius, (*b.Transform2D).Position, (*b.DynamicBody).Shape.Circle.Radius)) {
            hit.Entity = b.Entity;
            hit.Point = FPVector2.Zero;
            hit.Normal = FPVector2.Zero;
            hit.StaticData = b.StaticData;
            hits.Add(hit);
          }

          break;
        }
        case DynamicShapeType.Box: {
          var extents = ((*b.DynamicBody).Shape.Box.Extents);
          // The circle center is moved into the box's local frame, so an axis-aligned test against
          // ±extents handles rotated boxes.
          if (FPCollision.CircleIntersectsAABB(FPVector2.Rotate(center - (*b.Transform2D).Position, b.RotSinInverse, b.RotCosInverse), radius, -extents, extents)) {
            hit.Entity = b.Entity; 
            hit.Point = FPVector2.Zero;
            hit.Normal = FPVector2.Zero;
            hit.StaticData = b.StaticData;
            hits.Add(hit);
          }

          break;
        }
        case DynamicShapeType.Polygon: {
          // The bounding-circle test runs first so the exact polygon test runs only for nearby
          // polygons.
          if (FPCollision.CircleIntersectsCircle(center, radius, (*b.Transform2D).Position, b.PolygonCollider.Radius)) {
            if (FPCollision.CircleIntersectsPolygon(center, radius, (*b.Transform2D).Position, b.RotSinInverse, b.RotCosInverse, b.PolygonCollider.Vertices, b.PolygonCollider.Normals)) {
              hit.Entity = b.Entity;
              hit.Point = FPVector2.Zero;
              hit.Normal = FPVector2.Zero;
              hit.StaticData = b.StaticData;
              hits.Add(hit);
            }
          }

          break;
        }
      }
    }
    #endregion
  }
}
