/*
 * Tests sphere A against sphere B. Overlap is decided by comparing the squared centre distance
 * with the squared radius sum. On a hit the manifold receives penetration, a unit normal from A
 * toward B and one contact point on A's surface. detailedManifold is never read, so every hit
 * fills the manifold.
 */
using System.Runtime.CompilerServices;
using Photon.Deterministic;

namespace Quantum {
  unsafe partial class Physics3D {
    unsafe partial class NarrowChecks {
      public static class SphereSphere {
        public static unsafe bool Check(CollisionManifold3D* m, bool detailedManifold) {
          FPVector3 aPos = (*m->A).Narrow.Position;
          FPVector3 bPos = (*m->B).Narrow.Position;

          long offsetX = bPos.X.RawValue - aPos.X.RawValue;
          long offsetY = bPos.Y.RawValue - aPos.Y.RawValue;
          long offsetZ = bPos.Z.RawValue - aPos.Z.RawValue;
          long centerDistSqrRaw = (offsetX * offsetX >> FPMath.FRACTIONAL_BITS) + (offsetY * offsetY >> FPMath.FRACTIONAL_BITS) + (offsetZ * offsetZ >> FPMath.FRACTIONAL_BITS);

          long aRadiusRaw = (*m->A).Shape->Sphere.Radius.RawValue;
          long bRadiusRaw = (*m->B).Shape->Sphere.Radius.RawValue;
          long combinedRadiusRaw = aRadiusRaw + bRadiusRaw;
          // Spheres that are exactly touching, at a distance equal to the radius sum, count as no
          // hit.
          if (centerDistSqrRaw >= (combinedRadiusRaw * combinedRadiusRaw >> FPMath.FRACTIONAL_BITS)) {
            return false;
          }

          long centerDistRaw = FPMath.SqrtRaw(centerDistSqrRaw);
          // Coincident centres give no usable direction, so a fixed Right normal is used and the
          // penetration is A's radius alone.
          if (centerDistRaw <= FP.Epsilon.RawValue) {
            m->Penetration.RawValue = aRadiusRaw;
            m->Normal = FPVector3.Right;
            CollisionManifold3D.AddContactPoint(m, ref aPos);
          } else {
            m->Penetration.RawValue = combinedRadiusRaw - centerDistRaw;
            // Shifting the offset left by FRACTIONAL_BITS before dividing keeps the quotient at
            // fixed-point scale. For example, A at the origin with radius 1 and B at (1.5,0,0)
            // with radius 1 give penetration 0.5, normal (1,0,0) and contact (1,0,0).
            m->Normal.X.RawValue = (offsetX << FPMath.FRACTIONAL_BITS) / centerDistRaw;
            m->Normal.Y.RawValue = (offsetY << FPMath.FRACTIONAL_BITS) / centerDistRaw;
            m->Normal.Z.RawValue = (offsetZ << FPMath.FRACTIONAL_BITS) / centerDistRaw;

            FPVector3 vert;
            vert.X.RawValue = (m->Normal.X.RawValue * aRadiusRaw >> FPMath.FRACTIONAL_BITS) + aPos.X.RawValue;
            vert.Y.RawValue = (m->Normal.Y.RawValue * aRadiusRaw >> FPMath.FRACTIONAL_BITS) + aPos.Y.RawValue;
            vert.Z.RawValue = (m->Normal.Z.RawValue * aRadiusRaw >> FPMath.FRACTIONAL_BITS) + aPos.Z.RawValue;
            CollisionManifold3D.AddContactPoint(m, ref vert);
          }
          return true;
        }
      }
    }
  }
}
