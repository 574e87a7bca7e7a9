/*
 * Generates narrow-phase results in deterministic fixed-point math for two cases: contacts between
 * a box and a triangle, and line casts against sphere and box bodies. For the box and triangle,
 * the box's twelve edges are clipped against the triangle's plane. Each clipped point that falls
 * inside the triangle is mapped to world space and added to the collision manifold, stopping at
 * four contacts. ClosestPointOnTriangle and CheckForEdge snap a point on the plane onto the
 * triangle's border, and PointPenetrationRaw measures depth against the box faces.
 * LinecastBody.Check tests spheres in world space and boxes in the box's own frame, then fills a
 * Hit3D.
 */
namespace Quantum {
  using System.Diagnostics;
  using Photon.Deterministic;
  using static Shape3DType;

  
  public partial class Physics3D {


    partial class NarrowChecks {

      public static unsafe partial class BoxTriangle {

        /// <summary>
        /// Each of the twelve box edges is clipped against the triangle's plane. Any clipped point
        /// that also lies inside the triangle becomes a world-space contact in m. Edges are tried
        /// in the fixed order e_00 to e_11, so when four contacts are reached early, the later
        /// edges never contribute.
        /// </summary>
        static void ClipBoxEdgesOnTriPlane(Entry3D* boxEntry, ref FPVector3 triNormal, ref CustomVertexTriangle triVertex, CollisionManifold3D* m) {

          // The plane, the triangle vertices and narrow.BoxEdges are all used together without
          // conversion, so they must be expressed in the same frame.
          var plane = new CustomPlane(ref triNormal, ref triVertex.v_0);
          var narrow = boxEntry->Narrow;
          FPVector3 narPos = narrow.Position;
          FPVector3 narRight = narrow.RotatedRight;
          FPVector3 narUp = narrow.RotatedUp;
          FPVector3 narFwd = narrow.RotatedForward;
          FPVector3 pointOnPlane = default, localPointOnPlane = default;

          // When ClipToPlane succeeds it fills pointOnPlane. That point is accepted only if it
          // lies inside the triangle, so an edge crossing the plane outside the triangle's area
          // adds nothing.
          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_00, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              // Multiplies by a matrix whose columns are the rotated right, up and forward axes,
              // then adds the position, taking the point out of the box's frame. For example, with
              // right=(0,0,-1), up=(0,1,0), forward=(1,0,0), position (5,0,0) and point (1,2,3),
              // the result is (3,2,-1)+(5,0,0) = (8,2,-1).
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              // Once the manifold holds four or more contacts, the remaining edges are not
              // examined.
              if (m->ContactPointsCount >= 4) return;
            }
          }

          // The same clip, test, transform and add steps repeat for every remaining edge,
          // differing only in which BoxEdges entry is used.
          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_01, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_02, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_03, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_04, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_05, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_06, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_07, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_08, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_09, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_10, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }

          if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_11, ref pointOnPlane)) {
            if (PointInTriangle(ref pointOnPlane, ref triVertex)) {
              localPointOnPlane.X = (narRight.X * pointOnPlane.X) + (narUp.X * pointOnPlane.Y) + (narFwd.X * pointOnPlane.Z);
              localPointOnPlane.Y = (narRight.Y * pointOnPlane.X) + (narUp.Y * pointOnPlane.Y) + (narFwd.Y * pointOnPlane.Z);
              localPointOnPlane.Z = (narRight.Z * pointOnPlane.X) + (narUp.Z * pointOnPlane.Y) + (narFwd.Z * pointOnPlane.Z);
              pointOnPlane.X = narPos.X + localPointOnPlane.X;
              pointOnPlane.Y = narPos.Y + localPointOnPlane.Y;
              pointOnPlane.Z = narPos.Z + localPointOnPlane.Z;

              CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
              if (m->ContactPointsCount >= 4) return;
            }
          }
        }

        /// <summary>
        /// Tests whether p, assumed to lie in the triangle's plane, is inside the triangle. The
        /// vectors run from p to each vertex. For each pair of vertices, their cross product is the
        /// normal of the small triangle formed with p. When p is inside, all three normals point
        /// the same way, whatever the winding.
        /// </summary>
        static bool PointInTriangle(ref FPVector3 p, ref CustomVertexTriangle tri) {
          FPVector3 tri_v0_to_point = tri.v_0 - p;
          FPVector3 tri_v1_to_point = tri.v_1 - p;
          FPVector3 tri_v2_to_point = tri.v_2 - p;

          FPVector3 tri_cross_1 = FPVector3.Cross(tri_v1_to_point, tri_v2_to_point);
          FPVector3 tri_cross_2 = FPVector3.Cross(tri_v2_to_point, tri_v0_to_point);
          FPVector3 tri_cross_3 = FPVector3.Cross(tri_v0_to_point, tri_v1_to_point);

          // A zero dot counts as inside, so points on an edge or exactly on a vertex (where one
          // vector is zero) pass. Example: triangle (0,0,0),(1,0,0),(0,1,0) with p=(0.25,0.25,0)
          // gives crosses with z 0.5, 0.25, 0.25, so inside. With p=(1,1,0), tri_cross_1 z is -1
          // and tri_cross_2 z is 1, so the first dot is -1 and p is rejected.
          if (FPVector3.Dot(tri_cross_1, tri_cross_2) < FP._0) {
            return false;
          }
          if (FPVector3.Dot(tri_cross_1, tri_cross_3) < FP._0) {
            return false;
          }
          return true;
        }

        /// <summary>
        /// Checks the edges v_0→v_1, v_1→v_2 and v_2→v_0 in that order, using the matching
        /// precomputed lengths LengthEdgeA, B and C. The first edge that CheckForEdge reports the
        /// point as lying beyond decides the result, which is the point clamped onto that edge.
        /// </summary>
        static FPVector3 ClosestPointOnTriangle(TriangleCCW* tri, ref FPVector3 pointOnPlane, ref CustomVertexTriangle customTri, ref FPVector3 triInverseNormal, ref Shape3D.BoxShape box, out bool pointIsInsideTri) {

          pointIsInsideTri = false;
          FPVector3 closestPoint;

          if (CheckForEdge(ref pointOnPlane, ref triInverseNormal, ref customTri.v_0, ref customTri.v_1, tri->LengthEdgeA, out closestPoint)) {
            return closestPoint;
          }
          if (CheckForEdge(ref pointOnPlane, ref triInverseNormal, ref customTri.v_1, ref customTri.v_2, tri->LengthEdgeB, out closestPoint)) {
            return closestPoint;
          }
          if (CheckForEdge(ref pointOnPlane, ref triInverseNormal, ref customTri.v_2, ref customTri.v_0, tri->LengthEdgeC, out closestPoint)) {
            return closestPoint;
          }

          // No edge flagged the point, so it is treated as inside and returned unchanged with
          // pointIsInsideTri set.
          pointIsInsideTri = true;
          return pointOnPlane;
        }

        /// <summary>
        /// Decides whether pointOnPlane lies past the edge vertexA→vertexB. If it does, it outputs
        /// the nearest point on that segment. Otherwise it returns false with closestPoint
        /// defaulted.
        /// </summary>
        private static bool CheckForEdge(ref FPVector3 pointOnPlane, 
                                         ref FPVector3 triInverseNormal, 
                                         ref FPVector3 vertexA, 
                                         ref FPVector3 vertexB, 
                                         FP edgeMagnitude, 
                                         out FPVector3 closestPoint) 
        {
          FPVector3 edgeOfTri;
          // Works on raw values. The >> 16 after every product shows they carry 16 fractional
          // bits, so each raw product is shifted back down to stay in the same scale.
          edgeOfTri.X.RawValue = vertexB.X.RawValue - vertexA.X.RawValue;
          edgeOfTri.Y.RawValue = vertexB.Y.RawValue - vertexA.Y.RawValue;
          edgeOfTri.Z.RawValue = vertexB.Z.RawValue - vertexA.Z.RawValue;

          // Builds (p − vertexB) × (vertexB − vertexA) by components. Since the edge crossed with
          // itself is zero, this equals −(edge × (p − vertexA)), so the sign depends only on which
          // side of the edge line p is on.
          long agAX = pointOnPlane.X.RawValue - vertexB.X.RawValue;
          long agAY = pointOnPlane.Y.RawValue - vertexB.Y.RawValue;
          long agAZ = pointOnPlane.Z.RawValue - vertexB.Z.RawValue;

          long axb_X = ((agAY * edgeOfTri.Z.RawValue) >> 16) - ((agAZ * edgeOfTri.Y.RawValue) >> 16);
          long axb_Y = ((agAZ * edgeOfTri.X.RawValue) >> 16) - ((agAX * edgeOfTri.Z.RawValue) >> 16);
          long axb_Z = ((agAX * edgeOfTri.Y.RawValue) >> 16) - ((agAY * edgeOfTri.X.RawValue) >> 16);

          long dotResult = ((axb_X * triInverseNormal.X.RawValue) >> 16) + ((axb_Y * triInverseNormal.Y.RawValue) >> 16) + ((axb_Z * triInverseNormal.Z.RawValue) >> 16);

          // A positive dot with the inverse normal is taken as the point lying past this edge.
          // Which geometric side that is depends on the triangle's winding relative to
          // triInverseNormal.
          if (dotResult > 0) {

            // Precondition: edgeMagnitude must be nonzero, because its raw value is a divisor
            // below.
            Debug.Assert(edgeMagnitude.RawValue != 0, "FP zero error");

            agAX = pointOnPlane.X.RawValue - vertexA.X.RawValue;
            agAY = pointOnPlane.Y.RawValue - vertexA.Y.RawValue;
            agAZ = pointOnPlane.Z.RawValue - vertexA.Z.RawValue;
            // Raw of 1/length: 1.0 is raw 65536, so the reciprocal is 65536·65536 / raw = 2^32 /
            // raw. For a length of 2 (raw 131072) this gives 32768, which is 0.5.
            long inverseMagnitude = ((1L << 32) / edgeMagnitude.RawValue);

            FPVector3 edgeInverseMagnitude;
            // Scales the edge to a unit direction. This only holds if edgeMagnitude really is the
            // length of vertexB − vertexA.
            edgeInverseMagnitude.X.RawValue = (edgeOfTri.X.RawValue * inverseMagnitude) >> 16;
            edgeInverseMagnitude.Y.RawValue = (edgeOfTri.Y.RawValue * inverseMagnitude) >> 16;
            edgeInverseMagnitude.Z.RawValue = (edgeOfTri.Z.RawValue * inverseMagnitude) >> 16;

            // Projects p − vertexA onto the unit edge direction, giving the raw distance along the
            // edge measured from vertexA.
            long nearestEdge = ((edgeInverseMagnitude.X.RawValue * agAX) >> 16) + 
                               ((edgeInverseMagnitude.Y.RawValue * agAY) >> 16) + 
                               ((edgeInverseMagnitude.Z.RawValue * agAZ) >> 16);

            // Clamps to the segment. With A=(0,0,0), B=(2,0,0) and p=(0.5,-1,0) the distance is
            // 0.5, giving (0.5,0,0). With p=(3,-1,0) the distance 3 is at least the length 2, so B
            // is used. A negative distance gives A.
            if (nearestEdge <= 0) {
              closestPoint = vertexA;
            } else if (nearestEdge >= edgeMagnitude.RawValue) {
              closestPoint = vertexB;
            } else {
              closestPoint.X.RawValue = vertexA.X.RawValue + ((nearestEdge * edgeInverseMagnitude.X.RawValue) >> 16);
              closestPoint.Y.RawValue = vertexA.Y.RawValue + ((nearestEdge * edgeInverseMagnitude.Y.RawValue) >> 16);
              closestPoint.Z.RawValue = vertexA.Z.RawValue + ((nearestEdge * edgeInverseMagnitude.Z.RawValue) >> 16);

            }

            return true;
          }

          // The point is on the inner side of this edge, so the caller moves on to the next edge.
          closestPoint = default;
          return false;
        }

        /// <summary>
        /// Returns, as a raw value, how far the point can travel along triInvertedNormal before
        /// crossing a face of a box centred on the origin with half-sizes boxExtents. This is the
        /// minimum over the axes where the normal is nonzero. The point must be in the box's local
        /// frame, since it is compared directly with ±extents.
        /// </summary>
        static long PointPenetrationRaw(ref FPVector3 point, ref FPVector3 triInvertedNormal, ref FPVector3 boxExtents) {

          long faceDistance, normalDistance;
          long penetration = long.MaxValue;

          // Along each axis, a positive normal component heads toward the +extent face and a
          // negative one toward the −extent face. A zero component never reaches a face on that
          // axis, so the axis is skipped.
          if (triInvertedNormal.X.RawValue != 0) {
            if (triInvertedNormal.X.RawValue > 0) {
              faceDistance = boxExtents.X.RawValue - point.X.RawValue;
            } else {
              // For a negative component, (−e − p)/n equals (e + p)/|n|, so the distance is still
              // positive while the point is inside the slab. For example, e=1, p=0.5, n=−1 gives
              // 1.5.
              faceDistance = -boxExtents.X.RawValue - point.X.RawValue;
            }
            // Fixed-point division: the dividend is shifted up by 16 bits first so the quotient
            // keeps 16 fractional bits. For example, extents (1,1,1), point (0,0,0) and normal
            // (0,0.6,0.8) give 1/0.6≈1.667 on Y and 1/0.8=1.25 on Z, so 1.25 is returned.
            normalDistance = (faceDistance << 16) / triInvertedNormal.X.RawValue;
            // A negative distance means the point is already outside that face, so penetration
            // becomes zero. A later positive distance cannot be smaller than zero, so it stays
            // zero.
            if (normalDistance < 0) {
              penetration = FP._0.RawValue;
            } else {
              if (normalDistance < penetration) {
                penetration = normalDistance;
              }
            }
          }
          if (triInvertedNormal.Y.RawValue != 0) {
            if (triInvertedNormal.Y.RawValue > 0) {
              faceDistance = boxExtents.Y.RawValue - point.Y.RawValue;
            } else {
              faceDistance = -boxExtents.Y.RawValue - point.Y.RawValue;
            }
            normalDistance = (faceDistance << 16) / triInvertedNormal.Y.RawValue;
            if (normalDistance < 0) {
              penetration = FP._0.RawValue;
            } else {
              if (normalDistance < penetration) {
                penetration = normalDistance;
              }
            }
          }
          if (triInvertedNormal.Z.RawValue != 0) {
            if (triInvertedNormal.Z.RawValue > 0) {
              faceDistance = boxExtents.Z.RawValue - point.Z.RawValue;
            } else {
              faceDistance = -boxExtents.Z.RawValue - point.Z.RawValue;
            }
            normalDistance = (faceDistance << 16) / triInvertedNormal.Z.RawValue;
            if (normalDistance < 0) {
              penetration = FP._0.RawValue;
            } else {
              if (normalDistance < penetration) {
                penetration = normalDistance;
              }
            }
          }
          // If all three normal components are zero, no axis is visited and long.MaxValue is
          // returned.
          return penetration;
        }
      }

      public static unsafe partial class LinecastBody {

        /// <summary>
        /// Casts the segment start→end against a single body. Only sphere and box shapes can
        /// produce a hit; every other shape type falls through and returns false with hit left
        /// default. On a hit, Penetration and sqrDistance are left at zero.
        /// </summary>
        public static bool Check(FrameThreadSafe frame, Map map, Entry3D* b, ref FPVector3 start, ref FPVector3 end, bool computeNormal, out Hit3D hit) {
          hit = default;

          switch (b->Shape->_type) {

            case Sphere:

              FPVector3 intersection;
              // The sphere test runs in world space against the narrow-phase position, so no
              // rotation is involved.
              if (RaySphereProjection(ref b->Narrow.Position, b->Shape->Sphere.Radius, ref start, ref end, out intersection)) {

                hit.Point = intersection;
                hit.Entity = b->Ref;
                hit.StaticColliderIndex = b->StaticColliderIndex;
                hit.Point = intersection;
                // The normal points from the sphere centre through the hit point. It is left
                // default when computeNormal is false.
                hit.Normal = computeNormal ? (intersection - b->Narrow.Position).Normalized : default;
                hit.Penetration = default;
                // The hit is a trigger if the body is a static collider whose map entry is a
                // trigger, or if its Collider3D is a trigger. Because || short-circuits,
                // Collider3D is not read when the static check already succeeds.
                var isStaticTrigger = ((b->StaticColliderIndex >= 0) && map.StaticColliders3D[b->StaticColliderIndex].StaticData.IsTrigger);
                hit.IsTrigger = isStaticTrigger || b->Collider3D->IsTrigger;
                hit.sqrDistance = 0;
                hit.ShapeUserTag = b->Shape->UserTag;
                return true;
              }
              break;
            case Box:

              // The box test happens in the box's own frame, where the box is the axis-aligned
              // region from −Extents to +Extents around the origin.
              var boxMin         = -b->Shape->Box.Extents;
              var boxMax         =  b->Shape->Box.Extents;
              var nar             = b->Narrow;
              var rotatedRight    = nar.RotatedRight;
              var rotatedUp       = nar.RotatedUp;
              var rotatedForward  = nar.RotatedForward;
              var lineVec        = end - start;
              var inverseRot     = nar.RotationInverse;
              // The start point is moved into the box frame by subtracting the position and
              // applying the inverse rotation. The direction is normalised before rotating, so the
              // segment's length reaches HitBoundingBox only through the raw squared magnitude
              // passed alongside.
              var lineStart      = inverseRot * (start - b->Narrow.Position);
              var lineDir        = inverseRot * lineVec.Normalized;
              FPVector3 normal;

              // HitBoundingBox yields the hit point and face normal in the box frame. Both are
              // mapped back to world space below.
              if (HitBoundingBox(ref boxMin, ref boxMax, ref lineStart, ref lineDir, out intersection, lineVec.SqrMagnitude.RawValue, out normal)) {

                FPVector3 localIntersection;
                // Uses the same rotate-then-add-position mapping as the contact code, turning the
                // box-frame hit into a world point.
                localIntersection.X = (rotatedRight.X * intersection.X) + (rotatedUp.X * intersection.Y) + (rotatedForward.X * intersection.Z);
                localIntersection.Y = (rotatedRight.Y * intersection.X) + (rotatedUp.Y * intersection.Y) + (rotatedForward.Y * intersection.Z);
                localIntersection.Z = (rotatedRight.Z * intersection.X) + (rotatedUp.Z * intersection.Y) + (rotatedForward.Z * intersection.Z);
                intersection.X = b->Narrow.Position.X + localIntersection.X;
                intersection.Y = b->Narrow.Position.Y + localIntersection.Y;
                intersection.Z = b->Narrow.Position.Z + localIntersection.Z;
                hit.Point = intersection;

                if (computeNormal) {
                  FPVector3 localNormal;
                  // The normal is only rotated, with no position added, because it is a direction
                  // rather than a point.
                  localNormal.X = (rotatedRight.X * normal.X) + (rotatedUp.X * normal.Y) + (rotatedForward.X * normal.Z);
                  localNormal.Y = (rotatedRight.Y * normal.X) + (rotatedUp.Y * normal.Y) + (rotatedForward.Y * normal.Z);
                  localNormal.Z = (rotatedRight.Z * normal.X) + (rotatedUp.Z * normal.Y) + (rotatedForward.Z * normal.Z);
                  hit.Normal = localNormal;
                } else {
                  hit.Normal = default;
                }

                hit.Penetration = default;
                hit.Entity = b->Ref;
                hit.StaticColliderIndex = b->StaticColliderIndex;
                var isStaticTrigger = ((b->StaticColliderIndex >= 0) && map.StaticColliders3D[b->StaticColliderIndex].StaticData.IsTrigger);
                hit.IsTrigger = isStaticTrigger || b->Collider3D->IsTrigger;
                hit.sqrDistance = 0;
                hit.ShapeUserTag = b->Shape->UserTag;
                return true;
              }
              break;
          }
          return false;
        }

        /// <summary>
        /// Finds where the segment start→end first enters the sphere. It returns false when start
        /// is already inside, when the segment has zero length, when the sphere is behind start,
        /// when the line misses, or when the entry point lies past end.
        /// </summary>
        static bool RaySphereProjection(ref FPVector3 center, FP radius, ref FPVector3 start, ref FPVector3 end, out FPVector3 intersection) {

          intersection = default;
          var radiusSqr = radius * radius;
          var sphereToStart = start - center;
          // A start point strictly inside the sphere is reported as no hit. A start exactly on the
          // surface continues.
          if (sphereToStart.SqrMagnitude < radiusSqr) {
            return false;
          }
          var lineVec = end - start;
          var sqrLineMagnitide = lineVec.SqrMagnitude;
          // A zero-length segment would make sqrLineMagnitide a zero divisor below, so it exits
          // first.
          if (sqrLineMagnitide.RawValue == 0) {
            return false;
          }
          // This equals dot(center − start, lineVec), the projection of the centre onto the line
          // scaled by |lineVec|.
          var startIntersectionDistance = FPVector3.Dot(sphereToStart, -lineVec);
          if (startIntersectionDistance < 0) {
            // the sphere lies behind the start point
            return false;
          }
          // d is the line parameter of the point nearest the centre. Example: centre (5,0,0),
          // radius 1, start (0,0,0), end (10,0,0) gives a dot of 50 and a squared length of 100,
          // so d=0.5 and the nearest point is (5,0,0). d may exceed 1, because only the entry
          // point is checked against the segment end.
          var d                     = startIntersectionDistance / sqrLineMagnitide;
          var nearestPointOnLine    = start + lineVec * d;
          var sphereToClosestPoint  = (center - nearestPointOnLine).SqrMagnitude;
          if (sphereToClosestPoint > radiusSqr) {
            // no Point of intersection
            return false;
          }

          // Entry parameter = d − sqrt(r² − h²)/|L|, written as a single division by |L|². In the
          // example, (50 − sqrt(1·100))/100 = 0.4, so the entry point is (4,0,0).
          var insideSphereDistance = (startIntersectionDistance - FPMath.Sqrt((radiusSqr - sphereToClosestPoint) * sqrLineMagnitide)) / sqrLineMagnitide;

          var pointOfIntersection = start + lineVec * insideSphereDistance;

          // Rejects an entry point beyond end. With end (3,0,0) in the same example, the entry is
          // still (4,0,0), but 16 > 9, so it returns false.
          if (sqrLineMagnitide < (pointOfIntersection - start).SqrMagnitude) {
            return false;
          }
          intersection = pointOfIntersection;
          return true;
        }
      }
    }
  }
}
