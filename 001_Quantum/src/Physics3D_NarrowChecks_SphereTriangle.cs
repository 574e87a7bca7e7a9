/*
 * Tests sphere A against the triangle in m->Tri. The centre is first checked against the
 * triangle's plane and then projected onto it. Each edge in turn decides whether that projection
 * lies outside it, and the first such edge settles the result by how far the sphere centre is from
 * the closest point on that edge segment. If no edge claims the projection, it lies inside the
 * triangle and counts as a hit. Check then writes the contact, normal and penetration when
 * detailedManifold is set.
 */
using System.Runtime.CompilerServices;
using Photon.Deterministic;

namespace Quantum {
  unsafe partial class Physics3D {
    unsafe partial class NarrowChecks {

      public static class SphereTriangle {

        /// <summary>
        /// Checks if there's a collision between a sphere (a) and a triangle (b).
        /// </summary>
        /// <param name="smoothSphereMeshCollision">Create smoother contact normals and points between the sphere and mesh/triangle</param>
        public static unsafe bool Check(CollisionManifold3D* m, bool detailedManifold, bool smoothSphereMeshCollision = false) {
          var s0 = (*m->A).Narrow.Position;
          var r = (*m->A).Shape->Sphere.Radius.RawValue;

          FPVector3 nearestPoint, pointOnPlane;
          if (!GetNearestPoint(m, ref s0, r, out nearestPoint, out pointOnPlane)) {
            return false;
          }

          if (detailedManifold) {
            if (smoothSphereMeshCollision) {
              // With smoothing, the contact is the centre projected onto the plane, even when the
              // closest triangle point lies on an edge or vertex.
              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
            } else {
              CollisionManifold3D.AddContactPoint(m, ref nearestPoint);
            }

            // The normal is always the negated triangle normal, whichever side of the plane the
            // centre is on and whichever edge was nearest.
            m->Normal.X.RawValue = -(*m->Tri).Normal.X.RawValue;
            m->Normal.Y.RawValue = -(*m->Tri).Normal.Y.RawValue;
            m->Normal.Z.RawValue = -(*m->Tri).Normal.Z.RawValue;
            FPVector3 diff;
            diff.X.RawValue = nearestPoint.X.RawValue - s0.X.RawValue;
            diff.Y.RawValue = nearestPoint.Y.RawValue - s0.Y.RawValue;
            diff.Z.RawValue = nearestPoint.Z.RawValue - s0.Z.RawValue;
            // Penetration is the radius minus the distance from the centre to nearestPoint, and it
            // is zero when that point lies exactly on the sphere surface.
            m->Penetration.RawValue = r - diff.Magnitude.RawValue;
          }

          return true;
        }

        static unsafe bool GetNearestPoint(CollisionManifold3D* m, ref FPVector3 center, long radiusRaw, out FPVector3 nearestPoint, out FPVector3 pointOnPlane) {

          FPVector3 localCenter;
          localCenter.X.RawValue = center.X.RawValue - (*m->Tri).Center.X.RawValue;
          localCenter.Y.RawValue = center.Y.RawValue - (*m->Tri).Center.Y.RawValue;
          localCenter.Z.RawValue = center.Z.RawValue - (*m->Tri).Center.Z.RawValue;

          // dot is the signed offset of the centre from the triangle's plane, measured along
          // Tri.Normal.
          long dot = ((*m->Tri).Normal.X.RawValue * localCenter.X.RawValue >> FPMath.FRACTIONAL_BITS) +
                     ((*m->Tri).Normal.Y.RawValue * localCenter.Y.RawValue >> FPMath.FRACTIONAL_BITS) +
                     ((*m->Tri).Normal.Z.RawValue * localCenter.Z.RawValue >> FPMath.FRACTIONAL_BITS);

          // Check for collision between the sphere and the plane
          long dotLessThanZero = dot >> 63;
          // This is a branch-free absolute value. The shift yields -1 for a negative dot and 0
          // otherwise, and (dot + mask) ^ mask negates in two's complement; for example, dot = -5
          // gives -6 ^ -1 = 5. A plane farther away than the radius rules out any contact.
          if (((dot + dotLessThanZero) ^ dotLessThanZero) > radiusRaw) {
            nearestPoint = default(FPVector3);
            pointOnPlane = default(FPVector3);
            return false;
          }

          // Vector move the plane position so we get the projected (onto the plane) center position in world space
          pointOnPlane.X.RawValue = center.X.RawValue - (dot * (*m->Tri).Normal.X.RawValue >> FPMath.FRACTIONAL_BITS);
          pointOnPlane.Y.RawValue = center.Y.RawValue - (dot * (*m->Tri).Normal.Y.RawValue >> FPMath.FRACTIONAL_BITS);
          pointOnPlane.Z.RawValue = center.Z.RawValue - (dot * (*m->Tri).Normal.Z.RawValue >> FPMath.FRACTIONAL_BITS);

          // The squared radius is used because the edge tests compare squared distances.
          long radiusMSqrRaw = radiusRaw * radiusRaw >> FPMath.FRACTIONAL_BITS;

          // Edges are tried in the order A→B, B→C, C→A. Each direction is normalized so that the
          // projection in CheckForVertex is a length along the edge and can be clamped by that
          // edge's length.
          FPVector3 edgeA = (*m->Tri).EdgeA.Normalized;
          bool? triangleCollides = CheckForVertex(m, ref pointOnPlane, ref (*m->Tri).A, ref (*m->Tri).B, ref edgeA, (*m->Tri).LengthEdgeA, ref center, radiusMSqrRaw, out nearestPoint);

          // A non-null result means the projection lies outside this edge, and this edge alone
          // decides collision; the later edges are not tried.
          if (triangleCollides.HasValue) {
            return triangleCollides.Value;
          }

          FPVector3 edgeB = (*m->Tri).EdgeB.Normalized;
          triangleCollides = CheckForVertex(m, ref pointOnPlane, ref (*m->Tri).B, ref (*m->Tri).C, ref edgeB, (*m->Tri).LengthEdgeB, ref center, radiusMSqrRaw, out nearestPoint);
          if (triangleCollides.HasValue) {
            return triangleCollides.Value;
          }

          FPVector3 edgeC = (*m->Tri).EdgeC.Normalized;
          triangleCollides = CheckForVertex(m, ref pointOnPlane, ref (*m->Tri).C, ref (*m->Tri).A, ref edgeC, (*m->Tri).LengthEdgeC, ref center, radiusMSqrRaw, out nearestPoint);
          if (triangleCollides.HasValue) {
            return triangleCollides.Value;
          }

          // No edge reported the projection as outside, so it lies inside the triangle. Having
          // passed the plane test, the sphere touches the face at that point.
          nearestPoint = pointOnPlane;
          return true;
        }

        /// <summary>
        /// Returns null when the projected point is not on the outer side of edge a→b, so the
        /// caller moves on to the next edge. Otherwise it returns whether the closest point on the
        /// segment lies within the sphere. p is the sphere centre passed in from GetNearestPoint,
        /// not its projection.
        /// </summary>
        static unsafe bool? CheckForVertex(CollisionManifold3D *m, ref FPVector3 projected, ref FPVector3 a, ref FPVector3 b, ref FPVector3 direction, FP length, ref FPVector3 p, long radiusSqr, out FPVector3 nearestPoint) {

          FPVector3 vector;
          vector.X.RawValue = projected.X.RawValue - b.X.RawValue;
          vector.Y.RawValue = projected.Y.RawValue - b.Y.RawValue;
          vector.Z.RawValue = projected.Z.RawValue - b.Z.RawValue;

          // Crossing the edge direction with the offset from b gives the same result as crossing
          // it with the offset from a, because a - b is parallel to the direction.
          long crossX = (direction.Y.RawValue * vector.Z.RawValue >> FPMath.FRACTIONAL_BITS) - (direction.Z.RawValue * vector.Y.RawValue >> FPMath.FRACTIONAL_BITS);
          long crossY = (direction.Z.RawValue * vector.X.RawValue >> FPMath.FRACTIONAL_BITS) - (direction.X.RawValue * vector.Z.RawValue >> FPMath.FRACTIONAL_BITS);
          long crossZ = (direction.X.RawValue * vector.Y.RawValue >> FPMath.FRACTIONAL_BITS) - (direction.Y.RawValue * vector.X.RawValue >> FPMath.FRACTIONAL_BITS);

          // The sign of the cross product against the triangle normal gives the side of the edge
          // line. A point exactly on the line (side 0) is treated as not outside.
          long side = (crossX * (*m->Tri).Normal.X.RawValue >> FPMath.FRACTIONAL_BITS) + (crossY * (*m->Tri).Normal.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (crossZ * (*m->Tri).Normal.Z.RawValue >> FPMath.FRACTIONAL_BITS);
          long projection;
          if (side > 0) {
            // use the normal dot to determine if the projected sphere centre falls outside of the triangle edge
            vector.X.RawValue = projected.X.RawValue - a.X.RawValue;
            vector.Y.RawValue = projected.Y.RawValue - a.Y.RawValue;
            vector.Z.RawValue = projected.Z.RawValue - a.Z.RawValue;


            // projection is the distance along the edge from a to the foot of the projected point.
            // At or below 0 the nearest point is a, and at or beyond the length it is b. For
            // example, a = (0,0,0), b = (2,0,0) and projected (3,-1,0) give projection 3 ≥ 2, so
            // nearestPoint = b.
            projection = (direction.X.RawValue * vector.X.RawValue >> FPMath.FRACTIONAL_BITS) + (direction.Y.RawValue * vector.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (direction.Z.RawValue * vector.Z.RawValue >> FPMath.FRACTIONAL_BITS);


            if (projection <= 0) {
              nearestPoint = a;
            } else if (projection >= length.RawValue) {
              nearestPoint = b;
            } else {
              nearestPoint.X.RawValue = a.X.RawValue + (projection * direction.X.RawValue >> FPMath.FRACTIONAL_BITS);
              nearestPoint.Y.RawValue = a.Y.RawValue + (projection * direction.Y.RawValue >> FPMath.FRACTIONAL_BITS);
              nearestPoint.Z.RawValue = a.Z.RawValue + (projection * direction.Z.RawValue >> FPMath.FRACTIONAL_BITS);
            }

            // calcluating the difference to the projected sphere position and the nearest point.
            FPVector3 diff;
            diff.X.RawValue = nearestPoint.X.RawValue - p.X.RawValue;
            diff.Y.RawValue = nearestPoint.Y.RawValue - p.Y.RawValue;
            diff.Z.RawValue = nearestPoint.Z.RawValue - p.Z.RawValue;

            //// if the distance is smaller than the radius, things are colliding
            return diff.SqrMagnitude.RawValue <= radiusSqr;
          } 
          // The point is not outside this edge, so nearestPoint is zeroed only to satisfy the out
          // parameter.
          nearestPoint = default(FPVector3);
          return default(bool?);
        }
      }
    }
  }
}
