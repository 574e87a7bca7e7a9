using System;
using Photon.Deterministic;

namespace Quantum.Core {
  using Math = Photon.Deterministic.FPMath;
  using FP = Photon.Deterministic.FP;
  using Quaternion = Photon.Deterministic.FPQuaternion;
  using Vector3 = Photon.Deterministic.FPVector3;

  public unsafe partial class DynamicScene3D {
    internal FrameContext _contextData;
    Photon.Deterministic.FP deltaTime;
    
    Photon.Deterministic.ArrayJobProcessor.JobCallback solver;
    Photon.Deterministic.ArrayJobProcessor.JobCallback narrowPhase;
    
    private ProfilerStopwatch _profiler = new ProfilerStopwatch("Physics3D");

    // Update the scene and generate collision information.  
    public void Update(FrameBase frame, Map map, Photon.Deterministic.FP dt, ICollisionCallbacks callbacks) {
      // The broadphase is rebuilt whenever a different map is passed in.
      if (_contextData._broadphaseData3D == null || !ReferenceEquals(_contextData._broadphaseData3D._map, map)) {
        _contextData._broadphaseData3D = new BroadphaseData3D();
        _contextData._broadphaseData3D.InitBroadphase(map, this);
      }
      
      if ((*_settings).Substeps <= 1) {
        RunUpdate(frame, map, dt, callbacks);
      } else {
        // For example, dt 1/60 with 4 substeps gives 1/240 per substep. The integer division
        // rounds the raw value down.
        dt.RawValue = dt.RawValue / (*_settings).Substeps;

        // Each substep runs broadphase, narrow phase and solve again from the current positions.
        for (int subStep = (*_settings).Substeps - 1; subStep >= 0; subStep--) {
          RunUpdate(frame, map, dt, callbacks);
        }
      }

      // Make the Force On Object zero (as forces applled are now calculated)
      // so that it's value doesn't accumulate throughout frames
      for (int i = _dynamicEntities.Length - 1; i >= 0; i--) {
        // Forces are cleared only after all substeps, so a force set once acts during every
        // substep of the frame.
        _dynamicEntities[i].DynamicBody->Force = FPVector3.Zero;
        _dynamicEntities[i].DynamicBody->Torque = FPVector3.Zero;
      }
    }

    private void RunUpdate(FrameBase frame, Map map, FP dt, ICollisionCallbacks callbacks) {
      deltaTime.RawValue = dt.RawValue;
      
      // Half of dt in 16.16 format, for example 1/60 gives 1/120. Forces are applied in two half
      // steps, one on each side of the solve.
      FP dtHalf = new FP() {
        RawValue = ((dt.RawValue * FP._0_50.RawValue) >> 16)
      };
      
      // Generate collision Information for attached objects
      _contextData._broadphaseData3D.FindCollisionsWithBroad(frame, this, callbacks);

      // Generate detailed manifolds
      GenerateManifolds(frame, callbacks);

      // Apply the forces to move the objects
      IntegrateForces(dtHalf);

      // Assign the objets to island of contacts
      GenerateIslands(_dynamicEntities, _dynamicEntities.Length, dt);

      // Apply Impluse to move objects to avoid from getting into physical contact
      // This applies impulse when island concept off or on.
      SolveManifolds(frame);

      // Update velocities of gameObjects after calculating impulses
      // Remember Force & Impulse are not same thing!
      IntegrateVelocity(dt);

      // Apply the forces again for friction.
      IntegrateForces(dtHalf);

      // for those objects which are still intersecting eachoter after collision
      // do small amounts of position change so that they don't look
      // like they're intersecting each other
      PositionCorrection(map.WorldExtent);

      // Check for sleeping objects.
      DoSleepDetection(_dynamicEntities, _dynamicEntities.Length, dt);
    }

    // In documenting system, Explicit euler methods are always problematic, 
    // however for graphics application (rather than actual physic modeling)
    // euler method should serve enough.
    // For accurate simulations, this needs to be RK4 implemented

    private unsafe void PositionCorrection(long worldExtents) {

      // Penetration up to slop is left alone so resting contacts do not jitter.
      FP c_slop = FP._0_05; // usually 0.02-0.1
      FP c_percent = FP._0_33; // between 0.2 to 0.8 usually

      // Positions are kept within plus or minus (worldExtents-1). For example, worldExtents 1024
      // allows plus or minus 1023.
      long ws = (worldExtents - 1) << 16;
      long We = -ws;

      // for raw value for calulcations
      long slopV = c_slop.RawValue;
      long slackness = c_percent.RawValue;

      // residual intersection after discrete collusion
      for (int i = _contextData._contacts.Count - 1; i >= 0; i--) {
        Manifold3D m = _contextData._contacts[i];

        // correct position of pair
        long im1 = m.A.DynamicBody->MassInverse.RawValue;
        long im2 = m.B.DynamicBody->MassInverse.RawValue;
        // ac = PenetrationValue - Slop
        long ac = System.Math.Max(m.Penetration.RawValue - slopV, 0);
        // The correction is shared by inverse mass, so a body with inverse mass 0 does not move.
        long btd = ((ac << 16)/ (im1 + im2)) * slackness >> 16;
        long xd = (m.ContactNormal.X.RawValue * btd) >> 16;
        long yd = (m.ContactNormal.Y.RawValue * btd) >> 16;
        long zd = (m.ContactNormal.Z.RawValue * btd) >> 16;

        // The transform is copied, changed and written back whole.
        var tra = *m.A.Transform3D;
        tra.Position.X.RawValue -= (xd * im1) >> 16;
        tra.Position.Y.RawValue -= (yd * im1) >> 16;
        tra.Position.Z.RawValue -= (zd * im1) >> 16;
        *m.A.Transform3D = tra;

        var trb = *m.B.Transform3D;
        trb.Position.X.RawValue += (xd * im2) >> 16;
        trb.Position.Y.RawValue += (yd * im2) >> 16;
        trb.Position.Z.RawValue += (zd * im2) >> 16;
        *m.B.Transform3D = trb;

        // Each contact is released after it is used, so _contacts can be cleared safely
        // afterwards.
        ReleasePair(m);
      }
      _contextData._contacts.Clear();

      for (int i = _dynamicEntities.Length - 1; i >= 0; i--) {
        var e = _dynamicEntities[i];
        if (e.DynamicBody->Status == DynamicBodyStatus.Static) {
          continue;
        }

        var tra = *e.Transform3D;
        // A body that leaves the world bounds is clamped back and its velocity is zeroed, so it
        // cannot keep pushing outward.
        if (tra.Position.X.RawValue < We || tra.Position.X.RawValue > ws ||
            tra.Position.Y.RawValue < We || tra.Position.Y.RawValue > ws ||
            tra.Position.Z.RawValue < We || tra.Position.Z.RawValue > ws
        ) {
          // clamp the object back inside the world extents
          tra.Position.X.RawValue = Photon.Deterministic.FPMath.Clamp(tra.Position.X.RawValue, We, ws);
          tra.Position.Y.RawValue = Photon.Deterministic.FPMath.Clamp(tra.Position.Y.RawValue, We, ws);
          tra.Position.Z.RawValue = Photon.Deterministic.FPMath.Clamp(tra.Position.Z.RawValue, We, ws);
          *e.Transform3D = tra;

          e.DynamicBody->Velocity = FPVector3.Zero;
        }
      }
    }

    private void IntegrateForces(FP dt) {
      for (int i = _dynamicEntities.Length - 1; i >= 0; i--) {
        DynamicBody3D* b = _dynamicEntities[i].DynamicBody;
        // Static, sleeping and infinite-mass bodies get neither force nor gravity.
        if (b->Status == DynamicBodyStatus.Static || b->Status == DynamicBodyStatus.Asleep || b->MassInverse.RawValue == 0) {
          continue;
        }
        // V = DeltaP /dt = (F/m)*dt
        // newDeltaP = F/m
        // V = deltaP / dt = (F/m)
        b->Velocity.X.RawValue += (((b->Force.X.RawValue * b->MassInverse.RawValue) >> 16) + _settings->Gravity.X.RawValue) * dt.RawValue >> 16;
        b->Velocity.Y.RawValue += (((b->Force.Y.RawValue * b->MassInverse.RawValue) >> 16) + _settings->Gravity.Y.RawValue) * dt.RawValue >> 16;
        b->Velocity.Z.RawValue += (((b->Force.Z.RawValue * b->MassInverse.RawValue) >> 16) + _settings->Gravity.Z.RawValue) * dt.RawValue >> 16;

        if (_settings->UseAngularVelocity && !b->PhysicsMaterial.RotationFreeze) {
          b->AngularVelocity = b->AngularVelocity + b->Torque * b->InertiaInverse * dt;
        }
      }
    }

    private void IntegrateVelocity(FP dt) {
      for (int i = _dynamicEntities.Length - 1; i >= 0; i--) {
        DynamicBody3D* b = _dynamicEntities[i].DynamicBody;
        // The same skip rules as IntegrateForces, plus bodies with no shape.
        if (b->Shape.Type == DynamicShape3DType.None || b->Status == DynamicBodyStatus.Static || b->Status == DynamicBodyStatus.Asleep || b->MassInverse.RawValue == 0) {
          continue;
        }

        var t = _dynamicEntities[i].Transform3D;

        // Explicit Euler step: the position uses the velocity after the solve.
        t->Position.X.RawValue += b->Velocity.X.RawValue * dt.RawValue >> 16;
        t->Position.Y.RawValue += b->Velocity.Y.RawValue * dt.RawValue >> 16;
        t->Position.Z.RawValue += b->Velocity.Z.RawValue * dt.RawValue >> 16;

        // Solving objects velocity by multipying with drag (suggested by Photon Engine)
        PhysicsMaterial mat = (PhysicsMaterial)DB.FastUnsafe[b->MaterialId];
        // Linear damping factor 1 - dt*drag. For example, dt 1/60 and drag 0.6 give 0.99 per step.
        // If dt*drag is above 1 the factor turns negative.
        long Dv = FP._1.RawValue - ((dt.RawValue * mat.Drag.RawValue) >> 16);
        b->Velocity.X.RawValue = (b->Velocity.X.RawValue * Dv) >> 16;
        b->Velocity.Y.RawValue = (b->Velocity.Y.RawValue * Dv) >> 16;
        b->Velocity.Z.RawValue = (b->Velocity.Z.RawValue * Dv) >> 16;

        // Quaternion.CreateFromYawPitchRoll method requires (yaw, pitch, roll) where, Yaw aroudn Y axis and so on
        // (YawY, PitchX, RollZ)
        if (_settings->UseAngularVelocity && !mat.RotationFreeze) {
          // Angular velocity components are passed in (Y, X, Z) order to match yaw, pitch and
          // roll.
          t->Rotation = t->Rotation * Quaternion.CreateFromYawPitchRoll((b->AngularVelocity.Y * dt),
                                                                       (b->AngularVelocity.X * dt),
                                                                       (b->AngularVelocity.Z * dt));

          // Renormalising keeps rounding error from building up in the quaternion.
          t->Rotation = t->Rotation.Normalized;

          // Drag angular applied in Angular velocity
          b->AngularVelocity = b->AngularVelocity * (FP._1 - dt * b->PhysicsMaterial.DragAngular);
        }
      }
    }

    // Computes the Linear Impulse to be applied in the two colliding objects
    private void ComputeLinearImpulse(Manifold3D m, FP dt, FPVector3 cp, ref FPVector3 totalImpulseB, ref FPVector3 totalImpulseA) {
      // normal defines direction of the vector pointing FROM object A to object B
      Vector3 nrm = m.ContactNormal;

      // Vector from the first object to the contact point
      DynamicBody3D* b0 = m.A.DynamicBody;
      PhysicsMaterial mat0 = (PhysicsMaterial)DB.FastUnsafe[b0->MaterialId];
      // Vector from the second object to the contact point
      DynamicBody3D* b1 = m.B.DynamicBody;
      PhysicsMaterial mat1 = (PhysicsMaterial)DB.FastUnsafe[b1->MaterialId];

      // The Coefficient of restitution CoR is a ratio of the finial to initial speed at which a body rebounds from an impact.
      // The smallest restitution of the two contact materials is used.
      long cor = mat0.Restitution.RawValue < mat1.Restitution.RawValue ? mat0.Restitution.RawValue : mat1.Restitution.RawValue;

      Vector3 mr0 = default;
      mr0.X.RawValue = cp.X.RawValue - m.A.Transform3D->Position.X.RawValue;
      mr0.Y.RawValue = cp.Y.RawValue - m.A.Transform3D->Position.Y.RawValue;
      mr0.Z.RawValue = cp.Z.RawValue - m.A.Transform3D->Position.Z.RawValue;

      Vector3 mr1 = default;
      mr1.X.RawValue = cp.X.RawValue - m.B.Transform3D->Position.X.RawValue;
      mr1.Y.RawValue = cp.Y.RawValue - m.B.Transform3D->Position.Y.RawValue;
      mr1.Z.RawValue = cp.Z.RawValue - m.B.Transform3D->Position.Z.RawValue;

      // Let's calculate the velocity of B relatvie to A (closing velocity of B)
      // Actually, it should not depend which body is A and B to get correct results. It is just easier to visualize the formulas/calculations ... I guess.
      // Also, as we calculate linear impulse for contact point (so, only for single point), we also may add rotation velocities
      Vector3 cv = FPVector3.Zero;
      if (_settings->UseAngularVelocity) {
        cv = ((b1->Velocity + Vector3.Cross(b1->AngularVelocity, mr1)) - (b0->Velocity + Vector3.Cross(b0->AngularVelocity, mr0)));
      }
      else {
        cv.X.RawValue = b1->Velocity.X.RawValue - b0->Velocity.X.RawValue;
        cv.Y.RawValue = b1->Velocity.Y.RawValue - b0->Velocity.Y.RawValue;
        cv.Z.RawValue = b1->Velocity.Z.RawValue - b0->Velocity.Z.RawValue;
      }

      // Slow contacts get no bounce. For example, gravity 9.81 and dt 1/60 give a threshold of
      // about 1.6, so a closing speed below about 1.27 has its restitution set to zero. This stops
      // resting bodies from bouncing.
      FP cvSqrMag = (*_settings).Gravity.SqrMagnitude * (dt) + FP.Epsilon;
      if (cv.SqrMagnitude < cvSqrMag) {
        cor = 0;
      }

      FP cvn = Vector3.Dot(cv, nrm);

      // Now, we check if objects are moving away from each other.
      // If so, impulse is not required, we may simply return.
      // Without this check + if we try to resolve ncv, we'll get weird objects movement, where collisions are repelling objects each other instead of resolving impulses
      if (cvn.RawValue > 0) {
        return;
      }

      // if there is a current velocity at the point of impact between objects, then
      // calulate the impulse different for both objcets, by the effect of their velocity and angular velocity and its
      // direction and factoring it by their amount that they penetrated and both of their Restitution

      Vector3 rw_x_n0 = Vector3.Cross(mr0, m.ContactNormal);
      Vector3 rw_x_n1 = Vector3.Cross(mr1, m.ContactNormal);
      // The effective inverse mass at the contact point. Inertia is treated as a single scalar for
      // each body.
      FP invMassSum = b0->MassInverse + b1->MassInverse + rw_x_n0.SqrMagnitude * b0->InertiaInverse + rw_x_n1.SqrMagnitude * b1->InertiaInverse;

      // impulse towards the normal direction
      // j = -(1+e)(vb-va).n / ((1/ma) + (1/mb))
      // raw (t/d)
      // b1, b2 = changeing in velocities after collison
      // va, vb = velocities of objects at the point of collison, va = b1.Velocity.RawValue
      // ma, mb = masses of objects
      // n is the normal point on which the collison appeared
      // j = impulse
      long im = -((FP._1.RawValue + cor) * cvn.RawValue) >> 16;
      // If both inverse masses are 0 and there is no rotation term, this divides by zero.
      im = (im << 16) / invMassSum.RawValue;

      // impulse vector
      Vector3 impulse = default;
      impulse.X.RawValue = (m.ContactNormal.X.RawValue * im) >> 16;
      impulse.Y.RawValue = (m.ContactNormal.Y.RawValue * im) >> 16;
      impulse.Z.RawValue = (m.ContactNormal.Z.RawValue * im) >> 16;

      IntegrateLinearImpulse(impulse,     mr1, ref totalImpulseB);
      IntegrateLinearImpulse(-impulse,    mr0, ref totalImpulseA);

      // Friction impulse.
      if (_settings->UseAngularVelocity) {
        // current tangent vector on point of collision
        Vector3 tan = cv - m.ContactNormal * Vector3.Dot(cv, m.ContactNormal); // Hit velocity on eachother, frictional velocity


        // if tangent small (0.01m^2 =near 0 velocity on the point of collison), ignore
        if (tan.SqrMagnitude <= FP._0_01 * FP._0_01) {
          return;
        }

        // normalize the tangent length to unit length
        tan = FPVector3.Normalize(tan);

        // j = -(vb-va).T / ((1/ma) + (1/mb))
        // j = -Vt / ((1/ma) + (1/mb))
        FP jcvt = -Vector3.Dot(cv, tan);
        jcvt /= invMassSum;

        // if tangent small (0.01m^2 =near 0 velocity on the point of collison -> impulse), ignore
        if (jcvt == FP._0) {
          return;
        }

        // j > Vt * m = impulse
        // Vt = (μd * N)
        // μd = Sqr(μsa * μsb)
        // N is normal
        // m is m0 + m1 + (r0 * T)^2 * Io + (r1 * T^2 * I1)
        // μs is used in ramping impulse from Stastic to Static when velocity is (near zero)
        //  
        // when impulse sum is greater than impulse (velocity at the point of collision), use static frictional force
        // Else; objects are moving at too much speed for frictional stuff to come in between their collision point
        FP sf = Math.Sqrt(mat0.FrictionStatic * mat1.FrictionStatic);
        // Static friction when the impulse needed to stop sliding is within the static cone.
        // Otherwise the dynamic coefficient times the normal impulse is used. Both coefficients
        // are the geometric mean of the two materials.
        if (Math.Abs(jcvt) < FP.FromRaw(im) * sf) {
          impulse = tan * jcvt;
        }
        else {
          // normal 
          long df = Math.SqrtRaw(mat0.FrictionDynamic.RawValue * mat1.FrictionDynamic.RawValue >> 16);

          impulse.X.RawValue = ((tan.X.RawValue * -im >> 16) * df) >> 16;
          impulse.Y.RawValue = ((tan.Y.RawValue * -im >> 16) * df) >> 16;
          impulse.Z.RawValue = ((tan.Z.RawValue * -im >> 16) * df) >> 16;
        }

        IntegrateLinearImpulse(impulse,     mr1, ref totalImpulseB);
        IntegrateLinearImpulse(-impulse,    mr0, ref totalImpulseA);
      }
    }

    // Similiar to the Linear Impulse given above, the Angular Impulse is to calculate
    // the change in the object's velocity on the collision point

    private void ComputeAngularImpulse(Manifold3D m, FP dt, FPVector3 cp, ref FPVector3 totalAngularImpulseB, ref FPVector3 totalAngularImpulseA) {
      // normal defines direction of the vector pointing FROM object A to object B
      Vector3 nrm = m.ContactNormal;

      // Vector from the first object to the contact point
      DynamicBody3D* b0 = m.A.DynamicBody;
      PhysicsMaterial mat0 = (PhysicsMaterial)DB.FastUnsafe[b0->MaterialId];
      // Vector from the second object to the contact point
      DynamicBody3D* b1 = m.B.DynamicBody;
      PhysicsMaterial mat1 = (PhysicsMaterial)DB.FastUnsafe[b1->MaterialId];

      // The Coefficient of restitution CoR is a ratio of the finial to initial speed at which a body rebounds from an impact.
      // The smallest restitution of the two contact materials is used.
      long cor = mat0.Restitution.RawValue < mat1.Restitution.RawValue ? mat0.Restitution.RawValue : mat1.Restitution.RawValue;

      Vector3 mr0 = default;
      mr0.X.RawValue = cp.X.RawValue - m.A.Transform3D->Position.X.RawValue;
      mr0.Y.RawValue = cp.Y.RawValue - m.A.Transform3D->Position.Y.RawValue;
      mr0.Z.RawValue = cp.Z.RawValue - m.A.Transform3D->Position.Z.RawValue;

      Vector3 mr1 = default;
      mr1.X.RawValue = cp.X.RawValue - m.B.Transform3D->Position.X.RawValue;
      mr1.Y.RawValue = cp.Y.RawValue - m.B.Transform3D->Position.Y.RawValue;
      mr1.Z.RawValue = cp.Z.RawValue - m.B.Transform3D->Position.Z.RawValue;

      // Let's calculate the velocity of B relatvie to A (closing velocity of B)
      // Actually, it should not depend which body is A and B to get correct results. It is just easier to visualize the formulas/calculations
      // Also, as we calculate linear impulse for contact point (so, only for single point), we also may add rotation velocities
      Vector3 cv = FPVector3.Zero;

      cv = ((b1->Velocity + Vector3.Cross(b1->AngularVelocity, mr1)) - (b0->Velocity + Vector3.Cross(b0->AngularVelocity, mr0)));

      FP cvSqrMag = (*_settings).Gravity.SqrMagnitude * (dt) + FP.Epsilon;
      if (cv.SqrMagnitude < cvSqrMag) {
        cor = 0;
      }

      FP cvn = Vector3.Dot(cv, nrm);

      // Now, we check if objects are moving away from each other.
      // If so, impulse is not required, we may simply return.
      // Without this check + if we try to resolve ncv, we'll get weird objects movement, where collisions are repelling objects each other instead of resolving impulses
      if (cvn.RawValue > 0) {
        return;
      }

      // if there is a current velocity at the point of impact between objects, then
      // calulate the impulse different for both objcets, by the effect of their velocity and angular velocity and its
      // direction and factoring it by their amount that they penetrated and both of their Restitution

      Vector3 rw_x_n0 = Vector3.Cross(mr0, m.ContactNormal);
      Vector3 rw_x_n1 = Vector3.Cross(mr1, m.ContactNormal);
      FP invMassSum = b0->MassInverse + b1->MassInverse + rw_x_n0.SqrMagnitude * b0->InertiaInverse + rw_x_n1.SqrMagnitude * b1->InertiaInverse;

      // impulse towards the normal direction
      // j = -(1+e)(vb-va).n / ((1/ma) + (1/mb))
      // raw (t/d)
      // b1, b2 = changeing in velocities after collison
      // va, vb = velocities of objects at the point of collison, va = b1.Velocity.RawValue
      // ma, mb = masses of objects
      // n is the normal point on which the collison appeared
      // j = impulse
      long im = -((FP._1.RawValue + cor) * cvn.RawValue) >> 16;
      im = (im << 16) / invMassSum.RawValue;

      // impulse vector
      Vector3 impulse = default;
      impulse.X.RawValue = (m.ContactNormal.X.RawValue * im) >> 16;
      impulse.Y.RawValue = (m.ContactNormal.Y.RawValue * im) >> 16;
      impulse.Z.RawValue = (m.ContactNormal.Z.RawValue * im) >> 16;


      if (!mat1.RotationFreeze) {
        IntegrateAngularImpulse(impulse,     mr1, ref totalAngularImpulseB);
      }

      if (!mat0.RotationFreeze) {
        IntegrateAngularImpulse(-impulse, mr0, ref totalAngularImpulseA);
      }

      // Friction impulse.

      if (_settings->UseAngularVelocity) {
        // current tangent vector on point of collision
        Vector3 tan = cv - m.ContactNormal * Vector3.Dot(cv, m.ContactNormal); // Hit velocity on eachother, frictional velocity


        // if tangent small (0.01m^2 =near 0 velocity on the point of collison), ignore
        if (tan.SqrMagnitude <= FP._0_01 * FP._0_01) {
          return;
        }

        // normalize the tangent length to unit length
        tan = FPVector3.Normalize(tan);

        // j = -(vb-va).T / ((1/ma) + (1/mb))
        // j = -Vt / ((1/ma) + (1/mb))
        FP jcvt = -Vector3.Dot(cv, tan);
        jcvt /= invMassSum;

        // if tangent small (0.01m^2 =near 0 velocity on the point of collison -> impulse), ignore
        if (jcvt == FP._0) {
          return;
        }

        // j > Vt * m = impulse
        // Vt = (μd * N)
        // μd = Sqr(μsa * μsb)
        // N is normal
        // m is m0 + m1 + (r0 * T)^2 * Io + (r1 * T^2 * I1)
        // μs is used in ramping impulse from Stastic to Static when velocity is (near zero)
        //  
        // when impulse sum is greater than impulse (velocity at the point of collision), use static frictional force
        // Else; objects are moving at too much speed for frictional stuff to come in between their collision point
        FP sf = Math.Sqrt(mat0.FrictionStatic * mat1.FrictionStatic);
        if (Math.Abs(jcvt) < FP.FromRaw(im) * sf) {
          impulse = tan * jcvt;
        }
        else {
          // normal 
          long df = Math.SqrtRaw(mat0.FrictionDynamic.RawValue * mat1.FrictionDynamic.RawValue >> 16);

          impulse.X.RawValue = ((tan.X.RawValue * -im >> 16) * df) >> 16;
          impulse.Y.RawValue = ((tan.Y.RawValue * -im >> 16) * df) >> 16;
          impulse.Z.RawValue = ((tan.Z.RawValue * -im >> 16) * df) >> 16;
        }

        if (!mat1.RotationFreeze) {
          IntegrateAngularImpulse(impulse,     mr1, ref totalAngularImpulseB);
        }

        if (!mat0.RotationFreeze) {
          IntegrateAngularImpulse(-impulse, mr0, ref totalAngularImpulseA);
        }
      }
    }

    /// <summary>
    /// The linear impulse uses the mean contact point once. The angular impulse sums over every
    /// point and is then averaged by divNoPts, for example halved when there are two points.
    /// </summary>
    private void ApplyImpulse(Manifold3D m, FP dt) {
      // No contact points means no contact position, and AvgContact would divide by zero.
      if (m.contactPointsSize == 0) {
        return;
      }
      FP divNoPts = FP._1 / m.contactPointsSize;
      var totalAngularImpulseB = Vector3.Zero;
      var totalAngularImpulseA = Vector3.Zero;
      if (_settings->UseAngularVelocity) {
        for (int i = 0; i < m.contactPointsSize; i++) {
          ComputeAngularImpulse(m, dt, m.contactPoints[i].point, ref totalAngularImpulseB, ref totalAngularImpulseA);
        }
      }

      Vector3 impulseTotalA = Vector3.Zero;
      Vector3 impulseTotalB = Vector3.Zero;
      ComputeLinearImpulse(m, dt, m.AvgContact, ref impulseTotalB, ref impulseTotalA);
      // Kinematic bodies still take part in the maths but receive no impulse.
      if (!m.B.DynamicBody->IsKinematic) {
        ApplyImpulseToBody(m.B.DynamicBody, impulseTotalB, totalAngularImpulseB * divNoPts);
      }

      if (!m.A.DynamicBody->IsKinematic) {
        ApplyImpulseToBody(m.A.DynamicBody, impulseTotalA, totalAngularImpulseA * divNoPts);
      }
    }

    private void ApplyImpulseToBody(DynamicBody3D* b, FPVector3 impulse, FPVector3 impulseAngular) {
      // Any non-zero impulse wakes a sleeping body, so contacts with moving bodies keep the chain
      // awake.
      if (impulse.SqrMagnitude.RawValue > 0 || impulseAngular.SqrMagnitude.RawValue > 0) {
        b->WakeUpInternal();
      }

      b->Velocity.X.RawValue += (impulse.X.RawValue * b->MassInverse.RawValue) >> 16;
      b->Velocity.Y.RawValue += (impulse.Y.RawValue * b->MassInverse.RawValue) >> 16;
      b->Velocity.Z.RawValue += (impulse.Z.RawValue * b->MassInverse.RawValue) >> 16;

      if (_settings->UseAngularVelocity && !b->PhysicsMaterial.RotationFreeze) {
        b->AngularVelocity = b->AngularVelocity + b->InertiaInverse * impulseAngular;
      }
    }

    private void IntegrateAngularImpulse(Vector3 im, Vector3 cv, ref Vector3 impulseAngularTotal) {
      // force directed towards the distance between the two contact points
      // dm = r x impulse
      impulseAngularTotal = impulseAngularTotal + Vector3.Cross(cv, im);
    }
    
    /// <summary>
    /// cv is not used. Linear impulses add no matter where they act.
    /// </summary>
    private void IntegrateLinearImpulse(Vector3 im, Vector3 cv, ref Vector3 impulseTotal) {
      impulseTotal.X.RawValue += im.X.RawValue;
      impulseTotal.Y.RawValue += im.Y.RawValue;
      impulseTotal.Z.RawValue += im.Z.RawValue;
    }
  }
}
