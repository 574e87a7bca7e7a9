/*
 * Builds the table of narrowphase routines indexed by both shapes' types and implements the circle
 * routines. Reversed combinations swap their arguments so the circle, or the box against a
 * polygon, is passed first. Every combination involving None maps to a routine that marks the
 * manifold ignored. Each routine either sets Ignore or fills A, B and, when detailedManifold is
 * set, the contact data.
 */
using System;
using Photon.Deterministic;

namespace Quantum.Core {
  public partial class DynamicScene {
    /// <summary>
    ///   Solvers for collision pairs. This 2D arrays hold the supported
    ///   shape combinations - each top-level array is indexed using a suported
    ///   Collider type, as is the inner array
    /// </summary>
    internal delegate void FindCollisionBetweenDelegate(ThreadLocals locals, DynamicSceneEntity a, DynamicSceneEntity b, Boolean detailedManifold, Manifold m);
    
    /// <summary>
    /// Indexed as [shape of a][shape of b]. Every slot holds a delegate, so lookups never return
    /// null.
    /// </summary>
    private FindCollisionBetweenDelegate[][] _collisionSolvers;
    
    internal FindCollisionBetweenDelegate[][] CollisionSolvers { get { return _collisionSolvers; } }

    private void InitCollisionSolvers() {
      // Four rows and four columns, so every DynamicShapeType used as an index must be below 4.
      _collisionSolvers = new FindCollisionBetweenDelegate[4][];
      _collisionSolvers[(int) DynamicShapeType.None]         = new FindCollisionBetweenDelegate[4];
      _collisionSolvers[(int) DynamicShapeType.Circle]       = new FindCollisionBetweenDelegate[4];
      _collisionSolvers[(int) DynamicShapeType.Polygon]      = new FindCollisionBetweenDelegate[4];
      _collisionSolvers[(int) DynamicShapeType.Box] = new FindCollisionBetweenDelegate[4];

      for (var i = 0; i < _collisionSolvers.Length; ++i) {
        for (var j = 0; j < _collisionSolvers[i].Length; ++j) {
          // Defaults every slot to Dummy before the real routines are set, so any combination
          // without an entry is ignored.
          _collisionSolvers[i][j] = Dummy;
        }
      }
      _collisionSolvers[(int) DynamicShapeType.Circle][(int) DynamicShapeType.Circle]       = Circle_Circle;
      _collisionSolvers[(int) DynamicShapeType.Circle][(int) DynamicShapeType.Polygon]      = Circle_Polygon;
      _collisionSolvers[(int) DynamicShapeType.Circle][(int) DynamicShapeType.Box] = Circle_Oobb;

      // The swapped routines assign m.A and m.B themselves, so the manifold's A is the circle
      // whatever order the pair had.
      _collisionSolvers[(int) DynamicShapeType.Polygon][(int) DynamicShapeType.Circle]       = (a, b, c, d, e) => { Circle_Polygon(a, c, b, d, e); };
      _collisionSolvers[(int) DynamicShapeType.Polygon][(int) DynamicShapeType.Polygon]      = Polygon_Polygon;
      _collisionSolvers[(int) DynamicShapeType.Polygon][(int) DynamicShapeType.Box] = (a, b, c, d, e) => { Box_Polygon(a, c, b, d, e); };

      _collisionSolvers[(int) DynamicShapeType.Box][(int) DynamicShapeType.Circle]       = (a, b, c, d, e) => { Circle_Oobb(a, c, b, d, e); };
      _collisionSolvers[(int) DynamicShapeType.Box][(int) DynamicShapeType.Polygon]      = Box_Polygon;
      _collisionSolvers[(int) DynamicShapeType.Box][(int) DynamicShapeType.Box] = Oobb_Oobb;
    }
    
    /// <summary>
    /// Marks the pair as not colliding.
    /// </summary>
    private void Dummy(ThreadLocals locals, DynamicSceneEntity circle, DynamicSceneEntity polygon, Boolean detailedManifold, Manifold m) {
      m.Ignore = true;
    }

    #region Circle Shapes

    /// <summary>
    /// Works in the polygon's local frame. It finds the face the circle center lies furthest
    /// outside, then resolves a deep contact, a vertex contact or a face contact.
    /// </summary>
    private unsafe void Circle_Polygon(ThreadLocals locals, DynamicSceneEntity circle, DynamicSceneEntity polygon, Boolean detailedManifold, Manifold m) {
      // Find Vector from target to base.
      var     radius  = (*circle.DynamicBody).Shape.Circle.Radius;
      FPVector2 center = default;
      center.X.RawValue = (*circle.Transform2D).Position.X.RawValue - (*polygon.Transform2D).Position.X.RawValue;
      center.Y.RawValue = (*circle.Transform2D).Position.Y.RawValue - (*polygon.Transform2D).Position.Y.RawValue;
      var number1 = center.X.RawValue * polygon.RotCosInverse.RawValue >> 16;
      var number2 = center.Y.RawValue * polygon.RotSinInverse.RawValue >> 16;
      var number3 = center.X.RawValue * polygon.RotSinInverse.RawValue >> 16;
      var number4 = center.Y.RawValue * polygon.RotCosInverse.RawValue >> 16;
      center.X.RawValue = number1 - number2;
      // The center relative to the polygon, rotated by the inverse rotation into the polygon's
      // frame.
      center.Y.RawValue = number3 + number4;

      // Find line with least penetration.
      Int64          depth     = FP.MinValue.RawValue;
      Int32          edge      = 0;
      FPVector2[] vertices  = polygon.PolygonCollider.Vertices;
      var normals   = polygon.PolygonCollider.Normals;
      for (var i = 0; i < vertices.Length; ++i) {
        var normal = normals[i];
        var number5 = center.X.RawValue - vertices[i].X.RawValue;
        var number6 = center.Y.RawValue - vertices[i].Y.RawValue;
        var dg = (normal.X.RawValue * number5 >> 16) + (normal.Y.RawValue * number6 >> 16);
        
        // A center further than one radius outside any face lies on that face's separating side.
        if (dg > radius.RawValue) {
          m.Ignore = true;
          return;
        }

        if (dg > depth) {
          depth = dg;
          edge  = i;
        }
      }

      // A depth below epsilon means the center is inside the polygon. The normal is the nearest
      // face's normal reversed, and the penetration is set to the full radius.
      if (depth < FP.Epsilon.RawValue) {
        m.A       = circle;
        m.B = polygon;
        if (detailedManifold) {
          FPVector2 v = normals[edge];
          v.X.RawValue = -v.X.RawValue;
          v.Y.RawValue = -v.Y.RawValue;
          v = FPVector2.Rotate(v, polygon.RotSin, polygon.RotCos);
          m.ContactNormal = v;
          
          v.X.RawValue = -v.X.RawValue * radius.RawValue >> 16;
          v.Y.RawValue = -v.Y.RawValue * radius.RawValue >> 16;
          v.X.RawValue += (*circle.Transform2D).Position.X.RawValue;
          v.Y.RawValue += (*circle.Transform2D).Position.Y.RawValue;
          m.ContactPoint = v;
          m.Penetration  = radius;
        }

        return;
      }
      
      //Otherwise we need consider contact over face, or contact with a vertex
      // Determine if Circle falls in the regions off side the current line with the least
      // penetration.
      FPVector2 vertexA = vertices[edge];
      FPVector2 vertexB = vertices[(edge + 1) % vertices.Length];

      // dt ≤ 0 places the center before vertexA along the edge, and dt1 ≤ 0 places it beyond
      // vertexB. In either case the nearest feature is a vertex, not the face.
      var     dt = ((center.X.RawValue - vertexA.X.RawValue) * (vertexB.X.RawValue - vertexA.X.RawValue) >> 16) + ((center.Y.RawValue - vertexA.Y.RawValue) * (vertexB.Y.RawValue - vertexA.Y.RawValue) >> 16);
      var    dt1 = ((center.X.RawValue - vertexB.X.RawValue) * (vertexA.X.RawValue - vertexB.X.RawValue) >> 16) + ((center.Y.RawValue - vertexB.Y.RawValue) * (vertexA.Y.RawValue - vertexB.Y.RawValue) >> 16);
      // Radius squared, for comparing against squared distances without a square root.
      Int64 radius1 = (radius.RawValue * radius.RawValue >> 16);

      if (dt <= 0) {
        // Direct distance between center and vertexA is greater then radius.
        if (FPVector2.DistanceSquared(center, vertexA).RawValue > radius1) {
          m.Ignore = true;
          return;
        }
        m.A = circle;
        m.B = polygon;
        if (detailedManifold) {
          m.ContactPoint = FPVector2.Rotate(vertexA, polygon.RotSin, polygon.RotCos);
          m.ContactPoint.X.RawValue = m.ContactPoint.X.RawValue + (*polygon.Transform2D).Position.X.RawValue;
          m.ContactPoint.Y.RawValue = m.ContactPoint.Y.RawValue + (*polygon.Transform2D).Position.Y.RawValue;
          FPVector2 toVertex = default;
          toVertex.X.RawValue = vertexA.X.RawValue - center.X.RawValue;
          toVertex.Y.RawValue = vertexA.Y.RawValue - center.Y.RawValue;
          // The normal runs from the circle center toward the vertex, which is from A to B.
          m.ContactNormal = FPVector2.Normalize(FPVector2.Rotate(toVertex, polygon.RotSin, polygon.RotCos));
          // The penetration uses the centre's direct distance to the vertex.
          m.Penetration.RawValue = radius.RawValue - FPMath.SqrtRaw(FPVector2.DistanceSquared(center, vertexA).RawValue);
        }

        return;
      }

      if (dt1 <= 0) {
        // Direct distance between center and vertexB is greater then radius.
        if (FPVector2.DistanceSquared(center, vertexB).RawValue > radius1) {
          m.Ignore = true;
          return;
        }

        m.A = circle;
        m.B = polygon;
        if (detailedManifold) {
          m.ContactPoint = FPVector2.Rotate(vertexB, polygon.RotSin, polygon.RotCos);
          m.ContactPoint.X.RawValue = m.ContactPoint.X.RawValue + (*polygon.Transform2D).Position.X.RawValue;
          m.ContactPoint.Y.RawValue = m.ContactPoint.Y.RawValue + (*polygon.Transform2D).Position.Y.RawValue;
          FPVector2 toVertex = default;
          toVertex.X.RawValue = vertexB.X.RawValue - center.X.RawValue;
          toVertex.Y.RawValue = vertexB.Y.RawValue - center.Y.RawValue;
          m.ContactNormal = FPVector2.Normalize(FPVector2.Rotate(toVertex, polygon.RotSin, polygon.RotCos));
          m.Penetration.RawValue = radius.RawValue - FPMath.SqrtRaw(FPVector2.DistanceSquared(center, vertexB).RawValue);
        }

        return;
      }

      // Otherwise the contact point is a point on face with the least penetration.
      var n = normals[edge];

      FPVector2 diff = new FPVector2();
      diff.X.RawValue = center.X.RawValue - vertexA.X.RawValue;
      diff.Y.RawValue = center.Y.RawValue - vertexA.Y.RawValue;
      // Ensure distance to plane is never larger then radius.
      if ((diff.X.RawValue * n.X.RawValue >> 16) + (diff.Y.RawValue * n.Y.RawValue >> 16) > radius.RawValue) {
        m.Ignore = true;
        return;
      }

      m.A = circle;
      m.B = polygon;
      if (detailedManifold) {
        // The reversed face normal, rotated to world space, points from the circle into the
        // polygon.
        m.ContactNormal.X.RawValue = -n.X.RawValue;
        m.ContactNormal.Y.RawValue = -n.Y.RawValue;
        m.ContactNormal = FPVector2.Rotate(m.ContactNormal, polygon.RotSin, polygon.RotCos);
        
        m.ContactPoint.X.RawValue = (-m.ContactNormal.X.RawValue * radius.RawValue >> 16) + (*circle.Transform2D).Position.X.RawValue ;
        m.ContactPoint.Y.RawValue = (-m.ContactNormal.Y.RawValue * radius.RawValue >> 16) + (*circle.Transform2D).Position.Y.RawValue;
        // For example, radius 1 with the center 0.25 outside the face gives a penetration of 0.75.
        m.Penetration.RawValue = radius.RawValue - depth;
      }
    }

    /// <summary>
    /// Colliding when the squared center distance is below the squared sum of radii. Contact data
    /// is filled whatever detailedManifold says.
    /// </summary>
    private unsafe void Circle_Circle(ThreadLocals locals, DynamicSceneEntity aEntity, DynamicSceneEntity bEntity, Boolean detailedManifold, Manifold m) {
      var a = aEntity.DynamicBody;
      var b = bEntity.DynamicBody;
      
      var normalX =  (*bEntity.Transform2D).Position.X.RawValue - (*aEntity.Transform2D).Position.X.RawValue;
      var normalY =  (*bEntity.Transform2D).Position.Y.RawValue- (*aEntity.Transform2D).Position.Y.RawValue;
      var distance = (normalX * normalX >> 16) + (normalY * normalY >> 16);
      var radius =  (*a).Shape.Circle.Radius.RawValue + (*b).Shape.Circle.Radius.RawValue;
      if (distance >= (radius * radius >> 16)){
        m.Ignore = true;
        return;
      }

      m.A       = aEntity;
      m.B = bEntity;
      
      var hypotenuse64 = FPMath.SqrtRaw(distance);
      // Coincident centers give no direction, so +X is used and the penetration is A's radius.
      if (hypotenuse64 <= FP.Epsilon.RawValue) {
        m.Penetration     = (*a).Shape.Circle.Radius;
        m.ContactNormal = new FPVector2(FP._1, FP._0);
        m.ContactPoint = (*aEntity.Transform2D).Position;
      } else {
        // For example, radii summing to 1.5 with centers 1 apart give a penetration of 0.5. The
        // contact lies on A's surface toward B.
        m.Penetration.RawValue = radius - hypotenuse64;
        m.ContactNormal.X.RawValue = (normalX << 16) / hypotenuse64;
        m.ContactNormal.Y.RawValue = (normalY << 16) / hypotenuse64;
        m.ContactPoint.X.RawValue = ((m.ContactNormal.X.RawValue * (*a).Shape.Circle.Radius.RawValue) >> 16) + (*aEntity.Transform2D).Position.X.RawValue;
        m.ContactPoint.Y.RawValue = ((m.ContactNormal.Y.RawValue * (*a).Shape.Circle.Radius.RawValue) >> 16) + (*aEntity.Transform2D).Position.Y.RawValue;
      }
    }
    
    /// <summary>
    /// Checks if the circle and the oobb are intersecting then calculates the contact points and populates the manifold
    /// </summary>
    private unsafe void Circle_Oobb(ThreadLocals locals, DynamicSceneEntity circle, DynamicSceneEntity oobb, Boolean detailedManifold, Manifold m) {
      var extents = (*oobb.DynamicBody).Shape.Box.Extents;
        
      // The box's broad radius gives a cheap circle-to-circle rejection first.
      var oobbBroadRadius = (*oobb.DynamicBody).Shape.BroadRadius.RawValue;
      var distanceNormalX = (*circle.Transform2D).Position.X.RawValue - (*oobb.Transform2D).Position.X.RawValue;
      var distanceNormalY = (*circle.Transform2D).Position.Y.RawValue - (*oobb.Transform2D).Position.Y.RawValue;
      var distance = (distanceNormalX * distanceNormalX >> 16) + (distanceNormalY * distanceNormalY >> 16);
      var radius = (*circle.DynamicBody).Shape.Circle.Radius.RawValue + oobbBroadRadius;
      if (distance >= ((radius * radius) >> 16)) {
        m.Ignore = true;
        return;
      }

      FPVector2 position = default;
      position.X.RawValue = (*circle.Transform2D).Position.X.RawValue - (*oobb.Transform2D).Position.X.RawValue;
      position.Y.RawValue = (*circle.Transform2D).Position.Y.RawValue - (*oobb.Transform2D).Position.Y.RawValue;
      // The circle center in the box's local frame, so ±extents bound the box.
      position = FPVector2.Rotate(position, oobb.RotSinInverse, oobb.RotCosInverse);

      var data    = new OobbData();
      data.Set(extents);

      // A center inside the box uses the nearest face's normal reversed, the full radius as
      // penetration, and the center itself as contact point.
      if (Inside(position, ref data)) {
        m.A       = circle;
        m.B = oobb;
        if (detailedManifold) {
          var normal = normal_from_closest_face(position, data);
          normal.X.RawValue = -normal.X.RawValue;
          normal.Y.RawValue = -normal.Y.RawValue;
          m.Penetration = (*circle.DynamicBody).Shape.Circle.Radius;
          m.ContactNormal = FPVector2.Rotate(normal, oobb.RotSin, oobb.RotCos);
          var result = FPVector2.Rotate(position, oobb.RotSin, oobb.RotCos);
          m.ContactPoint.X.RawValue = (*oobb.Transform2D).Position.X.RawValue + result.X.RawValue;
          m.ContactPoint.Y.RawValue = (*oobb.Transform2D).Position.Y.RawValue + result.Y.RawValue;
        }

        return;
      }

      // Clamping the center to the box gives the box's closest point. The circle touches when that
      // point is within one radius.
      var closestPoint = FPVector2.Clamp(position, -extents, extents);
      if (FPVector2.DistanceSquared(closestPoint, position).RawValue <= ((*circle.DynamicBody).Shape.Circle.Radius.RawValue * (*circle.DynamicBody).Shape.Circle.Radius.RawValue >> 16)) {
        FPVector2 normal = default;
        normal.X.RawValue = closestPoint.X.RawValue - position.X.RawValue;
        normal.Y.RawValue = closestPoint.Y.RawValue - position.Y.RawValue;
        FP    distance1;
        // The normal runs from the center to the closest point, and the out value is that
        // distance. For example, radius 1 at distance 0.6 gives a penetration of 0.4.
        normal = FPVector2.Normalize(normal, out distance1);
        normal = FPVector2.Rotate(normal, oobb.RotSin, oobb.RotCos);
        m.A       = circle;
        m.B = oobb;
        if (detailedManifold) {
          var result = FPVector2.Rotate(closestPoint, oobb.RotSin, oobb.RotCos);
          m.ContactPoint.X.RawValue = (*oobb.Transform2D).Position.X.RawValue + result.X.RawValue;
          m.ContactPoint.Y.RawValue = (*oobb.Transform2D).Position.Y.RawValue + result.Y.RawValue;
          m.Penetration.RawValue = (*circle.DynamicBody).Shape.Circle.Radius.RawValue - distance1.RawValue;
          m.ContactNormal = normal;
        }
        return;
      }
      
      m.Ignore = true;
    }

    /// <summary>
    /// Returns the outward axis normal of the box face nearest the point. Ties keep the earlier
    /// choice in the order up, down, left, right. For example, (0.9, 0) in a ±1 box gives right.
    /// </summary>
    private FPVector2 normal_from_closest_face(FPVector2 point, OobbData shape) {
      var normal = FPVector2.Up;
      var dist   = Math.Abs(point.Y.RawValue - shape.Max.Y.RawValue);
      var num    = Math.Abs(point.Y.RawValue - shape.Min.Y.RawValue);
      if (num < dist) {
        dist   = num;
        normal = FPVector2.Down;
      }

      num = Math.Abs(point.X.RawValue - shape.Min.X.RawValue);
      if (num < dist) {
        dist   = num;
        normal = FPVector2.Left;
      }

      num = Math.Abs(point.X.RawValue - shape.Max.X.RawValue);
      if (num < dist) {
        dist = num;
        normal = FPVector2.Right;
      }

      return normal;
    }

    #endregion
  }
}
