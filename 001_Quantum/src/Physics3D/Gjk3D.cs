/*
 * Provides fixed-point building blocks for a GJK-style distance and time-of-impact query between
 * two collision entries, with every FP holding 16 fractional bits. GetSimplexVertex samples a
 * Minkowski-difference point from the support of one entry along a direction and of the other
 * along its negation. Those vertices are stored in SimplexData3D, which SimplexDataPointers3D
 * reaches through pointer slots. SeparationFunction3D keeps a separating axis plus contact offsets
 * from base points and re-measures the gap after moving both entries by their velocities over a
 * step. IsOriginOutsidePlane tests one tetrahedron face against the origin.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;

using static Quantum.Physics3D.Gjk3D;

namespace Quantum.Physics3D {
  internal static partial class Gjk3D {
    /// <summary>
    /// Each side's support point is its base position plus a support offset. For a mesh entry, the
    /// base is the triangle centre and the triangle supplies the offset. Otherwise, the base is the
    /// narrow-phase position and Entry3D.GetSupportOffset supplies the offset, receiving deltaTime
    /// and dtShift. Point is SupportA minus SupportB scaled by 2^bitShift, so bitShift 2 turns a
    /// raw difference of 65536 (1.0) into 262144 (4.0), while the supports stay unscaled.
    /// </summary>
    public static unsafe void GetSimplexVertex(Entry3D* entryA, Entry3D* entryB, TriangleCCW* tri, FPVector3 worldDir,
      SimplexVertex3D* vertex, int bitShift = 0, FP? deltaTime = null, int dtShift = 0) {
      FPVector3 offA, offB;
      if (entryA->Shape->_type == Shape3DType.Mesh) {
        vertex->SupportA = tri->Center;
        tri->GetSupportOffset(worldDir, out offA);
      }
      else {
        vertex->SupportA = entryA->Narrow.Position;
        Entry3D.GetSupportOffset(entryA, worldDir, out offA, deltaTime, dtShift);
      }

      // worldDir is a by-value copy, so negating it in place leaves the caller's vector untouched.
      // Sampling B against the direction makes the difference extreme along worldDir.
      worldDir.X.RawValue = -worldDir.X.RawValue;
      worldDir.Y.RawValue = -worldDir.Y.RawValue;
      worldDir.Z.RawValue = -worldDir.Z.RawValue;

      if (entryB->Shape->_type == Shape3DType.Mesh) {
        vertex->SupportB = tri->Center;
        tri->GetSupportOffset(worldDir, out offB);
      }
      else {
        vertex->SupportB = entryB->Narrow.Position;
        Entry3D.GetSupportOffset(entryB, worldDir, out offB, deltaTime, dtShift);
      }

      vertex->SupportA.X.RawValue += offA.X.RawValue;
      vertex->SupportA.Y.RawValue += offA.Y.RawValue;
      vertex->SupportA.Z.RawValue += offA.Z.RawValue;
      vertex->SupportB.X.RawValue += offB.X.RawValue;
      vertex->SupportB.Y.RawValue += offB.Y.RawValue;
      vertex->SupportB.Z.RawValue += offB.Z.RawValue;

      vertex->Point.X.RawValue = (vertex->SupportA.X.RawValue - vertex->SupportB.X.RawValue) << bitShift;
      vertex->Point.Y.RawValue = (vertex->SupportA.Y.RawValue - vertex->SupportB.Y.RawValue) << bitShift;
      vertex->Point.Z.RawValue = (vertex->SupportA.Z.RawValue - vertex->SupportB.Z.RawValue) << bitShift;
    }

    public enum TimeOfImpactResult {
      Collision,
      Ignore,
      Failed,
      Overlapping
    }

    public partial struct SimplexDataPointers3D {
      /// <summary>
      /// Count of vertex slots in use; ResetPointers sets it to zero.
      /// </summary>
      public int UsedCount;
      public unsafe SimplexData3D* Data;

      /// <summary>
      /// fixed pins this struct so its address can be handed to ResetPointers, which does all of
      /// the initialisation.
      /// </summary>
      public unsafe SimplexDataPointers3D(SimplexData3D* simplex) {
        fixed (SimplexDataPointers3D* pt = &this) {
          ResetPointers(pt, simplex);
        }
      }

      /// <summary>
      /// Thirty-two bytes read as four 8-byte SimplexVertex3D pointers; ResetPointers starts slot i
      /// at Vertex i of Data.
      /// </summary>
      public unsafe fixed byte VertexPointers[4 * 8];

      /// <summary>
      /// Points at Lambda0. Because Lambda0 to Lambda3 sit 8 bytes apart, Lambdas[0] to Lambdas[3]
      /// address the four weights.
      /// </summary>
      public unsafe FP* Lambdas;

      /// <summary>
      /// Points the vertex and lambda slots at the simplex storage and empties the simplex.
      /// </summary>
      public static unsafe void ResetPointers(SimplexDataPointers3D* pointers, SimplexData3D* simplex) {
        pointers->UsedCount = 0;
        pointers->Data = simplex;
        SimplexVertex3D** vertices = (SimplexVertex3D**)pointers->VertexPointers;
        vertices[0] = &simplex->Vertex0;
        vertices[1] = &simplex->Vertex1;
        vertices[2] = &simplex->Vertex2;
        vertices[3] = &simplex->Vertex3;
        pointers->Lambdas = &simplex->Lambda0;
      }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct SimplexData3D {
      /// <summary>
      /// 72 * 4 + 32 = 320 bytes: four vertices followed by four 8-byte weights.
      /// </summary>
      public const int SIZE = SimplexVertex3D.SIZE * 4 + 8 * 4;

      [FieldOffset(0)]
      public SimplexVertex3D Vertex0;
      [FieldOffset(SimplexVertex3D.SIZE * 1)]
      public SimplexVertex3D Vertex1;
      [FieldOffset(SimplexVertex3D.SIZE * 2)]
      public SimplexVertex3D Vertex2;
      [FieldOffset(SimplexVertex3D.SIZE * 3)]
      public SimplexVertex3D Vertex3;
      /// <summary>
      /// The weights start right after Vertex3 at byte 288 and are contiguous so that one FP
      /// pointer can index them.
      /// </summary>
      [FieldOffset(SimplexVertex3D.SIZE * 4 + 8 * 0)]
      public FP Lambda0;
      [FieldOffset(SimplexVertex3D.SIZE * 4 + 8 * 1)]
      public FP Lambda1;
      [FieldOffset(SimplexVertex3D.SIZE * 4 + 8 * 2)]
      public FP Lambda2;
      [FieldOffset(SimplexVertex3D.SIZE * 4 + 8 * 3)]
      public FP Lambda3;

    }

    [StructLayout(LayoutKind.Explicit)]
    public struct SimplexVertex3D {
      /// <summary>
      /// Nine 8-byte FP values: Point, SupportA and SupportB take 24 bytes each.
      /// </summary>
      public const int SIZE = 8 * 9;
      [FieldOffset(0)]
      public FPVector3 Point;
      [FieldOffset(8 * 3)]
      public FPVector3 SupportA;
      [FieldOffset(8 * 6)]
      public FPVector3 SupportB;
    }

    /// <summary>
    /// Keeps a separating axis and a contact point on each entry, stored as a base point plus an
    /// offset in the unmoved pose. GetMinimumSeparation refreshes the point-side offset (and, for
    /// PointPoint, the face-side offset) from new support queries. GetSeparation then measures the
    /// gap along the axis with those offsets carried forward by velocity and rotation.
    /// </summary>
    private struct SeparationFunction3D {
      /// <summary>
      /// PointPoint measures along a fixed world axis, while PointEdge and PointFace turn the axis
      /// with _faceEntry.
      /// </summary>
      enum ClosestFeatures {
        PointPoint,
        PointEdge,
        PointFace
      }

      /// <summary>
      /// Each set bit applies one motion. A clear bit leaves that entry's position or orientation
      /// as stored.
      /// </summary>
      [Flags]
      enum EntriesDynamicState : byte {
        PointEntryHasLinearMotion = 1 << 0,
        PointEntryHasAngularMotion = 1 << 1,
        FaceEntryHasLinearMotion = 1 << 2,
        FaceEntryHasAngularMotion = 1 << 3,
      }

      ClosestFeatures _closestFeatures;
      EntriesDynamicState _dynamicState;
      /// <summary>
      /// Separation is the dot of (point side minus face side) with this axis, so positive means
      /// the point side lies ahead along it.
      /// </summary>
      FPVector3 _separationAxis;
      CollisionManifoldInfo3D _mInfo;
      unsafe Entry3D* _entry;
      unsafe Entry3D* _faceEntry;
      /// <summary>
      /// Base points of _entry and _faceEntry. The offset fields hold the contact points relative
      /// to these bases with each entry's step motion removed.
      /// </summary>
      FPVector3 _comPoint;
      FPVector3 _comOffsetPoint;
      FPVector3 _faceComPoint;
      FPVector3 _faceComOffsetPoint;

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe FP GetMinimumSeparation(FP deltaTime, int dtBitshift) {
        FPVector3 w, d;
        int shift = 16 + dtBitshift;
        FP separation;
        switch (_closestFeatures) {
          case ClosestFeatures.PointPoint:
            // GetSimplexVertex takes the mesh triangle from _mInfo for either side, so the
            // manifold must hold these same two entries in this order.
            Assert.Check(_mInfo.EntryA->Index == _entry->Index && _mInfo.EntryB->Index == _faceEntry->Index);

            // Querying along the negated axis yields the point of _entry furthest against the axis
            // and the point of _faceEntry furthest along it.
            w.X.RawValue                = -_separationAxis.X.RawValue;
            w.Y.RawValue                = -_separationAxis.Y.RawValue;
            w.Z.RawValue                = -_separationAxis.Z.RawValue;
            SimplexVertex3D vertex;
            GetSimplexVertex(_entry, _faceEntry, _mInfo.Tri, w, &vertex, deltaTime: deltaTime, dtShift: dtBitshift);
            // The supports become offsets from the base points, then each entry's linear and
            // angular step motion is undone, giving the unmoved offsets that GetSeparation moves
            // forward again.
            _comOffsetPoint.X.RawValue      = vertex.SupportA.X.RawValue - _comPoint.X.RawValue;
            _comOffsetPoint.Y.RawValue      = vertex.SupportA.Y.RawValue - _comPoint.Y.RawValue;
            _comOffsetPoint.Z.RawValue      = vertex.SupportA.Z.RawValue - _comPoint.Z.RawValue;
            _faceComOffsetPoint.X.RawValue  = vertex.SupportB.X.RawValue - _faceComPoint.X.RawValue;
            _faceComOffsetPoint.Y.RawValue  = vertex.SupportB.Y.RawValue - _faceComPoint.Y.RawValue;
            _faceComOffsetPoint.Z.RawValue  = vertex.SupportB.Z.RawValue - _faceComPoint.Z.RawValue;

            if ((_dynamicState & EntriesDynamicState.PointEntryHasLinearMotion) ==
                EntriesDynamicState.PointEntryHasLinearMotion) {
              _comOffsetPoint.X.RawValue -= (_entry->Body3D->Velocity.X.RawValue * deltaTime.RawValue) >> shift;
              _comOffsetPoint.Y.RawValue -= (_entry->Body3D->Velocity.Y.RawValue * deltaTime.RawValue) >> shift;
              _comOffsetPoint.Z.RawValue -= (_entry->Body3D->Velocity.Z.RawValue * deltaTime.RawValue) >> shift;
            }

            if ((_dynamicState & EntriesDynamicState.PointEntryHasAngularMotion) ==
                EntriesDynamicState.PointEntryHasAngularMotion) {
              var angularVelocity = _entry->Body3D->AngularVelocity;
              angularVelocity.X.RawValue = (angularVelocity.X.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Y.RawValue = (angularVelocity.Y.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Z.RawValue = (angularVelocity.Z.RawValue * deltaTime.RawValue) >> shift;

              // The step's angle vector is read as yaw Y, pitch X and roll Z. It is inverted here
              // to turn the offset back, whereas GetSeparation applies it uninverted.
              var rotation = FPQuaternion.CreateFromYawPitchRoll(angularVelocity.Y, angularVelocity.X, angularVelocity.Z).Inverted;
              _comOffsetPoint             = rotation * _comOffsetPoint;
            }

            if ((_dynamicState & EntriesDynamicState.FaceEntryHasLinearMotion) ==
                EntriesDynamicState.FaceEntryHasLinearMotion) {
              _faceComOffsetPoint.X.RawValue -= (_faceEntry->Body3D->Velocity.X.RawValue * deltaTime.RawValue) >> shift;
              _faceComOffsetPoint.Y.RawValue -= (_faceEntry->Body3D->Velocity.Y.RawValue * deltaTime.RawValue) >> shift;
              _faceComOffsetPoint.Z.RawValue -= (_faceEntry->Body3D->Velocity.Z.RawValue * deltaTime.RawValue) >> shift;
            }

            if ((_dynamicState & EntriesDynamicState.FaceEntryHasAngularMotion) ==
                EntriesDynamicState.FaceEntryHasAngularMotion) {
              var angularVelocity = _faceEntry->Body3D->AngularVelocity;
              angularVelocity.X.RawValue = (angularVelocity.X.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Y.RawValue = (angularVelocity.Y.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Z.RawValue = (angularVelocity.Z.RawValue * deltaTime.RawValue) >> shift;

              var rotation = FPQuaternion.CreateFromYawPitchRoll(angularVelocity.Y, angularVelocity.X, angularVelocity.Z).Inverted;
              _faceComOffsetPoint         = rotation * _faceComOffsetPoint;
            }

            // Point carries no bitShift scaling, so its dot with the axis is the signed gap.
            separation.RawValue = (vertex.Point.X.RawValue * _separationAxis.X.RawValue >> 16) +
                                  (vertex.Point.Y.RawValue * _separationAxis.Y.RawValue >> 16) +
                                  (vertex.Point.Z.RawValue * _separationAxis.Z.RawValue >> 16);
            break;
          case ClosestFeatures.PointEdge:
          // The axis and the face offset are turned by _faceEntry's rotation and the offset is
          // shifted by its displacement, giving the face point d at the step end.
          // _faceComOffsetPoint itself is left unchanged.
          case ClosestFeatures.PointFace: {
            var axis = _separationAxis;
            var offset = _faceComOffsetPoint;
            if ((_dynamicState & EntriesDynamicState.FaceEntryHasAngularMotion) ==
                EntriesDynamicState.FaceEntryHasAngularMotion) {
              var angularVelocity = _faceEntry->Body3D->AngularVelocity;
              angularVelocity.X.RawValue = (angularVelocity.X.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Y.RawValue = (angularVelocity.Y.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Z.RawValue = (angularVelocity.Z.RawValue * deltaTime.RawValue) >> shift;

              var rotation = FPQuaternion.CreateFromYawPitchRoll(angularVelocity.Y, angularVelocity.X,
                angularVelocity.Z);
              axis   = rotation * axis;
              offset = rotation * _faceComOffsetPoint;
            }
            if ((_dynamicState & EntriesDynamicState.FaceEntryHasLinearMotion) ==
                EntriesDynamicState.FaceEntryHasLinearMotion) {
              offset.X.RawValue += (_faceEntry->Body3D->Velocity.X.RawValue * deltaTime.RawValue) >> shift;
              offset.Y.RawValue += (_faceEntry->Body3D->Velocity.Y.RawValue * deltaTime.RawValue) >> shift;
              offset.Z.RawValue += (_faceEntry->Body3D->Velocity.Z.RawValue * deltaTime.RawValue) >> shift;
            }
            // A negated axis makes the support query return the point of _entry deepest against
            // the face.
            axis.X.RawValue = -axis.X.RawValue;
            axis.Y.RawValue = -axis.Y.RawValue;
            axis.Z.RawValue = -axis.Z.RawValue;
            
            d = _faceComPoint;
            d.X.RawValue += offset.X.RawValue;
            d.Y.RawValue += offset.Y.RawValue;
            d.Z.RawValue += offset.Z.RawValue;

            if (_entry->Shape->_type == Shape3DType.Mesh) {
              w = _mInfo.Tri->Center;
              FPVector3 localOff;
              _mInfo.Tri->GetSupportOffset(axis, out localOff);
              w.X.RawValue += localOff.X.RawValue;
              w.Y.RawValue += localOff.Y.RawValue;
              w.Z.RawValue += localOff.Z.RawValue;
            }
            else {
              w = _entry->Narrow.Position;
              FPVector3 localOff;
              Entry3D.GetSupportOffset(_entry, axis, out localOff, deltaTime, dtBitshift);
              w.X.RawValue += localOff.X.RawValue;
              w.Y.RawValue += localOff.Y.RawValue;
              w.Z.RawValue += localOff.Z.RawValue;
            }

            // The stored point-side offset has this entry's motion undone as in PointPoint, while
            // w stays at the step-end position for the gap below.
            _comOffsetPoint.X.RawValue = w.X.RawValue - _comPoint.X.RawValue;
            _comOffsetPoint.Y.RawValue = w.Y.RawValue - _comPoint.Y.RawValue;
            _comOffsetPoint.Z.RawValue = w.Z.RawValue - _comPoint.Z.RawValue;

            if ((_dynamicState & EntriesDynamicState.PointEntryHasLinearMotion) ==
                EntriesDynamicState.PointEntryHasLinearMotion) {
              _comOffsetPoint.X.RawValue -= (_entry->Body3D->Velocity.X.RawValue * deltaTime.RawValue) >> shift;
              _comOffsetPoint.Y.RawValue -= (_entry->Body3D->Velocity.Y.RawValue * deltaTime.RawValue) >> shift;
              _comOffsetPoint.Z.RawValue -= (_entry->Body3D->Velocity.Z.RawValue * deltaTime.RawValue) >> shift;
            }

            if ((_dynamicState & EntriesDynamicState.PointEntryHasAngularMotion) ==
                EntriesDynamicState.PointEntryHasAngularMotion) {
              var angularVelocity = _entry->Body3D->AngularVelocity;
              angularVelocity.X.RawValue = (angularVelocity.X.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Y.RawValue = (angularVelocity.Y.RawValue * deltaTime.RawValue) >> shift;
              angularVelocity.Z.RawValue = (angularVelocity.Z.RawValue * deltaTime.RawValue) >> shift;

              var rotation = FPQuaternion.CreateFromYawPitchRoll(angularVelocity.Y, angularVelocity.X, angularVelocity.Z).Inverted;
              _comOffsetPoint             = rotation * _comOffsetPoint;
            }

            // (d minus w) dotted with the negated axis equals (w minus d) dotted with the axis,
            // matching the sign used by GetSeparation.
            d.X.RawValue -= w.X.RawValue;
            d.Y.RawValue -= w.Y.RawValue;
            d.Z.RawValue -= w.Z.RawValue;
            separation.RawValue = (d.X.RawValue * axis.X.RawValue >> 16) +
                                  (d.Y.RawValue * axis.Y.RawValue >> 16) +
                                  (d.Z.RawValue * axis.Z.RawValue >> 16);
            break;
          }
          default:
            throw new ArgumentOutOfRangeException();
        }
        return separation;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe FP GetSeparation(FP deltaTime, int dtBitshift) {
        var shift = 16 + dtBitshift;
        var axis = _separationAxis;
        var point = _comPoint;
        var offsetPoint = _comOffsetPoint;
        if ((_dynamicState & EntriesDynamicState.PointEntryHasLinearMotion) ==
            EntriesDynamicState.PointEntryHasLinearMotion) {
          point.X.RawValue += (_entry->Body3D->Velocity.X.RawValue * deltaTime.RawValue) >> shift;
          point.Y.RawValue += (_entry->Body3D->Velocity.Y.RawValue * deltaTime.RawValue) >> shift;
          point.Z.RawValue += (_entry->Body3D->Velocity.Z.RawValue * deltaTime.RawValue) >> shift;
        }

        if ((_dynamicState & EntriesDynamicState.PointEntryHasAngularMotion) ==
            EntriesDynamicState.PointEntryHasAngularMotion) {
          var angularVelocity = _entry->Body3D->AngularVelocity;
          angularVelocity.X.RawValue = (angularVelocity.X.RawValue * deltaTime.RawValue) >> shift;
          angularVelocity.Y.RawValue = (angularVelocity.Y.RawValue * deltaTime.RawValue) >> shift;
          angularVelocity.Z.RawValue = (angularVelocity.Z.RawValue * deltaTime.RawValue) >> shift;

          var rotation = FPQuaternion.CreateFromYawPitchRoll(angularVelocity.Y, angularVelocity.X, angularVelocity.Z);
          offsetPoint = rotation * _comOffsetPoint;
        }
        var ptsWi = point;
        ptsWi.X.RawValue += offsetPoint.X.RawValue;
        ptsWi.Y.RawValue += offsetPoint.Y.RawValue;
        ptsWi.Z.RawValue += offsetPoint.Z.RawValue;
        var pointB = _faceComPoint;
        var offsetB = _faceComOffsetPoint;
        if ((_dynamicState & EntriesDynamicState.FaceEntryHasLinearMotion) ==
            EntriesDynamicState.FaceEntryHasLinearMotion) {
          pointB.X.RawValue += (_faceEntry->Body3D->Velocity.X.RawValue * deltaTime.RawValue) >> shift;
          pointB.Y.RawValue += (_faceEntry->Body3D->Velocity.Y.RawValue * deltaTime.RawValue) >> shift;
          pointB.Z.RawValue += (_faceEntry->Body3D->Velocity.Z.RawValue * deltaTime.RawValue) >> shift;
        }

        if ((_dynamicState & EntriesDynamicState.FaceEntryHasAngularMotion) ==
            EntriesDynamicState.FaceEntryHasAngularMotion) {
          var angularVelocity = _faceEntry->Body3D->AngularVelocity;
          angularVelocity.X.RawValue = (angularVelocity.X.RawValue * deltaTime.RawValue) >> shift;
          angularVelocity.Y.RawValue = (angularVelocity.Y.RawValue * deltaTime.RawValue) >> shift;
          angularVelocity.Z.RawValue = (angularVelocity.Z.RawValue * deltaTime.RawValue) >> shift;

          var rotation = FPQuaternion.CreateFromYawPitchRoll(angularVelocity.Y, angularVelocity.X, angularVelocity.Z);
          offsetB = rotation * _faceComOffsetPoint;
          // For PointPoint the axis stays fixed in world space; for the other features it turns
          // with _faceEntry.
          if (_closestFeatures != ClosestFeatures.PointPoint) {
            axis = rotation * _separationAxis;
          }
        }
        var ptsWf = pointB;
        ptsWf.X.RawValue += offsetB.X.RawValue;
        ptsWf.Y.RawValue += offsetB.Y.RawValue;
        ptsWf.Z.RawValue += offsetB.Z.RawValue;
        var pointWDiff = new FPVector3();
        pointWDiff.X.RawValue = ptsWi.X.RawValue - ptsWf.X.RawValue;
        pointWDiff.Y.RawValue = ptsWi.Y.RawValue - ptsWf.Y.RawValue;
        pointWDiff.Z.RawValue = ptsWi.Z.RawValue - ptsWf.Z.RawValue;
        var separation = new FP();
        separation.RawValue = (pointWDiff.X.RawValue * axis.X.RawValue >> 16) +
                              (pointWDiff.Y.RawValue * axis.Y.RawValue >> 16) +
                              (pointWDiff.Z.RawValue * axis.Z.RawValue >> 16);
        return separation;
      }
    }
    
    /// <summary>
    /// Dot the origin with triangle plane face normal.
    /// If the norm of lamdba is the negative of one of edge by edge cross product, meaning it must be (0, 0, 0) and the simplex is degenerate.
    /// Note: this assumes the line segment AB or triangle ABC doesn't contain the origin. Otherwise this is still possible even the simplex is not degenerate.
    /// </summary>
    private static bool IsOriginOutsidePlane(ref FPVector3 vA, ref FPVector3 vB, ref FPVector3 vC, ref FPVector3 oppositeV,
      ref bool isDegenerate, out FP oppositeBarycentricCoord) {
      // The normal nABC is (B - A) cross (C - A). It is left unnormalised, and its scale cancels
      // in the weight computed at the end.
      FPVector3 tA = new FPVector3();
      tA.X.RawValue = vC.X.RawValue - vA.X.RawValue;
      tA.Y.RawValue = vC.Y.RawValue - vA.Y.RawValue;
      tA.Z.RawValue = vC.Z.RawValue - vA.Z.RawValue;    // use to e32 | e12
      FPVector3 tB = new FPVector3();
      tB.X.RawValue = vB.X.RawValue - vA.X.RawValue;
      tB.Y.RawValue = vB.Y.RawValue - vA.Y.RawValue;
      tB.Z.RawValue = vB.Z.RawValue - vA.Z.RawValue;    // use to e12 x e32
      FPVector3 nABC = new FPVector3();
      nABC.X.RawValue = (tB.Y.RawValue * tA.Z.RawValue >> 16) - (tB.Z.RawValue * tA.Y.RawValue >> 16);
      nABC.Y.RawValue = (tB.Z.RawValue * tA.X.RawValue >> 16) - (tB.X.RawValue * tA.Z.RawValue >> 16);
      nABC.Z.RawValue = (tB.X.RawValue * tA.Y.RawValue >> 16) - (tB.Y.RawValue * tA.X.RawValue >> 16);  // store as is COA = e12 x e32 | e12 | e32
      tB.X.RawValue = oppositeV.X.RawValue - vA.X.RawValue;
      tB.Y.RawValue = oppositeV.Y.RawValue - vA.Y.RawValue;
      tB.Z.RawValue = oppositeV.Z.RawValue - vA.Z.RawValue;    // reuse to COB = E
      tA.X.RawValue = (tB.X.RawValue * nABC.X.RawValue >> 16) + (tB.Y.RawValue * nABC.Y.RawValue >> 16) + (tB.Z.RawValue * nABC.Z.RawValue >> 16);    // reuse to d
      // A zero dot means the opposite vertex lies in the face plane or the normal is zero, so the
      // four points span no volume. isDegenerate is set only here and is never cleared.
      if (tA.X.RawValue == 0) {
        oppositeBarycentricCoord = default(FP);
        isDegenerate = true;
        return false;
      }
      tA.Y.RawValue = (vA.X.RawValue * nABC.X.RawValue >> 16) + (vA.Y.RawValue * nABC.Y.RawValue >> 16) + (vA.Z.RawValue * nABC.Z.RawValue >> 16);  // reuse to -origin(vA)*t = -od
      // The origin's side has the sign of -dot(A, n) and the opposite vertex's side the sign of d,
      // so a positive product puts them on different sides. For A=(0,0,1), B=(1,0,1), C=(0,1,1)
      // and n=(0,0,1), an opposite vertex (0,0,3) gives d=2 and dot(A,n)=1, so the method returns
      // true. A product that shifts down to zero counts as not positive.
      if (tA.X.RawValue * tA.Y.RawValue >> 16 > 0) {
        // Same sign -od and d
        oppositeBarycentricCoord = default(FP);
        return true;
      }
      // The weight is dot(O - A, n) / dot(D - A, n), with the shift done before the division. With
      // the same face and D=(0,0,-1), d=-2 and the weight is (65536 << 16) / 131072 = 32768, which
      // is 0.5, since the origin lies halfway from the plane to D.
      oppositeBarycentricCoord.RawValue = (tA.Y.RawValue << 16) / -tA.X.RawValue;
      return false;
    }
  }

}
