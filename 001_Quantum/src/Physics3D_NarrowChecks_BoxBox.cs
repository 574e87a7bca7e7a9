/*
 * Finds contact points between two boxes by intersecting a set of edge segments with a set of
 * planes and adding each accepted intersection to a collision manifold. GetContactPointPlaneEdge
 * tries every pairing of the six planes in a CustomPlanesBox with the twelve edges in a
 * CustomEdgesBox, in a fixed order. For each pairing, ClipToPlane computes where the segment
 * crosses the plane. PointInAABB then decides whether that point lies on the box described by
 * boxEntry, measured against its scaled extents. Accepted points are moved by boxAPosition before
 * they go into the manifold. A flag chooses whether the search stops at the first contact or keeps
 * going until the manifold holds four points.
 */
using System.Runtime.CompilerServices;
using Quantum.Collections;

namespace Quantum {
  using Photon.Deterministic;
  using static NarrowCheckUtils;
  using static Physics3D;

  public partial class Physics3D {
    private partial class NarrowChecks {
      public static unsafe partial class BoxBox {
        private static unsafe void GetContactPointPlaneEdge(
          ref CustomPlanesBox planes,
          ref CustomEdgesBox edges,
          Entry3D* boxEntry,
          ref FPVector3 offset,
          ref FPVector3 boxAPosition,
          CollisionManifold3D* manifold,
          bool detailedManifold) {

          // Scales the box's Extents component by component by extentsExpansionMultiplier, and
          // passes the result to every PointInAABB check as the bound for the box. It is computed
          // once, before the tests, because the same value is reused in all 72 of them. Changing
          // the multiplier changes how far an intersection may lie from the box and still count as
          // a contact.
          FPVector3 surface = (*boxEntry->Shape).Box.Extents * extentsExpansionMultiplier;
          // Every ClipToPlane call overwrites this through its out parameter, so each test reads
          // only the point from its own clip. A failed clip sets it to zero.
          FPVector3 intersection = FPVector3.Zero;
          // The && short-circuits, so PointInAABB runs only when the edge really crosses the plane
          // within the segment. A failed clip's zero vector is never tested against the box. This
          // first test pairs plane p_0 with edge e_00.
          if (ClipToPlane(ref planes.p_0, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            // The intersection is measured relative to boxAPosition. Adding boxAPosition gives the
            // contact in the same frame as boxAPosition itself. The offset passed to PointInAABB
            // is kept separate from this shift.
            var contact = intersection + boxAPosition;
            // The point goes straight into the manifold. This method does not itself merge points
            // that are the same or nearly the same, so two plane-edge pairs meeting at one spot
            // are each handed to AddContactPoint.
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            // Exit rule used after every accepted point. If detailedManifold is false, it returns
            // after the first contact. If it is true, it returns once ContactPointsCount is 4 or
            // more. The count is checked only after an add, so a manifold passed in with points
            // already in it still receives this one before the method returns.
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Same test as above with the next edge, e_01. Because the exit rule depends on order,
          // in the non-detailed case the single contact kept is the first pairing in this sequence
          // that passes both checks.
          if (ClipToPlane(ref planes.p_0, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Test n = 7 (plane 0, edge 7). A rejected point only skips the add; the sequence moves
          // on to the next edge with the same plane.
          if (ClipToPlane(ref planes.p_0, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_0, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Last edge for plane p_0 (n = 11). If this fails, control falls through to plane p_1
          // without touching the manifold.
          if (ClipToPlane(ref planes.p_0, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Plane p_1 begins here at test n = 12, with edge e_00 again. Every plane is checked
          // against the full set of twelve edges, not only the edges near it.
          if (ClipToPlane(ref planes.p_1, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_1, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Plane p_2 starts at test n = 24. In detailed mode, reaching this point means fewer
          // than four contacts have been added so far.
          if (ClipToPlane(ref planes.p_2, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_2, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Plane p_3 starts at test n = 36. Half of the 72 pairings have been tried before it.
          if (ClipToPlane(ref planes.p_3, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_3, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Plane p_4 starts at test n = 48. It follows the same two-step check: clip the segment
          // to the plane, then keep the point only if PointInAABB accepts it against surface and
          // offset.
          if (ClipToPlane(ref planes.p_4, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_4, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Plane p_5 starts at test n = 60. It is the last group and holds the final twelve
          // pairings.
          if (ClipToPlane(ref planes.p_5, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          if (ClipToPlane(ref planes.p_5, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Final pairing, n = 71 (plane 5, edge 11). Its early return and the plain return below
          // both end the method.
          if (ClipToPlane(ref planes.p_5, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref surface, ref offset)) {
            var contact = intersection + boxAPosition;
            CollisionManifold3D.AddContactPoint(manifold, ref contact);
            if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          }
          // Reached when all 72 pairings have been tried without an early return. In detailed mode
          // that means fewer than four contacts were added. In non-detailed mode it means none
          // were, and the manifold is left as it was.
          return;
        }

        /// <summary>
        /// Inlining is requested because this small helper is called up to 72 times from each
        /// GetContactPointPlaneEdge call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool ClipToPlane(ref CustomPlane plane, ref CustomLine line, out FPVector3 intersection) {
          // The segment is parameterised as start + direction * t. Here t = 0 is start and t = 1
          // is end, so no normalisation is needed and t maps straight onto the segment.
          FPVector3 direction = line.end - line.start;
          // This is the rate at which the segment moves along the plane normal. Its sign only
          // flips t's numerator and denominator together, so the normal's orientation does not
          // change the point found.
          FP denominator = FPVector3.Dot(direction, plane.normal);
          // A segment parallel to the plane, or nearly so, has a denominator at or below
          // FP.Epsilon in magnitude. It is rejected rather than divided by, which avoids a
          // division by zero or a huge t. A segment lying exactly in the plane is therefore also
          // reported as no intersection.
          if (FPMath.Abs(denominator) <= FP.Epsilon) {
            intersection = FPVector3.Zero;
            return false;
          }
          // This solves dot(start + direction * t - pointOnPlane, normal) = 0 for t. For example,
          // start (0,0,0), end (0,2,0), normal (0,1,0) and pointOnPlane (0,1,0) give a denominator
          // of 2 and a numerator of 1, so t = 1/2.
          FP t = FPVector3.Dot(plane.pointOnPlane - line.start, plane.normal) / denominator;
          // The bounds are inclusive, so a plane passing exactly through either endpoint still
          // counts. With start (0,0,0), end (0,2,0) and the plane at y = 3, t is 3/2 and the
          // segment is rejected, because only its extension would cross the plane.
          if (t >= FP._0 && t <= FP._1) {
            // For the worked example with t = 1/2, this gives (0,0,0) + (0,2,0) * 1/2 = (0,1,0), a
            // point on both the segment and the plane.
            intersection = line.start + direction * t;
            return true;
          }
          // The crossing lies outside the segment. The caller gets false with a zero vector, and
          // its && never uses that vector.
          intersection = FPVector3.Zero;
          return false;
        }
      }
    }
  }
}
