/*
 * Advances a deterministic 2D rigid-body simulation in fixed point, where raw values carry 16
 * fractional bits, so every raw product is shifted right by 16. Update splits the step into
 * substeps and runs the same pipeline in each one. Broadphase pairs become manifolds through the
 * shape-pair solver table, and callbacks are raised for them. Forces are integrated, islands are
 * built, impulses are solved, velocities are integrated, and then come position correction and
 * sleep detection. Manifolds move from the context's pair list into a trigger list or a dynamics
 * list, and each is returned to the pool with ReleasePair once consumed. Per-thread scratch in
 * ThreadLocals lets narrowphase pairs run in parallel.
 */
using System;
using Photon.Deterministic;

namespace Quantum.Core {
  public partial class DynamicScene {
    private const Int32 LAYER_COUNT = 32;

    /// <summary>
    /// Entities walked by every integration, correction and sleep pass. Each element carries raw
    /// pointers to its body and transform, and the passes write through these pointers.
    /// </summary>
    internal DynamicSceneEntity[] _dynamicEntities;
    /// <summary>
    /// Set only by the three-argument constructor. Update, the integrators and the solvers all
    /// dereference it, so it must point at live settings before any of them runs.
    /// </summary>
    internal unsafe DynamicSceneSettings* _settings;
    /// <summary>
    /// Shared per-scene state: the broadphase, the pair and manifold lists, islands, pools and the
    /// overlap sequence counter used by queries.
    /// </summary>
    internal FrameContext _contextData;
    /// <summary>
    /// Copy of the current substep's dt stored by RunUpdate, so that SolveManifolds and
    /// ProcessIsland, which take no dt argument, solve with the same step.
    /// </summary>
    private FP deltaTime;

    public DynamicSceneEntity[] DynamicEntities {
      get { return _dynamicEntities; }
    }

    /// <summary>
    /// Builds the solver table but assigns no settings or entities. A scene made this way cannot
    /// run Update until those are provided.
    /// </summary>
    public DynamicScene(FrameContext context) {
      _contextData      = context;
      InitCollisionSolvers();
    }
    
    /// <summary>
    /// Chains to the context constructor first, so the collision solver table already exists when
    /// Init runs.
    /// </summary>
    public unsafe DynamicScene(DynamicSceneSettings* settings, DynamicSceneEntity[] dynamicEntities, FrameContext context) : this(context) {
      _settings      = settings;
      _dynamicEntities   = dynamicEntities;
      Init();
    }

    /// <summary>
    /// Does nothing until the first Update has created the broadphase data.
    /// </summary>
    public void WakeUpCells(FPVector2 position, FP radius) {
      if (_contextData._broadphaseData2D != null) {
        _contextData._broadphaseData2D.WakeUpCells(position, radius);
      }
    }

    /// <summary>
    /// Runs one full step. The broadphase is rebuilt on demand, dt is divided across the substeps,
    /// and accumulated forces and torques are cleared at the end.
    /// </summary>
    public unsafe void Update(FrameBase frame, Map map, FP dt, ICollisionCallbacks callbacks) {
      // The map is compared by reference, so passing a different but equal Map object still
      // discards and rebuilds the broadphase.
      if (_contextData._broadphaseData2D == null || !ReferenceEquals(_contextData._broadphaseData2D._map, map)) {
        _contextData._broadphaseData2D = new BroadphaseData2D();
        _contextData._broadphaseData2D.InitBroadphase(map, this);
      }

      if ((*_settings).Substeps > 1) {
        // Integer division of the raw value drops the remainder. For example, dt 1.0 (65536) over
        // 4 substeps gives 16384 each. Over 3 substeps it gives 21845 each, so 65535 raw is
        // simulated in total.
        dt.RawValue = dt.RawValue / (*_settings).Substeps;
        // The counter only repeats RunUpdate Substeps times and is not passed on.
        for (var i = (*_settings).Substeps - 1; i >= 0; --i) {
          RunUpdate(frame, map, dt, callbacks);
        }
      } else {
        RunUpdate(frame, map, dt, callbacks);
      }

      // forces only last for one update
      for (var i = _dynamicEntities.Length - 1; i >= 0; --i) {
        // Clearing happens after all substeps, so a force set before Update acts in every substep
        // of that call and then stops.
        var body = _dynamicEntities[i].DynamicBody;
        body->Force = default(FPVector2);
        body->Torque = default(FP);
      }
    }

    /// <summary>
    /// One substep. The order matters: manifolds need the broad pairs, islands read
    /// _manifoldDynamics before PositionCorrection releases and clears it, and sleep detection
    /// needs the islands built earlier in the step.
    /// </summary>
    private unsafe void RunUpdate(FrameBase frame, Map map, FP dt, ICollisionCallbacks callbacks) {
      // Stored for SolveManifolds and ProcessIsland, which read deltaTime instead of taking dt.
      deltaTime.RawValue = dt.RawValue;

      FP halfDt = default;
      // Forces are applied as two half steps around impulse solving and velocity integration. For
      // example, dt raw 16384 gives halfDt 8192, and both halves together add a full dt of
      // acceleration.
      halfDt.RawValue = dt.RawValue * FP._0_50.RawValue >> 16;

      // Must run before GenerateManifolds, which consumes and then clears _pairs.
      _contextData._broadphaseData2D.FindCollisionsWithBroad(frame, this);
      GenerateManifolds(frame);
      // Runs before solving, so trigger manifolds are already released and only solid contacts
      // reach the island and impulse passes.
      ExecuteCallbacks(callbacks);
      IntegrateForces(halfDt);
      GenerateIslands(_dynamicEntities, _dynamicEntities.Length, dt);

      // Sequential impulses: every non-ignored manifold is solved once per iteration. With
      // SolverIterations at 0 or below, no impulses are applied.
      for (var iterations = (*_settings).SolverIterations - 1; iterations >= 0; --iterations) {
        for (var i = _contextData._manifoldDynamics.Count - 1; i >= 0; --i) {
          if (_contextData._manifoldDynamics[i].Ignore == false) {
            ApplyImpulse(_contextData._manifoldDynamics[i], dt);
          }
        }
      }

      // Positions move using velocities already corrected by the impulses, so bodies in contact
      // stop approaching before they move.
      IntegrateVelocity(dt);
      IntegrateForces(halfDt);
      // Also releases every dynamic manifold, so nothing may read _manifoldDynamics after this
      // call.
      PositionCorrection(map.WorldExtent);
      DoSleepDetection(_dynamicEntities, _dynamicEntities.Length, dt);
    }

    /// <summary>
    /// Trigger manifolds are reported and released at once. Solid manifolds are reported only when
    /// RaiseCollisionEvent is set, and they stay in the list for the solver.
    /// </summary>
    private void ExecuteCallbacks(ICollisionCallbacks callbacks) {
      for (var i = _contextData._manifoldsTriggers.Count - 1; i >= 0; --i) {
        Manifold m = _contextData._manifoldsTriggers[i];
        callbacks.OnTrigger(m);
        ReleasePair(m);
      }

      // Cleared after every trigger manifold has been released, so the list holds no pooled
      // objects that could be reused.
      _contextData._manifoldsTriggers.Clear();

      for (var i = _contextData._manifoldDynamics.Count - 1; i >= 0; --i) {
        Manifold m = _contextData._manifoldDynamics[i];
        if (m.RaiseCollisionEvent) {
          callbacks.OnCollision(m);
        }
      }
    }

    /// <summary>
    /// Pushes overlapping bodies apart by a share of the penetration beyond the allowance, split by
    /// inverse mass. It then releases all dynamic manifolds and clamps active bodies to the world
    /// bounds.
    /// </summary>
    private unsafe void PositionCorrection(Int64 worldExtents) {
      var allowance  = (*_settings).PenetrationAllowance.RawValue;
      var correction = (*_settings).PenetrationCorrection.RawValue;

      for (var i = _contextData._manifoldDynamics.Count - 1; i >= 0; --i) {
        Manifold m = _contextData._manifoldDynamics[i];
        if (m.Ignore) {
          ReleasePair(m);
        } else {
          // An inverse mass of zero makes that body immovable here, so only the other body is
          // pushed.
          var massInverseA = m.A.DynamicBody->MassInverse.RawValue;
          var massInverseB = m.B.DynamicBody->MassInverse.RawValue;
          // amount = max(penetration - allowance, 0) / (invA + invB) * correction. For example,
          // penetration 0.1 (6554), allowance 0.01 (655), both inverse masses 1 and correction 0.4
          // give 2949, then 1179 raw. Each body moves about 0.018, which together closes 40% of
          // the 0.09 excess.
          var amount = (Math.Max(m.Penetration.RawValue - allowance, 0L) << 16) / (massInverseA + massInverseB) * correction >> 16;
          var correctionX = m.ContactNormal.X.RawValue * amount >> 16;
          var correctionY = m.ContactNormal.Y.RawValue * amount >> 16;

          var transformA = m.A.Transform2D;
          // A is moved against the contact normal and B along it, which keeps the normal pointing
          // from A to B.
          transformA->Position.X.RawValue -= correctionX * massInverseA >> 16;
          transformA->Position.Y.RawValue -= correctionY * massInverseA >> 16;

          var transformB = m.B.Transform2D;
          transformB->Position.X.RawValue += correctionX * massInverseB >> 16;
          transformB->Position.Y.RawValue += correctionY * massInverseB >> 16;

          ReleasePair(m);
        }
      }

      // Every manifold in the list was released above, so clearing leaves no entry that points
      // into the pool.
      _contextData._manifoldDynamics.Clear();

      // keep active bodies inside the world
      var max = (worldExtents - 1L) << 16;
      // The bounds are symmetric. For example, a world extent of 64 limits both axes to [-63, 63].
      var min = -max;
      for (var i = _dynamicEntities.Length - 1; i >= 0; --i) {
        var e = _dynamicEntities[i];
        if (e.DynamicBody->Status == DynamicBodyStatus.Active) {
          var t = e.Transform2D;
          if (t->Position.X.RawValue < min || t->Position.X.RawValue > max || t->Position.Y.RawValue < min || t->Position.Y.RawValue > max) {
            t->Position.X.RawValue = FPMath.Clamp(t->Position.X.RawValue, min, max);
            t->Position.Y.RawValue = FPMath.Clamp(t->Position.Y.RawValue, min, max);
            // Velocity is zeroed on clamping, so the body does not keep pushing into the boundary
            // on later steps.
            e.DynamicBody->Velocity = FPVector2.Zero;
          }
        }
      }
    }

    /// <summary>
    /// Adds (force * inverseMass + gravity) * dt to velocity, and torque * inverseInertia * dt to
    /// angular velocity. Disabled and sleeping bodies are skipped, and so are bodies with zero
    /// inverse mass, so those receive no gravity.
    /// </summary>
    private unsafe void IntegrateForces(FP dt) {
      for (var i = _dynamicEntities.Length - 1; i >= 0; --i) {
        var b = _dynamicEntities[i].DynamicBody;
        if (b->Status != DynamicBodyStatus.Disabled && b->Status != DynamicBodyStatus.Asleep && b->MassInverse.RawValue != 0) {
          b->Velocity.X.RawValue += (((b->Force.X.RawValue * b->MassInverse.RawValue >> 16) + (*_settings).Gravity.X.RawValue) * dt.RawValue) >> 16;
          b->Velocity.Y.RawValue += (((b->Force.Y.RawValue * b->MassInverse.RawValue >> 16) + (*_settings).Gravity.Y.RawValue) * dt.RawValue) >> 16;
          // Rotation freeze is read from the body's own PhysicsMaterial copy here, while
          // IntegrateVelocity reads it from the database asset.
          if ((*_settings).UseAngularVelocity && !b->PhysicsMaterial.RotationFreeze) {
            b->AngularVelocity.RawValue += ((b->Torque.RawValue * b->InertiaInverse.RawValue >> 16) * dt.RawValue) >> 16;
          }
        }
      }
    }

    /// <summary>
    /// Moves position and rotation by velocity * dt, then damps velocities by (1 - dt * drag).
    /// Bodies with shape None, disabled or sleeping bodies, and bodies with zero inverse mass are
    /// skipped.
    /// </summary>
    private unsafe void IntegrateVelocity(FP dt) {
      for (var i = _dynamicEntities.Length - 1; i >= 0; --i) {
        var b = _dynamicEntities[i].DynamicBody;
        if (b->Shape.Type != DynamicShapeType.None && b->Status != DynamicBodyStatus.Disabled && b->Status != DynamicBodyStatus.Asleep && b->MassInverse.RawValue != 0) {
          var t        = _dynamicEntities[i].Transform2D;
          // Drag, angular drag and rotation freeze come from the material asset looked up by
          // MaterialId.
          var material = DB.FastUnsafe<PhysicsMaterial>(b->MaterialId);

          t->Position.X.RawValue += b->Velocity.X.RawValue * dt.RawValue >> 16;
          t->Position.Y.RawValue += b->Velocity.Y.RawValue * dt.RawValue >> 16;

          if ((*_settings).UseAngularVelocity && !material.RotationFreeze) {
            t->Rotation.RawValue += b->AngularVelocity.RawValue * dt.RawValue >> 16;
            b->AngularVelocity.RawValue = b->AngularVelocity.RawValue * (FP._1.RawValue - (dt.RawValue * material.DragAngular.RawValue >> 16)) >> 16;
          }

          // For example, dt 1/60 (1092 raw) and drag 0.5 (32768) give 1092 * 32768 >> 16 = 546, so
          // drag = 64990 and velocity keeps about 99.2% per substep.
          var drag = FP._1.RawValue - (dt.RawValue * material.Drag.RawValue >> 16);
          b->Velocity.X.RawValue = b->Velocity.X.RawValue * drag >> 16;
          b->Velocity.Y.RawValue = b->Velocity.Y.RawValue * drag >> 16;

          // Each axis is snapped to zero on its own, so a body can stop on X while it still slides
          // on Y.
          if (FPMath.Abs(b->Velocity.X) < (*_settings).MinLinearIntegration) {
            b->Velocity.X = 0;
          }
          if (FPMath.Abs(b->Velocity.Y) < (*_settings).MinLinearIntegration) {
            b->Velocity.Y = 0;
          }
        }
      }
    }

    /// <summary>
    /// With two contact points, linear impulse comes from their midpoint and angular impulse from
    /// each point separately. A single contact uses one impulse for both. All three impulses are
    /// computed from the same body velocities, because they are only summed and applied at the end.
    /// </summary>
    private unsafe void ApplyImpulse(Manifold m, FP dt) {
      var impulses = new AccumulatedImpulseCollection();
      if (m.HasContactPoint2) {
        FPVector2 center = (m.ContactPoint2 + m.ContactPoint) * FP._0_50;
        impulses.Add(ComputeImpulse(m, dt, center), AccumulatedImpulseType.Linear);
        impulses.Add(ComputeImpulse(m, dt, m.ContactPoint), AccumulatedImpulseType.Angular);
        impulses.Add(ComputeImpulse(m, dt, m.ContactPoint2), AccumulatedImpulseType.Angular);
      } else {
        impulses.Add(ComputeImpulse(m, dt, m.ContactPoint), AccumulatedImpulseType.All);
      }

      // Apply adds the summed deltas to each body and wakes it when any delta is non-zero.
      impulses.A.Apply(m.A.DynamicBody);
      impulses.B.Apply(m.B.DynamicBody);
    }

    /// <summary>
    /// Computes, without changing any body, the velocity deltas for both bodies: a normal impulse
    /// with restitution, then a Coulomb friction impulse along the sliding direction.
    /// </summary>
    private unsafe AccumulatedImpulseCollection ComputeImpulse(Manifold m, FP dt, FPVector2 cp) {
      var result    = new AccumulatedImpulseCollection();
      var normal    = m.ContactNormal;
      var bodyA     = m.A.DynamicBody;
      var materialA = DB.FastUnsafe<PhysicsMaterial>(bodyA->MaterialId);
      var bodyB     = m.B.DynamicBody;
      var materialB = DB.FastUnsafe<PhysicsMaterial>(bodyB->MaterialId);

      // The lower of the two restitutions is used, so one material with zero restitution stops the
      // bounce.
      var restitution = Math.Min(materialA.Restitution.RawValue, materialB.Restitution.RawValue);

      // contact point relative to each body
      FPVector2 rA = default;
      // Lever arms from each body's position to the contact point, used for the angular terms.
      rA.X.RawValue = cp.X.RawValue - m.A.Transform2D->Position.X.RawValue;
      rA.Y.RawValue = cp.Y.RawValue - m.A.Transform2D->Position.Y.RawValue;
      FPVector2 rB = default;
      rB.X.RawValue = cp.X.RawValue - m.B.Transform2D->Position.X.RawValue;
      rB.Y.RawValue = cp.Y.RawValue - m.B.Transform2D->Position.Y.RawValue;

      // relative velocity at the contact point
      FPVector2 angularB = default;
      // Velocity of the contact point caused by spin, ω × r = (-ω·r.y, ω·r.x).
      angularB.X.RawValue = -bodyB->AngularVelocity.RawValue * rB.Y.RawValue >> 16;
      angularB.Y.RawValue = bodyB->AngularVelocity.RawValue * rB.X.RawValue >> 16;
      FPVector2 angularA = default;
      angularA.X.RawValue = -bodyA->AngularVelocity.RawValue * rA.Y.RawValue >> 16;
      angularA.Y.RawValue = bodyA->AngularVelocity.RawValue * rA.X.RawValue >> 16;

      FPVector2 relativeVelocity = default;
      // Velocity of B relative to A at the contact point.
      relativeVelocity.X.RawValue = bodyB->Velocity.X.RawValue + angularB.X.RawValue - bodyA->Velocity.X.RawValue - angularA.X.RawValue;
      relativeVelocity.Y.RawValue = bodyB->Velocity.Y.RawValue + angularB.Y.RawValue - bodyA->Velocity.Y.RawValue - angularA.Y.RawValue;

      // resting contacts do not bounce
      if (relativeVelocity.SqrMagnitude.RawValue < ((*_settings).Gravity.XY.SqrMagnitude.RawValue * dt.RawValue >> 16) + FP.Epsilon.RawValue) {
        restitution = 0;
      }

      // Speed along the contact normal. Negative means B approaches A along the normal.
      var velocityAlongNormal = (relativeVelocity.X.RawValue * normal.X.RawValue >> 16) + (relativeVelocity.Y.RawValue * normal.Y.RawValue >> 16);

      // bodies are already separating
      if (velocityAlongNormal > 0) {
        return result;
      }

      // The 2D cross products r × n measure how much of the impulse turns into spin.
      var raCrossN = (rA.X.RawValue * normal.Y.RawValue >> 16) - (rA.Y.RawValue * normal.X.RawValue >> 16);
      var rbCrossN = (rB.X.RawValue * normal.Y.RawValue >> 16) - (rB.Y.RawValue * normal.X.RawValue >> 16);
      // Effective inverse mass along the normal, including both rotational terms. With both
      // inverse masses zero and no inertia this is zero.
      var inverseMassSum = bodyA->MassInverse.RawValue + bodyB->MassInverse.RawValue
                           + ((raCrossN * raCrossN >> 16) * bodyA->InertiaInverse.RawValue >> 16)
                           + ((rbCrossN * rbCrossN >> 16) * bodyB->InertiaInverse.RawValue >> 16);

      // j = -(1 + e) · vn / effective inverse mass. For example, vn -2, e 0.5 and inverse masses 1
      // and 1 give raw 196608 (3.0), then 98304 (j = 1.5).
      var j = -(FP._1.RawValue + restitution) * velocityAlongNormal >> 16;
      j = (j << 16) / inverseMassSum;

      FPVector2 impulse = default;
      impulse.X.RawValue = normal.X.RawValue * j >> 16;
      impulse.Y.RawValue = normal.Y.RawValue * j >> 16;
      FPVector2 negatedImpulse = default;
      negatedImpulse.X.RawValue = -impulse.X.RawValue;
      negatedImpulse.Y.RawValue = -impulse.Y.RawValue;

      // A receives the opposite of B's impulse, so momentum is exchanged between the pair.
      result.A.Integrate(bodyA, negatedImpulse, rA, (*_settings).UseAngularVelocity);
      result.B.Integrate(bodyB, impulse, rB, (*_settings).UseAngularVelocity);

      // friction
      FPVector2 tangent = default;
      // The tangent is the relative velocity with its normal component removed, so friction acts
      // along the sliding direction.
      tangent.X.RawValue = relativeVelocity.X.RawValue - (normal.X.RawValue * velocityAlongNormal >> 16);
      tangent.Y.RawValue = relativeVelocity.Y.RawValue - (normal.Y.RawValue * velocityAlongNormal >> 16);
      tangent = FPVector2.Normalize(tangent);

      // jt is the tangential impulse that would cancel sliding exactly.
      var jt = -((relativeVelocity.X.RawValue * tangent.X.RawValue >> 16) + (relativeVelocity.Y.RawValue * tangent.Y.RawValue >> 16));
      jt = (jt << 16) / inverseMassSum;
      // Skips friction when there is no tangential motion to resist.
      if (jt == 0) {
        return result;
      }

      FPVector2 frictionImpulse = default;
      // Friction coefficients are combined as a geometric mean. For example, 0.5 and 0.8 give
      // sqrt(0.4) ≈ 0.632.
      var staticFriction = FPMath.SqrtRaw(materialA.FrictionStatic.RawValue * materialB.FrictionStatic.RawValue >> 16);
      // Static case: when the impulse needed to stop sliding is within j · μs, it is applied in
      // full. Otherwise sliding friction is capped at j · μd.
      if (Math.Abs(jt) < j * staticFriction >> 16) {
        frictionImpulse.X.RawValue = tangent.X.RawValue * jt >> 16;
        frictionImpulse.Y.RawValue = tangent.Y.RawValue * jt >> 16;
      } else {
        var dynamicFriction = FPMath.SqrtRaw(materialA.FrictionDynamic.RawValue * materialB.FrictionDynamic.RawValue >> 16);
        // Kinetic friction uses -j along the tangent, so it opposes the sliding direction.
        frictionImpulse.X.RawValue = (tangent.X.RawValue * -j >> 16) * dynamicFriction >> 16;
        frictionImpulse.Y.RawValue = (tangent.Y.RawValue * -j >> 16) * dynamicFriction >> 16;
      }

      FPVector2 negatedFrictionImpulse = default;
      negatedFrictionImpulse.X.RawValue = -frictionImpulse.X.RawValue;
      negatedFrictionImpulse.Y.RawValue = -frictionImpulse.Y.RawValue;

      result.A.Integrate(bodyA, negatedFrictionImpulse, rA, (*_settings).UseAngularVelocity);
      result.B.Integrate(bodyB, frictionImpulse, rB, (*_settings).UseAngularVelocity);

      return result;
    }
    
    /// <summary>
    /// Islands are pooled per context to avoid allocating them every step.
    /// </summary>
    private Island GetIsland() {
      if (_contextData._islandPool.Count > 0) {
        return _contextData._islandPool.Pop();
      } else {
        return new Island();
      }
    }

    /// <summary>
    /// Reset clears only the counts. The arrays and any capacity gained from growth are kept for
    /// reuse.
    /// </summary>
    private void ReleaseIsland(Island i) {
      i.Reset();
      _contextData._islandPool.Push(i);
    }
    
    /// <summary>
    /// Islands are released on every path, so _islands is empty after each step. When sleeping is
    /// off, this is the only thing the method does.
    /// </summary>
    private unsafe void DoSleepDetection(DynamicSceneEntity[] dynamicEntities, Int32 dynamicEntityCount, FP dt) {
      if ((*_settings).AllowSleeping == false) {
        for (int i = _contextData._islands.Count - 1; i >= 0; --i) {
          ReleaseIsland(_contextData._islands[i]);
        }
        _contextData._islands.ClearAll();
        return;
      }
      
      // The island pass runs first and releases the islands, but each entity's Island field still
      // refers to them until GenerateIslands clears it next step. So the per-entity pass below
      // skips every island member.
      if ((*_settings).UseIslandsForSleepDetection) {
        DoSleepDetectionWithIslands(dynamicEntities, dynamicEntityCount, dt);
      }

      DoSleepDetectionForEntities(dynamicEntities, dynamicEntityCount, dt, true /*putToSleepRightAway*/, true /*skipEntitiesWithIslands*/);
    }
    
    /// <summary>
    /// Adds dt to the sleep time of active bodies that stayed within both tolerances and resets it
    /// for the rest. Returns the smallest sleep time among the bodies checked: 0 if any moved, or
    /// FP.MaxValue if none were checked.
    /// </summary>
    private unsafe FP DoSleepDetectionForEntities(DynamicSceneEntity[] dynamicEntities, Int32 dynamicEntityCount, FP dt, Boolean putToSleepRightAway, Boolean skipEntitiesWithIslands) {
      var island_sleepCounter = FP.MaxValue;
      for (var i = dynamicEntityCount - 1; i >= 0; --i) {
        var  e = dynamicEntities[i];
        var  b = e.DynamicBody;
        DynamicBodyStatus bodyStatus = b->Status;
        if (bodyStatus != DynamicBodyStatus.Active) {
          continue;
        }

        if (skipEntitiesWithIslands && e.Island != null) {
          continue;
        }

        // Displacement is measured from LastPosition, which only moves when a body leaves the
        // tolerance. Slow drift therefore builds up until it crosses the tolerance and resets the
        // counter.
        var dP = (b->LastPosition.X.RawValue - e.Transform2D->Position.X.RawValue);
        var dP1 = (b->LastPosition.Y.RawValue - e.Transform2D->Position.Y.RawValue);
        // Despite its name, the flag is true when the squared displacement is below the squared
        // tolerance, meaning the body stayed still. For example, a tolerance of 0.05 compares
        // against 0.0025.
        var positionChanged = (((dP * dP) >> 16) + ((dP1 * dP1) >> 16)) < ((*_settings).LinearSleepTolerance.RawValue * (*_settings).LinearSleepTolerance.RawValue >> 16);
        // Also true when the rotation stayed within the angular tolerance.
        var rotationChanged = (Math.Abs(b->LastRotation.RawValue - e.Transform2D->Rotation.RawValue) < (*_settings).AngularSleepToleranceInRad.RawValue);

        if (b->PhysicsMaterial.AllowSleeping && positionChanged && rotationChanged) {
          b->SleepTime.RawValue += dt.RawValue;
          island_sleepCounter.RawValue = Math.Min(b->SleepTime.RawValue, island_sleepCounter.RawValue);
          // Strictly greater than. For example, with dt 1092 raw and SleepTimeSec 1.0, 60 still
          // steps reach 65520, so the body sleeps on the 61st.
          if (putToSleepRightAway && b->SleepTime.RawValue > (*_settings).SleepTimeSec.RawValue) {
            b->Status = DynamicBodyStatus.Asleep;
            b->SleepTime.RawValue = 0;
          }
        } else {
          // Any movement, or a material that forbids sleeping, resets this body's counter and the
          // returned minimum, so an island containing it cannot sleep.
          b->SleepTime.RawValue = 0;
          island_sleepCounter.RawValue = 0;
          // Only the reference that was exceeded is moved up to the current transform.
          if (positionChanged == false) {
            b->LastPosition.X.RawValue = e.Transform2D->Position.X.RawValue;
            b->LastPosition.Y.RawValue = e.Transform2D->Position.Y.RawValue;
          }
          if (rotationChanged == false) {
            b->LastRotation.RawValue = e.Transform2D->Rotation.RawValue;
          }
        }
      }
      
      return island_sleepCounter;
    }
    
    /// <summary>
    /// Clears every entity's island link, then merges manifold-connected entities into islands.
    /// Islands are built only when UseIslandsForSleepDetection is set.
    /// </summary>
    private unsafe void GenerateIslands(DynamicSceneEntity[] dynamicEntities, Int32 dynamicEntityCount, FP dt) {
      // Clear Island data on dynamic entities
      for (var i = dynamicEntityCount - 1; i >= 0; --i) {
        dynamicEntities[i].Island = null;
      }
      
      if ((*_settings).UseIslandsForSleepDetection == false) {
        return;
      }

      // If either side already has an island, the other side joins it, and the other side's island
      // is merged in if it has one. A new island is created only when both sides have a non-null
      // Entity and neither has an island.
      for (var i = _contextData._manifoldDynamics.Count - 1; i >= 0; --i) {
        Manifold m = _contextData._manifoldDynamics[i];
        if (m.A.Island != null) {
          m.A.Island.Add(m, m.B, this);
        } else if (m.B.Island != null) {
          m.B.Island.Add(m, m.A, this);
        } else if (m.A.Entity != null && m.B.Entity != null) {
          var island = GetIsland();
          island.Add(m, m.A, this);
          island.Add(m, m.B, this);
          // Islands emptied by a later merge stay in _islands with a Count of 0, which is why the
          // sleep pass checks Count.
          _contextData._islands.Add(island);

        }
      }
    }

    /// <summary>
    /// Each island gets the smallest sleep time of its members. No body is put to sleep
    /// individually here, so the island falls asleep as a whole or not at all.
    /// </summary>
    private unsafe void DoSleepDetectionWithIslands(DynamicSceneEntity[] dynamicEntities, Int32 dynamicEntityCount, FP dt) {
      // Island based sleeping. If the island is above the SleepTimeSec, it is put to sleep
      // with all the dynamic bodies in it.
      for (int i = _contextData._islands.Count - 1; i >= 0; --i) {
        if (_contextData._islands[i].Count > 0) {
          // Passing false for both flags makes the helper only accumulate sleep times, and it
          // includes entities that belong to islands.
          var islandSleep = DoSleepDetectionForEntities(_contextData._islands[i].Entities, _contextData._islands[i].Count, dt, false, false);
          if (islandSleep > (*_settings).SleepTimeSec) {
            for (var e = 0; e < _contextData._islands[i].Count; ++e) {
              _contextData._islands[i].Entities[e].DynamicBody->Status = DynamicBodyStatus.Asleep;
              _contextData._islands[i].Entities[e].DynamicBody->SleepTime = 0;
            }
          }
        }
        // Released even when empty or still awake, so every island goes back to the pool each
        // step.
        ReleaseIsland(_contextData._islands[i]);
      }

      _contextData._islands.ClearAll();
    }

    /// <summary>
    /// Job callback: the first argument is not used. It solves one island's manifolds for
    /// SolverIterations passes with the stored deltaTime.
    /// </summary>
    public unsafe void ProcessIsland(object threadedLocal, object o) {
      var i = (Island) o;
      for (int iterations = (*_settings).SolverIterations - 1; iterations >= 0; --iterations) {
        for (int mi = i.ManifoldCount - 1; mi >= 0; --mi) {
          ApplyImpulse(i.Manifolds[mi], deltaTime);
        }
      }  
    }
    
    /// <summary>
    /// Solves manifolds by island, in parallel or in sequence, or over the flat manifold list when
    /// islands are off.
    /// </summary>
    internal unsafe void SolveManifolds(FrameBase frame) {
      if ((*_settings).IsMultithreaded && (*_settings).UseIslandsForSleepDetection) {
        // Caching the delegate avoids allocating a new one on every call.
        if (solver == null) {
          solver = ProcessIsland;
        }
        
        frame.Context.ArrayJobProcessor.Process(solver, null, _contextData._islands.Items, _contextData._islands.Count);
      } else if ((*_settings).UseIslandsForSleepDetection == false) {
        for (int iterations = (*_settings).SolverIterations - 1; iterations >= 0; --iterations) {
          for (int i = _contextData._manifoldDynamics.Count - 1; i >= 0; --i) {
            ApplyImpulse(_contextData._manifoldDynamics[i], deltaTime);
          }
        }
      } else {
        for (int i = _contextData._islands.Count - 1; i >= 0; --i) {
          Island island = _contextData._islands.Items[i];
          ProcessIsland(null, island);
        }
      }
    }

    /// <summary>
    /// Lazily created delegate for ProcessIsland jobs.
    /// </summary>
    private ArrayJobProcessor.JobCallback solver;
    /// <summary>
    /// Lazily created delegate for ProcessPair jobs.
    /// </summary>
    private ArrayJobProcessor.JobCallback narrowPhase;
    /// <summary>
    /// Dispatches one pair to the solver for A's and B's shape types. Pairs involving a trigger get
    /// detailedManifold false, so they only test overlap and carry no contact data.
    /// </summary>
    public unsafe void ProcessPair(object threadedLocals, object item) {
      Manifold pair = (Manifold) item;
      var locals = (ThreadLocals) threadedLocals;
      var isTriggerBody = pair.A.DynamicBody->IsTrigger || pair.B.DynamicBody->IsTrigger;
      _collisionSolvers[(int) pair.A.DynamicBody->Shape.Type][(int) pair.B.DynamicBody->Shape.Type](locals, pair.A, pair.B, !isTriggerBody, pair);
    }

    /// <summary>
    /// Runs the narrowphase over all pairs, in parallel or in sequence. A single sequential pass
    /// then sorts the results in _pairs order, so the lists come out the same whether or not
    /// threads were used.
    /// </summary>
    internal unsafe void GenerateManifolds(FrameBase frame) {
      if ((*_settings).IsMultithreaded) {
        if (narrowPhase == null) {
          narrowPhase = ProcessPair;
        }
        
        frame.Context.ArrayJobProcessor.Process(narrowPhase, frame.Context.DynamicSceneThreadLocals, _contextData._pairs.Items, _contextData._pairs.Count);
      } else {
        for (Int32 i = 0; i < _contextData._pairs.Count; ++i) {
          // The serial path always uses the first thread-local slot.
          ProcessPair(frame.Context.DynamicSceneThreadLocals[0], _contextData._pairs.Items[i]);
        }
      }
      
      for (var i = 0; i < _contextData._pairs.Count; ++i) {
        Manifold m = _contextData._pairs[i];
        var isTriggerBody = m.A.DynamicBody->IsTrigger || m.B.DynamicBody->IsTrigger;
        if (m.Ignore == false) {
          // entity based dynamic scene
          if (m.A.Entity != null && m.B.Entity != null) {
            // Only pairs where both sides have an Entity go through the frame's manifold filter. A
            // rejected pair is released and not solved.
            if (frame.EntityManifoldFilter.Filter(frame, m) == false) {
              ReleasePair(m);
              continue;
            }
          }
          
          if (isTriggerBody) {
            _contextData._manifoldsTriggers.Add(m);
          } else {
            _contextData._manifoldDynamics.Add(m);
          }
        } else {
          ReleasePair(m);
        }
      }
      // Every pair is now in the trigger list, in the dynamics list, or back in the pool.
      _contextData._pairs.Clear();
    }  
    
    /// <summary>
    /// Describes the box to the polygon checker as a four-vertex polygon. Edges run UL→LL→LR→UR,
    /// with normals left, down, right and up matching each edge. The broad radius is used for the
    /// circle precheck. Scratch buffers come from the thread's locals, so concurrent pairs do not
    /// share them.
    /// </summary>
    private unsafe void Box_Polygon(ThreadLocals threadLocals, DynamicSceneEntity box, DynamicSceneEntity polygon, Boolean detailedManifold, Manifold m) {
      var oobb                   = new OobbData();
      oobb.Set(box.DynamicBody->Shape.Box.Extents);
      threadLocals.polygon.BoxVertices[0]   = oobb.UL;
      threadLocals.polygon.BoxVertices[1]   = oobb.LL;
      threadLocals.polygon.BoxVertices[2]   = oobb.LR;
      threadLocals.polygon.BoxVertices[3]   = oobb.UR;
      threadLocals.polygon.BoxNormals[0] = new FPVector2(-1, 0);
      threadLocals.polygon.BoxNormals[1] = new FPVector2(0, -1);
      threadLocals.polygon.BoxNormals[2] = new FPVector2(1, 0);
      threadLocals.polygon.BoxNormals[3] = new FPVector2(0, 1);

      threadLocals.polygon.A.Radius        = box.DynamicBody->Shape.BroadRadius;
      threadLocals.polygon.A.Normals       = threadLocals.polygon.BoxNormals;
      threadLocals.polygon.A.Vertices          = threadLocals.polygon.BoxVertices;
      threadLocals.polygon.A.Position   = box.Transform2D->Position;
      threadLocals.polygon.A.Rotation   = box.Transform2D->Rotation;
      threadLocals.polygon.A.RotSin     = box.RotSin;
      threadLocals.polygon.A.RotCos     = box.RotCos;
      threadLocals.polygon.A.RotSinInverse = box.RotSinInverse;
      threadLocals.polygon.A.RotCosInverse = box.RotCosInverse;

      threadLocals.polygon.B.Radius   = polygon.PolygonCollider.Radius;
      threadLocals.polygon.B.Normals  = polygon.PolygonCollider.Normals;
      threadLocals.polygon.B.Vertices     = polygon.PolygonCollider.Vertices;
      threadLocals.polygon.B.Position = polygon.Transform2D->Position;
      threadLocals.polygon.B.Rotation = polygon.Transform2D->Rotation;
      threadLocals.polygon.B.RotSin = polygon.RotSin;
      threadLocals.polygon.B.RotCos = polygon.RotCos;
      threadLocals.polygon.B.RotSinInverse = polygon.RotSinInverse;
      threadLocals.polygon.B.RotCosInverse = polygon.RotCosInverse;

      threadLocals.polygon.Collide(this, box, polygon, detailedManifold, m);
    }
    
    /// <summary>
    /// Uses the box-box separating-axis test, then copies its results from the thread locals into
    /// the manifold. Two contacts are reported only when two corners were found.
    /// </summary>
    private void Oobb_Oobb(ThreadLocals locals, DynamicSceneEntity a, DynamicSceneEntity b, Boolean detailedManifold, Manifold m) {
      if (CollisionCheck2(locals, a, b)) {
        m.A = a;
        m.B = b;
        if (detailedManifold) {
          m.Penetration    = locals.oobb_oobb_penetration;
          m.HasContactPoint2 = locals.oobb_oobb_contactSize > 1;
          m.ContactNormal  = locals.oobb_oobb_contactNormal;
          m.ContactPoint   = locals.oobb_oobb_contacts[0].point;
          if (m.HasContactPoint2) {
            m.ContactPoint2 = locals.oobb_oobb_contacts[1].point;
          }
        }
      } else {
        m.Ignore = true;
      }
    }
    
    /// <summary>
    /// Tests A's two local axes against B's corners expressed in A's frame, then records B's
    /// corners that lie inside A. The caller runs it both ways and marks the second run as flipped.
    /// </summary>
    private unsafe Boolean CollideOrdered(ThreadLocals locals, DynamicSceneEntity A, DynamicSceneEntity B, Boolean flipped) {
      var oobbA = new OobbData();
      oobbA.Set(A.DynamicBody->Shape.Box.Extents);
      OobbData oobbB = ChangeBase(A, B);
      // UR - UL is (2·extents.x, 0) and UL - LL is (0, 2·extents.y), so both test axes are
      // axis-aligned in A's frame.
      if (!Project(locals, oobbA.UR - oobbA.UL, oobbB, flipped)) {
        return false;
      }
      if (!Project(locals, oobbA.UL - oobbA.LL, oobbB, flipped)) {
        return false;
      }
      
      FindContactPoint(locals, ref oobbA, ref oobbB, flipped);
      return true;
    }

    /// <summary>
    /// A contact point stays in the local frame of the box named by flipped until CollisionCheck2
    /// converts it to world space.
    /// </summary>
    internal struct Contact {
      public FPVector2 point;
      public bool   flipped;
    }

    /// <summary>
    /// Per-thread scratch. Each narrowphase worker needs its own instance, because the box and
    /// polygon checks write their intermediate results here.
    /// </summary>
    internal class ThreadLocals {
      public ThreadLocals() {
        oobb_oobb_contacts = new Contact[2];
        polygon = new PolygonPolygonCollisionCheck();
      }
      public FP oobb_oobb_penetration;
      public FPVector2 oobb_oobb_contactNormal;
      public Contact[] oobb_oobb_contacts;
      public Int32 oobb_oobb_contactSize;
      public Boolean oobb_oobb_flipped;
      public PolygonPolygonCollisionCheck polygon;

      public struct OOBB_OOBB {
        public FP penetration;
        public FPVector2   contactNormal;
        public Contact[]   contacts;
        public Int32 contactSize;
        public Boolean flipped;
      }
    }
    
    /// <summary>
    /// Resets the scratch and rejects pairs by their broad circles. It then runs the
    /// separating-axis test from both boxes and converts contacts and normal to world space.
    /// Returns false on the first separating axis.
    /// </summary>
    private unsafe Boolean CollisionCheck2(ThreadLocals locals, DynamicSceneEntity A, DynamicSceneEntity B) {
      locals.oobb_oobb_flipped        = false;
      // Starting at MaxValue lets the first overlapping axis set the penetration.
      locals.oobb_oobb_penetration    = FP.MaxValue;
      locals.oobb_oobb_contactSize      = 0;
      locals.oobb_oobb_contactNormal  = new FPVector2();
      locals.oobb_oobb_contacts[0]    = new Contact();
      locals.oobb_oobb_contacts[1]    = new Contact();
      
      FPVector2 distancePosition = default;
      distancePosition.X.RawValue = A.Transform2D->Position.X.RawValue - B.Transform2D->Position.X.RawValue;
      distancePosition.Y.RawValue = A.Transform2D->Position.Y.RawValue - B.Transform2D->Position.Y.RawValue;
      FP       radiusSum = default;
      radiusSum.RawValue = A.DynamicBody->Shape.BroadRadius.RawValue + B.DynamicBody->Shape.BroadRadius.RawValue;
      // Squared distances are compared. For example, broad radii 1 and 1 with centers 2.5 apart
      // give 6.25 ≥ 4, so there is no collision.
      if (distancePosition.SqrMagnitude.RawValue >= (((radiusSum.RawValue * radiusSum.RawValue) >> 16))) {
        return false;
      }
      
      if (!CollideOrdered(locals, A, B, false)) {
        return false;
      }

      if (!CollideOrdered(locals, B, A, true)) {
        return false;
      }

      // When no corner of either box lies inside the other, one contact is still counted. Its
      // point is the reset default, which becomes A's position after conversion. The normal is
      // rebuilt from the A-to-B center offset, keeping only the axes the chosen normal uses.
      if (locals.oobb_oobb_contactSize == 0) {
        locals.oobb_oobb_contactSize++;

        FPVector2 delta = default;
        delta.X.RawValue = -A.Transform2D->Position.X.RawValue + B.Transform2D->Position.X.RawValue;
        delta.Y.RawValue = -A.Transform2D->Position.Y.RawValue + B.Transform2D->Position.Y.RawValue;
        if (locals.oobb_oobb_contactNormal.X == 0) {
          delta.X.RawValue = 0;
        }
        if (locals.oobb_oobb_contactNormal.Y == 0) {
          delta.Y.RawValue = 0;
        }

        locals.oobb_oobb_contactNormal = delta.Normalized;
      }
      
      // Each contact is rotated and translated by the box whose frame it was found in.
      for (Int32 i = 0; i < locals.oobb_oobb_contactSize; ++i) {
        if (locals.oobb_oobb_contacts[i].flipped) {
          FPVector2 rotated = FPVector2.Rotate(locals.oobb_oobb_contacts[i].point, B.RotSin, B.RotCos);
          FPVector2 worldPoint = default;
          worldPoint.X.RawValue = rotated.X.RawValue + B.Transform2D->Position.X.RawValue;
          worldPoint.Y.RawValue = rotated.Y.RawValue + B.Transform2D->Position.Y.RawValue;
          locals.oobb_oobb_contacts[i].point = worldPoint;
        } else {
          FPVector2 rotated = FPVector2.Rotate(locals.oobb_oobb_contacts[i].point, A.RotSin, A.RotCos);
          FPVector2 worldPoint = default;
          worldPoint.X.RawValue = rotated.X.RawValue + A.Transform2D->Position.X.RawValue;
          worldPoint.Y.RawValue = rotated.Y.RawValue + A.Transform2D->Position.Y.RawValue;
          locals.oobb_oobb_contacts[i].point = worldPoint;
        }
      }

      // A normal found while B was the reference points from B toward A, so it is rotated by B's
      // orientation and negated.
      if (locals.oobb_oobb_flipped) {
        locals.oobb_oobb_contactNormal = FPVector2.Rotate(locals.oobb_oobb_contactNormal, B.RotSin, B.RotCos).Normalized * -1;
      } else {
        locals.oobb_oobb_contactNormal = FPVector2.Rotate(locals.oobb_oobb_contactNormal, A.RotSin, A.RotCos).Normalized;
      }
      
      return true;
    }

    /// <summary>
    /// Returns target's corners expressed in reference's local frame: rotated by target's rotation,
    /// offset by the position difference, then rotated by the inverse of reference's rotation.
    /// </summary>
    private unsafe OobbData ChangeBase(DynamicSceneEntity reference, DynamicSceneEntity target) {
      var oobb = new OobbData();
      oobb.Set(target.DynamicBody->Shape.Box.Extents);

      oobb.UL = FPVector2.Rotate(oobb.UL, target.RotSin, target.RotCos);
      oobb.UR = FPVector2.Rotate(oobb.UR, target.RotSin, target.RotCos);
      oobb.LL = FPVector2.Rotate(oobb.LL, target.RotSin, target.RotCos);
      oobb.LR = FPVector2.Rotate(oobb.LR, target.RotSin, target.RotCos);

      FPVector2 delta = default;
      delta.X.RawValue = target.Transform2D->Position.X.RawValue - reference.Transform2D->Position.X.RawValue;
      delta.Y.RawValue = target.Transform2D->Position.Y.RawValue - reference.Transform2D->Position.Y.RawValue;

      FPVector2 movedUL = default;
      movedUL.X.RawValue = oobb.UL.X.RawValue + delta.X.RawValue;
      movedUL.Y.RawValue = oobb.UL.Y.RawValue + delta.Y.RawValue;
      FPVector2 movedUR = default;
      movedUR.X.RawValue = oobb.UR.X.RawValue + delta.X.RawValue;
      movedUR.Y.RawValue = oobb.UR.Y.RawValue + delta.Y.RawValue;
      FPVector2 movedLL = default;
      movedLL.X.RawValue = oobb.LL.X.RawValue + delta.X.RawValue;
      movedLL.Y.RawValue = oobb.LL.Y.RawValue + delta.Y.RawValue;
      FPVector2 movedLR = default;
      movedLR.X.RawValue = oobb.LR.X.RawValue + delta.X.RawValue;
      movedLR.Y.RawValue = oobb.LR.Y.RawValue + delta.Y.RawValue;

      oobb.UL = FPVector2.Rotate(movedUL, reference.RotSinInverse, reference.RotCosInverse);
      oobb.UR = FPVector2.Rotate(movedUR, reference.RotSinInverse, reference.RotCosInverse);
      oobb.LL = FPVector2.Rotate(movedLL, reference.RotSinInverse, reference.RotCosInverse);
      oobb.LR = FPVector2.Rotate(movedLR, reference.RotSinInverse, reference.RotCosInverse);

      return oobb;
    }

    /// <summary>
    /// Overlap test along one of A's local axes. A's interval is half the axis length on either
    /// side of its center. For example, axis (4, 0) gives [-2, 2]. Records the smallest overlap
    /// seen as the penetration and normal.
    /// </summary>
    private  Boolean Project(ThreadLocals locals, FPVector2 axis, OobbData other, Boolean flipped) {
      FP axisMin = default;
      axisMin.RawValue = Math.Min(-axis.X.RawValue / 2, -axis.Y.RawValue / 2);
      FP axisMax = default;
      axisMax.RawValue = Math.Max(axis.X.RawValue / 2, axis.Y.RawValue / 2);

      FP otherMin = FP.MaxValue;
      FP otherMax = FP.MinValue;

     
      // The axis is assumed to lie on X or Y. A zero X component selects the other box's Y
      // coordinates.
      if (axis.X == FP._0) {
        otherMin.RawValue = Math.Min( Math.Min(other.LL.Y.RawValue, other.UL.Y.RawValue), Math.Min(other.UR.Y.RawValue, other.LR.Y.RawValue));
        otherMax.RawValue = Math.Max( Math.Max(other.LL.Y.RawValue, other.UL.Y.RawValue), Math.Max(other.UR.Y.RawValue, other.LR.Y.RawValue));
      } else {
        otherMin.RawValue = Math.Min( Math.Min(other.LL.X.RawValue, other.UL.X.RawValue), Math.Min(other.UR.X.RawValue, other.LR.X.RawValue));
        otherMax.RawValue = Math.Max( Math.Max(other.LL.X.RawValue, other.UL.X.RawValue), Math.Max(other.UR.X.RawValue, other.LR.X.RawValue));
      }

      if (otherMin.RawValue <= axisMax.RawValue && otherMax.RawValue >= axisMin.RawValue) {
        // The smaller push that separates the intervals. For example, A [-2, 2] against [1, 5]
        // gives min(2 - 1, 5 + 2) = 1.
        Int64 overlap = Math.Min(axisMax.RawValue - otherMin.RawValue, otherMax.RawValue - axisMin.RawValue);
        if (overlap < locals.oobb_oobb_penetration.RawValue) {
          locals.oobb_oobb_flipped = flipped;
          locals.oobb_oobb_contactNormal = axis;
          
          // When the other box's maximum lies below A's, it sits on the negative side, so the
          // normal is reversed.
          if (otherMax.RawValue < axisMax.RawValue) {
            locals.oobb_oobb_contactNormal = -axis;
          }
          locals.oobb_oobb_penetration.RawValue = overlap;
        }

        // Returns true for any overlap, even when this axis does not give the smallest
        // penetration.
        return true;
      }

      return false;
    }
    
    /// <summary>
    /// Appends corners of b that lie inside a, checking LL, UR, UL, LR in turn. The shared count
    /// caps the total at two across both ordered calls.
    /// </summary>
    private  void FindContactPoint(ThreadLocals locals, ref OobbData a, ref OobbData b, Boolean flipped) {
      if (locals.oobb_oobb_contactSize > 1) {
        return;
      }

      if (Inside(b.LL, ref a)) {
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize].point = b.LL;
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize++].flipped = flipped;
      }
      
      if (locals.oobb_oobb_contactSize > 1) {
        return;
      }

      if (Inside(b.UR, ref a)) {
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize].point = b.UR;
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize++].flipped = flipped;
      }
      
      if (locals.oobb_oobb_contactSize > 1) {
        return;
      }

      if (Inside(b.UL, ref a)) {
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize].point = b.UL;
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize++].flipped = flipped;
      }
      
      if (locals.oobb_oobb_contactSize > 1) {
        return;
      }

      if (Inside(b.LR, ref a)) {
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize].point = b.LR;
        locals.oobb_oobb_contacts[locals.oobb_oobb_contactSize++].flipped = flipped;
      }
    }
    
    /// <summary>
    /// Edge-inclusive point-in-box test using LL and UR as bounds, which is only valid for the
    /// unrotated box that Set builds.
    /// </summary>
    private Boolean Inside(FPVector2 point, ref OobbData shape) {
      return shape.Min.X.RawValue <= point.X.RawValue && point.X.RawValue <= shape.Max.X.RawValue && shape.Min.Y.RawValue <= point.Y.RawValue && point.Y.RawValue <= shape.Max.Y.RawValue;
    }
    
    /// <summary>
    /// Copies both polygons' local geometry and cached rotations into the thread's scratch before
    /// running the polygon test.
    /// </summary>
    private unsafe void Polygon_Polygon(ThreadLocals locals, DynamicSceneEntity a, DynamicSceneEntity b, Boolean detailedManifold, Manifold m) {
      locals.polygon.A.Radius      = a.PolygonCollider.Radius;
      locals.polygon.A.Normals     = a.PolygonCollider.Normals;
      locals.polygon.A.Vertices        = a.PolygonCollider.Vertices;
      locals.polygon.A.Position = a.Transform2D->Position;
      locals.polygon.A.Rotation = a.Transform2D->Rotation;
      locals.polygon.A.RotSin = a.RotSin;
      locals.polygon.A.RotCos = a.RotCos;
      locals.polygon.A.RotSinInverse = a.RotSinInverse;
      locals.polygon.A.RotCosInverse = a.RotCosInverse;

      locals.polygon.B.Radius = b.PolygonCollider.Radius;
      locals.polygon.B.Normals = b.PolygonCollider.Normals;
      locals.polygon.B.Vertices = b.PolygonCollider.Vertices;
      locals.polygon.B.Position = b.Transform2D->Position;
      locals.polygon.B.Rotation = b.Transform2D->Rotation;
      locals.polygon.B.RotSin = b.RotSin;
      locals.polygon.B.RotCos = b.RotCos;
      locals.polygon.B.RotSinInverse = b.RotSinInverse;
      locals.polygon.B.RotCosInverse = b.RotCosInverse;

      locals.polygon.Collide(this, a, b, detailedManifold, m);
    }
    
    /// <summary>
    /// Polygon-polygon separating-axis test with face clipping. It finds the least-penetrating face
    /// on each polygon, picks a reference face, clips the incident face to it, and keeps the points
    /// that lie behind it.
    /// </summary>
    internal class PolygonPolygonCollisionCheck {
      public Polygon A = new Polygon();
      public Polygon B = new Polygon();

      public FPVector2[] BoxVertices = new FPVector2[4];
      public FPVector2[] BoxNormals = new FPVector2[4];

      /// <summary>
      /// 0.95 in raw form, a bias used when choosing which polygon provides the reference face.
      /// </summary>
      private Int64 FP_0_95 = (FP._1 - FP._0_05).RawValue;
      private Int64 FP_0_01 = FP._0_01.RawValue;
      /// <summary>
      /// [0] is Clip's output buffer and [1] holds the incident face, so each instance must be used
      /// by one thread at a time.
      /// </summary>
      private FPVector2[][] _cachedArrays = new[] { new FPVector2[2], new FPVector2[2] };

      /// <summary>
      /// Rotates the reference face normal into world space, then into the incident polygon's
      /// frame. It picks the incident face whose normal opposes it most and writes that face's two
      /// endpoints into v in world space.
      /// </summary>
      private void FindIncidentFace(FPVector2[] v, Polygon refPoly, Polygon incPoly, Int32 referenceIndex) {
        FPVector2 referenceNormal = refPoly.Normals[referenceIndex];
        FPVector2 temp = referenceNormal;
        referenceNormal.X.RawValue = (temp.X.RawValue * refPoly.RotCos.RawValue >> 16) - (temp.Y.RawValue * refPoly.RotSin.RawValue >> 16);
        referenceNormal.Y.RawValue = (temp.X.RawValue * refPoly.RotSin.RawValue >> 16) + (temp.Y.RawValue * refPoly.RotCos.RawValue >> 16);

        temp = referenceNormal;
        referenceNormal.X.RawValue = (temp.X.RawValue * incPoly.RotCosInverse.RawValue >> 16) - (temp.Y.RawValue * incPoly.RotSinInverse.RawValue >> 16);
        referenceNormal.Y.RawValue = (temp.X.RawValue * incPoly.RotSinInverse.RawValue >> 16) + (temp.Y.RawValue * incPoly.RotCosInverse.RawValue >> 16);

        // Find most anti-normal face on incident polygon
        Int32 incidentFace  = 0;
        Int64 minDot  = FP.MaxValue.RawValue;
        for (Int32 i = incPoly.Vertices.Length - 1; i >= 0; --i) {
          var normal = incPoly.Normals[i];
          var dot = (referenceNormal.X.RawValue * normal.X.RawValue >> 16) + (referenceNormal.Y.RawValue * normal.Y.RawValue >> 16);
          if (dot < minDot) {
            minDot = dot;
            incidentFace = i;
          }
        }

        // Assign face vertices for incidentFace
        FPVector2 incPolyVertice = incPoly.Vertices[incidentFace];
        v[0].X.RawValue = (incPolyVertice.X.RawValue * incPoly.RotCos.RawValue >> 16) - (incPolyVertice.Y.RawValue * incPoly.RotSin.RawValue >> 16) +
                          incPoly.Position.X.RawValue;
        v[0].Y.RawValue = (incPolyVertice.X.RawValue * incPoly.RotSin.RawValue >> 16) + (incPolyVertice.Y.RawValue * incPoly.RotCos.RawValue >> 16) +
                          incPoly.Position.Y.RawValue;

        // Wraps to vertex 0 after the last vertex, so face i runs from vertex i to vertex i + 1.
        incidentFace = incidentFace + 1 >= incPoly.Vertices.Length ? 0 : incidentFace + 1;
        FPVector2 polyVertice = incPoly.Vertices[incidentFace];
        v[1].X.RawValue = (polyVertice.X.RawValue * incPoly.RotCos.RawValue >> 16) - (polyVertice.Y.RawValue * incPoly.RotSin.RawValue >> 16) +
                          incPoly.Position.X.RawValue;
        v[1].Y.RawValue = (polyVertice.X.RawValue * incPoly.RotSin.RawValue >> 16) + (polyVertice.Y.RawValue * incPoly.RotCos.RawValue >> 16) +
                          incPoly.Position.Y.RawValue;
      }

      /// <summary>
      /// For each face of a, measures the signed distance from that face to b's deepest vertex, in
      /// b's model space. Returns the largest distance and its face. A value of 0 or more means a
      /// separating axis exists. Negative values are penetration depths.
      /// </summary>
      private long FindAxisLeastPenetration(out Int32 faceIndex, Polygon a, Polygon b) {
        Int64 bestDistance = FP.MinValue.RawValue;
        Int32 bestIndex  = 0;

        // for each face on A
        for (Int32 i = a.Vertices.Length - 1; i >= 0; --i) {
          // transform face normal into b's model space
          FPVector2 normal = a.Normals[i];
          FPVector2 worldNormal = default;
          worldNormal.X.RawValue = (normal.X.RawValue * a.RotCos.RawValue >> 16) - (normal.Y.RawValue * a.RotSin.RawValue >> 16);
          worldNormal.Y.RawValue = (normal.X.RawValue * a.RotSin.RawValue >> 16) + (normal.Y.RawValue * a.RotCos.RawValue >> 16);
          normal.X.RawValue = (worldNormal.X.RawValue * b.RotCosInverse.RawValue >> 16) - (worldNormal.Y.RawValue * b.RotSinInverse.RawValue >> 16);
          normal.Y.RawValue = (worldNormal.X.RawValue * b.RotSinInverse.RawValue >> 16) + (worldNormal.Y.RawValue * b.RotCosInverse.RawValue >> 16);

          FPVector2 negatedNormal = default;
          negatedNormal.X.RawValue = -normal.X.RawValue;
          negatedNormal.Y.RawValue = -normal.Y.RawValue;

          // retrieve support point from b along -n
          var bestProjection = FP.MinValue.RawValue;
          FPVector2 s = new FPVector2();
          {
            for (Int32 j = b.Vertices.Length - 1; j >= 0; --j) {
              FPVector2 vertex = b.Vertices[j];
              long projection = (vertex.X.RawValue * negatedNormal.X.RawValue >> 16) + (vertex.Y.RawValue * negatedNormal.Y.RawValue >> 16);
              if (projection > bestProjection) {
                s = vertex;
                bestProjection = projection;
              }
            }
          }

          // retrieve vertex on face from a, transform into b's model space
          FPVector2 localVertex = default;
          {
            FPVector2 vertex = a.Vertices[i];
            FPVector2 worldVertex = default;
            worldVertex.X.RawValue = (vertex.X.RawValue * a.RotCos.RawValue >> 16) - (vertex.Y.RawValue * a.RotSin.RawValue >> 16);
            worldVertex.Y.RawValue = (vertex.X.RawValue * a.RotSin.RawValue >> 16) + (vertex.Y.RawValue * a.RotCos.RawValue >> 16);
            worldVertex.X.RawValue = worldVertex.X.RawValue + a.Position.X.RawValue - b.Position.X.RawValue;
            worldVertex.Y.RawValue = worldVertex.Y.RawValue + a.Position.Y.RawValue - b.Position.Y.RawValue;

            localVertex.X.RawValue = (worldVertex.X.RawValue * b.RotCosInverse.RawValue >> 16) - (worldVertex.Y.RawValue * b.RotSinInverse.RawValue >> 16);
            localVertex.Y.RawValue = (worldVertex.X.RawValue * b.RotSinInverse.RawValue >> 16) + (worldVertex.Y.RawValue * b.RotCosInverse.RawValue >> 16);
          }

          // compute penetration distance (in b's model space)
          FPVector2 n = default;
          n.X.RawValue = s.X.RawValue - localVertex.X.RawValue;
          n.Y.RawValue = s.Y.RawValue - localVertex.Y.RawValue;
          var     d = (normal.X.RawValue * n.X.RawValue >> 16) + (normal.Y.RawValue * n.Y.RawValue >> 16);

          // store greatest distance
          if (d > bestDistance) {
            bestDistance  = d;
            bestIndex = i;
          }
        }

        faceIndex = bestIndex;
        return bestDistance;
      }

      /// <summary>
      /// Keeps the face endpoints with n·p - c ≤ 0 and adds the crossing point when the endpoints
      /// straddle the line. Returns how many points remain and writes them back into face.
      /// </summary>
      private Int32 Clip(FPVector2 n, Int64 c, FPVector2[] face) {
        Int32 sp = 0;
        FPVector2[] output = _cachedArrays[0];
        output[0] = face[0];
        output[1] = face[1];

        // Retrieve distances from each endpoint to the line
        // d = ax + by - c
        long d1 = (n.X.RawValue * face[0].X.RawValue >> 16) + (n.Y.RawValue * face[0].Y.RawValue >> 16) - c;
        long d2 = (n.X.RawValue * face[1].X.RawValue >> 16) + (n.Y.RawValue * face[1].Y.RawValue >> 16) - c;

        // If negative (behind plane) clip
        if (d1 <= 0) {
          output[sp++] = face[0];
        }
        if (d2 <= 0) {
          output[sp++] = face[1];
        }

        // If the points are on different sides of the plane
        if (((d1 * d2) >> 16) < 0) {
              // Push interesection point
          var alpha = (d1 << 16) / (d1 - d2);
          FPVector2 point = default;
          point.X.RawValue = ((face[1].X.RawValue - face[0].X.RawValue) * alpha >> 16) + face[0].X.RawValue;
          point.Y.RawValue =((face[1].Y.RawValue - face[0].Y.RawValue) * alpha >> 16) + face[0].Y.RawValue;
        
          output[sp] = point;
          ++sp;
        }

        // Assign our new faces
        face[0] = output[0];
        face[1] = output[1];
        
        return sp;
      }
      
      /// <summary>
      /// One shape as seen by the polygon test. Vertices and Normals are local, normal i belongs to
      /// the edge from vertex i to i + 1, and Radius bounds the shape for the circle precheck.
      /// </summary>
      public class Polygon {
        public FPVector2     Position;
        public FP           Radius;

        public FPVector2[] Vertices;
        public FPVector2[] Normals;

        public FP Rotation;
        public FP RotSin;
        public FP RotCos;
        
        public FP RotSinInverse;
        public FP RotCosInverse;
      }

      // Check for collision
      public void Collide(DynamicScene scene, DynamicSceneEntity a, DynamicSceneEntity b, Boolean detailedManifold, Manifold m) {
        // Cheap bounding-circle rejection using the Radius fields before any face tests.
        if (!FPCollision.CircleIntersectsCircle(A.Position, A.Radius, B.Position, B.Radius)) {
          m.Ignore = true;
          return;
        }
        
        // Check for a separating axis with A's face planes
        Int32 faceA;
        var penetrationA     = FindAxisLeastPenetration(out faceA, A, B);
        if (penetrationA >= 0) {
          m.Ignore = true;
          return;
        }

        // Check for a separating axis with B's face planes
        Int32 faceB;
        var penetrationB = FindAxisLeastPenetration(out faceB, B, A);
        if (penetrationB >= 0) {
          m.Ignore = true;
          return;
        }

        Int32 referenceIndex;
        Boolean flip; // Always point from A to B
        Polygon refPoly; // Reference
        Polygon incPoly; // Incident

        // Determine which shape contains reference face
        if (penetrationA >= ((penetrationB * FP_0_95  >> 16) + (penetrationA * FP_0_01 >> 16) )) {
          refPoly        = A;
          incPoly        = B;
          referenceIndex = faceA;
          flip           = false;
        } else {
          refPoly        = B;
          incPoly        = A;
          referenceIndex = faceB;
          flip           = true;
        }

        // World space incident face
        FPVector2[] incidentFace = _cachedArrays[1];
        FindIncidentFace(incidentFace, refPoly, incPoly, referenceIndex);

        // Setup reference face vertices
        FPVector2 vReferenceFacePrev = refPoly.Vertices[referenceIndex];
        // Wraps to the first vertex, so the reference face is the edge from vertex i to vertex i +
        // 1.
        referenceIndex = referenceIndex + 1 == refPoly.Vertices.Length ? 0 : referenceIndex + 1;
        FPVector2 vReferenceFaceNext = refPoly.Vertices[referenceIndex];

        // Transform vertices to world space
        FPVector2 temp = vReferenceFacePrev;
        vReferenceFacePrev.X.RawValue = (temp.X.RawValue * refPoly.RotCos.RawValue >> 16) - (temp.Y.RawValue * refPoly.RotSin.RawValue >> 16);
        vReferenceFacePrev.Y.RawValue = (temp.X.RawValue * refPoly.RotSin.RawValue >> 16) + (temp.Y.RawValue * refPoly.RotCos.RawValue >> 16);
        vReferenceFacePrev.X.RawValue += refPoly.Position.X.RawValue;
        vReferenceFacePrev.Y.RawValue += refPoly.Position.Y.RawValue;

        FPVector2 temp2 = vReferenceFaceNext;
        vReferenceFaceNext.X.RawValue = (temp2.X.RawValue * refPoly.RotCos.RawValue >> 16) - (temp2.Y.RawValue * refPoly.RotSin.RawValue >> 16);
        vReferenceFaceNext.Y.RawValue = (temp2.X.RawValue * refPoly.RotSin.RawValue >> 16) + (temp2.Y.RawValue * refPoly.RotCos.RawValue >> 16);
        vReferenceFaceNext.X.RawValue += refPoly.Position.X.RawValue;
        vReferenceFaceNext.Y.RawValue += refPoly.Position.Y.RawValue;
        
        // Calculate reference face side normal in world space
        FPVector2 referenceVector = default;
        referenceVector.X.RawValue = vReferenceFaceNext.X.RawValue - vReferenceFacePrev.X.RawValue;
        referenceVector.Y.RawValue = vReferenceFaceNext.Y.RawValue - vReferenceFacePrev.Y.RawValue;
        referenceVector = referenceVector.Normalized;
        FPVector2 referenceVectorNormal = default;
        // The perpendicular (y, -x) of the face direction is the contact normal before any flip.
        referenceVectorNormal.X.RawValue = referenceVector.Y.RawValue;
        referenceVectorNormal.Y.RawValue = -referenceVector.X.RawValue;

        // ax + by = c
        // c is distance from origin
        Int64 refC = -((referenceVector.X.RawValue * vReferenceFacePrev.X.RawValue >> 16) + (referenceVector.Y.RawValue * vReferenceFacePrev.Y.RawValue >> 16));
        // Inverted
        FPVector2 invertedReference = default;
        invertedReference.X.RawValue = -referenceVector.X.RawValue;
        invertedReference.Y.RawValue = -referenceVector.Y.RawValue;

        // Clip the face against the side planes of the reference face
        if (Clip(invertedReference, refC, incidentFace) < 2) {
          m.Ignore = true;
          return;
        }

        var positiveSide = (referenceVector.X.RawValue * vReferenceFaceNext.X.RawValue >> 16) + (referenceVector.Y.RawValue * vReferenceFaceNext.Y.RawValue >> 16);
        if (Clip(referenceVector, positiveSide, incidentFace) < 2) {
          m.Ignore = true;
          return;
        }

        // Now incidentFace contains the clipped face

        m.A = a;
        m.B = b;
        if (detailedManifold) {
          // Build manifold
          Int64 c = (referenceVectorNormal.X.RawValue * vReferenceFacePrev.X.RawValue >> 16) + (referenceVectorNormal.Y.RawValue * vReferenceFacePrev.Y.RawValue >> 16);
          // Flipping keeps the normal pointing from a to b when b owned the reference face.
          if (flip) {
            m.ContactNormal.X.RawValue = -referenceVectorNormal.X.RawValue;
            m.ContactNormal.Y.RawValue = -referenceVectorNormal.Y.RawValue;
          } else {
            m.ContactNormal = referenceVectorNormal;
          }

          Int32 cp = 0;
          // A point behind the face becomes a contact, and its depth is the negated separation.
          var  separation = (referenceVectorNormal.X.RawValue * incidentFace[0].X.RawValue >> 16) + (referenceVectorNormal.Y.RawValue * incidentFace[0].Y.RawValue >> 16) - c;
          if (separation <= 0) {
            m.SetContactPoint(cp, incidentFace[0]);
            m.Penetration.RawValue = -separation;
            ++cp;
          } else {
              m.Penetration.RawValue = 0;
          }

          separation = (referenceVectorNormal.X.RawValue * incidentFace[1].X.RawValue >> 16) + (referenceVectorNormal.Y.RawValue * incidentFace[1].Y.RawValue >> 16) - c;
          if (separation <= 0) {
            m.SetContactPoint(cp, incidentFace[1]);

            // With two contacts the depth is averaged. For example, 0.02 and 0.04 give 0.03.
            m.Penetration.RawValue += -separation;
            ++cp;

            m.Penetration.RawValue /= cp;
          }

          m.HasContactPoint2 = cp == 2;
        }
      }
    }
    
    /// <summary>
    /// Box corners in the box's own frame. Min and Max return LL and UR, which are only the bounds
    /// while the corners are axis-aligned.
    /// </summary>
    internal struct OobbData {
      public FPVector2 UL, LL;
      public FPVector2 UR, LR;
      
      public FPVector2 Min {
        get { return LL;}
      }

      public FPVector2 Max {
        get { return UR;}
      }

      /// <summary>
      /// For example, extents (2, 1) give LL (-2, -1), LR (2, -1), UR (2, 1) and UL (-2, 1).
      /// </summary>
      public void Set(FPVector2 extents) {
        FPVector2 negatedExtents = default;
        negatedExtents.X.RawValue = -extents.X.RawValue;
        negatedExtents.Y.RawValue = -extents.Y.RawValue;
        LR = LL = negatedExtents;
        LR.X = extents.X;
        UL = UR = extents;
        UL.X = negatedExtents.X;
      }

      [Obsolete]
      public void Rotate(FP rotation) {
        LL = FPVector2.Rotate(LL, rotation);
        LR = FPVector2.Rotate(LR, rotation);
        UL = FPVector2.Rotate(UL, rotation);
        UR = FPVector2.Rotate(UR, rotation);
      }
    }
    
    /// <summary>
    /// A group of entities connected through contact manifolds. Used to put a whole group to sleep
    /// at once and, when enabled, as the unit of parallel solving.
    /// </summary>
    public class Island {
      public const Int32 DefaultIslandBufferSize = 16;
      /// <summary>
      /// Starts with room for 16 entities and 8 manifolds. Both arrays double when full.
      /// </summary>
      public DynamicSceneEntity[] Entities = new DynamicSceneEntity[DefaultIslandBufferSize];
      public Int32     Count;
      public Manifold[]   Manifolds = new Manifold[DefaultIslandBufferSize/2];
      public Int32     ManifoldCount;

      public void Reset() {
        Count = ManifoldCount = 0;
      }

      /// <summary>
      /// Always adds the manifold. An entity with a null Entity is not added. If the entity already
      /// belongs to another island, all of that island's entities and manifolds move here and the
      /// other island is reset to empty.
      /// </summary>
      public unsafe void Add(Manifold m, DynamicSceneEntity e, DynamicScene scene) {
        AddInternal(m);

        if (e.Entity == null) {
          return;
        }

        
        var island = e.Island;
        if (island == this) {
          return;
        }
        
        if (island != null) {
          for (int i = island.Count - 1; i >= 0; --i) {
            AddInternal(island.Entities[i]);
          }
          for (int i = island.ManifoldCount - 1; i >= 0; --i) {
            AddInternal(island.Manifolds[i]);
          }

          island.Reset();
        } else {
          AddInternal(e);
        }
      }

      /// <summary>
      /// The back reference on the manifold prevents adding it twice.
      /// </summary>
      private void AddInternal(Manifold m) {
        if (m.Island == this) {
          return;
        }

        if (ManifoldCount == Manifolds.Length) {
          Array.Resize(ref Manifolds, Manifolds.Length + Manifolds.Length);
        }

        Manifolds[ManifoldCount++] = m;

        m.Island = this;
      }

      /// <summary>
      /// The entity's Island field both prevents duplicates and records membership for
      /// GenerateIslands.
      /// </summary>
      private void AddInternal(DynamicSceneEntity e) {
        if (e.Island == this) {
          return;
        }

        if (Count == Entities.Length) {
          Array.Resize(ref Entities, Entities.Length + Entities.Length);
        }
        
        Entities[Count++] = e;

        e.Island = this;
      }
    }
    
    /// <summary>
    /// Narrowphase result for one pair, also used as the pair record itself. Instances are pooled,
    /// and ReleasePair resets every field listed here.
    /// </summary>
    public class Manifold {
      /// <summary>
      /// Link used only by Pool's lock-free stack.
      /// </summary>
      private Manifold _next;

      public DynamicSceneEntity A;
      public DynamicSceneEntity     B;

      internal FPVector2 ContactPoint;
      internal FPVector2 ContactPoint2;

      public FPVector2 ContactNormal;
      
      public  FP   Penetration;
      public Boolean     Ignore;

      internal Boolean HasContactPoint2 = false;
      /// <summary>
      /// Copied from pair generation and checked before OnCollision is raised.
      /// </summary>
      internal Boolean RaiseCollisionEvent ;
      
      /// <summary>
      /// Island that owns this manifold, or null when none does.
      /// </summary>
      internal Island Island;
      
      /// <summary>
      /// Number of contact point in use for this manifold. This will only
      /// ever return 1 or 2.
      /// </summary>
      public Int32 ContactPointCount {
        get {
          if (HasContactPoint2) {
            return 2;
          } 
          return 1;
        }
      }

      /// <summary>
      /// Retrieve one of the two contact points of this manifold
      /// </summary>
      public FPVector2 GetContactPoint(Int32 index) {
        // Index 0 returns the first point. Any other index, negative included, returns the second
        // point when it exists and throws otherwise.
        if (index == 0) {
          return ContactPoint;
        } else if (!HasContactPoint2) {
          throw new ArgumentOutOfRangeException("index");
        }
        
        return ContactPoint2;
      }

      /// <summary>
      /// Store a contact point in this manifold
      /// </summary>
      internal void SetContactPoint(Int32 index, FPVector2 v) {
        if (index == 0) {
          ContactPoint = v;
        } else {
          ContactPoint2 = v;
        }
      }

      /// <summary>
      /// A simple thread-safe, lock-free Pair pool (using a Treiber stack) This
      /// object is used during the narrow phase of the physics update so that Pair
      /// instances do not need to be allocated or garbage collected after a short
      /// number of frames.
      /// </summary>
      public class Pool {
        /// <summary>
        /// Sentinel node whose _next is the top of the stack. The head itself is never handed out.
        /// </summary>
        private Manifold _head;

        public Pool() {
          _head = new Manifold();
        }

        public void Push(Manifold m) {
          // Links m above the current top, then swaps it in. The loop retries if another thread
          // changed the top in between.
          do {
            m._next = this._head._next;
          } while (!CAS(ref this._head._next, m._next, m));
        }

        /// <summary>
        /// An empty stack allocates a fresh manifold instead of failing.
        /// </summary>
        public Manifold Pop() {
          Manifold m;
          do {
            m = this._head._next;
            if (m == null) {
              // allocate a new one since there are none on the stack
              return new Manifold();
            }
          } while (!CAS(ref this._head._next, m, m._next));

          m._next = null; // detach from the stack

          return m;
        }

        /// <summary>
        /// True only when destination still held currentValue and was replaced with newValue.
        /// </summary>
        private static Boolean CAS(ref Manifold destination, Manifold currentValue, Manifold newValue) {
          return currentValue == System.Threading.Interlocked.CompareExchange(ref destination, newValue, currentValue);
        }
      }
    }

    /// <summary>
    /// Utility class for pairing up two dynamic scene entities
    /// </summary>
    public class Pair {
      public DynamicSceneEntity A;
      public DynamicSceneEntity B;
      public Manifold Manifold;
      public Boolean RaiseCollisionEvent;
    }

    /// <summary>
    /// Velocity and spin deltas for both bodies of a contact, summed before being applied.
    /// </summary>
    private struct AccumulatedImpulseCollection {
      public AccumulatedImpulse A;
      public AccumulatedImpulse B;

      /// <summary>
      /// The type selects whether the linear part, the angular part, or both are taken from the
      /// incoming impulses.
      /// </summary>
      public void Add(AccumulatedImpulseCollection impulses, AccumulatedImpulseType addImpulseType) {
        A.Add(impulses.A, addImpulseType);
        B.Add(impulses.B, addImpulseType);
      }
    }

    enum AccumulatedImpulseType {
      Linear,
      Angular,
      All
    }
    
    struct AccumulatedImpulse {
      public FPVector2 Velocity;
      public FP AngularVelocity;
      
      public void Add(AccumulatedImpulse impulse, AccumulatedImpulseType addImpulseType) {
        if (addImpulseType == AccumulatedImpulseType.Linear || addImpulseType == AccumulatedImpulseType.All) {
          Velocity.X.RawValue += impulse.Velocity.X.RawValue;
          Velocity.Y.RawValue += impulse.Velocity.Y.RawValue;
        }
        if (addImpulseType == AccumulatedImpulseType.Angular || addImpulseType == AccumulatedImpulseType.All) {
          AngularVelocity.RawValue += impulse.AngularVelocity.RawValue;
        }
      }
      
      /// <summary>
      /// Converts an impulse into velocity deltas: im · inverseMass, plus inverseInertia · (r × im)
      /// for spin unless rotation is off or frozen.
      /// </summary>
      public unsafe void Integrate(DynamicBody* b, FPVector2 im, FPVector2 cv, bool useRotation) {
        Velocity.X.RawValue = Velocity.X.RawValue + (im.X.RawValue * b->MassInverse.RawValue >> 16);
        Velocity.Y.RawValue = Velocity.Y.RawValue + (im.Y.RawValue * b->MassInverse.RawValue >> 16);
        if (useRotation && !b->PhysicsMaterial.RotationFreeze) {
          AngularVelocity.RawValue = AngularVelocity.RawValue + (b->InertiaInverse.RawValue * ((cv.X.RawValue * im.Y.RawValue >> 16) - (cv.Y.RawValue * im.X.RawValue >> 16))>>16);
        }
      }

      /// <summary>
      /// Wakes the body when any delta is non-zero, then adds the deltas to its current velocity.
      /// </summary>
      public unsafe void Apply(DynamicBody* b) {
        if (Math.Abs(Velocity.X.RawValue) > 0 || Math.Abs(Velocity.Y.RawValue) > 0 || Math.Abs(AngularVelocity.RawValue) > 0) {
          b->WakeUpInternal();
        }

        b->Velocity.X.RawValue = b->Velocity.X.RawValue + Velocity.X.RawValue;
        b->Velocity.Y.RawValue = b->Velocity.Y.RawValue + Velocity.Y.RawValue;
        b->AngularVelocity.RawValue = b->AngularVelocity.RawValue + AngularVelocity.RawValue;
      }
    }
  }
}
