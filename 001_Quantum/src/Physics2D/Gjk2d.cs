/*
 * Fixed-point pieces of a 2D GJK distance and time-of-impact query between two collider entries.
 * GetSimplexVertex builds one vertex of the A-minus-B difference from support points taken in
 * opposite directions. SimplexData2D stores three such vertices with their lambdas at fixed byte
 * offsets. ComputeTimeOfImpactDetailedInfo turns a finished query into a contact on a
 * CollisionManifold2D. SeparationFunction2D measures the gap along a stored axis at a time step:
 * GetMinimumSeparation chooses points and saves their offsets, and GetSeparation replays whatever
 * offsets the last GetMinimumSeparation call stored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum.Physics2D {
  internal static unsafe partial class Gjk2D {

    /// <summary>
    /// SupportA is A's narrow-phase position plus its support offset along worldDir, SupportB is
    /// B's along the negated direction, and Point is their difference. worldDir is a by-value copy,
    /// so negating it does not reach the caller. deltaTime and dtShift are only passed through to
    /// Entry2D.GetSupportOffset.
    /// </summary>
    public static void GetSimplexVertex(Entry2D* entryA, Entry2D* entryB, FPVector2 worldDir, SimplexVertex2D* vertex, int bitShift = 0, FP? deltaTime = null, int dtShift = 0) {
      vertex->SupportA = entryA->Narrow.Position;
      vertex->SupportB = entryB->Narrow.Position;

      FPVector2 offA, offB;
      Entry2D.GetSupportOffset(entryA, worldDir, out offA, deltaTime, dtShift);
      // changing direction -> invert long !
      worldDir.X.RawValue = -worldDir.X.RawValue;
      worldDir.Y.RawValue = -worldDir.Y.RawValue;
      Entry2D.GetSupportOffset(entryB, worldDir, out offB, deltaTime, dtShift);

      vertex->SupportA.X += offA.X;
      vertex->SupportA.Y += offA.Y;
      vertex->SupportB.X += offB.X;
      vertex->SupportB.Y += offB.Y;
      // shift after subtracting to preserve precision for the subtraction result
      vertex->Point.X.RawValue = (vertex->SupportA.X.RawValue - vertex->SupportB.X.RawValue) << bitShift;
      vertex->Point.Y.RawValue = (vertex->SupportA.Y.RawValue - vertex->SupportB.Y.RawValue) << bitShift;
    }



    /// <summary>
    /// Adds one contact at B's witness point and always returns Collision. When m has no normal
    /// yet, it is set to B's velocity minus A's, counting only dynamic bodies, then normalized. For
    /// a static A and B moving at (0,-2) that gives (0,-1) before the flip below.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static TimeOfImpactResult ComputeTimeOfImpactDetailedInfo(SimplexDataPointers2D* ptrs, CollisionManifold2D* m, Entry2D* entryA, Entry2D* entryB, FP distance) {
      FPVector2 r2;
      GetWitnessPointB(ptrs, out r2);


      // one moving body required for this to work  
      if (m->Normal.X.RawValue == 0 && m->Normal.Y.RawValue == 0) {
        if (entryB->HasDynamicBody) {
          m->Normal = entryB->Body->Velocity;
        }
        if (entryA->HasDynamicBody) {
          m->Normal.X.RawValue -= entryA->Body->Velocity.X.RawValue;
          m->Normal.Y.RawValue -= entryA->Body->Velocity.Y.RawValue;
        }
        m->Normal = FPVector2.Normalize(m->Normal);
      }

      // A circle's witness point is moved by its radius along the still-unflipped normal: normal
      // (1,0) and radius 0.5 give 65536 * 32768 >> 16 = 32768, a step of 0.5.
      if (entryB->Shape->_type == Shape2DType.Circle) {
        FP rB = entryB->Shape->Circle.Radius;
        r2.X.RawValue += (m->Normal.X.RawValue * rB.RawValue) >> 16;
        r2.Y.RawValue += (m->Normal.Y.RawValue * rB.RawValue) >> 16;
      }

      CollisionManifold2D.AddContactPoint(m, ref r2);

      // flip due to input swap for using the clipping functions
      m->Normal.X.RawValue = -m->Normal.X.RawValue;
      m->Normal.Y.RawValue = -m->Normal.Y.RawValue;

      // Penetration changes only for a negative distance: raw -6554 (about -0.1) becomes about
      // 0.1; otherwise the previous value stays.
      if (distance.RawValue < 0) {
        m->Penetration.RawValue = -distance.RawValue;
      }

      return TimeOfImpactResult.Collision;
    }
    #region Subtypes

    public partial struct SimplexDataPointers2D {
      public int UsedCount;
      public unsafe SimplexData2D* Data;
      /// <summary>
      /// 24 bytes, room for three 64-bit pointers, one per vertex slot of SimplexData2D.
      /// </summary>
      public fixed byte VertexPointers[24];
      public unsafe FP* Lambdas;

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      unsafe public SimplexDataPointers2D(SimplexData2D* simplex) {
        // A struct constructor sees this only as a reference, so it is pinned to give
        // ResetPointers a stable pointer to this instance during the call.
        fixed (SimplexDataPointers2D* ptr = &this) {
          ResetPointers(ptr, simplex);
        }
      }
    }

    /// <summary>
    /// Signed gap between two entries along _separationAxis at a time step. In PointPoint mode the
    /// axis stays fixed in the world. In PointEdge mode the axis and edge point belong to
    /// _edgeEntry and turn with its angular velocity.
    /// </summary>
    struct SeparationFunction2D {
      private enum ClosestFeatures {
        PointPoint,
        PointEdge
      }
      ClosestFeatures _closestFeatures;
      FPVector2 _separationAxis;

      unsafe Entry2D* _entry;
      unsafe Entry2D* _edgeEntry;
      FPVector2 _comPoint;
      /// <summary>
      /// Saved by GetMinimumSeparation in rewound form. GetSeparation at the same deltaTime rotates
      /// them forward and adds the linear step, which lands back on the chosen points.
      /// </summary>
      FPVector2 _comOffsetPoint;
      FPVector2 _edgeComPoint;
      FPVector2 _edgeComOffsetPoint;


      /// <summary>
      /// Takes fresh support points at deltaTime, saves them as offsets for GetSeparation, and
      /// returns their gap along the axis. The gap is positive when A's point lies further along
      /// the axis than B's in PointPoint mode, or on the side the edge normal faces in PointEdge
      /// mode.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public FP GetMinimumSeparation(FP deltaTime, int dtBitshift) {
        FP separation;
        // deltaTime carries 16 + dtBitshift fractional bits: velocity 2.0 (raw 131072) times raw
        // dt 32768 with dtBitshift 0, shifted by 16, is 65536, a step of 1.0.
        int dtFixed = 16 + dtBitshift;

        if (_closestFeatures == ClosestFeatures.PointPoint) {
          FPVector2 posA = _entry->Narrow.Position;
          FPVector2 posB = _edgeEntry->Narrow.Position;

          FPVector2 axisNegated;
          FPVector2 axis;

          axisNegated.X.RawValue = -_separationAxis.X.RawValue;
          axisNegated.Y.RawValue = -_separationAxis.Y.RawValue;

          axis = _separationAxis;

          FPVector2 offsetA;
          FPVector2 offsetB;
          Entry2D.GetSupportOffset(_entry, axisNegated, out offsetA, deltaTime, dtBitshift);
          Entry2D.GetSupportOffset(_edgeEntry, axis, out offsetB, deltaTime, dtBitshift);

          posA.X.RawValue += offsetA.X.RawValue;
          posA.Y.RawValue += offsetA.Y.RawValue;
          posB.X.RawValue += offsetB.X.RawValue;
          posB.Y.RawValue += offsetB.Y.RawValue;

          // Rewinding example without rotation: posA (3,0), _comPoint (0,0) and step (1,0) store
          // offset (2,0). GetSeparation then rebuilds (0,0) + (1,0) + (2,0) = (3,0).
          _comOffsetPoint = posA;
          _comOffsetPoint.X.RawValue -= _comPoint.X.RawValue;
          _comOffsetPoint.Y.RawValue -= _comPoint.Y.RawValue;
          _edgeComOffsetPoint = posB;
          _edgeComOffsetPoint.X.RawValue -= _edgeComPoint.X.RawValue;
          _edgeComOffsetPoint.Y.RawValue -= _edgeComPoint.Y.RawValue;

          if (_entry->HasDynamicBody) {
            _comOffsetPoint.X.RawValue -= (_entry->Body->Velocity.X.RawValue * deltaTime.RawValue) >> dtFixed;
            _comOffsetPoint.Y.RawValue -= (_entry->Body->Velocity.Y.RawValue * deltaTime.RawValue) >> dtFixed;
            if (_entry->Body->AngularVelocity.RawValue != 0) {
              // use the negated step angle to do this in the opposite direction
              FP angle;
              angle.RawValue = (_entry->Body->AngularVelocity.RawValue * -deltaTime.RawValue) >> dtFixed;
              long sin, cos;
              FPMath.SinCosRaw(angle, out sin, out cos);

              FPVector2 p = _comOffsetPoint;
              _comOffsetPoint.X.RawValue = (p.X.RawValue * cos >> 16) - (p.Y.RawValue * sin >> 16);
              _comOffsetPoint.Y.RawValue = (p.X.RawValue * sin >> 16) + (p.Y.RawValue * cos >> 16);
            }
          }

          if (_edgeEntry->HasDynamicBody) {
            _edgeComOffsetPoint.X.RawValue -= (_edgeEntry->Body->Velocity.X.RawValue * deltaTime.RawValue) >> dtFixed;
            _edgeComOffsetPoint.Y.RawValue -= (_edgeEntry->Body->Velocity.Y.RawValue * deltaTime.RawValue) >> dtFixed;
            if (_edgeEntry->Body->AngularVelocity.RawValue != 0) {
              FP angle;
              angle.RawValue = (_edgeEntry->Body->AngularVelocity.RawValue * -deltaTime.RawValue) >> dtFixed;
              long sin, cos;
              FPMath.SinCosRaw(angle, out sin, out cos);

              FPVector2 p = _edgeComOffsetPoint;
              _edgeComOffsetPoint.X.RawValue = (p.X.RawValue * cos >> 16) - (p.Y.RawValue * sin >> 16);
              _edgeComOffsetPoint.Y.RawValue = (p.X.RawValue * sin >> 16) + (p.Y.RawValue * cos >> 16);
            }
          }


          FPVector2 d;
          d.X.RawValue = posA.X.RawValue - posB.X.RawValue;
          d.Y.RawValue = posA.Y.RawValue - posB.Y.RawValue;
          // posA (3,0), posB (1,0) and axis (1,0) give separation 2.
          separation.RawValue = (d.X.RawValue * _separationAxis.X.RawValue >> 16) + (d.Y.RawValue * _separationAxis.Y.RawValue >> 16);
        } else {
          Assert.Check(_closestFeatures == ClosestFeatures.PointEdge);
          FPVector2 axis;
          FPVector2 localComPoint;
          FPVector2 localPoint;

          axis.X.RawValue = -_separationAxis.X.RawValue;
          axis.Y.RawValue = -_separationAxis.Y.RawValue;

          // The edge point and normal are carried to deltaTime: rotated by the edge body's forward
          // angle, then the point is shifted by its linear step. A non-dynamic edge entry keeps
          // them as stored.
          localComPoint = _edgeComOffsetPoint;
          if (_edgeEntry->HasDynamicBody) {
            if (_edgeEntry->Body->AngularVelocity.RawValue != 0) {
              FP rot;
              rot.RawValue = (_edgeEntry->Body->AngularVelocity.RawValue * deltaTime.RawValue) >> dtFixed;
              long sin, cos;
              FPMath.SinCosRaw(rot, out sin, out cos);

              axis.X.RawValue = (-_separationAxis.X.RawValue * cos >> 16) - (-_separationAxis.Y.RawValue * sin >> 16);
              axis.Y.RawValue = (-_separationAxis.X.RawValue * sin >> 16) + (-_separationAxis.Y.RawValue * cos >> 16);
              localComPoint.X.RawValue = (_edgeComOffsetPoint.X.RawValue * cos >> 16) - (_edgeComOffsetPoint.Y.RawValue * sin >> 16);
              localComPoint.Y.RawValue = (_edgeComOffsetPoint.X.RawValue * sin >> 16) + (_edgeComOffsetPoint.Y.RawValue * cos >> 16);
            }

            localComPoint.X.RawValue += (_edgeEntry->Body->Velocity.X.RawValue * deltaTime.RawValue) >> dtFixed;
            localComPoint.Y.RawValue += (_edgeEntry->Body->Velocity.Y.RawValue * deltaTime.RawValue) >> dtFixed;
          }

          localPoint = _edgeComPoint;
          localPoint.X.RawValue += localComPoint.X.RawValue;
          localPoint.Y.RawValue += localComPoint.Y.RawValue;

          FPVector2 posA = _entry->Narrow.Position;
          FPVector2 offsetA;
          // A's point is its furthest in the direction opposite the edge normal.
          Entry2D.GetSupportOffset(_entry, axis, out offsetA, deltaTime, dtBitshift);
          posA.X.RawValue += offsetA.X.RawValue;
          posA.Y.RawValue += offsetA.Y.RawValue;

          // Only A's offset is rewritten here; the edge offsets stay as stored.
          _comOffsetPoint = posA;
          _comOffsetPoint.X.RawValue -= _comPoint.X.RawValue;
          _comOffsetPoint.Y.RawValue -= _comPoint.Y.RawValue;
          if (_entry->HasDynamicBody) {
            _comOffsetPoint.X.RawValue -= (_entry->Body->Velocity.X.RawValue * deltaTime.RawValue) >> dtFixed;
            _comOffsetPoint.Y.RawValue -= (_entry->Body->Velocity.Y.RawValue * deltaTime.RawValue) >> dtFixed;
            if (_entry->Body->AngularVelocity.RawValue != 0) {
              FP angle;
              angle.RawValue = (_entry->Body->AngularVelocity.RawValue * -deltaTime.RawValue) >> dtFixed;
              long sin, cos;
              FPMath.SinCosRaw(angle, out sin, out cos);

              FPVector2 p = _comOffsetPoint;
              _comOffsetPoint.X.RawValue = (p.X.RawValue * cos >> 16) - (p.Y.RawValue * sin >> 16);
              _comOffsetPoint.Y.RawValue = (p.X.RawValue * sin >> 16) + (p.Y.RawValue * cos >> 16);
            }
          }

          FPVector2 d;
          d.X.RawValue = localPoint.X.RawValue - posA.X.RawValue;
          d.Y.RawValue = localPoint.Y.RawValue - posA.Y.RawValue;
          // (localPoint - posA) dotted with the negated normal equals (posA - localPoint) dotted
          // with the normal.
          separation.RawValue = (d.X.RawValue * axis.X.RawValue >> 16) + (d.Y.RawValue * axis.Y.RawValue >> 16);
        }
        return separation;
      }

      /// <summary>
      /// Replays the saved points without new support queries. Each side is its center plus offset,
      /// rotated and shifted forward when the entry is dynamic, and pA - pB is projected on the
      /// axis. It writes no fields, so it can be evaluated at many deltaTime values after one
      /// GetMinimumSeparation call.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public FP GetSeparation(FP deltaTime, int dtBitshift) {
        int dtFixed = 16 + dtBitshift;
        FPVector2 axis = _separationAxis;
        FPVector2 cA = _comPoint;
        FPVector2 offsetA = _comOffsetPoint;

        if (_entry->HasDynamicBody) {
          if (_entry->Body->AngularVelocity.RawValue != 0) {
            // calculate rotated offset point
            // advance b by sweep delta timespan
            FP angle;
            angle.RawValue = (_entry->Body->AngularVelocity.RawValue * deltaTime.RawValue) >> dtFixed;
            long sin, cos;
            FPMath.SinCosRaw(angle, out sin, out cos);

            // advance local point offset based on rotational velocity
            offsetA.X.RawValue = (_comOffsetPoint.X.RawValue * cos >> 16) - (_comOffsetPoint.Y.RawValue * sin >> 16);
            offsetA.Y.RawValue = (_comOffsetPoint.X.RawValue * sin >> 16) + (_comOffsetPoint.Y.RawValue * cos >> 16);
          }

          // advance body based on linear velocity
          cA.X.RawValue += (_entry->Body->Velocity.X.RawValue * deltaTime.RawValue) >> dtFixed;
          cA.Y.RawValue += (_entry->Body->Velocity.Y.RawValue * deltaTime.RawValue) >> dtFixed;
        }

        FPVector2 pA = cA;
        pA.X.RawValue += offsetA.X.RawValue;
        pA.Y.RawValue += offsetA.Y.RawValue;

        FPVector2 cB = _edgeComPoint;
        FPVector2 offsetB = _edgeComOffsetPoint;
        if (_edgeEntry->HasDynamicBody) {
          if (_edgeEntry->Body->AngularVelocity.RawValue != 0) {
            FP angle;
            angle.RawValue = (_edgeEntry->Body->AngularVelocity.RawValue * deltaTime.RawValue) >> dtFixed;
            long sin, cos;
            FPMath.SinCosRaw(angle, out sin, out cos);

            // advance local point offset based on rotational velocity
            offsetB.X.RawValue = (_edgeComOffsetPoint.X.RawValue * cos >> 16) - (_edgeComOffsetPoint.Y.RawValue * sin >> 16);
            offsetB.Y.RawValue = (_edgeComOffsetPoint.X.RawValue * sin >> 16) + (_edgeComOffsetPoint.Y.RawValue * cos >> 16);

            // Only a PointEdge axis turns with the edge body.
            if (_closestFeatures == ClosestFeatures.PointEdge) {
              axis.X.RawValue = (_separationAxis.X.RawValue * cos >> 16) - (_separationAxis.Y.RawValue * sin >> 16);
              axis.Y.RawValue = (_separationAxis.X.RawValue * sin >> 16) + (_separationAxis.Y.RawValue * cos >> 16);
            }
          }

          // advance body based on linear velocity
          cB.X.RawValue += (_edgeEntry->Body->Velocity.X.RawValue * deltaTime.RawValue) >> dtFixed;
          cB.Y.RawValue += (_edgeEntry->Body->Velocity.Y.RawValue * deltaTime.RawValue) >> dtFixed;
        }

        FPVector2 pB = cB;
        pB.X.RawValue += offsetB.X.RawValue;
        pB.Y.RawValue += offsetB.Y.RawValue;

        FPVector2 d;
        d.X.RawValue = pA.X.RawValue - pB.X.RawValue;
        d.Y.RawValue = pA.Y.RawValue - pB.Y.RawValue;

        FP result;
        result.RawValue = (d.X.RawValue * axis.X.RawValue >> 16) + (d.Y.RawValue * axis.Y.RawValue >> 16);
        return result;
      }
    };

    /// <summary>
    /// Offsets are fixed by hand: three 48-byte vertices fill bytes 0 to 143, and three 8-byte FP
    /// lambdas sit at 144, 152 and 160, so SIZE 168 is 160 + 8. Any field change must move these
    /// offsets and SIZE together.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SimplexData2D {
      public const int SIZE = 168;
      [FieldOffset(0)]
      public SimplexVertex2D Vertex0;
      [FieldOffset(48)]
      public SimplexVertex2D Vertex1;
      [FieldOffset(96)]
      public SimplexVertex2D Vertex2;
      [FieldOffset(144)]
      public FP Lambda0;
      [FieldOffset(152)]
      public FP Lambda1;
      [FieldOffset(160)]
      public FP Lambda2;
    }

    /// <summary>
    /// Three 16-byte FPVector2 fields at 0, 16 and 32 make SIZE 48.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SimplexVertex2D {
      public const int SIZE = 48;
      [FieldOffset(0)]
      public FPVector2 Point;
      [FieldOffset(16)]
      public FPVector2 SupportA;
      [FieldOffset(32)]
      public FPVector2 SupportB;
    }

    public enum TimeOfImpactResult {
      Collision,
      Ignore,
      Failed,
      Overlapping
    }
    #endregion
  }
}
