/*
 * Tests a ray against an axis-aligned box by quadrant search. Each axis of the origin is classed
 * as below the box, above it or between its bounds, and the farthest candidate plane along the ray
 * is taken as the entry face. The hit counts only if the point lands on that face and lies within
 * the allowed squared distance. The hit point and the face normal are returned through out
 * parameters.
 */
using System.Runtime.CompilerServices;
using Photon.Deterministic;

namespace Quantum {
  unsafe partial class Physics3D {
    unsafe partial class NarrowChecks {
      public static partial class LinecastBody {
        /// <summary>
        /// dir need not be unit length, so t values are multiples of dir. The final range check
        /// still uses the true squared distance from origin to the hit point, in raw fixed-point
        /// units.
        /// </summary>
        static bool HitBoundingBox(ref FPVector3 minB, ref FPVector3 maxB, ref FPVector3 origin, ref FPVector3 dir, out FPVector3 coord, long sqrMaxdistanceRaw, out FPVector3 normal) {
          bool inside = true;
          // xm, ym and zm mark axes where the origin lies between the bounds; such an axis can
          // never hold the entry plane.
          bool xm = false, ym = false, zm = false;
          FPVector3 max_t = default(FPVector3), quadrant = default(FPVector3);

          coord = FPVector3.Zero;
          normal = FPVector3.Zero;

          if (origin.X < minB.X) {
            quadrant.X = minB.X;
            inside = false;
          } else if (origin.X > maxB.X) {
            quadrant.X = maxB.X;
            inside = false;
          } else {
            xm = true;
          }

          if (origin.Y < minB.Y) {
            quadrant.Y = minB.Y;
            inside = false;
          } else if (origin.Y > maxB.Y) {
            quadrant.Y = maxB.Y;
            inside = false;
          } else {
            ym = true;
          }

          if (origin.Z < minB.Z) {
            quadrant.Z = minB.Z;
            inside = false;
          } else if (origin.Z > maxB.Z) {
            quadrant.Z = maxB.Z;
            inside = false;
          } else {
            zm = true;
          }

          // An origin inside the box reports no hit, although coord still receives the origin.
          if (inside) {
            coord = origin;
            return false;
          }

          /// Calculate T distances to candidate planes
          if (dir.X != 0 && !xm)
            max_t.X = (quadrant.X - origin.X) / dir.X;
          else
            max_t.X = (FP)(-1);

          if (dir.Y != 0 && !ym)
            max_t.Y = (quadrant.Y - origin.Y) / dir.Y;
          else
            max_t.Y = (FP)(-1);

          if (dir.Z != 0 && !zm)
            max_t.Z = (quadrant.Z - origin.Z) / dir.Z;
          else
            max_t.Z = (FP)(-1);

          /// Get largest of the maxT's for final choice of intersection
          int whichPlane = 0;
          // The largest t is the last slab the ray must cross, which is where it enters the box.
          // Strict < lets X win ties over Y and Y over Z. An axis given -1 is never picked unless
          // every axis has -1.
          FP max_tValue = max_t.X;
          if (max_tValue < max_t.Y) {
            whichPlane = 1;
            max_tValue = max_t.Y;
          }

          if (max_tValue < max_t.Z) {
            whichPlane = 2;
            max_tValue = max_t.Z;
          }

          // All candidates are negative when the box lies behind the ray, or when each axis the
          // origin is outside of has zero direction.
          if (max_tValue < FP._0) {
            return false;
          }

          // The two remaining coordinates come from walking t along dir and must fall within the
          // bounds, or the ray passes beside the box. For example, box (0,0,0)-(2,2,2), origin
          // (-1,1,1) and dir (1,0,0) give t = 1 and coord = (0,1,1).
          if (whichPlane != 0) {
            coord.X = origin.X + max_tValue * dir.X;
            if (coord.X < minB.X || coord.X > maxB.X) {
              return false;
            }
          } else {
            coord.X = quadrant.X;
          }

          if (whichPlane != 1) {
            coord.Y = origin.Y + max_tValue * dir.Y;
            if (coord.Y < minB.Y || coord.Y > maxB.Y) {
              return false;
            }
          } else {
            coord.Y = quadrant.Y;
          }

          if (whichPlane != 2) {
            coord.Z = origin.Z + max_tValue * dir.Z;
            if (coord.Z < minB.Z || coord.Z > maxB.Z) {
              return false;
            }
          } else {
            coord.Z = quadrant.Z;
          }

          FPVector3 diff = origin - coord;
          // In the example, diff = (-1,0,0) with squared length 1, so this is a hit when
          // sqrMaxdistanceRaw is at least the raw value of 1.
          if (diff.SqrMagnitude.RawValue <= sqrMaxdistanceRaw) {
            switch (whichPlane) {
              case 0:
                // The normal faces the side the origin came from. In the example origin.X (-1) is
                // not greater than coord.X (0), so the normal is Left.
                normal = origin.X > coord.X ? FPVector3.Right : FPVector3.Left;
                break;
              case 1:
                normal = origin.Y > coord.Y ? FPVector3.Up : FPVector3.Down;
                break;
              case 2:
                normal = origin.Z > coord.Z ? FPVector3.Forward : FPVector3.Back;
                break;
            }
            return true;
          } else {
            return false;
          }
        }
      }
    }
  }
}
