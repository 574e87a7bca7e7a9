/*
 * Decides whether two candidate shapes really overlap and, when a detailed manifold is requested,
 * fills the manifold they share with a penetration depth, a normal and a few contact points. Check
 * sorts the pair by shape type and hands it to one pair test: sphere-sphere, sphere-box,
 * sphere-triangle, box-box or box-triangle. Each test reads the precomputed narrow data of both
 * entries (position, rotated axes, box planes and edges) and writes results only through the
 * manifold pointer in the info it receives. Most arithmetic works on raw fixed-point values with
 * 16 fractional bits. Raw products are shifted right by 16 and dividends shifted left by 16 so
 * results stay in that scale. A separate linecast path tests one segment against a single sphere
 * or box entry and fills a hit record.
 */
namespace Quantum.Physics3D {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;

  /// <summary>
  /// Holds the dispatcher and one nested static class per supported pair; nothing here keeps state,
  /// so every test works only on the entries, triangle and manifold reached through the pointers it
  /// is given.
  /// </summary>
  internal class NarrowChecks {
    /// <summary>
    /// Picks the test for the pair's shape types. Each test handles one ordering (sphere before
    /// box before mesh); a pair in the other order is tested swapped and its normal flipped back,
    /// so the normal always points from the manifold's A to its B.
    /// </summary>
    public static unsafe bool Check(FrameThreadSafe frame, Scene3D* scene, CollisionManifoldInfo3D* info, bool detailedManifold) {
      var typeA = info->EntryA->Shape->_type;
      var typeB = info->EntryB->Shape->_type;
      // Terrain goes through the same triangle tests as Mesh, so the switches below only need to
      // know Sphere, Box and Mesh; the triangle itself is read from the info's Tri pointer in
      // either case.
      if (typeA == Shape3DType.Terrain) typeA = Shape3DType.Mesh;
      if (typeB == Shape3DType.Terrain) typeB = Shape3DType.Mesh;

      // This compares the numeric enum values, so the declared order of Shape3DType decides which
      // pairs get swapped; CheckOrdered only has cases where typeA is the lower of the two.
      if (typeA > typeB) {
        // The copy keeps every pointer of the original info, including Manifold and Tri; only the
        // two entry pointers trade places, so the swapped test writes straight into the caller's
        // manifold.
        var swapped = *info;
        swapped.EntryA = info->EntryB;
        swapped.EntryB = info->EntryA;
        // A miss returns at once without flipping anything; only a hit reaches the negation below.
        if (CheckOrdered(&swapped, typeB, typeA, detailedManifold) == false)
          return false;
        // Penetration and world-space contact points do not depend on which entry is called A, so
        // the normal is the only value that needs turning around.
        info->Manifold->Normal = -info->Manifold->Normal;
        return true;
      }

      // Already in the order the pair tests expect, so the info passes through unchanged.
      return CheckOrdered(info, typeA, typeB, detailedManifold);
    }

    /// <summary>
    /// Second stage of dispatch: typeA is never greater than typeB here, so only one half of the
    /// pair table needs cases. Any combination without a case, such as Mesh against Mesh, reaches
    /// the final false, so such pairs never report contact and leave the manifold untouched.
    /// </summary>
    static unsafe bool CheckOrdered(CollisionManifoldInfo3D* info, Shape3DType typeA, Shape3DType typeB, bool detailedManifold) {
      switch (typeA) {
        case Shape3DType.Sphere:
          switch (typeB) {
            case Shape3DType.Sphere: return SphereSphere.Check(info, detailedManifold);
            case Shape3DType.Box:    return SphereBox.Check(info, detailedManifold);
            // The smooth flag is taken from entry B, the mesh side; it chooses whether the
            // sphere's contact point is placed on the triangle's plane or on the nearest point of
            // the triangle.
            case Shape3DType.Mesh:   return SphereTriangle.Check(info, detailedManifold, info->EntryB->UseSmoothSphereMeshCollision);
          }
          break;
        case Shape3DType.Box:
          switch (typeB) {
            case Shape3DType.Box:  return BoxBox.Check(info, detailedManifold);
            case Shape3DType.Mesh: return BoxTriangle.Check(info, detailedManifold);
          }
          break;
      }
      // Reached for every pair without a case above; nothing is written to the manifold.
      return false;
    }
    /// <summary>
    /// Box against box by the separating axis method. Up to fifteen candidate axes are tested: each
    /// box's three face normals and the nine cross products of their edge directions. The first
    /// axis with no overlap ends the test. A detailed call keeps the axis with the smallest overlap
    /// as the normal. On both paths, contact points are then found by clipping each box's edges
    /// against the other box's face planes.
    /// </summary>
    public static class BoxBox {
      /// <summary>
      /// Threshold for the nine edge-cross axes. A pair of edge directions is tested only when the
      /// absolute cosine between them, plus FP.Epsilon, is below this value. Pairs closer to
      /// parallel are skipped, because their cross product is too short to give a dependable
      /// direction.
      /// </summary>
      private static FP allowedDotDiff {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => FP.FromRaw(63569);
      }

      /// <summary>
      /// Factor applied to a box's extents before every point-in-box test here, so points lying on
      /// a face still count as inside despite rounding in the clipping arithmetic.
      /// </summary>
      private static FP extentsExpansionMultiplier {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => FP.FromRaw(66846);
      }
      
      /// <summary>
      /// Returns true only when every tested axis shows overlap and at least one contact point is
      /// found. The contact search runs even when detailedManifold is false, because the result
      /// depends on it. Normal and penetration are written only for a detailed manifold; contact
      /// points are added on both paths.
      /// </summary>
      public static unsafe bool Check(CollisionManifoldInfo3D* mInfo, bool detailedManifold) {
        var m = mInfo->Manifold;
        var boxEntryA = mInfo->EntryA;
        var boxEntryB = mInfo->EntryB;
        
        // Half-lengths along each box's own right, up and forward axes; every projected radius
        // below is built from these six values.
        var aLenghts = (*boxEntryA).Shape->Box.Extents;
        var bLenghts = (*boxEntryB).Shape->Box.Extents;

        // Stays zero unless detailedManifold is set, because only the detailed path records a
        // winning axis.
        var bestAxis = FPVector3.Zero;

        RotationMatrix RAB;
        RAB = default(RotationMatrix);
        RotationMatrix AbsRAB;
        AbsRAB = default(RotationMatrix);

        var narrowDataA = (*boxEntryA).Narrow;
        var narrowDataB = (*boxEntryB).Narrow;

        // RAB is B's rotation expressed in A's frame: entry e_i_j is the dot of A's axis i with
        // B's axis j (0 right, 1 up, 2 forward). Row i holds the cosines of A's axis i with each
        // of B's axes, and column j those of B's axis j with each of A's axes.
        RAB.e_0_0 = FPVector3.Dot(narrowDataA.RotatedRight, narrowDataB.RotatedRight);
        RAB.e_0_1 = FPVector3.Dot(narrowDataA.RotatedRight, narrowDataB.RotatedUp);
        RAB.e_0_2 = FPVector3.Dot(narrowDataA.RotatedRight, narrowDataB.RotatedForward);
        RAB.e_1_0 = FPVector3.Dot(narrowDataA.RotatedUp, narrowDataB.RotatedRight);
        RAB.e_1_1 = FPVector3.Dot(narrowDataA.RotatedUp, narrowDataB.RotatedUp);
        RAB.e_1_2 = FPVector3.Dot(narrowDataA.RotatedUp, narrowDataB.RotatedForward);
        RAB.e_2_0 = FPVector3.Dot(narrowDataA.RotatedForward, narrowDataB.RotatedRight);
        RAB.e_2_1 = FPVector3.Dot(narrowDataA.RotatedForward, narrowDataB.RotatedUp);
        RAB.e_2_2 = FPVector3.Dot(narrowDataA.RotatedForward, narrowDataB.RotatedForward);

        // The absolute values project one box's half-lengths onto the other's axes. Adding
        // FP.Epsilon slightly enlarges every projected radius, so rounding on near-parallel axes
        // leans toward overlap rather than toward a false separation.
        AbsRAB.e_0_0 = FPMath.Abs(RAB.e_0_0) + FP.Epsilon;
        AbsRAB.e_0_1 = FPMath.Abs(RAB.e_0_1) + FP.Epsilon;
        AbsRAB.e_0_2 = FPMath.Abs(RAB.e_0_2) + FP.Epsilon;
        AbsRAB.e_1_0 = FPMath.Abs(RAB.e_1_0) + FP.Epsilon;
        AbsRAB.e_1_1 = FPMath.Abs(RAB.e_1_1) + FP.Epsilon;
        AbsRAB.e_1_2 = FPMath.Abs(RAB.e_1_2) + FP.Epsilon;
        AbsRAB.e_2_0 = FPMath.Abs(RAB.e_2_0) + FP.Epsilon;
        AbsRAB.e_2_1 = FPMath.Abs(RAB.e_2_1) + FP.Epsilon;
        AbsRAB.e_2_2 = FPMath.Abs(RAB.e_2_2) + FP.Epsilon;

        // Starts at the largest value so the first overlap measured always becomes the current
        // minimum.
        var penetration = FP.MaxValue;
        var currentPenetration = FP._0;

        // translation runs from A's center to B's center in world space. translatedTranslation is
        // the same vector in A's local axes, since each component is its dot product with one of
        // A's rotated axes.
        var translation = narrowDataB.Position - narrowDataA.Position;
        var translatedTranslation = new FPVector3(FPVector3.Dot(translation, narrowDataA.RotatedRight), FPVector3.Dot(translation, narrowDataA.RotatedUp), FPVector3.Dot(translation, narrowDataA.RotatedForward));

        // Axis 1 of 15, A's right. A's radius is its own x half-length, B's radius is its
        // half-lengths weighted by the absolute cosines in row 0, and the centers are |t.x| apart.
        // Example: aligned cubes with half-length 0.5 whose centers are 0.8 apart along x overlap
        // by about 0.5 + 0.5 - 0.8 = 0.2; at 1.2 apart the result is about -0.2 and the test ends.
        FP aExtent = aLenghts.X;
        FP bExtent = bLenghts.X * AbsRAB.e_0_0 + bLenghts.Y * AbsRAB.e_0_1 + bLenghts.Z * AbsRAB.e_0_2;
        currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X);
        // Zero overlap counts as separated, so boxes that only touch are reported as not
        // colliding.
        if (currentPenetration <= FP._0) {
          return false;
        }
        else if (detailedManifold && currentPenetration < penetration) {
          // Only the detailed path tracks the smallest overlap; the cheap path still rejects on
          // any separating axis but never picks a normal.
          penetration = currentPenetration;
          bestAxis = narrowDataA.RotatedRight;
        }

        // Axis 2, A's up: the same pattern using row 1 of the rotation and the y component of the
        // center offset.
        aExtent = aLenghts.Y;
        bExtent = bLenghts.X * AbsRAB.e_1_0 + bLenghts.Y * AbsRAB.e_1_1 + bLenghts.Z * AbsRAB.e_1_2;
        currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y);
        if (currentPenetration <= FP._0) {
          return false;
        }
        else if (detailedManifold && currentPenetration < penetration) {
          penetration = currentPenetration;
          bestAxis = narrowDataA.RotatedUp;
        }

        // Axis 3, A's forward, using row 2 and the z component of the offset.
        aExtent = aLenghts.Z;
        bExtent = bLenghts.X * AbsRAB.e_2_0 + bLenghts.Y * AbsRAB.e_2_1 + bLenghts.Z * AbsRAB.e_2_2;
        currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z);
        if (currentPenetration <= FP._0) {
          return false;
        }
        else if (detailedManifold && currentPenetration < penetration) {
          penetration = currentPenetration;
          bestAxis = narrowDataA.RotatedForward;
        }

        // Axes 4 to 6 are B's own axes. Here B's radius is a single half-length, and A's
        // half-lengths are weighted by the column of AbsRAB belonging to that B axis. The center
        // distance is the local offset projected onto B's axis, built from the same column of RAB.
        aExtent = aLenghts.X * AbsRAB.e_0_0 + aLenghts.Y * AbsRAB.e_1_0 + aLenghts.Z * AbsRAB.e_2_0;
        bExtent = bLenghts.X;
        currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_0_0 + translatedTranslation.Y * RAB.e_1_0 + translatedTranslation.Z * RAB.e_2_0);
        if (currentPenetration <= FP._0) {
          return false;
        }
        else if (detailedManifold && currentPenetration < penetration) {
          penetration = currentPenetration;
          // bestAxis always holds a world-space direction taken from the narrow data, so the
          // normal written at the end needs no further transform.
          bestAxis = narrowDataB.RotatedRight;
        }

        // Axis 5, B's up, built from column 1 of the rotation.
        aExtent = aLenghts.X * AbsRAB.e_0_1 + aLenghts.Y * AbsRAB.e_1_1 + aLenghts.Z * AbsRAB.e_2_1;
        bExtent = bLenghts.Y;
        currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_0_1 + translatedTranslation.Y * RAB.e_1_1 + translatedTranslation.Z * RAB.e_2_1);
        if (currentPenetration <= FP._0) {
          return false;
        }
        else if (detailedManifold && currentPenetration < penetration) {
          penetration = currentPenetration;
          bestAxis = narrowDataB.RotatedUp;
        }

        // Axis 6, B's forward, built from column 2.
        aExtent = aLenghts.X * AbsRAB.e_0_2 + aLenghts.Y * AbsRAB.e_1_2 + aLenghts.Z * AbsRAB.e_2_2;
        bExtent = bLenghts.Z;
        currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_0_2 + translatedTranslation.Y * RAB.e_1_2 + translatedTranslation.Z * RAB.e_2_2);
        if (currentPenetration <= FP._0) {
          return false;
        }
        else if (detailedManifold && currentPenetration < penetration) {
          penetration = currentPenetration;
          bestAxis = narrowDataB.RotatedForward;
        }

        // Axes 7 to 15 are the cross products of A's axis i with B's axis j. Each one is skipped
        // when |e_i_j|, which already includes the epsilon, reaches allowedDotDiff. For A right x
        // B right, A's radius uses |R20| and |R10|, B's uses |R02| and |R01|. The distance is
        // |t.z*R10 - t.y*R20|, the offset projected onto this cross axis without normalizing it.
        if (AbsRAB.e_0_0 < allowedDotDiff) {
          aExtent = aLenghts.Y * AbsRAB.e_2_0 + aLenghts.Z * AbsRAB.e_1_0;
          bExtent = bLenghts.Y * AbsRAB.e_0_2 + bLenghts.Z * AbsRAB.e_0_1;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z * RAB.e_1_0 - translatedTranslation.Y * RAB.e_2_0);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            // The cross product is rebuilt in world space only when this axis wins. If its squared
            // length is at or below FP.EN3, neither bestAxis nor penetration changes, so a
            // near-degenerate direction can never become the normal.
            var axisA = FPVector3.Cross(narrowDataA.RotatedRight, narrowDataB.RotatedRight);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // A right x B up: the same pattern using column 1 of both matrices.
        if (AbsRAB.e_0_1 < allowedDotDiff) {
          aExtent = aLenghts.Y * AbsRAB.e_2_1 + aLenghts.Z * AbsRAB.e_1_1;
          bExtent = bLenghts.X * AbsRAB.e_0_2 + bLenghts.Z * AbsRAB.e_0_0;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z * RAB.e_1_1 - translatedTranslation.Y * RAB.e_2_1);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedRight, narrowDataB.RotatedUp);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // A right x B forward, using column 2.
        if (AbsRAB.e_0_2 < allowedDotDiff) {
          aExtent = aLenghts.Y * AbsRAB.e_2_2 + aLenghts.Z * AbsRAB.e_1_2;
          bExtent = bLenghts.X * AbsRAB.e_0_1 + bLenghts.Y * AbsRAB.e_0_0;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z * RAB.e_1_2 - translatedTranslation.Y * RAB.e_2_2);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedRight, narrowDataB.RotatedForward);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // The three axes built from A's up take A's radius from rows 2 and 0, and the offset term
        // from t.x*R2j - t.z*R0j.
        if (AbsRAB.e_1_0 < allowedDotDiff) {
          aExtent = aLenghts.X * AbsRAB.e_2_0 + aLenghts.Z * AbsRAB.e_0_0;
          bExtent = bLenghts.Y * AbsRAB.e_1_2 + bLenghts.Z * AbsRAB.e_1_1;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_2_0 - translatedTranslation.Z * RAB.e_0_0);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedUp, narrowDataB.RotatedRight);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // A up x B up, using column 1.
        if (AbsRAB.e_1_1 < allowedDotDiff) {
          aExtent = aLenghts.X * AbsRAB.e_2_1 + aLenghts.Z * AbsRAB.e_0_1;
          bExtent = bLenghts.X * AbsRAB.e_1_2 + bLenghts.Z * AbsRAB.e_1_0;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_2_1 - translatedTranslation.Z * RAB.e_0_1);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedUp, narrowDataB.RotatedUp);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // A up x B forward, using column 2.
        if (AbsRAB.e_1_2 < allowedDotDiff) {
          aExtent = aLenghts.X * AbsRAB.e_2_2 + aLenghts.Z * AbsRAB.e_0_2;
          bExtent = bLenghts.X * AbsRAB.e_1_1 + bLenghts.Y * AbsRAB.e_1_0;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_2_2 - translatedTranslation.Z * RAB.e_0_2);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedUp, narrowDataB.RotatedForward);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // The last three axes, built from A's forward, take A's radius from rows 1 and 0, and the
        // offset term from t.y*R0j - t.x*R1j.
        if (AbsRAB.e_2_0 < allowedDotDiff) {
          aExtent = aLenghts.X * AbsRAB.e_1_0 + aLenghts.Y * AbsRAB.e_0_0;
          bExtent = bLenghts.Y * AbsRAB.e_2_2 + bLenghts.Z * AbsRAB.e_2_1;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y * RAB.e_0_0 - translatedTranslation.X * RAB.e_1_0);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedForward, narrowDataB.RotatedRight);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // A forward x B up, using column 1.
        if (AbsRAB.e_2_1 < allowedDotDiff) {
          aExtent = aLenghts.X * AbsRAB.e_1_1 + aLenghts.Y * AbsRAB.e_0_1;
          bExtent = bLenghts.X * AbsRAB.e_2_2 + bLenghts.Z * AbsRAB.e_2_0;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y * RAB.e_0_1 - translatedTranslation.X * RAB.e_1_1);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedForward, narrowDataB.RotatedUp);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // A forward x B forward, the fifteenth and last axis.
        if (AbsRAB.e_2_2 < allowedDotDiff) {
          aExtent = aLenghts.X * AbsRAB.e_1_2 + aLenghts.Y * AbsRAB.e_0_2;
          bExtent = bLenghts.X * AbsRAB.e_2_1 + bLenghts.Y * AbsRAB.e_2_0;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y * RAB.e_0_2 - translatedTranslation.X * RAB.e_1_2);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            var axisA = FPVector3.Cross(narrowDataA.RotatedForward, narrowDataB.RotatedForward);
            if (axisA.SqrMagnitude > FP.EN3) {
              bestAxis = axisA;
              penetration = currentPenetration;
            }
          }
        }

        // Shifting B's planes and edges by the center offset puts them in the same frame as A's,
        // whose origin is A's center. Both boxes can then be clipped against each other with no
        // further transforms.
        var TranslatedNarrowDataBPlanes = GetPlanesBox(narrowDataB.BoxPlanesRotated, ref translation);
        var TranslatedNarrowDataBEdges = GetEdgesBox(narrowDataB.BoxEdgesRotated, ref translation);
        // Runs on both paths: even the cheap test needs at least one contact point before it
        // reports a hit.
        GetContactPoints(ref narrowDataA.BoxPlanesRotated, ref TranslatedNarrowDataBPlanes, ref narrowDataA.BoxEdgesRotated, ref TranslatedNarrowDataBEdges,
                         boxEntryA, boxEntryB, ref translation, m, detailedManifold);

        // Overlap on every axis is not enough on its own: without a single clipped or contained
        // point, the pair is reported as not colliding.
        if ((*m).ContactPointsCount == 0) {
          return false;
        }

        if (detailedManifold) {
          // The chosen axis may point either way. Flipping it when it points against the A-to-B
          // center offset makes the stored normal run from A toward B.
          if (FPVector3.Dot(translation, bestAxis) < FP._0) {
            bestAxis = -bestAxis;
          }

          (*m).Penetration = penetration;
          (*m).Normal = bestAxis.Normalized;
        }

        return true;
      }

      /// <summary>
      /// Moves both endpoints of all twelve edges by the same offset; edge directions and lengths
      /// do not change. The caller uses the returned edges.
      /// </summary>
      private static CustomEdgesBox GetEdgesBox(CustomEdgesBox edges, ref FPVector3 translation) {
        edges.e_00.start += translation;
        edges.e_00.end   += translation;
        
        edges.e_01.start += translation;
        edges.e_01.end   += translation;
        
        edges.e_02.start += translation;
        edges.e_02.end   += translation;
        
        edges.e_03.start += translation;
        edges.e_03.end   += translation;
        
        edges.e_04.start += translation;
        edges.e_04.end   += translation;
        
        edges.e_05.start += translation;
        edges.e_05.end   += translation;
        
        edges.e_06.start += translation;
        edges.e_06.end   += translation;
        
        edges.e_07.start += translation;
        edges.e_07.end   += translation;
        
        edges.e_08.start += translation;
        edges.e_08.end   += translation;
        
        edges.e_09.start += translation;
        edges.e_09.end   += translation;
        
        edges.e_10.start += translation;
        edges.e_10.end   += translation;
        
        edges.e_11.start += translation;
        edges.e_11.end   += translation;
        
        return edges;
      }

      /// <summary>
      /// Only each plane's point moves; the normals are directions and a translation does not
      /// change them.
      /// </summary>
      private static CustomPlanesBox GetPlanesBox(CustomPlanesBox planes, ref FPVector3 translation) {
        planes.p_0.pointOnPlane += translation;
        
        planes.p_1.pointOnPlane += translation;
        
        planes.p_2.pointOnPlane += translation;
        
        planes.p_3.pointOnPlane += translation;
        
        planes.p_4.pointOnPlane += translation;
        
        planes.p_5.pointOnPlane += translation;
        
        return planes;
      }
      
      /// <summary>
      /// Gathers contact points in the frame centered on A and makes each one world-space by adding
      /// A's position. A's faces against B's edges run first. B's faces against A's edges run only
      /// if that found nothing, or if a detailed manifold still has fewer than four points. When
      /// clipping finds nothing at all, a containment test may add one point instead.
      /// </summary>
      private static unsafe void GetContactPoints(ref CustomPlanesBox planesA, ref CustomPlanesBox planesB, ref CustomEdgesBox edgesA, ref CustomEdgesBox edgesB, Entry3D* boxEntryA, Entry3D* boxEntryB, ref FPVector3 boxAToBoxBOffset, CollisionManifold3D* manifold, bool detailedManifold) {
        // A's center is the origin of this frame, so a zero offset places box A at its own center
        // for the inside test.
        var boxCenter = FPVector3.Zero;
        //boxAPlanes & boxBEdges
        GetContactPointPlaneEdge(ref planesA, ref edgesB, boxEntryA, ref boxCenter, ref boxEntryA->Narrow.Position, manifold, detailedManifold);
        //boxB Planes & boxA Edges
        if (manifold->ContactPointsCount == 0 || (detailedManifold && manifold->ContactPointsCount < 4)) {
          // Now B's planes meet A's edges, and the inside test uses box B, whose center in this
          // frame is the A-to-B offset.
          GetContactPointPlaneEdge(ref planesB, ref edgesA, boxEntryB, ref boxAToBoxBOffset, ref boxEntryA->Narrow.Position, manifold, detailedManifold);
        }

        // Points found by clipping are kept as they are; the containment fallback runs only when
        // clipping produced none.
        if (manifold->ContactPointsCount > 0) return;

        //if we found none, we are most likely in the box, so get center of box A into AABB of Box B
        if (BoxInAABB(ref edgesB, boxEntryA, ref boxCenter)) {
          // Every tested point of B lies inside A, so B's center (the offset plus A's world
          // position) becomes the only contact point.
          FPVector3 worldSpacePoint = boxAToBoxBOffset + boxEntryA->Narrow.Position;
          CollisionManifold3D.AddContactPoint(manifold, ref worldSpacePoint);
        } else if(BoxInAABB(ref edgesA, boxEntryB, ref boxAToBoxBOffset)) {
          //maybe box B is inside of A
          CollisionManifold3D.AddContactPoint(manifold, ref boxEntryA->Narrow.Position);
        }
      }

      /// <summary>
      /// Intersects each of the six planes with each of the twelve edges, 72 pairs in a fixed
      /// order. An intersection is kept only when it lies inside boxEntry's box, enlarged and
      /// centered at offset. Kept points become world-space by adding boxAPosition, because every
      /// plane and edge passed in is relative to A's center. A cheap call returns after the first
      /// point; a detailed one returns once the manifold holds four or more.
      /// </summary>
      private static unsafe void GetContactPointPlaneEdge(ref CustomPlanesBox planes, ref CustomEdgesBox edges, Entry3D* boxEntry, ref FPVector3 offset, ref FPVector3 boxAPosition, CollisionManifold3D* manifold, bool detailedManifold) {
        // Computed once per call and reused by all 72 inside tests.
        FPVector3 extentsExpanded = boxEntry->Shape->Box.Extents * extentsExpansionMultiplier;

        FPVector3 intersection = FPVector3.Zero;
        //p_0
        //e_00
        if (ClipToPlane(ref planes.p_0, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          // The intersection is relative to A's center, so adding A's world position gives the
          // world-space contact point.
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          // One point is enough to prove contact on the cheap path; a detailed call stops at four.
          // Otherwise the search moves on to the next edge.
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_01
        if (ClipToPlane(ref planes.p_0, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_02
        if (ClipToPlane(ref planes.p_0, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_03
        if (ClipToPlane(ref planes.p_0, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_04
        if (ClipToPlane(ref planes.p_0, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_05
        if (ClipToPlane(ref planes.p_0, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_06
        if (ClipToPlane(ref planes.p_0, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_07
        if (ClipToPlane(ref planes.p_0, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_08
        if (ClipToPlane(ref planes.p_0, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_09
        if (ClipToPlane(ref planes.p_0, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_10
        if (ClipToPlane(ref planes.p_0, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_11
        if (ClipToPlane(ref planes.p_0, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //p_1
        //e_00
        if (ClipToPlane(ref planes.p_1, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          // Second plane, tried against the same twelve edges in the same order. Because of the
          // early returns, points from earlier planes fill the four slots first.
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_01
        if (ClipToPlane(ref planes.p_1, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_02
        if (ClipToPlane(ref planes.p_1, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_03
        if (ClipToPlane(ref planes.p_1, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_04
        if (ClipToPlane(ref planes.p_1, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_05
        if (ClipToPlane(ref planes.p_1, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_06
        if (ClipToPlane(ref planes.p_1, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_07
        if (ClipToPlane(ref planes.p_1, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_08
        if (ClipToPlane(ref planes.p_1, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_09
        if (ClipToPlane(ref planes.p_1, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_10
        if (ClipToPlane(ref planes.p_1, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_11
        if (ClipToPlane(ref planes.p_1, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //p_2
        //e_00
        if (ClipToPlane(ref planes.p_2, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_01
        if (ClipToPlane(ref planes.p_2, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_02
        if (ClipToPlane(ref planes.p_2, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_03
        if (ClipToPlane(ref planes.p_2, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_04
        if (ClipToPlane(ref planes.p_2, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_05
        if (ClipToPlane(ref planes.p_2, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_06
        if (ClipToPlane(ref planes.p_2, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_07
        if (ClipToPlane(ref planes.p_2, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_08
        if (ClipToPlane(ref planes.p_2, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_09
        if (ClipToPlane(ref planes.p_2, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_10
        if (ClipToPlane(ref planes.p_2, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_11
        if (ClipToPlane(ref planes.p_2, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //p_3
        //e_00
        if (ClipToPlane(ref planes.p_3, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_01
        if (ClipToPlane(ref planes.p_3, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_02
        if (ClipToPlane(ref planes.p_3, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_03
        if (ClipToPlane(ref planes.p_3, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_04
        if (ClipToPlane(ref planes.p_3, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_05
        if (ClipToPlane(ref planes.p_3, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_06
        if (ClipToPlane(ref planes.p_3, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_07
        if (ClipToPlane(ref planes.p_3, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_08
        if (ClipToPlane(ref planes.p_3, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_09
        if (ClipToPlane(ref planes.p_3, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_10
        if (ClipToPlane(ref planes.p_3, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_11
        if (ClipToPlane(ref planes.p_3, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //p_4
        //e_00
        if (ClipToPlane(ref planes.p_4, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_01
        if (ClipToPlane(ref planes.p_4, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_02
        if (ClipToPlane(ref planes.p_4, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_03
        if (ClipToPlane(ref planes.p_4, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_04
        if (ClipToPlane(ref planes.p_4, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_05
        if (ClipToPlane(ref planes.p_4, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_06
        if (ClipToPlane(ref planes.p_4, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_07
        if (ClipToPlane(ref planes.p_4, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_08
        if (ClipToPlane(ref planes.p_4, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_09
        if (ClipToPlane(ref planes.p_4, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_10
        if (ClipToPlane(ref planes.p_4, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_11
        if (ClipToPlane(ref planes.p_4, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //p_5
        //e_00
        if (ClipToPlane(ref planes.p_5, ref edges.e_00, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          // Last plane. If the method ends without returning early, this call added fewer than
          // four points, possibly none.
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_01
        if (ClipToPlane(ref planes.p_5, ref edges.e_01, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_02
        if (ClipToPlane(ref planes.p_5, ref edges.e_02, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_03
        if (ClipToPlane(ref planes.p_5, ref edges.e_03, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_04
        if (ClipToPlane(ref planes.p_5, ref edges.e_04, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_05
        if (ClipToPlane(ref planes.p_5, ref edges.e_05, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_06
        if (ClipToPlane(ref planes.p_5, ref edges.e_06, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_07
        if (ClipToPlane(ref planes.p_5, ref edges.e_07, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_08
        if (ClipToPlane(ref planes.p_5, ref edges.e_08, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_09
        if (ClipToPlane(ref planes.p_5, ref edges.e_09, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_10
        if (ClipToPlane(ref planes.p_5, ref edges.e_10, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }

        //e_11
        if (ClipToPlane(ref planes.p_5, ref edges.e_11, out intersection) && PointInAABB(intersection, boxEntry, ref extentsExpanded, ref offset)) {
          var wsp = intersection + boxAPosition;
          CollisionManifold3D.AddContactPoint(manifold, ref wsp);
          if (!detailedManifold || manifold->ContactPointsCount >= 4) return;
          //else continue
        }
      }

      /// <summary>
      /// Finds where the segment from start to end crosses the plane: t = dot(pointOnPlane - start,
      /// normal) / dot(end - start, normal). The crossing is accepted only for t in [0, 1], so it
      /// lies on the segment. Example: start (0,0,-1), end (0,0,1) and the plane z = 0 with normal
      /// (0,0,1) give denominator 2, t = 1/2 and the point (0,0,0).
      /// </summary>
      private static bool ClipToPlane(ref CustomPlane plane, ref CustomLine line, out FPVector3 intersection) {
        FPVector3 lineVec = line.end - line.start;
        FP denominator = FPVector3.Dot(lineVec, plane.normal);
        // A raw denominator of magnitude 65 or less means the segment runs nearly parallel to the
        // plane. It is rejected rather than divided by, which would make t huge.
        if (FPMath.Abs(denominator).RawValue <= 65) {
          intersection = FPVector3.Zero;
          return false;
        }

        FP t = FPVector3.Dot(plane.pointOnPlane - line.start, plane.normal) / denominator;
        // Both endpoints are inclusive, so an edge that ends exactly on the plane still yields a
        // point.
        if (t >= FP._0 && t <= FP._1) {
          intersection = line.start + lineVec * t;
          return true;
        } else {
          intersection = FPVector3.Zero;
          return false;
        }
      }

      /// <summary>
      /// Returns true only when all eight tested points lie inside boxEntry's box, enlarged and
      /// centered at offset: the start and end of edges e_00, e_02, e_04 and e_06. The first point
      /// found outside returns false without testing the rest.
      /// </summary>
      private static unsafe bool BoxInAABB(ref CustomEdgesBox edges, Entry3D* boxEntry, ref FPVector3 offset){
        //add small amount to extents to avoid one tangent point not being detected
        FPVector3 extentsExpanded = boxEntry->Shape->Box.Extents * extentsExpansionMultiplier;

        //e_00
        if (!PointInAABB(edges.e_00.start, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_02
        if (!PointInAABB(edges.e_02.start, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_04
        if (!PointInAABB(edges.e_04.start, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_06
        if (!PointInAABB(edges.e_06.start, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_00
        if (!PointInAABB(edges.e_00.end, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_02
        if (!PointInAABB(edges.e_02.end, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_04
        if (!PointInAABB(edges.e_04.end, boxEntry, ref extentsExpanded, ref offset))
          return false;

        //e_06
        if (!PointInAABB(edges.e_06.end, boxEntry, ref extentsExpanded, ref offset))
          return false;

        return true;
      }

      /// <summary>
      /// Moves the point relative to the box center given by offset, then rotates it into the box's
      /// local axes with RotationInverse. In that frame the box is the axis-aligned range from
      /// -extentsExpanded to +extentsExpanded. Bounds are inclusive, and the reassignment only
      /// changes the local copy of point.
      /// </summary>
      private static unsafe bool PointInAABB(FPVector3 point, Entry3D* boxEntry, ref FPVector3 extentsExpanded, ref FPVector3 offset) {
        point = boxEntry->Narrow.RotationInverse * (point - offset);
        FPVector3 min = -extentsExpanded;
        FPVector3 max = extentsExpanded;
        if (point.X < min.X || point.Y < min.Y || point.Z < min.Z)
          return false;
        if (point.X > max.X || point.Y > max.Y || point.Z > max.Z)
          return false;
        return true;
      }

      /// <summary>
      /// The nine cosines between the two boxes' axes, named by row (A's axis) and column (B's
      /// axis). Used both signed and in absolute form.
      /// </summary>
      private struct RotationMatrix {
        public FP e_0_0;
        public FP e_0_1;
        public FP e_0_2;
        public FP e_1_0;
        public FP e_1_1;
        public FP e_1_2;
        public FP e_2_0;
        public FP e_2_1;
        public FP e_2_2;
      }
    }

    /// <summary>
    /// Box against one mesh triangle, worked in the box's local frame, where the box spans -extents
    /// to +extents. Rejection uses the triangle's bounding box, the nine edge-cross axes and the
    /// triangle's plane; each axis test also lowers a running penetration. A detailed call then
    /// takes the smallest of several depth estimates, collects contacts by clipping, and sets the
    /// normal to the triangle's world inverse normal.
    /// </summary>
    public static class BoxTriangle {

      /// <summary>
      /// Expects A to be the box and B the mesh entry, with the triangle in Tri; the asserts check
      /// all three.
      /// </summary>
      public static unsafe bool Check(CollisionManifoldInfo3D* mInfo, bool detailedManifold) {
        var m = mInfo->Manifold;
        var boxEntry = mInfo->EntryA;
        var triEntry = mInfo->EntryB;
        var tri = mInfo->Tri;

        Assert.Check(boxEntry->Shape->_type == Shape3DType.Box);
        Assert.Check(triEntry->Shape->_type == Shape3DType.Mesh);
        Assert.Check(tri != null);
        var box = boxEntry->Shape->Box;
        var extents = box.Extents;

        var boxPos = boxEntry->Narrow.Position;
        var rotInv = boxEntry->Narrow.RotationInverse;

        // Each vertex is moved relative to the box center and rotated by the inverse box rotation,
        // so every later test compares against plain extents.
        var t = new CustomVertexTriangle {
          v_0 = rotInv * (tri->A - boxPos),
          v_1 = rotInv * (tri->B - boxPos),
          v_2 = rotInv * (tri->C - boxPos)
        };

        // Triangle bounds in box space. They are filled only on the detailed path and used later
        // for the per-axis penetration estimate.
        FPVector3 minB = default;
        FPVector3 maxB = default;
        // The cheap path only rejects: if all three vertices lie beyond the same face of the box,
        // on any axis, the shapes cannot touch. Raw values are compared directly, since no
        // arithmetic is involved.
        if (detailedManifold == false) {
          var extentX = extents.X.RawValue;
          if (t.v_0.X.RawValue > extentX && t.v_1.X.RawValue > extentX && t.v_2.X.RawValue > extentX) {
            return false;
          }
          var extentMinusX = -extents.X.RawValue;
          if (t.v_0.X.RawValue < extentMinusX && t.v_1.X.RawValue < extentMinusX && t.v_2.X.RawValue < extentMinusX) {
            return false;
          }

          var extentY = extents.Y.RawValue;
          if (t.v_0.Y.RawValue > extentY && t.v_1.Y.RawValue > extentY && t.v_2.Y.RawValue > extentY) {
            return false;
          }
          var extentMinusY = -extents.Y.RawValue;
          if (t.v_0.Y.RawValue < extentMinusY && t.v_1.Y.RawValue < extentMinusY && t.v_2.Y.RawValue < extentMinusY) {
            return false;
          }
          
          var extentZ = extents.Z.RawValue;
          if (t.v_0.Z.RawValue > extentZ && t.v_1.Z.RawValue > extentZ && t.v_2.Z.RawValue > extentZ) {
            return false;
          }
          var extentMinusZ = -extents.Z.RawValue;
          if (t.v_0.Z.RawValue < extentMinusZ && t.v_1.Z.RawValue < extentMinusZ && t.v_2.Z.RawValue < extentMinusZ) {
            return false;
          }
        } else {
          //x
          long triMinBox;
          long triMaxBox;
          // Minimum and maximum of the three x values in three comparisons. After ordering v_0
          // against v_1, the smaller is compared with v_2 for the minimum and the larger for the
          // maximum. Example: x values 3, 1, 2 give minimum 1 and maximum 3.
          if (t.v_0.X.RawValue > t.v_1.X.RawValue) {
            triMinBox = t.v_1.X.RawValue < t.v_2.X.RawValue ? t.v_1.X.RawValue : t.v_2.X.RawValue;
            triMaxBox = t.v_0.X.RawValue > t.v_2.X.RawValue ? t.v_0.X.RawValue : t.v_2.X.RawValue;
          } else {
            triMinBox = t.v_0.X.RawValue < t.v_2.X.RawValue ? t.v_0.X.RawValue : t.v_2.X.RawValue;
            triMaxBox = t.v_1.X.RawValue > t.v_2.X.RawValue ? t.v_1.X.RawValue : t.v_2.X.RawValue;
          }
          // The same rejection as the cheap path, stated on the bounds: the triangle's x range
          // must meet the box's range [-ext, +ext].
          if (triMinBox > extents.X.RawValue || triMaxBox < -extents.X.RawValue) {
            return false;
          }
          // Raw values are written into the default-initialized vectors, so minB and maxB hold
          // exactly the bounds found.
          minB.X.RawValue = triMinBox;
          maxB.X.RawValue = triMaxBox;

          //y

          if (t.v_0.Y.RawValue > t.v_1.Y.RawValue) {
            triMinBox = t.v_1.Y.RawValue < t.v_2.Y.RawValue ? t.v_1.Y.RawValue : t.v_2.Y.RawValue;
            triMaxBox = t.v_0.Y.RawValue > t.v_2.Y.RawValue ? t.v_0.Y.RawValue : t.v_2.Y.RawValue;
          } else {
            triMinBox = t.v_0.Y.RawValue < t.v_2.Y.RawValue ? t.v_0.Y.RawValue : t.v_2.Y.RawValue;
            triMaxBox = t.v_1.Y.RawValue > t.v_2.Y.RawValue ? t.v_1.Y.RawValue : t.v_2.Y.RawValue;
          }
          if (triMinBox > extents.Y.RawValue || triMaxBox < -extents.Y.RawValue) {
            return false;
          }
          minB.Y.RawValue = triMinBox;
          maxB.Y.RawValue = triMaxBox;

          //z
          if (t.v_0.Z.RawValue > t.v_1.Z.RawValue) {
            triMinBox = t.v_1.Z.RawValue < t.v_2.Z.RawValue ? t.v_1.Z.RawValue : t.v_2.Z.RawValue;
            triMaxBox = t.v_0.Z.RawValue > t.v_2.Z.RawValue ? t.v_0.Z.RawValue : t.v_2.Z.RawValue;
          } else {
            triMinBox = t.v_0.Z.RawValue < t.v_2.Z.RawValue ? t.v_0.Z.RawValue : t.v_2.Z.RawValue;
            triMaxBox = t.v_1.Z.RawValue > t.v_2.Z.RawValue ? t.v_1.Z.RawValue : t.v_2.Z.RawValue;
          }
          if (triMinBox > extents.Z.RawValue || triMaxBox < -extents.Z.RawValue) {
            return false;
          }
          minB.Z.RawValue = triMinBox;
          maxB.Z.RawValue = triMaxBox;
        }

        // Raw fixed-point depth; long.MaxValue means no estimate yet. Each axis test below may
        // lower it, on both paths.
        long penetration = long.MaxValue;

        // Edges run v_0 to v_1, v_1 to v_2 and v_2 to v_0, so each vertex starts exactly one edge.
        var e0 = t.v_1 - t.v_0;
        var e1 = t.v_2 - t.v_1;
        var e2 = t.v_0 - t.v_2;

        // The absolute x, y and z components of the edge. They weight the box's extents when its
        // radius is projected onto each cross axis.
        var p0 = FPMath.Abs(e0.X);
        var p1 = FPMath.Abs(e0.Y);
        var p2 = FPMath.Abs(e0.Z);
        // The cross axes of edge 0 with the box's x, y and z axes. Along each of these, v_0 and
        // v_1 project to the same value, so two vertices cover all three. Any axis reporting
        // separation rejects the pair, and short-circuit evaluation skips the remaining tests.
        if (AxisTestX01(ref t, ref extents, ref e0, p2, p1, ref penetration) ||
            AxisTestY02(ref t, ref extents, ref e0, p2, p0, ref penetration) ||
            AxisTestZ12(ref t, ref extents, ref e0, p1, p0, ref penetration)) {
          return false;
        }

        p0 = FPMath.Abs(e1.X);
        p1 = FPMath.Abs(e1.Y);
        p2 = FPMath.Abs(e1.Z);
        // Edge 1 runs from v_1 to v_2, so those two project equally. X01 and Y02 use v_0 and v_2,
        // and Z0 uses v_0 and v_1.
        if (AxisTestX01(ref t, ref extents, ref e1, p2, p1, ref penetration) ||
            AxisTestY02(ref t, ref extents, ref e1, p2, p0, ref penetration) ||
            AxisTestZ0(ref t, ref extents, ref e1, p1, p0, ref penetration)) {
          return false;
        }

        p0 = FPMath.Abs(e2.X);
        p1 = FPMath.Abs(e2.Y);
        p2 = FPMath.Abs(e2.Z);

        // Edge 2 runs from v_2 to v_0, so those two project equally. X2 and Y1 use v_0 and v_1,
        // and Z12 uses v_1 and v_2.
        if (AxisTestX2(ref t, ref extents, ref e2, p2, p1, ref penetration) ||
            AxisTestY1(ref t, ref extents, ref e2, p2, p0, ref penetration) ||
            AxisTestZ12(ref t, ref extents, ref e2, p1, p0, ref penetration)) {
          return false;
        }

        // The triangle's inverse normal rotated into the box frame; both the plane test and the
        // contact search below use it.
        var invNormal = rotInv * tri->InverseNormal;
        // Final rejection: the box must straddle the triangle's plane. The deepest box corner and
        // its projection onto the plane come back for the depth estimate below.
        if (!PlaneBoxOverlaps(ref invNormal, ref t, ref extents, detailedManifold, out var deepestVertex, out var deepestVertexProj)) {
          return false;
        }

        // The cheap path ends here, with every separating test passed.
        if (detailedManifold == false) {
          return true;
        }

        // Per-axis overlap of the triangle's bounds with the box. The box spans -ext to +ext, so
        // pushing the triangle out through +ext takes ext - min, and through -ext takes ext + max;
        // the smaller one counts. Example: ext 1 and triangle x in [0.5, 3] give 0.5 and 4, so
        // 0.5.
        var d = extents.X.RawValue - minB.X.RawValue;
        var maxD = extents.X.RawValue + maxB.X.RawValue;
        if (d > maxD) {
          d = maxD;
        }
        if (d < penetration) {
          penetration = d;
        }

        d = extents.Y.RawValue - minB.Y.RawValue;
        maxD = extents.Y.RawValue + maxB.Y.RawValue;
        if (d > maxD) {
          d = maxD;
        }
        if (d < penetration) {
          penetration = d;
        }

        d = extents.Z.RawValue - minB.Z.RawValue;
        maxD = extents.Z.RawValue + maxB.Z.RawValue;
        if (d > maxD) {
          d = maxD;
        }
        if (d < penetration) {
          penetration = d;
        }

        // Finds the triangle point nearest to the deepest corner's projection onto the plane. The
        // out flag is set when that projection already lies inside the triangle.
        var closestV1 = ClosestPointOnTriangle(tri, ref deepestVertexProj, ref t, ref invNormal, ref box, out var nonDegenerated);
        if (nonDegenerated) {
          // The projection minus the corner is the corner's offset to the plane along the normal.
          // When the normal has unit length, its length is the corner's distance to the plane.
          deepestVertexProj.X.RawValue -= deepestVertex.X.RawValue;
          deepestVertexProj.Y.RawValue -= deepestVertex.Y.RawValue;
          deepestVertexProj.Z.RawValue -= deepestVertex.Z.RawValue;
          // Squared length from raw products, each shifted back by 16; SqrtRaw then gives the raw
          // length.
          var pd = FPMath.SqrtRaw((deepestVertexProj.X.RawValue * deepestVertexProj.X.RawValue >> 16) + (deepestVertexProj.Y.RawValue * deepestVertexProj.Y.RawValue >> 16) + (deepestVertexProj.Z.RawValue * deepestVertexProj.Z.RawValue >> 16));
          if (pd < penetration) {
            penetration = pd;
          }
        } else {
          // When the corner's projection falls outside the triangle, the depth is measured from
          // the nearest triangle point along the normal to the box face on that side.
          var pen = PointPenetrationRaw(ref closestV1, ref invNormal, ref extents);
          if (pen < penetration) {
            penetration = pen;
          }
        }

        // A negative estimate means no real overlap; the manifold's penetration is left unwritten.
        if (penetration < 0) {
          return false;
        }
        // The smallest of all estimates becomes the manifold's depth.
        m->Penetration.RawValue = penetration;

        // A copy of the extents grown by FP._0_01 on every axis, so vertices and intersections
        // lying on a face still count as inside.
        var extentsExpanded = extents;
        extentsExpanded.X.RawValue += FP._0_01.RawValue;
        extentsExpanded.Y.RawValue += FP._0_01.RawValue;
        extentsExpanded.Z.RawValue += FP._0_01.RawValue;

        // True only when all three vertices lie inside the enlarged box.
        var pointInAabb = PointInAabb(ref t.v_0, ref extentsExpanded) && PointInAabb(ref t.v_1, ref extentsExpanded) && PointInAabb(ref t.v_2, ref extentsExpanded);

        if (pointInAabb) {
          // The triangle lies wholly inside the box, so its three world-space vertices serve as
          // the contacts.
          CollisionManifold3D.AddContactPoint(m, ref tri->A);
          CollisionManifold3D.AddContactPoint(m, ref tri->B);
          CollisionManifold3D.AddContactPoint(m, ref tri->C);
        } else {
          // Otherwise the triangle's edges are clipped against the box faces first. Box edges are
          // clipped against the triangle's plane only while fewer than four points exist.
          ClipTriEdgesOnBoxPlanes(boxEntry, ref t, ref extentsExpanded, m);
          if (m->ContactPointsCount < 4) {
            ClipBoxEdgesOnTriPlane(boxEntry, ref invNormal, ref t, m);
          }
        }

        // Passing every separating test without producing a single point still counts as no
        // collision.
        if (m->ContactPointsCount == 0) {
          return false;
        }

        // The world-space inverse normal is stored, not the rotated copy, because the manifold is
        // in world space.
        m->Normal = tri->InverseNormal;

        Assert.Check(m->ContactPointsCount > 0);
        Assert.Check(m->Penetration.RawValue >= 0);

        return true;
      }

      /// <summary>
      /// An edge-cross axis is as long as its two components fa and fb, and the overlap along it
      /// is scaled by that length; the depth is the overlap per unit length. An axis shorter than
      /// 1/64 (raw 1024), of an edge nearly parallel to the box axis, gives no depth: its
      /// direction is lost in rounding.
      /// </summary>
      private static void FoldDepth(FP overlap, FP fa, FP fb, ref long penetrationRaw) {
        // Raw length of the unnormalized axis from its two components, each squared product
        // shifted back by 16.
        long length = FPMath.SqrtRaw((fa.RawValue * fa.RawValue >> 16) + (fb.RawValue * fb.RawValue >> 16));
        // The overlap is shifted up 16 bits before the division so the quotient stays raw.
        // Example: fa = fb = 1 gives a length of about 1.414, and an overlap of 1 becomes a depth
        // of about 0.707.
        if (length > 1024 && (overlap.RawValue << 16) / length < penetrationRaw) {
          penetrationRaw = (overlap.RawValue << 16) / length;
        }
      }

      /// <summary>
      /// Tests the axis perpendicular to both the box's x axis and the edge, (0, e.z, -e.y) up to
      /// sign; returns true when the shapes separate along it. Projects v_0 and v_2, sorts them
      /// into an interval [a, b], and compares that with the box's projected radius r = fa*ext.y +
      /// fb*ext.z. The overlap also feeds the running penetration through FoldDepth.
      /// </summary>
      private static bool AxisTestX01(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw) {
        // An edge parallel to x gives a zero axis. It is treated as not separating and leaves the
        // penetration unchanged.
        if (edge.Z.RawValue == 0 && edge.Y.RawValue == 0) {
          return false;
        }

        //Project p0 and p2
        FP p0;
        // Projection of v_0 onto the axis: e.z*v.y - e.y*v.z, each raw product shifted back by 16.
        p0.RawValue = (edge.Z.RawValue * tri.v_0.Y.RawValue >> 16) - (edge.Y.RawValue * tri.v_0.Z.RawValue >> 16);

        FP p2;
        p2.RawValue = (edge.Z.RawValue * tri.v_2.Y.RawValue >> 16) - (edge.Y.RawValue * tri.v_2.Z.RawValue >> 16);

        FP a;
        FP b;
        if (p0.RawValue < p2.RawValue) {
          a = p0;
          b = p2;
        }
        else {
          a = p2;
          b = p0;
        }

        FP r;
        r.RawValue = (fa.RawValue * extends.Y.RawValue >> 16) + (fb.RawValue * extends.Z.RawValue >> 16);
        // Branch-free absolute value: the mask is all ones for a negative r and zero otherwise, so
        // (r + mask) ^ mask flips only negative values. Example: r = -5 gives mask -1, and (-6) ^
        // -1 = 5.
        var rMask = r.RawValue >> 63;
        r.RawValue = (r.RawValue + rMask) ^ rMask;

        FP penetration;
        // Overlap measured from the side where the interval's center lies. If a + b > 0, the
        // triangle sits on the positive side and the overlap is r - a; otherwise it is r + b.
        // Example: r = 2 and interval [1, 3] give 1.
        penetration.RawValue = (a.RawValue > -b.RawValue) ? r.RawValue - a.RawValue : r.RawValue + b.RawValue;
        FoldDepth(penetration, fa, fb, ref penetrationRaw);

        // Separation requires the overlap to be at or below raw -65. Small negative overlaps
        // inside that margin still count as touching.
        return penetration.RawValue <= -65;
      }

      /// <summary>
      /// The same axis as AxisTestX01, but for the edge from v_2 to v_0. Those two vertices project
      /// equally there, so v_0 and v_1 are projected instead.
      /// </summary>
      private static bool AxisTestX2(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw) {
        if (edge.Z.RawValue == 0 && edge.Y.RawValue == 0) {
          return false;
        }

        //Project tri p0 and p1 onto axis
        FP p0;
        p0.RawValue = (edge.Z.RawValue * tri.v_0.Y.RawValue >> 16) - (edge.Y.RawValue * tri.v_0.Z.RawValue >> 16);

        FP p1;
        p1.RawValue = (edge.Z.RawValue * tri.v_1.Y.RawValue >> 16) - (edge.Y.RawValue * tri.v_1.Z.RawValue >> 16);

        FP a;
        FP b;
        if (p0.RawValue < p1.RawValue) {
          a = p0;
          b = p1;
        }
        else {
          a = p1;
          b = p0;
        }

        FP r;
        r.RawValue = (fa.RawValue * extends.Y.RawValue >> 16) + (fb.RawValue * extends.Z.RawValue >> 16);
        var rMask = r.RawValue >> 63;
        r.RawValue = (r.RawValue + rMask) ^ rMask;

        FP penetration;
        penetration.RawValue = (a.RawValue > -b.RawValue) ? r.RawValue - a.RawValue : r.RawValue + b.RawValue;
        FoldDepth(penetration, fa, fb, ref penetrationRaw);

        return penetration.RawValue <= -65;
      }

      /// <summary>
      /// Tests the axis perpendicular to the box's y axis and the edge, (-e.z, 0, e.x). Projects
      /// v_0 and v_2 and uses the radius fa*ext.x + fb*ext.z, with the same overlap, FoldDepth and
      /// margin rules as the x tests.
      /// </summary>
      private static bool AxisTestY02(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw) {
        if (edge.Z.RawValue == 0 && edge.X.RawValue == 0) {
          return false;
        }

        //Project p0 and p2
        FP p0;
        p0.RawValue = (-edge.Z.RawValue * tri.v_0.X.RawValue >> 16) + (edge.X.RawValue * tri.v_0.Z.RawValue >> 16);

        FP p2;
        p2.RawValue = (-edge.Z.RawValue * tri.v_2.X.RawValue >> 16) + (edge.X.RawValue * tri.v_2.Z.RawValue >> 16);

        FP a;
        FP b;
        if (p0.RawValue < p2.RawValue) {
          a = p0;
          b = p2;
        }
        else {
          a = p2;
          b = p0;
        }

        FP r;
        r.RawValue = (fa.RawValue * extends.X.RawValue >> 16) + (fb.RawValue * extends.Z.RawValue >> 16);

        FP penetration;
        penetration.RawValue = a.RawValue > -b.RawValue ? r.RawValue - a.RawValue : r.RawValue + b.RawValue;
        FoldDepth(penetration, fa, fb, ref penetrationRaw);

        return penetration.RawValue <= -65;
      }

      /// <summary>
      /// The y-axis test for the edge from v_2 to v_0. Since that edge's endpoints coincide on this
      /// axis, v_0 and v_1 are projected.
      /// </summary>
      private static bool AxisTestY1(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw) {
        if (edge.Z.RawValue == 0 && edge.X.RawValue == 0) {
          return false;
        }

        //Project p0 and p1
        FP p0;
        p0.RawValue = (-edge.Z.RawValue * tri.v_0.X.RawValue >> 16) + (edge.X.RawValue * tri.v_0.Z.RawValue >> 16);

        FP p1;
        p1.RawValue = (-edge.Z.RawValue * tri.v_1.X.RawValue >> 16) + (edge.X.RawValue * tri.v_1.Z.RawValue >> 16);

        FP a;
        FP b;
        if (p0.RawValue < p1.RawValue) {
          a = p0;
          b = p1;
        } else {
          a = p1;
          b = p0;
        }

        FP r;
        r.RawValue = (fa.RawValue * extends.X.RawValue >> 16) + (fb.RawValue * extends.Z.RawValue >> 16);

        FP penetration;
        penetration.RawValue = (a.RawValue > -b.RawValue) ? r.RawValue - a.RawValue : r.RawValue + b.RawValue;
        FoldDepth(penetration, fa, fb, ref penetrationRaw);

        return penetration.RawValue <= -65;
      }

      /// <summary>
      /// Tests the axis perpendicular to the box's z axis and the edge, (e.y, -e.x, 0), with radius
      /// fa*ext.x + fb*ext.y. Used for edges 0 and 2: there v_0 matches v_1 or v_2 respectively, so
      /// projecting v_1 and v_2 covers all three vertices.
      /// </summary>
      private static bool AxisTestZ12(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw) {
        if (edge.Y.RawValue == 0 && edge.X.RawValue == 0) {
          return false;
        }

        //Project p1 and p2
        FP p1;
        p1.RawValue = (edge.Y.RawValue * tri.v_1.X.RawValue >> 16) - (edge.X.RawValue * tri.v_1.Y.RawValue >> 16);

        FP p2;
        p2.RawValue = (edge.Y.RawValue * tri.v_2.X.RawValue >> 16) - (edge.X.RawValue * tri.v_2.Y.RawValue >> 16);

        FP a;
        FP b;
        // The sort compares p2 first, but either way a ends up as the smaller projection and b as
        // the larger.
        if (p2.RawValue < p1.RawValue) {
          a = p2;
          b = p1;
        } else {
          a = p1;
          b = p2;
        }

        FP r;
        r.RawValue = (fa.RawValue * extends.X.RawValue >> 16) + (fb.RawValue * extends.Y.RawValue >> 16);

        FP penetration;
        penetration.RawValue = a.RawValue > -b.RawValue ? r.RawValue - a.RawValue : r.RawValue + b.RawValue;
        FoldDepth(penetration, fa, fb, ref penetrationRaw);

        return penetration.RawValue <= -65;
      }

      /// <summary>
      /// The z-axis test for edge 1, from v_1 to v_2. Those two match on this axis, so v_0 and v_1
      /// are projected.
      /// </summary>
      private static bool AxisTestZ0(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw) {
        if (edge.Y.RawValue == 0 && edge.X.RawValue == 0) {
          return false;
        }

        //Project p0 and p1
        FP p0;
        p0.RawValue = (edge.Y.RawValue * tri.v_0.X.RawValue >> 16) - (edge.X.RawValue * tri.v_0.Y.RawValue >> 16);

        FP p1;
        p1.RawValue = (edge.Y.RawValue * tri.v_1.X.RawValue >> 16) - (edge.X.RawValue * tri.v_1.Y.RawValue >> 16);

        FP a;
        FP b;
        if (p0.RawValue < p1.RawValue) {
          a = p0;
          b = p1;
        } else {
          a = p1;
          b = p0;
        }

        FP r;
        r.RawValue = (fa.RawValue * extends.X.RawValue >> 16) + (fb.RawValue * extends.Y.RawValue >> 16);

        FP penetration;
        penetration.RawValue = (a.RawValue > -b.RawValue) ? r.RawValue - a.RawValue : r.RawValue + b.RawValue;
        FoldDepth(penetration, fa, fb, ref penetrationRaw);

        return penetration.RawValue <= -65;
      }

      /// <summary>
      /// Checks whether the triangle's plane cuts the box, using only the two corners extreme along
      /// the normal. deepestBoxVertex gives each extent the sign of the matching normal component,
      /// which yields the corner farthest along the normal; its mirror is farthest the other way.
      /// If both lie on the same side of the plane through v_0, the box misses the plane.
      /// </summary>
      private static bool PlaneBoxOverlaps(ref FPVector3 triInverseNormal, ref CustomVertexTriangle tri, ref FPVector3 extents, bool detailedManifold, out FPVector3 deepestBoxVertex, out FPVector3 deepestBoxVertexProj) {
        deepestBoxVertex = extents;
        deepestBoxVertexProj = default;
        var triPoint = tri.v_0;

        if (triInverseNormal.X.RawValue < 0) {
          deepestBoxVertex.X.RawValue = -deepestBoxVertex.X.RawValue;
        }

        if (triInverseNormal.Y.RawValue < 0) {
          deepestBoxVertex.Y.RawValue = -deepestBoxVertex.Y.RawValue;
        }

        if (triInverseNormal.Z.RawValue < 0) {
          deepestBoxVertex.Z.RawValue = -deepestBoxVertex.Z.RawValue;
        }

        FPVector3 diff;
        diff.X.RawValue = deepestBoxVertex.X.RawValue - triPoint.X.RawValue;
        diff.Y.RawValue = deepestBoxVertex.Y.RawValue - triPoint.Y.RawValue;
        diff.Z.RawValue = deepestBoxVertex.Z.RawValue - triPoint.Z.RawValue;

        // Signed distance of the far corner from the plane, scaled by the normal's length. If it
        // is negative, even that corner lies behind the plane, so the whole box does.
        var diffDot = FPVector3.Dot(triInverseNormal, diff).RawValue;
        if (diffDot < 0) {
          return false;
        }

        diff.X.RawValue = -deepestBoxVertex.X.RawValue - triPoint.X.RawValue;
        diff.Y.RawValue = -deepestBoxVertex.Y.RawValue - triPoint.Y.RawValue;
        diff.Z.RawValue = -deepestBoxVertex.Z.RawValue - triPoint.Z.RawValue;
        // If the mirror corner lies ahead of the plane, the whole box lies ahead of it.
        if (FPVector3.Dot(triInverseNormal, diff).RawValue > 0) {
          return false;
        }

        // The far corner moved back along the normal by diffDot, which lands on the plane when the
        // normal has unit length. Example: normal (0,0,1), corner (1,1,1) and v_0 at z = 0.25 give
        // diffDot 0.75 and the projection (1,1,0.25).
        if (detailedManifold) {
          deepestBoxVertexProj.X.RawValue = deepestBoxVertex.X.RawValue - (diffDot * triInverseNormal.X.RawValue >> 16);
          deepestBoxVertexProj.Y.RawValue = deepestBoxVertex.Y.RawValue - (diffDot * triInverseNormal.Y.RawValue >> 16);
          deepestBoxVertexProj.Z.RawValue = deepestBoxVertex.Z.RawValue - (diffDot * triInverseNormal.Z.RawValue >> 16);
        }

        return true;
      }

      /// <summary>
      /// Intersects each of the box's six face planes with each of the triangle's three edges, 18
      /// pairs, all in box-local space. A point is kept only when it lies inside the enlarged box.
      /// Kept points are rotated back to world axes with the box's rotated right, up and forward
      /// vectors and shifted by the box center. Stops as soon as the manifold holds four points.
      /// </summary>
      private static unsafe void ClipTriEdgesOnBoxPlanes(Entry3D* boxEntry, ref CustomVertexTriangle tri, ref FPVector3 boxExtents, CollisionManifold3D* m) {
        var narrow = boxEntry->Narrow;
        var center = narrow.Position;
        var r = narrow.RotatedRight;
        var u = narrow.RotatedUp;
        var f = narrow.RotatedForward;
        FPVector3 intersection;
        FPVector3 localIntersection;
        FPVector3 wsInterse;

        // Edges follow the same v_0, v_1, v_2 order as the axis tests.
        var triCustomEdges = new CustomEdgesTriangle {
          e_0 = new CustomLine(ref tri.v_0, ref tri.v_1),
          e_1 = new CustomLine(ref tri.v_1, ref tri.v_2),
          e_2 = new CustomLine(ref tri.v_2, ref tri.v_0),
        };

        //p_0
        //e_0
        if (ClipToPlane(ref narrow.BoxPlanes.p_0, ref triCustomEdges.e_0, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            // Local to world rotation: the local x, y and z components weight the box's world
            // right, up and forward axes.
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            // Adding the box center completes the world position of the contact.
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            // Four points end this pass; the remaining plane and edge pairs are not tried.
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_1
        if (ClipToPlane(ref narrow.BoxPlanes.p_0, ref triCustomEdges.e_1, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_2
        if (ClipToPlane(ref narrow.BoxPlanes.p_0, ref triCustomEdges.e_2, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //p_1
        //e_0
        if (ClipToPlane(ref narrow.BoxPlanes.p_1, ref triCustomEdges.e_0, out intersection)) {
          // Second face plane with the same three edges; the faces are visited from p_0 to p_5
          // using the same world conversion.
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_1
        if (ClipToPlane(ref narrow.BoxPlanes.p_1, ref triCustomEdges.e_1, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_2
        if (ClipToPlane(ref narrow.BoxPlanes.p_1, ref triCustomEdges.e_2, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //p_2
        //e_0
        if (ClipToPlane(ref narrow.BoxPlanes.p_2, ref triCustomEdges.e_0, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_1
        if (ClipToPlane(ref narrow.BoxPlanes.p_2, ref triCustomEdges.e_1, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_2
        if (ClipToPlane(ref narrow.BoxPlanes.p_2, ref triCustomEdges.e_2, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //p_3
        //e_0
        if (ClipToPlane(ref narrow.BoxPlanes.p_3, ref triCustomEdges.e_0, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_1
        if (ClipToPlane(ref narrow.BoxPlanes.p_3, ref triCustomEdges.e_1, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_2
        if (ClipToPlane(ref narrow.BoxPlanes.p_3, ref triCustomEdges.e_2, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //p_4
        //e_0
        if (ClipToPlane(ref narrow.BoxPlanes.p_4, ref triCustomEdges.e_0, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_1
        if (ClipToPlane(ref narrow.BoxPlanes.p_4, ref triCustomEdges.e_1, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_2
        if (ClipToPlane(ref narrow.BoxPlanes.p_4, ref triCustomEdges.e_2, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //p_5
        //e_0
        if (ClipToPlane(ref narrow.BoxPlanes.p_5, ref triCustomEdges.e_0, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_1
        if (ClipToPlane(ref narrow.BoxPlanes.p_5, ref triCustomEdges.e_1, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }

        //e_2
        if (ClipToPlane(ref narrow.BoxPlanes.p_5, ref triCustomEdges.e_2, out intersection)) {
          if (PointInAabb(ref intersection, ref boxExtents)) {
            localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
            localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
            wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
            wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
            wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref wsInterse);
            if (m->ContactPointsCount >= 4) return;
            //else continue
          }
        }
      }

      /// <summary>
      /// The same segment-plane crossing as the box-box version, done on raw values: t =
      /// (dot(pointOnPlane - start, normal) &lt;&lt; 16) / dot(end - start, normal), kept only for
      /// 0 &lt;= t &lt;= 1. Any other case returns false with a zero point.
      /// </summary>
      private static bool ClipToPlane(ref CustomPlane plane, ref CustomLine line, out FPVector3 intersection) {
        FPVector3 lineVec;
        lineVec.X.RawValue = line.end.X.RawValue - line.start.X.RawValue;
        lineVec.Y.RawValue = line.end.Y.RawValue - line.start.Y.RawValue;
        lineVec.Z.RawValue = line.end.Z.RawValue - line.start.Z.RawValue;

        FP denominator;
        denominator.RawValue = (lineVec.X.RawValue * plane.normal.X.RawValue >> 16) + (lineVec.Y.RawValue * plane.normal.Y.RawValue >> 16) + (lineVec.Z.RawValue * plane.normal.Z.RawValue >> 16);
        // Denominators within raw ±6 are treated as parallel and skipped.
        if (denominator.RawValue > 6 || denominator.RawValue < -6) {
          FPVector3 diff;
          diff.X.RawValue = plane.pointOnPlane.X.RawValue - line.start.X.RawValue;
          diff.Y.RawValue = plane.pointOnPlane.Y.RawValue - line.start.Y.RawValue;
          diff.Z.RawValue = plane.pointOnPlane.Z.RawValue - line.start.Z.RawValue;

          FP t;
          // Shifting the dot product left by 16 before dividing by the raw denominator keeps t in
          // raw form. Example: a dot of 1 and a denominator of 2 give t = 0.5.
          t.RawValue = ((((diff.X.RawValue * plane.normal.X.RawValue >> 16) + (diff.Y.RawValue * plane.normal.Y.RawValue >> 16) + (diff.Z.RawValue * plane.normal.Z.RawValue >> 16)) << 16) / denominator.RawValue);
          if (t.RawValue >= 0 && t.RawValue <= FP._1.RawValue) {
            intersection.X.RawValue = line.start.X.RawValue + (lineVec.X.RawValue * t.RawValue >> 16);
            intersection.Y.RawValue = line.start.Y.RawValue + (lineVec.Y.RawValue * t.RawValue >> 16);
            intersection.Z.RawValue = line.start.Z.RawValue + (lineVec.Z.RawValue * t.RawValue >> 16);
            return true;
          }
        }

        intersection = default;
        return false;
      }

      /// <summary>
      /// Inclusive test against the axis-aligned range -extents to +extents, on raw values; the
      /// callers here pass the enlarged extents.
      /// </summary>
      private static bool PointInAabb(ref FPVector3 point, ref FPVector3 extents) {
        if (point.X.RawValue > extents.X.RawValue || point.Y.RawValue > extents.Y.RawValue || point.Z.RawValue > extents.Z.RawValue)
          return false;

        if (point.X.RawValue < -extents.X.RawValue || point.Y.RawValue < -extents.Y.RawValue || point.Z.RawValue < -extents.Z.RawValue)
          return false;

        return true;
      }

      /// <summary>
      /// Crosses each of the box's twelve local edges with the plane through v_0 along the
      /// triangle's box-space normal, and keeps the crossings that fall inside the triangle. Kept
      /// points are converted to world space as in the triangle-edge pass. Runs only after that
      /// pass, and stops once the manifold holds four points.
      /// </summary>
      private static unsafe void ClipBoxEdgesOnTriPlane(Entry3D* boxEntry, ref FPVector3 triNormal, ref CustomVertexTriangle triVertex, CollisionManifold3D* m) {
        // The plane and the box edges are both in box-local space, so the crossings need no
        // transform before the triangle test.
        CustomPlane plane = new CustomPlane(ref triNormal, ref triVertex.v_0);

        var narrow = boxEntry->Narrow;
        var center = narrow.Position;
        var r = narrow.RotatedRight;
        var u = narrow.RotatedUp;
        var f = narrow.RotatedForward;
        FPVector3 intersection;
        FPVector3 localIntersection;
        FPVector3 wsInterse;

        // A crossing counts only when it lies within the triangle, not merely somewhere on its
        // plane.
        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_00, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_01, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_02, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_03, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_04, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_05, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_06, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_07, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_08, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_09, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_10, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }

        if (ClipToPlane(ref plane, ref narrow.BoxEdges.e_11, out intersection) && PointInTriangle(ref intersection, ref triVertex)) {
          localIntersection.X.RawValue = (r.X.RawValue * intersection.X.RawValue >> 16) + (u.X.RawValue * intersection.Y.RawValue >> 16) + (f.X.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Y.RawValue = (r.Y.RawValue * intersection.X.RawValue >> 16) + (u.Y.RawValue * intersection.Y.RawValue >> 16) + (f.Y.RawValue * intersection.Z.RawValue >> 16);
          localIntersection.Z.RawValue = (r.Z.RawValue * intersection.X.RawValue >> 16) + (u.Z.RawValue * intersection.Y.RawValue >> 16) + (f.Z.RawValue * intersection.Z.RawValue >> 16);
          wsInterse.X.RawValue = center.X.RawValue + localIntersection.X.RawValue;
          wsInterse.Y.RawValue = center.Y.RawValue + localIntersection.Y.RawValue;
          wsInterse.Z.RawValue = center.Z.RawValue + localIntersection.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref wsInterse);
          if (m->ContactPointsCount >= 4) return;
          //else continue
        }
      }

      /// <summary>
      /// Inside test for a point on the triangle's plane. The cross products of the vertex vectors,
      /// taken in turn, all point the same way when the point is inside, so both dot products with
      /// crossBc must be non-negative. A point on an edge makes one cross product zero and still
      /// passes.
      /// </summary>
      private static bool PointInTriangle(ref FPVector3 p, ref CustomVertexTriangle tri) {
        
        var a = tri.v_0 - p;
        var b = tri.v_1 - p;
        var c = tri.v_2 - p;

        var crossBc = FPVector3.Cross(b, c);
        var crossCa = FPVector3.Cross(c, a);
        var crossAb = FPVector3.Cross(a, b);

        if (FPVector3.Dot(crossBc, crossCa) < FP._0) {
          return false;
        }

        if (FPVector3.Dot(crossBc, crossAb) < FP._0) {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Returns the triangle point nearest to pointOnPlane, which lies on the triangle's plane.
      /// Edges are tried in order, and the first edge with the point on its outer side returns the
      /// point clamped onto that edge. If no edge claims it, the point is inside and is returned
      /// unchanged with pointIsInsideTri set.
      /// </summary>
      private static unsafe FPVector3 ClosestPointOnTriangle(TriangleCCW* tri, 
        ref FPVector3 pointOnPlane, 
        ref CustomVertexTriangle customTri,
        ref FPVector3 triInverseNormal,
        ref Shape3D.BoxShape box,
        out bool pointIsInsideTri) {

        pointIsInsideTri = false;
        FPVector3 processedPoint;
        //https://stackoverflow.com/a/17125538
        //e0
        if (CheckForEdge(ref pointOnPlane, ref triInverseNormal, ref customTri.v_0, ref customTri.v_1, tri->LengthEdgeA, out processedPoint)) {
          return processedPoint;
        }

        //e1
        if (CheckForEdge(ref pointOnPlane, ref triInverseNormal, ref customTri.v_1, ref customTri.v_2, tri->LengthEdgeB, out processedPoint)) {
          return processedPoint;
        }

        //e2
        if (CheckForEdge(ref pointOnPlane, ref triInverseNormal, ref customTri.v_2, ref customTri.v_0, tri->LengthEdgeC, out processedPoint)) {
          return processedPoint;
        }

        // Reached only when all three edge checks fail, meaning the point lies on the inner side
        // of every edge.
        pointIsInsideTri = true;
        return pointOnPlane;
      }

      /// <summary>
      /// Decides whether pointOnPlane lies outside the edge from vertexA to vertexB and, if so,
      /// finds its nearest point on that segment. Outside means the cross product of (point -
      /// vertexB) with the edge points along the inverse normal. edgeMagnitude must be the edge's
      /// length, since it both normalizes the direction and bounds the projection.
      /// </summary>
      private static bool CheckForEdge(ref FPVector3 pointOnPlane, ref FPVector3 triInverseNormal, ref FPVector3 vertexA, ref FPVector3 vertexB, FP edgeMagnitude, out FPVector3 closestPoint) {
        
        FPVector3 edgeDirection;
        edgeDirection.X.RawValue = vertexB.X.RawValue - vertexA.X.RawValue;
        edgeDirection.Y.RawValue = vertexB.Y.RawValue - vertexA.Y.RawValue;
        edgeDirection.Z.RawValue = vertexB.Z.RawValue - vertexA.Z.RawValue;

        var diffX = pointOnPlane.X.RawValue - vertexB.X.RawValue;
        var diffY = pointOnPlane.Y.RawValue - vertexB.Y.RawValue;
        var diffZ = pointOnPlane.Z.RawValue - vertexB.Z.RawValue;

        // Cross product (point - vertexB) x edge, with each raw product shifted back by 16.
        var vX = (diffY * edgeDirection.Z.RawValue >> 16) - (diffZ * edgeDirection.Y.RawValue >> 16);
        var vY = (diffZ * edgeDirection.X.RawValue >> 16) - (diffX * edgeDirection.Z.RawValue >> 16);
        var vZ = (diffX * edgeDirection.Y.RawValue >> 16) - (diffY * edgeDirection.X.RawValue >> 16);

        var wDotNormal = (vX * triInverseNormal.X.RawValue >> 16) + (vY * triInverseNormal.Y.RawValue >> 16) +  (vZ * triInverseNormal.Z.RawValue >> 16);
        // Zero or negative means the point lies on the inner side or on the edge line itself, and
        // the caller moves on to the next edge.
        if (wDotNormal > 0) {
          FPVector3 diff;
          diff.X.RawValue = pointOnPlane.X.RawValue - vertexA.X.RawValue;
          diff.Y.RawValue = pointOnPlane.Y.RawValue - vertexA.Y.RawValue;
          diff.Z.RawValue = pointOnPlane.Z.RawValue - vertexA.Z.RawValue;
          // Raw reciprocal of the edge length: 2^32 divided by a raw value gives the raw form of
          // its inverse. Example: a length of 2 (raw 131072) gives 32768, the raw form of 0.5.
          var invEdgeMagnitude = ((4294967296 / edgeMagnitude.RawValue));

          FPVector3 invEdgeDirection;
          invEdgeDirection.X.RawValue = (edgeDirection.X.RawValue * invEdgeMagnitude) >> 16;
          invEdgeDirection.Y.RawValue = (edgeDirection.Y.RawValue * invEdgeMagnitude) >> 16;
          invEdgeDirection.Z.RawValue = (edgeDirection.Z.RawValue * invEdgeMagnitude) >> 16;

          // Signed distance of the point from vertexA along the unit edge direction.
          var percentage = ((invEdgeDirection.X.RawValue * diff.X.RawValue >> 16) + (invEdgeDirection.Y.RawValue * diff.Y.RawValue >> 16) + (invEdgeDirection.Z.RawValue * diff.Z.RawValue >> 16));
          // Before vertexA the nearest point is vertexA; past the edge's length it is vertexB;
          // otherwise it is the foot of the perpendicular on the edge.
          if (percentage <= 0) {
            //we clamp to the vertex
            closestPoint = vertexA;
          } else {
            if (percentage >= edgeMagnitude.RawValue) {
              //we clamp to the vertex B
              closestPoint = vertexB;
            } else {
              closestPoint.X.RawValue = vertexA.X.RawValue + (percentage * invEdgeDirection.X.RawValue >> 16);
              closestPoint.Y.RawValue = vertexA.Y.RawValue + (percentage * invEdgeDirection.Y.RawValue >> 16);
              closestPoint.Z.RawValue = vertexA.Z.RawValue + (percentage * invEdgeDirection.Z.RawValue >> 16);
            }
          }
          return true;
        }

        closestPoint = FPVector3.Zero;
        return false;
      }

      /// <summary>
      /// For each nonzero component of the normal, finds how far the point must travel along the
      /// normal to reach the box face on that component's side: (face - point) / component. Returns
      /// the smallest such distance. Once any distance comes out negative the result is clamped to
      /// zero, and later values cannot lower it. Example: point (0.5,0,0), normal (1,0,0) and
      /// extents 1 give (1 - 0.5) / 1 = 0.5.
      /// </summary>
      private static long PointPenetrationRaw(ref FPVector3 point, ref FPVector3 triInvertedNormal, ref FPVector3 boxExtents) {
        var dot = long.MaxValue;

        long raw, d;
        if (triInvertedNormal.X.RawValue != 0) {
          if (triInvertedNormal.X.RawValue > FP._0.RawValue) {
            raw = boxExtents.X.RawValue - point.X.RawValue;
          } else {
            raw = -boxExtents.X.RawValue - point.X.RawValue;
          }

          d = (raw << 16) / triInvertedNormal.X.RawValue;
          if (d < FP._0.RawValue) {
            dot = FP._0.RawValue;
          } else if (d < dot) {
            dot = d;
          }
        }

        if (triInvertedNormal.Y.RawValue != 0) {
          if (triInvertedNormal.Y.RawValue > FP._0.RawValue) {
            raw = boxExtents.Y.RawValue - point.Y.RawValue;
          } else {
            raw = -boxExtents.Y.RawValue - point.Y.RawValue;
          }

          d = (raw << 16) / triInvertedNormal.Y.RawValue;
          if (d < FP._0.RawValue) {
            dot = FP._0.RawValue;
          } else if (d < dot) {
            dot = d;
          }
        }

        if (triInvertedNormal.Z.RawValue != 0) {
          if (triInvertedNormal.Z.RawValue > FP._0.RawValue) {
            raw = boxExtents.Z.RawValue - point.Z.RawValue;
          } else {
            raw = -boxExtents.Z.RawValue - point.Z.RawValue;
          }

          d = (raw << 16) / triInvertedNormal.Z.RawValue;
          if (d < FP._0.RawValue) {
            dot = FP._0.RawValue;
          } else if (d < dot) {
            dot = d;
          }
        }
        
        // An all-zero normal would leave the sentinel in place; the assert reports that case.
        Assert.Check(dot != long.MaxValue);

        return dot;
      }

    }

    /// <summary>
    /// Tests a segment from start to end against one sphere or box entry. On a hit it fills the
    /// point, the hit distance as a fraction of the segment, the owner (entity or static collider),
    /// the shape's user tag, the trigger flag and optionally a world-space normal. Shapes other
    /// than sphere and box report no hit.
    /// </summary>
    public static class LinecastBody {
      /// <summary>
      /// A segment starting strictly inside the sphere, or inside or on the surface of the box,
      /// reports no hit, because both helper tests return false in those cases.
      /// </summary>
      public static unsafe bool Check(AssetGuid mapGuid, Entry3D* b, ref FPVector3 start, ref FPVector3 end, bool computeNormal, out Hit3D hit) {
        // Cleared first, so a miss leaves every field of the hit at its default value.
        hit = default;
        switch (b->Shape->_type) {
        case Shape3DType.Sphere:
          if (RaySphereProjection(
                ref b->Narrow.Position,
                b->Shape->Sphere.Radius,
                ref start,
                ref end,
                out hit.Point,
                out hit.CastDistanceNormalized)) {

            // A negative static collider index marks a dynamic entry, identified by its entity
            // reference; otherwise the map's asset guid identifies the static collider.
            hit._staticColliderIndex = b->StaticColliderIndex;
            if (hit._staticColliderIndex < 0) {
              hit._entity = b->Ref;
            } else {
              hit._mapGuid = mapGuid;
            }

            hit.ShapeUserTag = b->Shape->UserTag;
            hit.IsTrigger    = b->Collider3D->IsTrigger;

            if (computeNormal) {
              // The sphere's normal is the direction from its center to the hit point.
              hit.Normal.X.RawValue = hit.Point.X.RawValue - b->Narrow.Position.X.RawValue;
              hit.Normal.Y.RawValue = hit.Point.Y.RawValue - b->Narrow.Position.Y.RawValue;
              hit.Normal.Z.RawValue = hit.Point.Z.RawValue - b->Narrow.Position.Z.RawValue;
              hit.Normal = FPVector3.Normalize(hit.Normal);
            }

            return true;
          }

          break;

        case Shape3DType.Box:
          // The box is tested in its local frame, where it spans -extents to +extents, so
          // HitBoundingBox can use an axis-aligned slab test.
          var extents   = b->Shape->Box.Extents;
          FPVector3 min;
          min.X.RawValue = -extents.X.RawValue;
          min.Y.RawValue = -extents.Y.RawValue;
          min.Z.RawValue = -extents.Z.RawValue;

          var r         = b->Narrow.RotatedRight;
          var u         = b->Narrow.RotatedUp;
          var f         = b->Narrow.RotatedForward;

          FPVector3 direction;
          direction.X.RawValue = end.X.RawValue - start.X.RawValue;
          direction.Y.RawValue = end.Y.RawValue - start.Y.RawValue;
          direction.Z.RawValue = end.Z.RawValue - start.Z.RawValue;

          FPVector3 localOrigin;
          localOrigin.X.RawValue = start.X.RawValue - b->Narrow.Position.X.RawValue;
          localOrigin.Y.RawValue = start.Y.RawValue - b->Narrow.Position.Y.RawValue;
          localOrigin.Z.RawValue = start.Z.RawValue - b->Narrow.Position.Z.RawValue;

          FPVector3 origin;
          // World to local rotation: each local component is the dot product with one of the box's
          // world axes, which applies the transpose of the box rotation.
          origin.X.RawValue = (r.X.RawValue * localOrigin.X.RawValue >> 16) + (r.Y.RawValue * localOrigin.Y.RawValue >> 16) + (r.Z.RawValue * localOrigin.Z.RawValue >> 16);
          origin.Y.RawValue = (u.X.RawValue * localOrigin.X.RawValue >> 16) + (u.Y.RawValue * localOrigin.Y.RawValue >> 16) + (u.Z.RawValue * localOrigin.Z.RawValue >> 16);
          origin.Z.RawValue = (f.X.RawValue * localOrigin.X.RawValue >> 16) + (f.Y.RawValue * localOrigin.Y.RawValue >> 16) + (f.Z.RawValue * localOrigin.Z.RawValue >> 16);

          // The direction is normalized so slab parameters come out as distances; maxDistance
          // receives the segment's length, which bounds the hit.
          var unitDir = FPVector3.Normalize(direction, out var maxDistance);
          FPVector3 localDir;
          localDir.X.RawValue = (r.X.RawValue * unitDir.X.RawValue >> 16) + (r.Y.RawValue * unitDir.Y.RawValue >> 16) + (r.Z.RawValue * unitDir.Z.RawValue >> 16);
          localDir.Y.RawValue = (u.X.RawValue * unitDir.X.RawValue >> 16) + (u.Y.RawValue * unitDir.Y.RawValue >> 16) + (u.Z.RawValue * unitDir.Z.RawValue >> 16);
          localDir.Z.RawValue = (f.X.RawValue * unitDir.X.RawValue >> 16) + (f.Y.RawValue * unitDir.Y.RawValue >> 16) + (f.Z.RawValue * unitDir.Z.RawValue >> 16);

          // extents serves as the box's maximum corner.
          if (HitBoundingBox(ref min, ref extents, ref origin, ref localDir, out FPVector3 coord, maxDistance.RawValue, out var normal, out hit.CastDistanceNormalized)) {
            hit._staticColliderIndex = b->StaticColliderIndex;
            if (hit._staticColliderIndex < 0) {
              hit._entity = b->Ref;
            } else {
              hit._mapGuid = mapGuid;
            }

            hit.ShapeUserTag = b->Shape->UserTag;
            hit.IsTrigger = b->Collider3D->IsTrigger;

            // Local to world: the local hit is spread along the box's world axes and added to its
            // center.
            hit.Point.X.RawValue = b->Narrow.Position.X.RawValue + (r.X.RawValue * coord.X.RawValue >> 16) + (u.X.RawValue * coord.Y.RawValue >> 16) + (f.X.RawValue * coord.Z.RawValue >> 16);
            hit.Point.Y.RawValue = b->Narrow.Position.Y.RawValue + (r.Y.RawValue * coord.X.RawValue >> 16) + (u.Y.RawValue * coord.Y.RawValue >> 16) + (f.Y.RawValue * coord.Z.RawValue >> 16);
            hit.Point.Z.RawValue = b->Narrow.Position.Z.RawValue + (r.Z.RawValue * coord.X.RawValue >> 16) + (u.Z.RawValue * coord.Y.RawValue >> 16) + (f.Z.RawValue * coord.Z.RawValue >> 16);

            if (computeNormal) {
              // The face normal from the slab test is rotated the same way, without a translation.
              hit.Normal.X.RawValue = (r.X.RawValue * normal.X.RawValue >> 16) + (u.X.RawValue * normal.Y.RawValue >> 16) + (f.X.RawValue * normal.Z.RawValue >> 16);
              hit.Normal.Y.RawValue = (r.Y.RawValue * normal.X.RawValue >> 16) + (u.Y.RawValue * normal.Y.RawValue >> 16) + (f.Y.RawValue * normal.Z.RawValue >> 16);
              hit.Normal.Z.RawValue = (r.Z.RawValue * normal.X.RawValue >> 16) + (u.Z.RawValue * normal.Y.RawValue >> 16) + (f.Z.RawValue * normal.Z.RawValue >> 16);
            }

            return true;
          } else {
            return false;
          }
        }
        // Any shape type other than sphere or box, or a sphere miss, lands here.
        return false;
      }

      /// <summary>
      /// Get hit position and normalized distance between a sphere and a line segment.
      /// </summary>
      /// <returns>True if has any intersection, false otherwise.</returns>
      public static bool RaySphereProjection(ref FPVector3 center, FP radius, ref FPVector3 start, ref FPVector3 end, out FPVector3 intersection, out FP normalizedDist) {
        // Radius squared in raw form; the distance checks below compare squared values.
        var sqrRadius = radius.RawValue * radius.RawValue >> 16;

        //from centerToRay
        FPVector3 centerToRay;
        centerToRay.X.RawValue = start.X.RawValue - center.X.RawValue;
        centerToRay.Y.RawValue = start.Y.RawValue - center.Y.RawValue;
        centerToRay.Z.RawValue = start.Z.RawValue - center.Z.RawValue;

        var centerToRayDot = (centerToRay.X.RawValue * centerToRay.X.RawValue >> 16) + (centerToRay.Y.RawValue * centerToRay.Y.RawValue >> 16) + (centerToRay.Z.RawValue * centerToRay.Z.RawValue >> 16);
        // A start point strictly inside the sphere reports no hit; a start exactly on the surface
        // continues.
        if (centerToRayDot < sqrRadius) {
          intersection = FPVector3.Zero;
          normalizedDist = FP._0;
          return false;
        }

        FPVector3 rayDir;
        rayDir.X.RawValue = end.X.RawValue - start.X.RawValue;
        rayDir.Y.RawValue = end.Y.RawValue - start.Y.RawValue;
        rayDir.Z.RawValue = end.Z.RawValue - start.Z.RawValue;

        var rayLengthSqr = (rayDir.X.RawValue * rayDir.X.RawValue >> 16) + (rayDir.Y.RawValue * rayDir.Y.RawValue >> 16) + (rayDir.Z.RawValue * rayDir.Z.RawValue >> 16);
        // A zero-length segment has no direction and reports no hit, which also keeps the
        // divisions below from dividing by zero.
        if (rayLengthSqr == 0) {
          intersection = FPVector3.Zero;
          normalizedDist = FP._0;
          return false;
        }

        // This is dot(center - start, end - start), written with the negated direction. Negative
        // means the center lies behind the start point; since the start is not inside, the segment
        // cannot reach the sphere going forward.
        var negRayDirSqrLength = (centerToRay.X.RawValue * -rayDir.X.RawValue >> 16) + (centerToRay.Y.RawValue * -rayDir.Y.RawValue >> 16) + (centerToRay.Z.RawValue * -rayDir.Z.RawValue >> 16);
        if (negRayDirSqrLength < 0) {
          intersection = FPVector3.Zero;
          normalizedDist = FP._0;
          return false;
        }

        // Segment parameter of the point closest to the center: the dot product divided by the
        // squared length.
        var dot = (negRayDirSqrLength << 16) / rayLengthSqr;

        FPVector3 f;
        f.X.RawValue = start.X.RawValue + (rayDir.X.RawValue * dot >> 16);
        f.Y.RawValue = start.Y.RawValue + (rayDir.Y.RawValue * dot >> 16);
        f.Z.RawValue = start.Z.RawValue + (rayDir.Z.RawValue * dot >> 16);

        FPVector3 d;
        d.X.RawValue = center.X.RawValue - f.X.RawValue;
        d.Y.RawValue = center.Y.RawValue - f.Y.RawValue;
        d.Z.RawValue = center.Z.RawValue - f.Z.RawValue;

        // Squared distance from the center to the line; beyond radius squared, the line misses the
        // sphere.
        var dDot = (d.X.RawValue * d.X.RawValue >> 16) + (d.Y.RawValue * d.Y.RawValue >> 16) + (d.Z.RawValue * d.Z.RawValue >> 16);
        if (dDot > sqrRadius) {
          intersection = FPVector3.Zero;
          normalizedDist = FP._0;
          return false;
        }

        // Entry parameter = (dot - sqrt((r^2 - d^2) * |dir|^2)) / |dir|^2, the closest-approach
        // parameter minus the half-chord as a fraction of the segment. Example: start (0,0,0), end
        // (10,0,0), center (5,0,0), radius 1 give dot 50, squared length 100 and d^2 0. That
        // yields (50 - 10) / 100 = 0.4 and the hit point (4,0,0).
        normalizedDist.RawValue = (negRayDirSqrLength - FPMath.SqrtRaw((sqrRadius - dDot) * rayLengthSqr >> 16) << 16) / rayLengthSqr;
        // An entry past the end point lies outside the segment and counts as a miss.
        if (normalizedDist.RawValue > FP._1.RawValue) {
          intersection = FPVector3.Zero;
          normalizedDist = FP._0;
          return false;
        }

        intersection.X.RawValue = start.X.RawValue + (rayDir.X.RawValue * normalizedDist.RawValue >> 16);
        intersection.Y.RawValue = start.Y.RawValue + (rayDir.Y.RawValue * normalizedDist.RawValue >> 16);
        intersection.Z.RawValue = start.Z.RawValue + (rayDir.Z.RawValue * normalizedDist.RawValue >> 16);
        
        return true;
      }

      /// <summary>
      /// Slab ray-box test in box-local space with a unit direction. For each axis, the origin lies
      /// below, above or within the box's range; the near face on that axis is the candidate plane.
      /// The candidate reached last along the ray, with the largest t, is the entry face. The hit
      /// is accepted if the entry point lies within the box on the other axes and within
      /// maxDistanceRaw of the origin.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static bool HitBoundingBox(ref FPVector3 minB, ref FPVector3 maxB, ref FPVector3 origin, ref FPVector3 dir, out FPVector3 coord, long maxDistanceRaw, out FPVector3 normal, out FP normalizedDist) {
        // One flag per axis, set when the origin lies within the box's range on x, y and z
        // respectively.
        bool inside = false, leftFace = false, middle = false;
        
        FPVector3 candidatePlane;
        candidatePlane = default;
        if (origin.X.RawValue < minB.X.RawValue) {
          candidatePlane.X = minB.X;
        } else if (origin.X.RawValue > maxB.X.RawValue) {
          candidatePlane.X = maxB.X;
        } else {
          inside = true;
        }

        if (origin.Y.RawValue < minB.Y.RawValue) {
          candidatePlane.Y = minB.Y;
        } else if (origin.Y.RawValue > maxB.Y.RawValue) {
          candidatePlane.Y = maxB.Y;
        } else {
          leftFace = true;
        }

        if (origin.Z.RawValue < minB.Z.RawValue) {
          candidatePlane.Z = minB.Z;
        } else if (origin.Z.RawValue > maxB.Z.RawValue) {
          candidatePlane.Z = maxB.Z;
        } else {
          middle = true;
        }
        
        // With the origin inside the range on all three axes, the segment starts in the box and no
        // hit is reported.
        if (inside && leftFace && middle) {
          coord = origin;
          normal = default;
          normalizedDist = FP._0;
          return false;
        }

        FPVector3 whichPlane;
        // Distance along the ray to each candidate plane. Axes whose flag is set, or whose
        // direction component is zero, get -1 so they never win the maximum. Example: origin x -3,
        // min x -1 and dir x 1 give t = 2.
        whichPlane.X.RawValue = (inside == false && dir.X.RawValue != 0) ? (candidatePlane.X.RawValue - origin.X.RawValue << 16) / dir.X.RawValue: -FP._1.RawValue;
        whichPlane.Y.RawValue = (leftFace == false && dir.Y.RawValue != 0) ? (candidatePlane.Y.RawValue - origin.Y.RawValue << 16) / dir.Y.RawValue: -FP._1.RawValue;
        whichPlane.Z.RawValue = (middle == false && dir.Z.RawValue != 0) ? (candidatePlane.Z.RawValue - origin.Z.RawValue << 16) / dir.Z.RawValue: -FP._1.RawValue;

        // The largest t picks the entry face; whichIsMax records which axis that face belongs to.
        var whichIsMax = 0;
        FP maxT;
        maxT = whichPlane.X;
        if (maxT.RawValue < whichPlane.Y.RawValue) {
          whichIsMax = 1;
          maxT = whichPlane.Y;
        }

        if (maxT.RawValue < whichPlane.Z.RawValue) {
          whichIsMax = 2;
          maxT = whichPlane.Z;
        }

        // A negative maximum means every candidate plane lies behind the origin, so the ray moves
        // away from the box.
        if (maxT.RawValue < 0) {
          coord = default;
          normal = default;
          normalizedDist = FP._0;
          return false;
        }

        // On the winning axis the coordinate is the plane value itself, avoiding rounding; the
        // other two are read off the ray at maxT.
        coord.X.RawValue = whichIsMax == 0 ? candidatePlane.X.RawValue : origin.X.RawValue + (maxT.RawValue * dir.X.RawValue >> 16);
        coord.Y.RawValue = whichIsMax == 1 ? candidatePlane.Y.RawValue : origin.Y.RawValue + (maxT.RawValue * dir.Y.RawValue >> 16);
        coord.Z.RawValue = whichIsMax == 2 ? candidatePlane.Z.RawValue : origin.Z.RawValue + (maxT.RawValue * dir.Z.RawValue >> 16);

        // An entry point outside the box on another axis means the ray passes beside the box.
        if (coord.X.RawValue < minB.X.RawValue || coord.X.RawValue > maxB.X.RawValue || coord.Y.RawValue < minB.Y.RawValue || coord.Y.RawValue > maxB.Y.RawValue || coord.Z.RawValue < minB.Z.RawValue || coord.Z.RawValue > maxB.Z.RawValue) {
          coord = default;
          normal = default;
          normalizedDist = FP._0;
          return false;
        }

        FPVector3 diff;
        diff.X.RawValue = origin.X.RawValue - coord.X.RawValue;
        diff.Y.RawValue = origin.Y.RawValue - coord.Y.RawValue;
        diff.Z.RawValue = origin.Z.RawValue - coord.Z.RawValue;

        // Squared distance to the entry point is compared with the squared segment length, so hits
        // past the end are dropped.
        if (((diff.X.RawValue * diff.X.RawValue >> 16) + (diff.Y.RawValue * diff.Y.RawValue >> 16) + (diff.Z.RawValue * diff.Z.RawValue >> 16) > (maxDistanceRaw * maxDistanceRaw >> 16))) {
          coord = default;
          normal = default;
          normalizedDist = FP._0;
          return false;
        }

        // The normal is the face direction pointing back toward the origin; for example, a ray
        // arriving from the +x side gets Right.
        switch (whichIsMax) {
          case 0:
            normal = origin.X.RawValue > coord.X.RawValue ? FPVector3.Right : FPVector3.Left;
            break;
          case 1:
            normal = origin.Y.RawValue > coord.Y.RawValue ? FPVector3.Up : FPVector3.Down;
            break;
          case 2:
            normal = origin.Z.RawValue > coord.Z.RawValue ? FPVector3.Forward : FPVector3.Back;
            break;
          default:
            // Not reachable, since whichIsMax is only ever set to 0, 1 or 2.
            throw new ArgumentOutOfRangeException();
        }
        
        // With a unit direction, maxT is a distance, so dividing by the segment length gives the
        // hit's position as a fraction of the segment.
        normalizedDist.RawValue = (maxT.RawValue << 16) / maxDistanceRaw;
        return true;
      }
    }

    /// <summary>
    /// Sphere against box, done in the box's local frame by clamping the sphere center to the box.
    /// A center outside the box collides when the clamped point is within the radius. A center
    /// inside the box always collides, and its detailed manifold is built from the nearest face
    /// instead.
    /// </summary>
    public static class SphereBox {
      /// <summary>
      /// Expects A to be the sphere and B the box, the order the dispatcher sets up; the asserts
      /// check it.
      /// </summary>
      public static unsafe bool Check(CollisionManifoldInfo3D* mInfo, bool detailedManifold) {
        var m         = mInfo->Manifold;
        var sphereE   = mInfo->EntryA;
        var boxE      = mInfo->EntryB;

        Assert.Check(sphereE->Shape->_type == Shape3DType.Sphere);
        Assert.Check(boxE->Shape->_type == Shape3DType.Box);

        // Raw radius; every comparison below stays in raw units.
        var radius           = sphereE->Shape->Sphere.Radius.RawValue;
        var extents      = boxE->Shape->Box.Extents;

        var right       = boxE->Narrow.RotatedRight;
        var up          = boxE->Narrow.RotatedUp;
        var forward     = boxE->Narrow.RotatedForward;

        var sPos = sphereE->Narrow.Position;
        var bPos = boxE->Narrow.Position;
        FPVector3 localCenter;
        // Offset from the box center to the sphere center in world space, then rotated into box
        // axes by taking its dot product with each world axis.
        localCenter.X.RawValue = sPos.X.RawValue - bPos.X.RawValue;
        localCenter.Y.RawValue = sPos.Y.RawValue - bPos.Y.RawValue;
        localCenter.Z.RawValue = sPos.Z.RawValue - bPos.Z.RawValue;

        FPVector3 transCenter;
        transCenter.X.RawValue = (right.X.RawValue * localCenter.X.RawValue >> 16) + (right.Y.RawValue * localCenter.Y.RawValue >> 16) + (right.Z.RawValue * localCenter.Z.RawValue >> 16);
        transCenter.Y.RawValue = (up.X.RawValue * localCenter.X.RawValue >> 16) + (up.Y.RawValue * localCenter.Y.RawValue >> 16) + (up.Z.RawValue * localCenter.Z.RawValue >> 16);
        transCenter.Z.RawValue = (forward.X.RawValue * localCenter.X.RawValue >> 16) + (forward.Y.RawValue * localCenter.Y.RawValue >> 16) + (forward.Z.RawValue * localCenter.Z.RawValue >> 16);

        // eventualCenter starts as the local center and is clamped per axis. diff collects the
        // clamp offsets and dist the squared distance. inside stays true only when no axis needed
        // clamping.
        var inside = true;
        var eventualCenter = transCenter;
        FPVector3 diff = default;
        long dist = 0;
        // Example: extent 1 and local x -1.5 clamp to -1, giving diff x 0.5 and adding 0.25 to
        // dist.
        if (transCenter.X.RawValue < -extents.X.RawValue) {
          eventualCenter.X.RawValue = -extents.X.RawValue;
          diff.X.RawValue = eventualCenter.X.RawValue - transCenter.X.RawValue;
          dist += (diff.X.RawValue * diff.X.RawValue >> 16);
          inside = false;
        } else if (transCenter.X.RawValue > extents.X.RawValue) {
          eventualCenter.X.RawValue = extents.X.RawValue;
          diff.X.RawValue = eventualCenter.X.RawValue - transCenter.X.RawValue;
          dist += (diff.X.RawValue * diff.X.RawValue >> 16);
          inside = false;
        }
        if (transCenter.Y.RawValue < -extents.Y.RawValue) {
          eventualCenter.Y.RawValue = -extents.Y.RawValue;
          diff.Y.RawValue = eventualCenter.Y.RawValue - transCenter.Y.RawValue;
          dist += (diff.Y.RawValue * diff.Y.RawValue >> 16);
          inside = false;
        } else if (transCenter.Y.RawValue > extents.Y.RawValue) {
          eventualCenter.Y.RawValue = extents.Y.RawValue;
          diff.Y.RawValue = eventualCenter.Y.RawValue - transCenter.Y.RawValue;
          dist += (diff.Y.RawValue * diff.Y.RawValue >> 16);
          inside = false;
        }
        if (transCenter.Z.RawValue < -extents.Z.RawValue) {
          eventualCenter.Z.RawValue = -extents.Z.RawValue;
          diff.Z.RawValue = eventualCenter.Z.RawValue - transCenter.Z.RawValue;
          dist += (diff.Z.RawValue * diff.Z.RawValue >> 16);
          inside = false;
        } else if (transCenter.Z.RawValue > extents.Z.RawValue) {
          eventualCenter.Z.RawValue = extents.Z.RawValue;
          diff.Z.RawValue = eventualCenter.Z.RawValue - transCenter.Z.RawValue;
          dist += (diff.Z.RawValue * diff.Z.RawValue >> 16);
          inside = false;
        }

        // With the center inside the box the shapes overlap whatever the radius, so this branch
        // always returns true.
        if (inside) {
          if (detailedManifold) {
            // Find the point on the box that is closest to the center
            FPVector3 minDist;
            // Distances from the center to the three positive faces; the smallest one, and its
            // axis, mark the nearest positive face.
            minDist.X.RawValue = extents.X.RawValue - eventualCenter.X.RawValue;
            minDist.Y.RawValue = extents.Y.RawValue - eventualCenter.Y.RawValue;
            minDist.Z.RawValue = extents.Z.RawValue - eventualCenter.Z.RawValue;

            // The search starts from y, so on a tie with x or z, y is kept.
            var nearest = minDist.Y.RawValue;
            var nearDir = up;
            if (minDist.X.RawValue < nearest) {
              nearest = minDist.X.RawValue;
              nearDir = right;
            }
            if (minDist.Z.RawValue < nearest) {
              nearest = minDist.Z.RawValue;
              nearDir = forward;
            }

            FPVector3 eventualDiff;
            // Distances to the three negative faces, center plus extent; again the smallest wins.
            eventualDiff.X.RawValue = eventualCenter.X.RawValue + extents.X.RawValue;
            eventualDiff.Y.RawValue = eventualCenter.Y.RawValue + extents.Y.RawValue;
            eventualDiff.Z.RawValue = eventualCenter.Z.RawValue + extents.Z.RawValue;

            var nearest2 = eventualDiff.X.RawValue;
            var nearDir2 = right;
            if (eventualDiff.Y.RawValue < nearest2) {
              nearest2 = eventualDiff.Y.RawValue;
              nearDir2 = up;
            }

            if (eventualDiff.Z.RawValue < nearest2) {
              nearest2 = eventualDiff.Z.RawValue;
              nearDir2 = forward;
            }

            FPVector3 closest;
            // The nearer of the two faces decides the normal. Near a positive face the normal is
            // that axis negated; near a negative face it is the axis itself. Either way it points
            // from the sphere into the box. Ties go to the positive face.
            if (nearest <= nearest2) {
              closest.X.RawValue = -nearDir.X.RawValue;
              closest.Y.RawValue = -nearDir.Y.RawValue;
              closest.Z.RawValue = -nearDir.Z.RawValue;
            } else {
              closest = nearDir2;
            }

            var localpointSphere = closest;
            m->Normal.X.RawValue = localpointSphere.X.RawValue;
            m->Normal.Y.RawValue = localpointSphere.Y.RawValue;
            m->Normal.Z.RawValue = localpointSphere.Z.RawValue;
            // Penetration is the distance to that face plus the radius, the depth needed to push
            // the sphere fully out through it. Example: radius 0.5 and a center 0.2 from the face
            // give 0.7.
            m->Penetration.RawValue = (nearest <= nearest2 ? nearest : nearest2) + radius;
            FPVector3 point;
            // The contact point sits just off the sphere center, offset by the normal's raw values
            // shifted right 8 bits, i.e. scaled by 1/256.
            point.X.RawValue = sPos.X.RawValue + (localpointSphere.X.RawValue >> 8);
            point.Y.RawValue = sPos.Y.RawValue + (localpointSphere.Y.RawValue >> 8);
            point.Z.RawValue = sPos.Z.RawValue + (localpointSphere.Z.RawValue >> 8);
            CollisionManifold3D.AddContactPoint(m, ref point);
          }

          return true;
        } else {
          // A squared distance built from non-negative terms can only be negative if the raw
          // products overflowed; the assert reports the inputs in that case.
          if (dist < 0) {
            Assert.Fail($"SqrDistance has to be positive. Raw: {dist}, " +
                        $"Sphere Radius: {sphereE->Shape->Sphere.Radius}, Sphere Narrow Pos: {sphereE->Narrow.Position}, Sphere Center Local: {transCenter}, " +
                        $"Box Extents: {extents}, Box Narrow Pos: {boxE->Narrow.Position}, Box Transform Rotation: {boxE->Transform3D->Rotation}, " +
                        $"Box Rotated Up: {up}, Box Rotated Right: {right}, Box Rotated Forward: {forward}.");
          }
          // The raw square root turns the squared distance into the gap between the sphere center
          // and the closest box point.
          dist = FPMath.SqrtRaw(dist);
          // A gap exactly equal to the radius counts as a hit; in sphere-sphere, equality is a
          // miss.
          if (dist <= radius) {
            if (detailedManifold) {

              FPVector3 collideVert;
              // The clamped local point, rotated to world axes and offset by the box center, is
              // the closest point on the box surface.
              collideVert.X.RawValue = (right.X.RawValue * eventualCenter.X.RawValue >> 16) + (up.X.RawValue * eventualCenter.Y.RawValue >> 16) + (forward.X.RawValue * eventualCenter.Z.RawValue >> 16);
              collideVert.Y.RawValue = (right.Y.RawValue * eventualCenter.X.RawValue >> 16) + (up.Y.RawValue * eventualCenter.Y.RawValue >> 16) + (forward.Y.RawValue * eventualCenter.Z.RawValue >> 16);
              collideVert.Z.RawValue = (right.Z.RawValue * eventualCenter.X.RawValue >> 16) + (up.Z.RawValue * eventualCenter.Y.RawValue >> 16) + (forward.Z.RawValue * eventualCenter.Z.RawValue >> 16);

              FPVector3 worldCollideVert;
              worldCollideVert.X.RawValue = boxE->Narrow.Position.X.RawValue + collideVert.X.RawValue;
              worldCollideVert.Y.RawValue = boxE->Narrow.Position.Y.RawValue + collideVert.Y.RawValue;
              worldCollideVert.Z.RawValue = boxE->Narrow.Position.Z.RawValue + collideVert.Z.RawValue;
              CollisionManifold3D.AddContactPoint(m, ref worldCollideVert);

              // Depth is the radius minus the gap; the dist <= radius check keeps it non-negative.
              m->Penetration.RawValue = radius - dist;

              // diff runs from the sphere center to the closest box point; normalized and rotated
              // to world axes, it becomes the A-to-B normal.
              diff = diff.Normalized;
              FPVector3 worldDiff;
              worldDiff.X.RawValue = (right.X.RawValue * diff.X.RawValue >> 16) + (up.X.RawValue * diff.Y.RawValue >> 16) + (forward.X.RawValue * diff.Z.RawValue >> 16);
              worldDiff.Y.RawValue = (right.Y.RawValue * diff.X.RawValue >> 16) + (up.Y.RawValue * diff.Y.RawValue >> 16) + (forward.Y.RawValue * diff.Z.RawValue >> 16);
              worldDiff.Z.RawValue = (right.Z.RawValue * diff.X.RawValue >> 16) + (up.Z.RawValue * diff.Y.RawValue >> 16) + (forward.Z.RawValue * diff.Z.RawValue >> 16);

              m->Normal = worldDiff;

              Assert.Check(m->ContactPointsCount > 0);
              Assert.Check(m->Penetration.RawValue >= 0);
            }

            return true;
          } else return false;
        }
      }
    }

    /// <summary>
    /// Sphere against sphere on raw values. Compares the squared center distance with the squared
    /// sum of the radii. For a detailed manifold, the normal runs along the center line and one
    /// contact point lies on A's surface.
    /// </summary>
    public static class SphereSphere {
      public static unsafe bool Check(CollisionManifoldInfo3D* mInfo, bool detailedManifold) {
        var m = mInfo->Manifold;
        var entryA = mInfo->EntryA;
        var entryB = mInfo->EntryB;

        Assert.Check(entryA->Shape->_type == Shape3DType.Sphere);
        Assert.Check(entryB->Shape->_type == Shape3DType.Sphere);

        var posA = entryA->Narrow.Position;
        var posB = entryB->Narrow.Position;

        // Offset from A to B; it gives both the distance and the normal's direction.
        var diffX = posB.X.RawValue - posA.X.RawValue;
        var diffY = posB.Y.RawValue - posA.Y.RawValue;
        var diffZ = posB.Z.RawValue - posA.Z.RawValue;

        var sqrDistance = (diffX * diffX >> 16) + (diffY * diffY >> 16) + (diffZ * diffZ >> 16);

        var radiusA = entryA->Shape->Sphere.Radius.RawValue;
        var radiusB = entryB->Shape->Sphere.Radius.RawValue;

        var combinedRadius = radiusA + radiusB;

        // An equal value counts as a miss, so spheres that only touch do not collide. Example:
        // radii 1 and 1 with centers 2 apart give 4 >= 4 and return false.
        if (sqrDistance >= combinedRadius * combinedRadius >> 16) {
          return false;
        }

        // Computed before the detailed check, but only the detailed path uses it.
        var d = FPMath.SqrtRaw(sqrDistance);
        
        if (detailedManifold == false) {
          return true;
        }

        // Centers at nearly the same spot give no usable direction. The normal falls back to
        // Right, the depth to A's radius, and the contact to A's center.
        if (d <= FP.Epsilon.RawValue) {
          m->Penetration.RawValue = radiusA;
          m->Normal = FPVector3.Right;
          CollisionManifold3D.AddContactPoint(m, ref posA);
        } else {
          // Example: A at the origin, B at (3,0,0), radii 2 and 2 give squared distance 9 < 16, d
          // = 3, penetration 1 and normal (1,0,0).
          m->Penetration.RawValue = combinedRadius - d;
          m->Normal.X.RawValue = (diffX << 16) / d;
          m->Normal.Y.RawValue = (diffY << 16) / d;
          m->Normal.Z.RawValue = (diffZ << 16) / d;
          FPVector3 point;
          // The contact lies on A's surface along the normal, at (2,0,0) in the example above.
          point.X.RawValue = (m->Normal.X.RawValue * radiusA >> 16) + posA.X.RawValue;
          point.Y.RawValue = (m->Normal.Y.RawValue * radiusA >> 16) + posA.Y.RawValue;
          point.Z.RawValue = (m->Normal.Z.RawValue * radiusA >> 16) + posA.Z.RawValue;
          CollisionManifold3D.AddContactPoint(m, ref point);
        }


        Assert.Check(m->ContactPointsCount > 0);
        Assert.Check(m->Penetration.RawValue >= 0);
        return true;
      }
    }

    /// <summary>
    /// Sphere against one mesh triangle. The sphere center is dropped onto the triangle's plane
    /// and, if it lands outside, pulled onto the nearest edge point; contact requires that point to
    /// be within the radius. The normal is the triangle's normal negated. The smooth flag chooses
    /// whether the contact point is the plane projection or the nearest point.
    /// </summary>
    public static class SphereTriangle {
      public static unsafe bool Check(CollisionManifoldInfo3D* mInfo, bool detailedManifold, bool smoothSphereMeshCollision = false) {
        var m         = mInfo->Manifold;
        var sphereE   = mInfo->EntryA;
        var triE      = mInfo->EntryB;
        // The triangle is in world space; its Normal, Center, edge vectors and edge lengths are
        // all read from it.
        var tri       = mInfo->Tri;
        
        Assert.Check(sphereE->Shape->_type == Shape3DType.Sphere);
        Assert.Check(triE->Shape->_type == Shape3DType.Mesh);
        Assert.Check(tri != null);

        var narrow                   = sphereE->Narrow;
        var center                   = narrow.Position;

        var radiusRaw                = sphereE->Shape->Sphere.Radius.RawValue;

        // A miss in the plane or edge distance test ends the check before anything is written.
        if (GetNearestPoint(tri, ref center, radiusRaw, out var nearestPoint, out var pointOnPlane) == false)
          return false;

        if (detailedManifold) {
          FPVector3 diffPointAndCenter;
          diffPointAndCenter.X.RawValue = nearestPoint.X.RawValue - center.X.RawValue;
          diffPointAndCenter.Y.RawValue = nearestPoint.Y.RawValue - center.Y.RawValue;
          diffPointAndCenter.Z.RawValue = nearestPoint.Z.RawValue - center.Z.RawValue;
          
          // Depth is the radius minus the center's distance to the nearest point; a negative value
          // ends the check as a miss.
          m->Penetration.RawValue = radiusRaw - diffPointAndCenter.Magnitude.RawValue;
          if (m->Penetration.RawValue < 0) {
            return false;
          }
          
          // With the smooth flag, the contact is the center's projection onto the plane, even when
          // that lies outside the triangle; otherwise it is the clamped nearest point.
          if (smoothSphereMeshCollision) {
            CollisionManifold3D.AddContactPoint(m, ref pointOnPlane);
          } else {
            CollisionManifold3D.AddContactPoint(m, ref nearestPoint);
          }
          
          // Always the negated triangle normal, whichever side of the plane the center is on.
          m->Normal.X.RawValue = -tri->Normal.X.RawValue;
          m->Normal.Y.RawValue = -tri->Normal.Y.RawValue;
          m->Normal.Z.RawValue = -tri->Normal.Z.RawValue;

          Assert.Check(m->ContactPointsCount > 0);

          Assert.Check(m->Penetration.RawValue >= 0);

        }

        return true;
      }

      /// <summary>
      /// Returns false when the center is farther than the radius from the plane, or when it
      /// projects outside an edge and the nearest edge point is beyond the radius. Otherwise
      /// nearestPoint is the triangle point closest to the center and pointOnPlane is the center's
      /// projection onto the plane.
      /// </summary>
      private static unsafe bool GetNearestPoint(TriangleCCW* tri, ref FPVector3 center, long radiusRaw, out FPVector3 nearestPoint, out FPVector3 pointOnPlane) {
        FPVector3 direction;
        direction.X.RawValue = center.X.RawValue - tri->Center.X.RawValue;
        direction.Y.RawValue = center.Y.RawValue - tri->Center.Y.RawValue;
        direction.Z.RawValue = center.Z.RawValue - tri->Center.Z.RawValue;

        // Signed distance of the center from the plane through the triangle's center, taking
        // Normal as unit length.
        var dot = (tri->Normal.X.RawValue * direction.X.RawValue >> 16) + (tri->Normal.Y.RawValue * direction.Y.RawValue >> 16) + (tri->Normal.Z.RawValue * direction.Z.RawValue >> 16);

        // Branch-free absolute value, the same mask trick as in the box-triangle axis tests.
        var dotMask = dot >> 63;
        var distRaw = (dot + dotMask) ^ dotMask;

        // Farther than the radius from the plane, on either side, means no contact.
        if (distRaw > radiusRaw) {
          nearestPoint = FPVector3.Zero;
          pointOnPlane = FPVector3.Zero;
          return false;
        }

        // Moving the center back along the normal by its signed distance lands it on the plane.
        pointOnPlane.X.RawValue = center.X.RawValue - (dot * tri->Normal.X.RawValue >> 16);
        pointOnPlane.Y.RawValue = center.Y.RawValue - (dot * tri->Normal.Y.RawValue >> 16);
        pointOnPlane.Z.RawValue = center.Z.RawValue - (dot * tri->Normal.Z.RawValue >> 16);

        // Squared radius, compared later against squared distances to edge points.
        var radiusSqr = radiusRaw * radiusRaw >> 16;

        var tryA = tri->EdgeA;
        // Unit edge direction; CheckForVertex uses it together with the edge's stored length.
        var tryADir = tryA.Normalized;

        // The first edge whose outer side holds the projection decides the result. A null return
        // means the projection lies on this edge's inner side, and the next edge is tried.
        var aCheck = CheckForVertex(tri, ref pointOnPlane, ref tri->A, ref tri->B, ref tryADir, tri->LengthEdgeA, ref center, radiusSqr, out nearestPoint);
        if (aCheck != null) {
          return aCheck.Value;
        }

        var tryB = tri->EdgeB;
        var tryBDir = tryB.Normalized;

        var bCheck = CheckForVertex(tri, ref pointOnPlane, ref tri->B, ref tri->C, ref tryBDir, tri->LengthEdgeB, ref center, radiusSqr, out nearestPoint);
        if (bCheck != null) {
          return bCheck.Value;
        }

        var tryC = tri->EdgeC;
        var tryCDir = tryC.Normalized;
        
        var cCheck = CheckForVertex(tri, ref pointOnPlane, ref tri->C, ref tri->A, ref tryCDir, tri->LengthEdgeC, ref center, radiusSqr, out nearestPoint);
        if (cCheck != null) {
          return cCheck.Value;
        }

        // Inside all three edges, the projection itself is the nearest point, and it is already
        // within the radius of the center.
        nearestPoint = pointOnPlane;
        return true;
      }
      
      /// <summary>
      /// Tests one edge from a to b. The projected point is outside when the cross product of the
      /// direction with (projected - b) points along the triangle normal. In that case the point is
      /// clamped onto the segment, and the return value says whether it lies within the radius of
      /// p. Otherwise the method returns null and leaves nearestPoint zero.
      /// </summary>
      private static unsafe bool? CheckForVertex(TriangleCCW* tri, ref FPVector3 projected, ref FPVector3 a, ref FPVector3 b, ref FPVector3 direction, FP length, ref FPVector3 p, long radiusSqr, out FPVector3 nearestPoint) {
        var aX = projected.X.RawValue - b.X.RawValue;
        var aY = projected.Y.RawValue - b.Y.RawValue;
        var aZ = projected.Z.RawValue - b.Z.RawValue;

        var normalX = (direction.Y.RawValue * aZ >> 16) - (direction.Z.RawValue * aY >> 16);
        var normalY = (direction.Z.RawValue * aX >> 16) - (direction.X.RawValue * aZ >> 16);
        var normalZ = (direction.X.RawValue * aY >> 16) - (direction.Y.RawValue * aX >> 16);
        var dot = (normalX * tri->Normal.X.RawValue >> 16) + (normalY * tri->Normal.Y.RawValue >> 16) + (normalZ * tri->Normal.Z.RawValue >> 16);

        FPVector3 closestDir;
        if (dot > FP._0.RawValue) {
          aX = projected.X.RawValue - a.X.RawValue;
          aY = projected.Y.RawValue - a.Y.RawValue;
          aZ = projected.Z.RawValue - a.Z.RawValue;

          // Distance of the projection from a along the unit direction, then clamped to [0,
          // length]. Example: a length of 2 and a distance of 2.5 clamp to b.
          var dis = (direction.X.RawValue * aX >> 16) + (direction.Y.RawValue * aY >> 16) + (direction.Z.RawValue * aZ >> 16);
          if (dis <= FP._0.RawValue) {
            nearestPoint = a;
          } else {
            if (dis >= length.RawValue) {
              nearestPoint = b;
            } else {
              nearestPoint.X.RawValue = a.X.RawValue + (dis * direction.X.RawValue >> 16);
              nearestPoint.Y.RawValue = a.Y.RawValue + (dis * direction.Y.RawValue >> 16);
              nearestPoint.Z.RawValue = a.Z.RawValue + (dis * direction.Z.RawValue >> 16);
            }
          }

          closestDir.X.RawValue = nearestPoint.X.RawValue - p.X.RawValue;
          closestDir.Y.RawValue = nearestPoint.Y.RawValue - p.Y.RawValue;
          closestDir.Z.RawValue = nearestPoint.Z.RawValue - p.Z.RawValue;
          // A squared comparison, so a nearest point exactly at the radius still counts as
          // contact.
          return closestDir.SqrMagnitude.RawValue <= radiusSqr;
        }

        nearestPoint = FPVector3.Zero;
        return null;
      }
    }
  }
}
