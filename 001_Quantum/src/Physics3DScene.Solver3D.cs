/*
 * Computes the velocity impulse for one contact point of a collision manifold and merges such
 * impulses per body. ComputeImpulse combines the two materials' restitution, builds the relative
 * velocity at the contact, and derives a normal impulse from the effective inverse mass along the
 * normal. It then derives a static or dynamic friction impulse along the tangent and turns each
 * impulse into velocity changes through AccumulatedImpulse.Integrate. Accumulate merges impulses
 * from several contacts either by plain addition or by adding only the part not already present.
 * Apply then adds the result to the body, wakes it and flags the entry or its compound root for
 * velocity integration. All arithmetic works on raw fixed-point values with 16 fractional bits, so
 * every product is shifted right by 16.
 */
namespace Quantum {
  using System;
  using Core;
  using Core.Collections;
  using Photon.Deterministic;
  
  public unsafe partial class Physics3D {
    partial struct Scene3D {
      static partial class SolverInternalMethods {
        /// <summary>
        /// Velocity change for one body, built up over one or more contacts before Apply writes it
        /// into the body.
        /// </summary>
        struct AccumulatedImpulse {
          public FPVector3 Velocity;
          public FPVector3 AngularVelocity;

          /// <summary>
          /// Without the Add flag, the incoming vector v is merged against the current vector u. If
          /// u·v is zero or negative, v is added in full. If u·v is at least |v|², nothing is
          /// added. Otherwise v is scaled by (|v|² - u·v)/|v|² before it is added. Example:
          /// u=(1,0,0) and v=(2,0,0) give a dot of 2 and |v|² of 4, a factor of 0.5, and a result
          /// of (2,0,0).
          /// </summary>
          public void Accumulate(AccumulatedImpulse impulse, AccumulatedImpulseFlags flags) {
            Boolean add = (flags & AccumulatedImpulseFlags.Add) == AccumulatedImpulseFlags.Add;
            
            if ((flags & AccumulatedImpulseFlags.Linear) == AccumulatedImpulseFlags.Linear) {
              if (add) {
                Velocity += impulse.Velocity;
              } else {
                Int64    dot = (Velocity.X.RawValue * impulse.Velocity.X.RawValue >> 16) + (Velocity.Y.RawValue * impulse.Velocity.Y.RawValue >> 16) + (Velocity.Z.RawValue * impulse.Velocity.Z.RawValue >> 16);
                if (dot > 0L) {
                  Int64 bnormalSqr = (impulse.Velocity.X.RawValue * impulse.Velocity.X.RawValue >> 16) + (impulse.Velocity.Y.RawValue * impulse.Velocity.Y.RawValue >> 16) + (impulse.Velocity.Z.RawValue * impulse.Velocity.Z.RawValue >> 16);
                  if (dot < bnormalSqr) {
                    // The factor is in fixed point (0..1 becomes 0..65536); dot is positive and
                    // below bnormalSqr here, so the divisor is never zero.
                    var factor = ((bnormalSqr - dot) << 16) / bnormalSqr;
                    Velocity.X.RawValue += impulse.Velocity.X.RawValue * factor >> 16;
                    Velocity.Y.RawValue += impulse.Velocity.Y.RawValue * factor >> 16;
                    Velocity.Z.RawValue += impulse.Velocity.Z.RawValue * factor >> 16;
                  }
                } else {
                  Velocity += impulse.Velocity;
                }
              }
            }
            
            // The angular part follows the same merge rule as the linear part, controlled by its
            // own flag.
            if ((flags & AccumulatedImpulseFlags.Angular) == AccumulatedImpulseFlags.Angular) {
              if (add) {
                AngularVelocity += impulse.AngularVelocity;
              } else {
                Int64 dot = (AngularVelocity.X.RawValue * impulse.AngularVelocity.X.RawValue >> 16) + (AngularVelocity.Y.RawValue * impulse.AngularVelocity.Y.RawValue >> 16) + (AngularVelocity.Z.RawValue * impulse.AngularVelocity.Z.RawValue >> 16);
                if (dot > 0L) {
                  var bnormalSqr = (impulse.AngularVelocity.X.RawValue * impulse.AngularVelocity.X.RawValue >> 16) + (impulse.AngularVelocity.Y.RawValue * impulse.AngularVelocity.Y.RawValue >> 16) + (impulse.AngularVelocity.Z.RawValue * impulse.AngularVelocity.Z.RawValue >> 16);
                  if (dot < bnormalSqr) {
                    var factor = ((bnormalSqr - dot) << 16) / bnormalSqr;
                    AngularVelocity.X.RawValue += impulse.AngularVelocity.X.RawValue * factor >> 16;
                    AngularVelocity.Y.RawValue += impulse.AngularVelocity.Y.RawValue * factor >> 16;
                    AngularVelocity.Z.RawValue += impulse.AngularVelocity.Z.RawValue * factor >> 16;
                  }
                } else {
                  AngularVelocity += impulse.AngularVelocity;
                }
              }
            }
          }

          /// <summary>
          /// Adds impulse times inverse mass to Velocity. With rotation it also adds the scalar
          /// inverse inertia times the torque cv × im to AngularVelocity. Example: im=(2,0,0), a
          /// mass inverse of 0.5 and cv=(0,1,0) give +1 in Velocity.X and a torque of (0,0,-2).
          /// </summary>
          public void Integrate(PhysicsBody3D* body, ref FPVector3 im, ref FPVector3 cv, Boolean useRotation) {
            Velocity.X.RawValue += im.X.RawValue * body->_massInverse.RawValue >> 16;
            Velocity.Y.RawValue += im.Y.RawValue * body->_massInverse.RawValue >> 16;
            Velocity.Z.RawValue += im.Z.RawValue * body->_massInverse.RawValue >> 16;
            
            if (useRotation) {
              FPVector3 tq = default;
              tq.X.RawValue = (cv.Y.RawValue * im.Z.RawValue >> 16) - (cv.Z.RawValue * im.Y.RawValue >> 16);
              tq.Y.RawValue = (cv.Z.RawValue * im.X.RawValue >> 16) - (cv.X.RawValue * im.Z.RawValue >> 16);
              tq.Z.RawValue = (cv.X.RawValue * im.Y.RawValue >> 16) - (cv.Y.RawValue * im.X.RawValue >> 16);

              AngularVelocity.X.RawValue += (body->InertiaInverse.RawValue * tq.X.RawValue) >> 16;
              AngularVelocity.Y.RawValue += (body->InertiaInverse.RawValue * tq.Y.RawValue) >> 16;
              AngularVelocity.Z.RawValue += (body->InertiaInverse.RawValue * tq.Z.RawValue) >> 16;
            }
          }
          
          /// <summary>
          /// Adds the accumulated change to the body and wakes it. The flag for velocity
          /// integration goes to the compound root when there is one, so the whole compound is
          /// integrated.
          /// </summary>
          public void Apply(Entry3D* entry) {
            var body = entry->Body3D;
            
            body->WakeUpInternal();
            
            if (entry->CompoundRoot == null) {
              entry->IntegrateVelocity = true;
            } else {
              entry->CompoundRoot->IntegrateVelocity = true;
            }

            // Linear velocity is always added; each angular axis is added only while its rotation
            // freeze flag is clear.
            body->Velocity.X += Velocity.X;
            body->Velocity.Y += Velocity.Y;
            body->Velocity.Z += Velocity.Z;

            if ((body->RotationFreeze & RotationFreezeFlags.FreezeX) == 0) {
              body->AngularVelocity.X += AngularVelocity.X;
            }
            if ((body->RotationFreeze & RotationFreezeFlags.FreezeY) == 0) {
              body->AngularVelocity.Y += AngularVelocity.Y;
            }
            if ((body->RotationFreeze & RotationFreezeFlags.FreezeZ) == 0) {
              body->AngularVelocity.Z += AngularVelocity.Z;
            }
          }
        }

        /// <summary>
        /// Add selects plain addition in AccumulatedImpulse.Accumulate, and its absence selects the
        /// overlap-aware merge. All covers Linear and Angular only, without Add.
        /// </summary>
        [Flags]
        enum AccumulatedImpulseFlags {
          Linear       = 1 << 0,
          Angular      = 1 << 1,
          Add          = 1 << 2,
          Accumulate   = 1 << 3,
          
          All = Linear | Angular
        }

        /// <summary>
        /// A and B hold the changes for the manifold's A and B entries respectively.
        /// </summary>
        struct AccumulatedImpulseCollection {
          public AccumulatedImpulse A;
          public AccumulatedImpulse B;

          public void Accumulate(AccumulatedImpulseCollection impulses, AccumulatedImpulseFlags flags) {
            A.Accumulate(impulses.A, flags);
            B.Accumulate(impulses.B, flags);
          }
        }

        /// <summary>
        /// Returns a zero impulse for a contact that is separating. Only sides with a dynamic body
        /// receive velocity changes, but the velocity of a non-dynamic body that has a body still
        /// enters the relative velocity.
        /// </summary>
        static AccumulatedImpulseCollection ComputeImpulse(FrameThreadSafe f, CollisionManifold3D* m, ref FPVector3 cp, Scene3D* scene, Boolean useRotation, ref Boolean solved) {
          var dt = scene->_deltaTime;
          var st = scene->_settings;
          AccumulatedImpulseCollection impulse;
          Int64 restitution;

          impulse = default;
          restitution = 0;

          FPVector3 cn = m->Normal;

          PhysicsBody3D* ab = m->A->Body3D;
          bool ad = m->A->HasDynamicBody;
          var aMaterial = f.FindAsset<PhysicsMaterial>(m->A->Collider3D->Material.Id);
          PhysicsBody3D* bb = m->B->Body3D;
          bool bd = m->B->HasDynamicBody;
          var bMaterial = f.FindAsset<PhysicsMaterial>(m->B->Collider3D->Material.Id);

          {
            // Of the two materials' combine functions, the one with the smaller underlying value
            // is used, so the enum order decides which rule applies. A value outside the four
            // cases leaves restitution at zero.
            var fn = (PhysicsCombineFunction)Math.Min((Int32)aMaterial.RestitutionCombineFunction, (Int32)bMaterial.RestitutionCombineFunction);
            switch (fn) {
              case PhysicsCombineFunction.Max: restitution = Math.Max(aMaterial.Restitution.RawValue, bMaterial.Restitution.RawValue); break;
              case PhysicsCombineFunction.Min: restitution = Math.Min(aMaterial.Restitution.RawValue, bMaterial.Restitution.RawValue); break;
              case PhysicsCombineFunction.Average: restitution = (aMaterial.Restitution.RawValue + bMaterial.Restitution.RawValue) / 2; break;
              // Multiply example: 0.5 and 0.4 give 0.2.
              case PhysicsCombineFunction.Multiply: restitution = aMaterial.Restitution.RawValue * bMaterial.Restitution.RawValue >> 16; break;
            }
          }

          var adp = m->A->Transform3D->Position;
          FPVector3 adra = default, bdra = default, avc;
          Int64 magnitude;

          // Dynamic bodies measure from their rotated center of mass, taken from the compound root
          // for compound parts; other bodies use the transform position.
          if (ad) {
            FPVector3 diff = m->A->CompoundRoot == null ? m->A->RotatedCenterOfMass : m->A->CompoundRoot->RotatedCenterOfMass;
            adp.X.RawValue += diff.X.RawValue;
            adp.Y.RawValue += diff.Y.RawValue;
            adp.Z.RawValue += diff.Z.RawValue;
          }

          var bdp = m->B->Transform3D->Position;

          if (bd) {
            FPVector3 diff = m->B->CompoundRoot == null ? m->B->RotatedCenterOfMass : m->B->CompoundRoot->RotatedCenterOfMass;
            bdp.X.RawValue += diff.X.RawValue;
            bdp.Y.RawValue += diff.Y.RawValue;
            bdp.Z.RawValue += diff.Z.RawValue;
          }

          // Lever arms from each body's reference point to the contact point, used for both
          // angular velocity at the contact and torque.
          adra.X.RawValue = cp.X.RawValue - adp.X.RawValue;
          adra.Y.RawValue = cp.Y.RawValue - adp.Y.RawValue;
          adra.Z.RawValue = cp.Z.RawValue - adp.Z.RawValue;

          bdra.X.RawValue = cp.X.RawValue - bdp.X.RawValue;
          bdra.Y.RawValue = cp.Y.RawValue - bdp.Y.RawValue;
          bdra.Z.RawValue = cp.Z.RawValue - bdp.Z.RawValue;

          // The result is the relative velocity of B minus A at the contact point, including ω × r
          // terms when rotation is used.
          avc = default(FPVector3);

          if (ab != null) {
            avc.X.RawValue -= ab->Velocity.X.RawValue;
            avc.Y.RawValue -= ab->Velocity.Y.RawValue;
            avc.Z.RawValue -= ab->Velocity.Z.RawValue;

            if (useRotation) {
              var tq = ab->AngularVelocity;
              FPVector3 tv = default;
              tv.X.RawValue = (tq.Y.RawValue * adra.Z.RawValue >> 16) - (tq.Z.RawValue * adra.Y.RawValue >> 16);
              tv.Y.RawValue = (tq.Z.RawValue * adra.X.RawValue >> 16) - (tq.X.RawValue * adra.Z.RawValue >> 16);
              tv.Z.RawValue = (tq.X.RawValue * adra.Y.RawValue >> 16) - (tq.Y.RawValue * adra.X.RawValue >> 16);

              avc.X.RawValue -= tv.X.RawValue;
              avc.Y.RawValue -= tv.Y.RawValue;
              avc.Z.RawValue -= tv.Z.RawValue;
            }
          }

          if (bb != null) {
            avc.X.RawValue += bb->Velocity.X.RawValue;
            avc.Y.RawValue += bb->Velocity.Y.RawValue;
            avc.Z.RawValue += bb->Velocity.Z.RawValue;

            if (useRotation) {
              var bq = bb->AngularVelocity;
              FPVector3 by = default;
              by.X.RawValue = (bq.Y.RawValue * bdra.Z.RawValue >> 16) - (bq.Z.RawValue * bdra.Y.RawValue >> 16);
              by.Y.RawValue = (bq.Z.RawValue * bdra.X.RawValue >> 16) - (bq.X.RawValue * bdra.Z.RawValue >> 16);
              by.Z.RawValue = (bq.X.RawValue * bdra.Y.RawValue >> 16) - (bq.Y.RawValue * bdra.X.RawValue >> 16);

              avc.X.RawValue += by.X.RawValue;
              avc.Y.RawValue += by.Y.RawValue;
              avc.Z.RawValue += by.Z.RawValue;
            }
          }

          // Below |gravity|²·dt + epsilon in squared relative speed, restitution is dropped so
          // slow contacts do not bounce. Example: gravity 10 and dt 1/60 give a limit of about
          // 1.67, so speeds under about 1.29.
          if (avc.SqrMagnitude.RawValue < (st->Gravity.SqrMagnitude.RawValue * dt.RawValue >> 16) + FP.Epsilon.RawValue) {
            restitution = 0;
          }

          // Normal component of the relative velocity; a positive value means the bodies move
          // apart along the normal, so no impulse is needed.
          magnitude = (avc.X.RawValue * cn.X.RawValue >> 16)
                      + (avc.Y.RawValue * cn.Y.RawValue >> 16)
                      + (avc.Z.RawValue * cn.Z.RawValue >> 16);

          if (magnitude > 0) {
            return impulse;
          }
          
          // This is cleared only for contacts that receive an impulse; separating contacts leave
          // the caller's flag unchanged.
          solved = false;

          FPVector3 adrn, bdrn, ln;

          Int64 dn, tn;
          Int64 ac, acds;
          Int64 tkn;
          FPVector3 tn1 = default;

          FPVector3 fiv = default;
          tkn = 0;
          ac = 0;
          acds = 0;

          // These products of normal components let the angular term below evaluate |r × n|²
          // without a cross product: the squared cross terms minus twice the mixed terms, where
          // the doubling is done by shifting 15 instead of 16.
          var _1o1 = cn.X.RawValue * cn.X.RawValue >> 16;
          var _1o2 = cn.Y.RawValue * cn.Y.RawValue >> 16;
          var _1o3 = cn.Z.RawValue * cn.Z.RawValue >> 16;
          var _2o1 = cn.X.RawValue * cn.Y.RawValue >> 16;
          var _2o2 = cn.X.RawValue * cn.Z.RawValue >> 16;
          var _2o3 = cn.Y.RawValue * cn.Z.RawValue >> 16;

          // The tangential slip velocity is the relative velocity minus its normal part.
          tn1.X.RawValue = avc.X.RawValue - (cn.X.RawValue * magnitude >> 16);
          tn1.Y.RawValue = avc.Y.RawValue - (cn.Y.RawValue * magnitude >> 16);
          tn1.Z.RawValue = avc.Z.RawValue - (cn.Z.RawValue * magnitude >> 16);

          tn = (tn1.X.RawValue * tn1.X.RawValue >> 16) + (tn1.Y.RawValue * tn1.Y.RawValue >> 16) + (tn1.Z.RawValue * tn1.Z.RawValue >> 16);

          // Friction is only computed when the squared slip speed exceeds epsilon; otherwise the
          // tangent stays zero and the method returns after the normal impulse.
          Boolean fe = tn > FP.Epsilon.RawValue;

          Int64 c1o1 = 0, c1o2 = 0, c1o3 = 0, c2o1 = 0, c2o2 = 0, c2o3 = 0;

          if (fe) {
            // Normalizes the tangent: 1/length is formed as one squared over length in raw units,
            // e.g. a length of 2.0 (raw 131072) gives raw 32768, i.e. 0.5.
            tn = FPMath.SqrtRaw(tn);
            tn = FP._1.RawValue * FP._1.RawValue / tn;

            tn1.X.RawValue = tn1.X.RawValue * tn >> 16;
            tn1.Y.RawValue = tn1.Y.RawValue * tn >> 16;
            tn1.Z.RawValue = tn1.Z.RawValue * tn >> 16;

            c1o1 = tn1.X.RawValue * tn1.X.RawValue >> 16;
            c1o2 = tn1.Y.RawValue * tn1.Y.RawValue >> 16;
            c1o3 = tn1.Z.RawValue * tn1.Z.RawValue >> 16;
            c2o1 = tn1.X.RawValue * tn1.Y.RawValue >> 16;
            c2o2 = tn1.X.RawValue * tn1.Z.RawValue >> 16;
            c2o3 = tn1.Y.RawValue * tn1.Z.RawValue >> 16;
          }

          // ac accumulates the effective inverse mass along the normal and acds the same along the
          // tangent. Each is inverse mass plus inverse inertia times |r × axis|², with the inertia
          // term scaled by the squared length of Narrow.RotatedRight.
          if (ad) {
            ac = ab->_massInverse.RawValue;
            acds = ab->_massInverse.RawValue;
            adrn = m->A->Narrow.RotatedRight;

            var ain = ab->InertiaInverse.RawValue * ((adrn.X.RawValue * adrn.X.RawValue >> 16) + (adrn.Y.RawValue * adrn.Y.RawValue >> 16) + (adrn.Z.RawValue * adrn.Z.RawValue >> 16)) >> 16;

            var an1o1 = adra.X.RawValue * adra.X.RawValue >> 16;
            var an1o2 = adra.Y.RawValue * adra.Y.RawValue >> 16;
            var an1o3 = adra.Z.RawValue * adra.Z.RawValue >> 16;
            var an1o4 = adra.X.RawValue * adra.Y.RawValue >> 16;
            var an1o5 = adra.X.RawValue * adra.Z.RawValue >> 16;
            var an1o6 = adra.Y.RawValue * adra.Z.RawValue >> 16;

            ac += ain * ((an1o1 * _1o2 >> 16)
                  + (an1o1 * _1o3 >> 16)
                  + (an1o2 * _1o1 >> 16)
                  + (an1o2 * _1o3 >> 16)
                  + (an1o3 * _1o1 >> 16)
                  + (an1o3 * _1o2 >> 16)
                  - (an1o5 * _2o2 >> 15)
                  - (an1o4 * _2o1 >> 15)
                  - (an1o6 * _2o3 >> 15)) >> 16;

            if (fe) {
              acds += ain * ((an1o1 * c1o2 >> 16)
                      + (an1o1 * c1o3 >> 16)
                      + (an1o2 * c1o1 >> 16)
                      + (an1o2 * c1o3 >> 16)
                      + (an1o3 * c1o1 >> 16)
                      + (an1o3 * c1o2 >> 16)
                      - (an1o5 * c2o2 >> 15)
                      - (an1o4 * c2o1 >> 15)
                      - (an1o6 * c2o3 >> 15)) >> 16;
            }
          }

          // B's contribution adds to A's, so a contact against a non-dynamic body uses only one
          // side's terms.
          if (bd) {
            ac += bb->_massInverse.RawValue;
            acds += bb->_massInverse.RawValue;
            bdrn = m->B->Narrow.RotatedRight;

            var bin = bb->InertiaInverse.RawValue * ((bdrn.X.RawValue * bdrn.X.RawValue >> 16) + (bdrn.Y.RawValue * bdrn.Y.RawValue >> 16) + (bdrn.Z.RawValue * bdrn.Z.RawValue >> 16)) >> 16;

            var bn1o1 = bdra.X.RawValue * bdra.X.RawValue >> 16;
            var bn1o2 = bdra.Y.RawValue * bdra.Y.RawValue >> 16;
            var bn1o3 = bdra.Z.RawValue * bdra.Z.RawValue >> 16;
            var bn1o4 = bdra.X.RawValue * bdra.Y.RawValue >> 16;
            var bn1o5 = bdra.X.RawValue * bdra.Z.RawValue >> 16;
            var bn1o6 = bdra.Y.RawValue * bdra.Z.RawValue >> 16;

            ac += bin * ((bn1o1 * _1o2 >> 16)
                  + (bn1o1 * _1o3 >> 16)
                  + (bn1o2 * _1o1 >> 16)
                  + (bn1o2 * _1o3 >> 16)
                  + (bn1o3 * _1o1 >> 16)
                  + (bn1o3 * _1o2 >> 16)
                  - (bn1o5 * _2o2 >> 15)
                  - (bn1o4 * _2o1 >> 15)
                  - (bn1o6 * _2o3 >> 15)) >> 16;

            if (fe) {
              acds += bin * ((bn1o1 * c1o2 >> 16)
                      + (bn1o1 * c1o3 >> 16)
                      + (bn1o2 * c1o1 >> 16)
                      + (bn1o2 * c1o3 >> 16)
                      + (bn1o3 * c1o1 >> 16)
                      + (bn1o3 * c1o2 >> 16)
                      - (bn1o5 * c2o2 >> 15)
                      - (bn1o4 * c2o1 >> 15)
                      - (bn1o6 * c2o3 >> 15)) >> 16;
            }
          }

          // Normal impulse magnitude is -(1+e)·vn divided by the effective inverse mass; vn is at
          // most zero here, so dn is non-negative. Example: e=0.5, vn=-2 and ac=1 give dn=3.
          dn = -(FP._1.RawValue + restitution) * magnitude >> 16;
          dn = (dn << 16) / ac;

          FPVector3 between = default;

          // The normal impulse pushes B along the normal and A the opposite way, each through its
          // own lever arm.
          ln.X.RawValue = cn.X.RawValue * dn >> 16;
          ln.Y.RawValue = cn.Y.RawValue * dn >> 16;
          ln.Z.RawValue = cn.Z.RawValue * dn >> 16;

          if (ad) {
            between.X.RawValue = -ln.X.RawValue;
            between.Y.RawValue = -ln.Y.RawValue;
            between.Z.RawValue = -ln.Z.RawValue;

            impulse.A.Integrate(ab, ref between, ref adra, useRotation);
          }

          if (bd) {
            impulse.B.Integrate(bb, ref ln, ref bdra, useRotation);
          }
          
          if (!fe) {
            return impulse;
          }
          
          // This is the tangential impulse that would cancel the slip velocity, divided by the
          // effective tangential inverse mass. A zero result means there is no friction work to
          // do.
          tkn = -((avc.X.RawValue * tn1.X.RawValue >> 16) + (avc.Y.RawValue * tn1.Y.RawValue >> 16) + (avc.Z.RawValue * tn1.Z.RawValue >> 16));
          tkn = (tkn << 16) / acds;

          if (tkn == 0) {
            return impulse;
          }


          // tn is reused here to hold the combined static friction coefficient, using the same
          // minimum-value rule as restitution.
          var f1 = (PhysicsCombineFunction)Math.Min((Int32)aMaterial.FrictionCombineFunction, (Int32)bMaterial.FrictionCombineFunction);
          tn = 0;
          switch (f1) {
            case PhysicsCombineFunction.Max: tn = Math.Max(aMaterial.FrictionStatic.RawValue, bMaterial.FrictionStatic.RawValue); break;
            case PhysicsCombineFunction.Min: tn = Math.Min(aMaterial.FrictionStatic.RawValue, bMaterial.FrictionStatic.RawValue); break;
            case PhysicsCombineFunction.Average: tn = (aMaterial.FrictionStatic.RawValue + bMaterial.FrictionStatic.RawValue) / 2; break;
            case PhysicsCombineFunction.Multiply: tn = aMaterial.FrictionStatic.RawValue * bMaterial.FrictionStatic.RawValue >> 16; break;
          }

          // If the sticking impulse fits within the static coefficient times dn, it is applied in
          // full. Otherwise a sliding impulse of the dynamic coefficient times dn is applied
          // against the tangent. Example: dn=3 and a static coefficient of 0.5 allow up to 1.5, so
          // a tkn of -1 sticks.
          if (Math.Abs(tkn) < (dn * tn) >> 16) {
            fiv.X.RawValue = tn1.X.RawValue * tkn >> 16;
            fiv.Y.RawValue = tn1.Y.RawValue * tkn >> 16;
            fiv.Z.RawValue = tn1.Z.RawValue * tkn >> 16;
          } else {
            // The dynamic coefficient is combined with the FrictionCombineFunction rule, the same
            // as the static one.
            var df1 = (PhysicsCombineFunction)Math.Min((Int32)aMaterial.FrictionCombineFunction, (Int32)bMaterial.FrictionCombineFunction);
            tn = 0;
            switch (df1) {
              case PhysicsCombineFunction.Max: tn = Math.Max(aMaterial.FrictionDynamic.RawValue, bMaterial.FrictionDynamic.RawValue); break;
              case PhysicsCombineFunction.Min: tn = Math.Min(aMaterial.FrictionDynamic.RawValue, bMaterial.FrictionDynamic.RawValue); break;
              case PhysicsCombineFunction.Average: tn = (aMaterial.FrictionDynamic.RawValue + bMaterial.FrictionDynamic.RawValue) / 2; break;
              case PhysicsCombineFunction.Multiply: tn = aMaterial.FrictionDynamic.RawValue * bMaterial.FrictionDynamic.RawValue >> 16; break;
            }

            fiv.X.RawValue = (tn1.X.RawValue * -dn >> 16) * tn >> 16;
            fiv.Y.RawValue = (tn1.Y.RawValue * -dn >> 16) * tn >> 16;
            fiv.Z.RawValue = (tn1.Z.RawValue * -dn >> 16) * tn >> 16;
          }

          // Friction is applied like the normal impulse, negated for A and unchanged for B, and is
          // added to the normal velocity changes already integrated.
          if (ad) {
            between.X.RawValue = -fiv.X.RawValue;
            between.Y.RawValue = -fiv.Y.RawValue;
            between.Z.RawValue = -fiv.Z.RawValue;

            impulse.A.Integrate(ab, ref between, ref adra, useRotation);
          }

          if (bd) {
            impulse.B.Integrate(bb, ref fiv, ref bdra, useRotation);
          }

          return impulse;
        }
      }
    }
  }
}
