/*
 * Tests sphere A against oriented box B. The sphere centre is moved into the box's local frame
 * through the box's rotated axes, then clamped to the extents to find the closest box point. The
 * squared gap sums only the clamped components. A centre inside the box is resolved against the
 * nearest face, while a centre outside hits when the gap does not exceed the radius. The
 * manifold's normal, penetration and contact are written only when detailedManifold is set, and
 * the return value alone reports overlap.
 */
using System.Runtime.CompilerServices;
using Photon.Deterministic;

namespace Quantum {
  unsafe partial class Physics3D {
    unsafe partial class NarrowChecks {
      public static class SphereBox {
        public static unsafe bool Check(CollisionManifold3D* m, bool detailedManifold) {
          // r stays a raw fixed-point long and is compared directly with raw distances below.
          long r = (*m->A).Shape->Sphere.Radius.RawValue;
          FPVector3 e = (*m->B).Shape->Box.Extents;
          FPVector3 bRight = (*m->B).Narrow.RotatedRight;
          FPVector3 bUp = (*m->B).Narrow.RotatedUp;
          FPVector3 bForward = (*m->B).Narrow.RotatedForward;
          FPVector3 aPos = (*m->A).Narrow.Position;
          FPVector3 bPos = (*m->B).Narrow.Position;

          FPVector3 localSpaceCenter;
          localSpaceCenter.X.RawValue = aPos.X.RawValue - bPos.X.RawValue;
          localSpaceCenter.Y.RawValue = aPos.Y.RawValue - bPos.Y.RawValue;
          localSpaceCenter.Z.RawValue = aPos.Z.RawValue - bPos.Z.RawValue;

          FPVector3 localSphereCenter;
          // Each local coordinate is the dot product of the centre offset with one box axis, which
          // inverts the box rotation. Every product of two raws is shifted right by
          // FPMath.FRACTIONAL_BITS, term by term, to get back to fixed-point scale.
          localSphereCenter.X.RawValue = (bRight.X.RawValue * localSpaceCenter.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bRight.Y.RawValue * localSpaceCenter.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bRight.Z.RawValue * localSpaceCenter.Z.RawValue >> FPMath.FRACTIONAL_BITS);
          localSphereCenter.Y.RawValue = (bUp.X.RawValue * localSpaceCenter.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.Y.RawValue * localSpaceCenter.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.Z.RawValue * localSpaceCenter.Z.RawValue >> FPMath.FRACTIONAL_BITS);
          localSphereCenter.Z.RawValue = (bForward.X.RawValue * localSpaceCenter.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.Y.RawValue * localSpaceCenter.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.Z.RawValue * localSpaceCenter.Z.RawValue >> FPMath.FRACTIONAL_BITS);

          bool inside = true;
          // closestPoint starts at the centre, and each axis lying outside ±e is clamped to the
          // nearer face. localClosestPoint keeps the step from the centre to that face and stays
          // zero on unclamped axes, so it points from the sphere centre toward the box.
          FPVector3 closestPoint = localSphereCenter;
          FPVector3 localClosestPoint;
          localClosestPoint = default(FPVector3);
          long sqrDistanceRaw = 0;
          if (localSphereCenter.X.RawValue < -e.X.RawValue) {
            closestPoint.X.RawValue = -e.X.RawValue;
            localClosestPoint.X.RawValue = closestPoint.X.RawValue - localSphereCenter.X.RawValue;
            sqrDistanceRaw += localClosestPoint.X.RawValue * localClosestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS;
            inside = false;
          } else if (localSphereCenter.X.RawValue > e.X.RawValue) {
            closestPoint.X.RawValue = e.X.RawValue;
            localClosestPoint.X.RawValue = closestPoint.X.RawValue - localSphereCenter.X.RawValue;
            sqrDistanceRaw += localClosestPoint.X.RawValue * localClosestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS;
            inside = false;
          }

          if (localSphereCenter.Y.RawValue < -e.Y.RawValue) {
            closestPoint.Y.RawValue = -e.Y.RawValue;
            localClosestPoint.Y.RawValue = closestPoint.Y.RawValue - localSphereCenter.Y.RawValue;
            sqrDistanceRaw += localClosestPoint.Y.RawValue * localClosestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS;
            inside = false;
          } else if (localSphereCenter.Y.RawValue > e.Y.RawValue) {
            closestPoint.Y.RawValue = e.Y.RawValue;
            localClosestPoint.Y.RawValue = closestPoint.Y.RawValue - localSphereCenter.Y.RawValue;
            sqrDistanceRaw += localClosestPoint.Y.RawValue * localClosestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS;
            inside = false;
          }

          if (localSphereCenter.Z.RawValue < -e.Z.RawValue) {
            closestPoint.Z.RawValue = -e.Z.RawValue;
            localClosestPoint.Z.RawValue = closestPoint.Z.RawValue - localSphereCenter.Z.RawValue;
            sqrDistanceRaw += localClosestPoint.Z.RawValue * localClosestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS;
            inside = false;
          } else if (localSphereCenter.Z.RawValue > e.Z.RawValue) {
            closestPoint.Z.RawValue = e.Z.RawValue;
            localClosestPoint.Z.RawValue = closestPoint.Z.RawValue - localSphereCenter.Z.RawValue;
            sqrDistanceRaw += localClosestPoint.Z.RawValue * localClosestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS;
            inside = false;
          }

          FPVector3 outsideNormal = FPVector3.Zero;
          long faceDistanceRaw;
          // inside means no axis was clamped, so the centre is within the box and overlap is
          // certain. True is returned whether or not detailed data is built.
          if (inside) {
            if (detailedManifold) {
              FPVector3 diff;
              diff.X.RawValue = e.X.RawValue - localSphereCenter.X.RawValue;
              diff.Y.RawValue = e.Y.RawValue - localSphereCenter.Y.RawValue;
              diff.Z.RawValue = e.Z.RawValue - localSphereCenter.Z.RawValue;

              // diff holds the distances to the positive faces and other holds those to the
              // negative ones; choosing a positive face keeps reverse set, so the normal points
              // into the box, away from A toward B.
              faceDistanceRaw = diff.Y.RawValue;
              FPVector3* va = &bUp;
              bool reverse = true;

              // Faces are compared with strict <, starting from +Y, so ties keep +Y before +X
              // before +Z. A negative face wins only when it is strictly closer than every
              // positive one.
              if (diff.X.RawValue < faceDistanceRaw) {
                faceDistanceRaw = diff.X.RawValue;
                va = &bRight;
              }
              if (diff.Z.RawValue < faceDistanceRaw) {
                faceDistanceRaw = diff.Z.RawValue;
                va = &bForward;
              }

              FPVector3 other;
              other.X.RawValue = localSphereCenter.X.RawValue + e.X.RawValue;
              other.Y.RawValue = localSphereCenter.Y.RawValue + e.Y.RawValue;
              other.Z.RawValue = localSphereCenter.Z.RawValue + e.Z.RawValue;

              // For example, e = (1,1,1) and local centre (0,0.8,0) give diff = (1,0.2,1) and
              // other = (1,1.8,1). +Y wins at 0.2, reverse stays true, and the normal becomes
              // -bUp.
              if (other.X.RawValue < faceDistanceRaw) {
                faceDistanceRaw = other.X.RawValue;
                va = &bRight;
                reverse = false;
              }

              if (other.Y.RawValue < faceDistanceRaw) {
                faceDistanceRaw = other.Y.RawValue;
                va = &bUp;
                reverse = false;
              }

              if (other.Z.RawValue < faceDistanceRaw) {
                faceDistanceRaw = other.Z.RawValue;
                va = &bForward;
                reverse = false;
              }


              outsideNormal = *va;
              if (reverse) {
                outsideNormal.X.RawValue = -outsideNormal.X.RawValue;
                outsideNormal.Y.RawValue = -outsideNormal.Y.RawValue;
                outsideNormal.Z.RawValue = -outsideNormal.Z.RawValue;
              }
              m->Normal.X.RawValue = outsideNormal.X.RawValue;
              m->Normal.Y.RawValue = outsideNormal.Y.RawValue;
              m->Normal.Z.RawValue = outsideNormal.Z.RawValue;
              // Penetration is the distance from the centre out through the chosen face plus the
              // full radius, so the whole sphere clears that face; in the example it is 0.2 + r.
              m->Penetration.RawValue = faceDistanceRaw + r;

              FPVector3 vert;
              // The contact point is the sphere centre nudged along the normal by the raw value
              // shifted right 8 bits, which is 1/256 of the unit normal.
              vert.X.RawValue = aPos.X.RawValue + (outsideNormal.X.RawValue >> 8);
              vert.Y.RawValue = aPos.Y.RawValue + (outsideNormal.Y.RawValue >> 8);
              vert.Z.RawValue = aPos.Z.RawValue + (outsideNormal.Z.RawValue >> 8);
              CollisionManifold3D.AddContactPoint(m, ref vert);
            }
            return true;
          }

          // From here sqrDistanceRaw holds the distance itself, not its square, so it is compared
          // with r directly. A gap exactly equal to r still hits, with zero penetration.
          sqrDistanceRaw = FPMath.SqrtRaw(sqrDistanceRaw);
          if (sqrDistanceRaw <= r) {
            if (detailedManifold) {
              FPVector3 localNormal;
              // Rotating the clamped local point back to world axes gives its offset from bPos, so
              // vert2 is the world-space closest point on the box surface.
              localNormal.X.RawValue = (bRight.X.RawValue * closestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.X.RawValue * closestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.X.RawValue * closestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS);
              localNormal.Y.RawValue = (bRight.Y.RawValue * closestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.Y.RawValue * closestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.Y.RawValue * closestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS);
              localNormal.Z.RawValue = (bRight.Z.RawValue * closestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.Z.RawValue * closestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.Z.RawValue * closestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS);

              FPVector3 vert2;
              vert2.X.RawValue = bPos.X.RawValue + localNormal.X.RawValue;
              vert2.Y.RawValue = bPos.Y.RawValue + localNormal.Y.RawValue;
              vert2.Z.RawValue = bPos.Z.RawValue + localNormal.Z.RawValue;
              CollisionManifold3D.AddContactPoint(m, ref vert2);

              m->Penetration.RawValue = r - sqrDistanceRaw;
              // Normalized and rotated to world space, the sphere-to-box step gives a normal from
              // A toward B, the same direction the inside case uses.
              localClosestPoint = localClosestPoint.Normalized;

              FPVector3 finalNormal;
              finalNormal.X.RawValue = (bRight.X.RawValue * localClosestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.X.RawValue * localClosestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.X.RawValue * localClosestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS);
              finalNormal.Y.RawValue = (bRight.Y.RawValue * localClosestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.Y.RawValue * localClosestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.Y.RawValue * localClosestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS);
              finalNormal.Z.RawValue = (bRight.Z.RawValue * localClosestPoint.X.RawValue >> FPMath.FRACTIONAL_BITS) + (bUp.Z.RawValue * localClosestPoint.Y.RawValue >> FPMath.FRACTIONAL_BITS) + (bForward.Z.RawValue * localClosestPoint.Z.RawValue >> FPMath.FRACTIONAL_BITS);
              m->Normal = finalNormal;
            }
            return true;
          }
          return false;
        }
      }
    }
  }
}
