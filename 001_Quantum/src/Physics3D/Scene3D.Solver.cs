namespace Quantum.Physics3D;

using System;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Task;
using Native = Photon.Deterministic.Native;

/// <summary>
/// Islands, the contact and joint velocity solvers (sequential impulses), penetration correction,
/// velocity integration and sleep detection.
/// </summary>
internal unsafe partial struct Scene3D {

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  private static FPVector3 WorldCenterOfMass(Entry3D* entry) {
    return entry->HasDynamicBody ? entry->Transform3D->Position + entry->RotatedCenterOfMass : entry->Narrow.Position;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  private static FPVector3 PointVelocity(Entry3D* entry, FPVector3 r, bool useRotation) {
    if (entry->Body3D == null)
      return default;
    return useRotation ? entry->Body3D->Velocity + FPVector3.Cross(entry->Body3D->AngularVelocity, r) : entry->Body3D->Velocity;
  }

  private static long EffectiveMassInverseRaw(Entry3D* a, Entry3D* b, ref FPVector3 ra, ref FPVector3 rb, ref FPVector3 dir, bool useRotation) {
    long k = 0;
    if (a->HasDynamicBody) {
      k += a->Body3D->_massInverseRawInt;
      if (useRotation) k += ComputePerceivedMassRaw(a, ref ra, ref dir);
    }
    if (b != null && b->HasDynamicBody) {
      k += b->Body3D->_massInverseRawInt;
      if (useRotation) k += ComputePerceivedMassRaw(b, ref rb, ref dir);
    }
    return k;
  }

  /// <summary>
  /// The impulse that stops the approach of A and B at the contact point along the manifold
  /// normal, with Coulomb friction along the sliding direction. Returns false when the bodies
  /// already separate there. The impulse acts on B; A receives its opposite.
  /// </summary>
  private static bool ComputeContactImpulse(ConstraintData* cst, CollisionManifold3D* m, Entry3D* a, Entry3D* b, ref FPVector3 cp, bool useRotation, out FPVector3 impulse) {
    FPVector3 ra = cp - WorldCenterOfMass(a);
    FPVector3 rb = cp - WorldCenterOfMass(b);
    FPVector3 n = m->Normal;
    cst->CollisionCst.ManifoldAdr = (long)m;
    cst->CollisionCst.Ra = ra;
    cst->CollisionCst.Rb = rb;

    FPVector3 relative = PointVelocity(b, rb, useRotation) - PointVelocity(a, ra, useRotation);
    FP vn = FPVector3.Dot(relative, n);
    if (vn.RawValue >= 0) {
      impulse = default;
      return false;
    }

    long kn = EffectiveMassInverseRaw(a, b, ref ra, ref rb, ref n, useRotation);
    if (kn <= 0) {
      impulse = default;
      return false;
    }
    AssertPerceivedMassInverseRawIsWithinUseableRange(a, b, kn, true);
    cst->CollisionCst.NormalMass.RawValue = (1L << 32) / kn;

    // Restitution only answers approach speeds above one unit per second, so resting bodies settle.
    FP target = vn < -FP._1 ? -vn * m->CombinedRestitution : FP._0;
    FP lambda = (target - vn) * cst->CollisionCst.NormalMass;
    impulse = n * lambda;

    FPVector3 tangent = relative - n * vn;
    FP slide = tangent.Magnitude;
    if (slide.RawValue > 0) {
      tangent /= slide;
      long kt = EffectiveMassInverseRaw(a, b, ref ra, ref rb, ref tangent, useRotation);
      if (kt > 0) {
        AssertPerceivedMassInverseRawIsWithinUseableRange(a, b, kt, false);
        FP stop = slide * FP.FromRaw((1L << 32) / kt);
        FP maxStatic = lambda * m->CombinedStaticFriction;
        impulse -= tangent * (stop <= maxStatic ? stop : lambda * m->CombinedDynamicFriction);
      }
    }
    return true;
  }

  /// <summary>
  /// Velocity change of both sides for one contact point, used by the Gauss-Seidel solver through
  /// AccumulateImpulses.
  /// </summary>
  private static AccumulatedImpulseCollection ComputeImpulse(Scene3D* scene, ConstraintData* cst, CollisionManifold3D* m, Entry3D* entryA, Entry3D* entryB, ref FPVector3 cp, bool useRotation, ref bool solved) {
    AccumulatedImpulseCollection result = default;
    if (ComputeContactImpulse(cst, m, entryA, entryB, ref cp, useRotation, out FPVector3 impulse) == false)
      return result;

    solved = false;
    if (entryA->HasDynamicBody) {
      FPVector3 negative = -impulse;
      result.A.Integrate(entryA->Body3D, ref negative, ref cst->CollisionCst.Ra, useRotation);
    }
    if (entryB->HasDynamicBody) {
      result.B.Integrate(entryB->Body3D, ref impulse, ref cst->CollisionCst.Rb, useRotation);
    }
    return result;
  }

  private static void CombineMaterials(FrameThreadSafe frame, CollisionManifold3D* m, Entry3D* a, Entry3D* b) {
    PhysicsMaterial ma = frame.FindAsset<PhysicsMaterial>(a->Collider3D->Material.Id);
    PhysicsMaterial mb = frame.FindAsset<PhysicsMaterial>(b->Collider3D->Material.Id);
    if (ma == null || mb == null) {
      PhysicsMaterial only = ma ?? mb;
      m->CombinedRestitution = only?.Restitution ?? FP._0;
      m->CombinedStaticFriction = only?.FrictionStatic ?? FP._0_50;
      m->CombinedDynamicFriction = only?.FrictionDynamic ?? FP._0_50;
      return;
    }
    m->CombinedRestitution = Combine(ma.Restitution, mb.Restitution, (PhysicsCombineFunction)Math.Min((int)ma.RestitutionCombineFunction, (int)mb.RestitutionCombineFunction));
    var frictionFunction = (PhysicsCombineFunction)Math.Min((int)ma.FrictionCombineFunction, (int)mb.FrictionCombineFunction);
    m->CombinedStaticFriction = Combine(ma.FrictionStatic, mb.FrictionStatic, frictionFunction);
    m->CombinedDynamicFriction = Combine(ma.FrictionDynamic, mb.FrictionDynamic, frictionFunction);
  }

  private static FP Combine(FP a, FP b, PhysicsCombineFunction function) {
    switch (function) {
      case PhysicsCombineFunction.Max:     return FPMath.Max(a, b);
      case PhysicsCombineFunction.Min:     return FPMath.Min(a, b);
      case PhysicsCombineFunction.Average: return (a + b) / 2;
      default:                             return a * b;
    }
  }

  /// <summary>
  /// Gathers the manifolds that reach the solver and reserves their constraints: one per contact
  /// point, plus one at the average point when there are several.
  /// </summary>
  private static void Task_CollisionSolverCacheManifolds(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Native.Allocator allocator = frame.Context.Allocator;
    scene->_collisionSolverManifolds.Reset();
    scene->_collisionSolverData.Reset();

    for (int b = 0; b < scene->_bucketsCount; ++b) {
      Bucket3D* bucket = scene->_buckets + b;
      for (int m = 0; m < bucket->SolverManifoldsCount; ++m) {
        CollisionManifold3D* manifold = bucket->SolverManifolds[m];
        if (manifold->Ignore || manifold->ContactPointsCount == 0)
          continue;
        Entry3D* a = manifold->GetEntryA(scene);
        Entry3D* e = manifold->GetEntryB(scene);
        if (IsAwakeDynamic(a) == false && IsAwakeDynamic(e) == false)
          continue;

        CombineMaterials(frame, manifold, a, e);
        int constraints = manifold->ContactPointsCount == 1 ? 1 : manifold->ContactPointsCount + 1;
        scene->_collisionSolverData.GetNextEntry<ConstraintData>(allocator, out int first);
        for (int c = 1; c < constraints; ++c) {
          scene->_collisionSolverData.GetNextEntry<ConstraintData>(allocator);
        }
        manifold->ConstraintDataIndex = first;
        manifold->Solved = false;
        *scene->_collisionSolverManifolds.GetNextEntry<nint>(allocator) = (nint)manifold;
      }
    }
  }

  private static void InitConstraintFlags(ConstraintData* cst, int count, Entry3D* a, Entry3D* b) {
    for (int c = 0; c < count; ++c) {
      cst[c].HasDynamicBodyA = a->HasDynamicBody;
      cst[c].HasDynamicBodyB = b->HasDynamicBody;
      cst[c].WasSolved = true;
    }
  }

  private static void Task_CollisionSolverInitLegacyGS(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    ConstraintData* data = scene->_collisionSolverData.GetBuffer<ConstraintData>();
    nint* manifolds = scene->_collisionSolverManifolds.GetBuffer<nint>(out int manifoldsCount);
    for (int i = 0; i < manifoldsCount; ++i) {
      CollisionManifold3D* m = (CollisionManifold3D*)manifolds[i];
      InitConstraintFlags(data + m->ConstraintDataIndex, m->ContactPointsCount == 1 ? 1 : m->ContactPointsCount + 1, m->GetEntryA(scene), m->GetEntryB(scene));
    }
  }

  /// <summary>
  /// Gauss-Seidel: each manifold's impulse changes the velocities at once, island by island. A
  /// mesh contact is solved whole (ComputeMeshContact).
  /// </summary>
  private static void Task_VelocitySolverLegacyGS(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    bool useRotation = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;
    ConstraintData* data = scene->_collisionSolverData.GetBuffer<ConstraintData>();
    int iterations = Math.Max(1, (int)scene->CachedSettings.SolverIterations);

    for (int it = 0; it < iterations; ++it) {
      for (int i = 0; i < scene->_islandsCount; ++i) {
        Island3D* island = scene->_islands + i;
        if (island->Ignore)
          continue;

        var manifolds = island->CollisionManifolds.GetIterator<nint>();
        while (manifolds.MoveNext()) {
          CollisionManifold3D* m = (CollisionManifold3D*)manifolds.Current;
          Entry3D* a = m->GetEntryA(scene);
          Entry3D* b = m->GetEntryB(scene);
          if (m->NextInMesh != 0) {
            if (ComputeMeshContact(scene, scene->_buckets + m->BucketIndex, m, useRotation, out FPVector3 linear, out FPVector3 angular)) {
              ApplyImpulse(a, linear, useRotation ? angular : null);
            }
            continue;
          }
          AccumulatedImpulseCollection impulses = default;
          bool solved = true;
          AccumulateImpulses(scene, data + m->ConstraintDataIndex, m, a, b, useRotation, ref impulses, ref solved, AccumulatedImpulseFlags.Add);
          m->Solved = solved;
          if (solved)
            continue;
          ApplyVelocityChange(a, ref impulses.A);
          ApplyVelocityChange(b, ref impulses.B);
        }

        SolveIslandJoints(scene, island);
      }
    }
  }

  private static void ApplyVelocityChange(Entry3D* entry, ref AccumulatedImpulse change) {
    if (entry->HasDynamicBody == false)
      return;
    PhysicsBody3D* body = entry->Body3D;
    body->WakeUpInternal();
    entry->ShouldIntegrateVelocity = true;
    body->Velocity += change.Velocity;
    if ((body->RotationFreeze & RotationFreezeFlags.FreezeX) == 0) body->AngularVelocity.X += change.AngularVelocity.X;
    if ((body->RotationFreeze & RotationFreezeFlags.FreezeY) == 0) body->AngularVelocity.Y += change.AngularVelocity.Y;
    if ((body->RotationFreeze & RotationFreezeFlags.FreezeZ) == 0) body->AngularVelocity.Z += change.AngularVelocity.Z;
  }

  /// <summary>
  /// Links each manifold's leading constraint into the impulse lists of its dynamic entries. A
  /// mesh contact is represented by the constraint of the last triangle in its chain, which is
  /// where Task_CollisionSolverAggregateMesh writes the merged impulse.
  /// </summary>
  private static void Task_CollisionSolverInit(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    ConstraintData* data = scene->_collisionSolverData.GetBuffer<ConstraintData>();
    nint* manifolds = scene->_collisionSolverManifolds.GetBuffer<nint>(out int manifoldsCount);

    for (int i = 0; i < scene->_solverEntriesCount; ++i) {
      scene->_solverEntries[i]->SolverImpulsesAdr = 0;
    }

    for (int i = 0; i < manifoldsCount; ++i) {
      CollisionManifold3D* m = (CollisionManifold3D*)manifolds[i];
      Entry3D* a = m->GetEntryA(scene);
      Entry3D* b = m->GetEntryB(scene);
      InitConstraintFlags(data + m->ConstraintDataIndex, m->ContactPointsCount == 1 ? 1 : m->ContactPointsCount + 1, a, b);
      if (m->TriIndex == 0) {
        LinkImpulses(data + m->ConstraintDataIndex, a, b);
      }
    }

    for (int bk = 0; bk < scene->_bucketsCount; ++bk) {
      Bucket3D* bucket = scene->_buckets + bk;
      for (int m = 1; m < bucket->MeshCollisionManifoldsCount; ++m) {
        CollisionManifold3D* mesh = bucket->MeshCollisionManifolds + m;
        if (mesh->Ignore || mesh->NextInMesh == 0)
          continue;
        CollisionManifold3D* last = bucket->TriangleCollisionManifolds + mesh->NextInMesh;
        while (last->NextInMesh != 0) {
          last = bucket->TriangleCollisionManifolds + last->NextInMesh;
        }
        if (last->ContactPointsCount == 0 || (IsAwakeDynamic(mesh->GetEntryA(scene)) == false))
          continue;
        mesh->ConstraintDataIndex = last->ConstraintDataIndex;
        LinkImpulses(data + last->ConstraintDataIndex, mesh->GetEntryA(scene), mesh->GetEntryB(scene));
      }
    }
  }

  private static void LinkImpulses(ConstraintData* cst, Entry3D* a, Entry3D* b) {
    if (a->HasDynamicBody) {
      cst->ImpulsesA.NextAdr = a->SolverImpulsesAdr;
      a->SolverImpulsesAdr = (long)&cst->ImpulsesA;
    }
    if (b->HasDynamicBody) {
      cst->ImpulsesB.NextAdr = b->SolverImpulsesAdr;
      b->SolverImpulsesAdr = (long)&cst->ImpulsesB;
    }
  }

  /// <summary>
  /// Jacobi step: every contact point computes its impulse from the velocities at the start of the
  /// iteration (the linear part of several points at their average point). The aggregate tasks
  /// then merge them per manifold and per entry. The indices past the manifolds are the buckets,
  /// whose mesh contacts are computed whole (ComputeMeshContacts).
  /// </summary>
  private static void Task_CollisionSolverCompute(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    bool useRotation = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;
    ConstraintData* data = scene->_collisionSolverData.GetBuffer<ConstraintData>();
    nint* manifolds = scene->_collisionSolverManifolds.GetBuffer<nint>(out int manifoldsCount);

    while (true) {
      int i = ((AtomicInt*)indexer)->IncrementPost();
      if (i >= manifoldsCount + scene->_bucketsCount)
        break;

      if (i >= manifoldsCount) {
        ComputeMeshContacts(scene, scene->_buckets + (i - manifoldsCount), data, useRotation);
        continue;
      }
      CollisionManifold3D* m = (CollisionManifold3D*)manifolds[i];
      if (m->TriIndex != 0)
        continue;
      Entry3D* a = m->GetEntryA(scene);
      Entry3D* b = m->GetEntryB(scene);
      bool solved = true;
      // As in AccumulateImpulses, several contacts take their linear impulse from the extra
      // constraint at the average contact point; each point only gives its angular part. A
      // point's own impulse is weakened by its lever arm, so their average stops too little.
      int points = m->ContactPointsCount;
      FPVector3 linear = default;
      if (points > 1) {
        FPVector3 average = CollisionManifold3D.GetAverageContactPoint(m);
        ComputeContactImpulse(data + m->ConstraintDataIndex + points, m, a, b, ref average, useRotation, out linear);
      }
      for (int p = 0; p < points; ++p) {
        ConstraintData* cst = data + m->ConstraintDataIndex + p;
        FPVector3 cp = CollisionManifold3D.GetContactPoint(m, p);
        if (ComputeContactImpulse(cst, m, a, b, ref cp, useRotation, out FPVector3 impulse)) {
          solved = false;
          cst->WasSolved = false;
          cst->ImpulsesB.Linear = points > 1 ? linear : impulse;
          cst->ImpulsesA.Linear = -cst->ImpulsesB.Linear;
          cst->ImpulsesB.Angular = useRotation ? FPVector3.Cross(cst->CollisionCst.Rb, impulse) : default;
          cst->ImpulsesA.Angular = useRotation ? FPVector3.Cross(cst->CollisionCst.Ra, -impulse) : default;
        } else {
          cst->WasSolved = true;
          cst->ImpulsesA.Linear = default;
          cst->ImpulsesA.Angular = default;
          cst->ImpulsesB.Linear = default;
          cst->ImpulsesB.Angular = default;
        }
      }
      m->Solved = solved;
    }
  }

  /// <summary>
  /// Every triangle of a mesh contact carries the impulse of the whole contact, which
  /// Task_CollisionSolverAggregateMesh, counting a direction shared by several triangles once,
  /// takes once.
  /// </summary>
  private static void ComputeMeshContacts(Scene3D* scene, Bucket3D* bucket, ConstraintData* data, bool useRotation) {
    for (int i = 1; i < bucket->MeshCollisionManifoldsCount; ++i) {
      CollisionManifold3D* mesh = bucket->MeshCollisionManifolds + i;
      if (mesh->Ignore || mesh->NextInMesh == 0 || IsAwakeDynamic(mesh->GetEntryA(scene)) == false)
        continue;

      bool pushes = ComputeMeshContact(scene, bucket, mesh, useRotation, out FPVector3 linear, out FPVector3 angular);
      for (int t = mesh->NextInMesh; t != 0; t = bucket->TriangleCollisionManifolds[t].NextInMesh) {
        CollisionManifold3D* tri = bucket->TriangleCollisionManifolds + t;
        tri->Solved = pushes == false;
        ConstraintData* cst = data + tri->ConstraintDataIndex;
        // Task_CollisionSolverAggregateContacts averages a triangle's points.
        for (int p = 0; p < tri->ContactPointsCount; ++p) {
          cst[p].WasSolved = tri->Solved;
          cst[p].ImpulsesA.Linear = linear;
          cst[p].ImpulsesB.Linear = -linear;
          cst[p].ImpulsesA.Angular = angular;
          cst[p].ImpulsesB.Angular = default;
        }
      }
    }
  }

  private const int MeshContactPasses = 8;

  private struct MeshContactPoint {
    public FPVector3 Point;
    public FPVector3 Normal;
    public FPVector3 Ra;
    public FPVector3 Rb;
    public FP NormalMass;
    public FP Target;
    public FP Push;
  }

  /// <summary>
  /// The velocities of A while its mesh contact is solved, and the impulse A has received.
  /// </summary>
  private struct MeshContactState {
    public FPVector3 Velocity;
    public FPVector3 Spin;
    public FP MassInverse;
    public FPVector3 Linear;
    public FPVector3 Angular;

    public FPVector3 Relative(Entry3D* b, FPVector3 ra, FPVector3 rb, bool useRotation) {
      return PointVelocity(b, rb, useRotation) - Velocity - (useRotation ? FPVector3.Cross(Spin, ra) : default);
    }

    /// <summary>
    /// An impulse acting on B at ra from A's centre of mass; A receives its opposite.
    /// </summary>
    public void Apply(Entry3D* a, FPVector3 ra, FPVector3 impulse, bool useRotation) {
      Linear -= impulse;
      Velocity -= impulse * MassInverse;
      if (useRotation) {
        FPVector3 turn = FPVector3.Cross(ra, -impulse);
        Angular += turn;
        Spin += InertiaInverseTimes(a, turn);
      }
    }
  }

  /// <summary>
  /// A mesh contact is solved as one manifold, as a box collider's: of all its triangles' points
  /// it keeps the four that span the most area, each pushed along its own triangle's normal. The
  /// impulse each triangle needs alone spins A about that triangle's part of the contact, and
  /// such spins do not cancel; nor does the average spin of the points of a lopsided contact
  /// (one triangle may hold a box corner among its points and its neighbour not). So the points
  /// are pushed one after another on a copy of A's velocities, forth and back a few times, each
  /// point's summed push kept from going negative, until they share the load; friction then holds
  /// the whole contact at once (its sliding at the average point and its turning about the normal,
  /// within the friction of the summed push), and the points are pushed again. Returns false when
  /// A receives nothing.
  /// </summary>
  private static bool ComputeMeshContact(Scene3D* scene, Bucket3D* bucket, CollisionManifold3D* mesh, bool useRotation, out FPVector3 linear, out FPVector3 angular) {
    Entry3D* a = mesh->GetEntryA(scene);
    Entry3D* b = mesh->GetEntryB(scene);
    FPVector3* kept = stackalloc FPVector3[CollisionManifold3D.MAX_CONTACT_POINTS];
    CollisionManifold3D** owners = stackalloc CollisionManifold3D*[CollisionManifold3D.MAX_CONTACT_POINTS];
    int count = 0;
    for (int t = mesh->NextInMesh; t != 0; t = bucket->TriangleCollisionManifolds[t].NextInMesh) {
      CollisionManifold3D* tri = bucket->TriangleCollisionManifolds + t;
      for (int p = 0; p < tri->ContactPointsCount; ++p) {
        FPVector3 cp = CollisionManifold3D.GetContactPoint(tri, p);
        int slot = count < CollisionManifold3D.MAX_CONTACT_POINTS ? count++ : ReplaceForArea(kept, cp);
        if (slot >= 0) {
          kept[slot] = cp;
          owners[slot] = tri;
        }
      }
    }

    MeshContactState state = default;
    state.Velocity = a->Body3D->Velocity;
    state.Spin = useRotation ? a->Body3D->AngularVelocity : default;
    state.MassInverse = FP.FromRaw(a->Body3D->_massInverseRawInt);
    MeshContactPoint* points = stackalloc MeshContactPoint[count];
    FPVector3 average = default;
    FPVector3 normal = default;
    for (int i = 0; i < count; ++i) {
      MeshContactPoint* point = points + i;
      point->Point = kept[i];
      point->Normal = owners[i]->Normal;
      point->Ra = point->Point - WorldCenterOfMass(a);
      point->Rb = point->Point - WorldCenterOfMass(b);
      long kn = EffectiveMassInverseRaw(a, b, ref point->Ra, ref point->Rb, ref point->Normal, useRotation);
      point->NormalMass = kn > 0 ? FP.FromRaw((1L << 32) / kn) : FP._0;
      // Restitution only answers approach speeds above one unit per second, as in
      // ComputeContactImpulse.
      FP vn = FPVector3.Dot(state.Relative(b, point->Ra, point->Rb, useRotation), point->Normal);
      point->Target = vn < -FP._1 ? -vn * owners[i]->CombinedRestitution : FP._0;
      point->Push = FP._0;
      average += point->Point;
      normal += point->Normal;
    }
    average /= count;
    normal = normal.Normalized;

    PushMeshContactPoints(a, b, points, count, ref state, useRotation);

    FP pushed = FP._0;
    FP reach = FP._0;
    for (int i = 0; i < count; ++i) {
      pushed += points[i].Push;
      FPVector3 offset = points[i].Point - average;
      reach += (offset - normal * FPVector3.Dot(offset, normal)).Magnitude;
    }
    reach /= count;
    if (pushed.RawValue > 0) {
      FP staticFriction = owners[0]->CombinedStaticFriction;
      FP dynamicFriction = owners[0]->CombinedDynamicFriction;
      FPVector3 ra = average - WorldCenterOfMass(a);
      FPVector3 rb = average - WorldCenterOfMass(b);
      FPVector3 relative = state.Relative(b, ra, rb, useRotation);
      FPVector3 tangent = relative - normal * FPVector3.Dot(relative, normal);
      FP slide = tangent.Magnitude;
      if (slide.RawValue > 0) {
        tangent /= slide;
        long kt = EffectiveMassInverseRaw(a, b, ref ra, ref rb, ref tangent, useRotation);
        if (kt > 0) {
          FP stop = slide * FP.FromRaw((1L << 32) / kt);
          state.Apply(a, ra, tangent * -(stop <= pushed * staticFriction ? stop : pushed * dynamicFriction), useRotation);
        }
      }
      // Turning about the normal is held as if the push acted at the points' mean distance from
      // their average point.
      FP turnMassInverse = FPVector3.Dot(normal, InertiaInverseTimes(a, normal));
      if (useRotation && turnMassInverse.RawValue > 0) {
        FP stop = FPVector3.Dot(state.Spin, normal) / turnMassInverse;
        FP limit = pushed * reach * (FPMath.Abs(stop) <= pushed * reach * staticFriction ? staticFriction : dynamicFriction);
        FPVector3 hold = normal * -FPMath.Clamp(stop, -limit, limit);
        state.Angular += hold;
        state.Spin += InertiaInverseTimes(a, hold);
      }
      PushMeshContactPoints(a, b, points, count, ref state, useRotation);
    }

    linear = state.Linear;
    angular = state.Angular;
    return linear != default || angular != default;
  }

  private static void PushMeshContactPoints(Entry3D* a, Entry3D* b, MeshContactPoint* points, int count, ref MeshContactState state, bool useRotation) {
    for (int pass = 0; pass < MeshContactPasses; ++pass) {
      for (int k = 0; k < count; ++k) {
        MeshContactPoint* point = points + ((pass & 1) == 0 ? k : count - 1 - k);
        FP vn = FPVector3.Dot(state.Relative(b, point->Ra, point->Rb, useRotation), point->Normal);
        FP push = FPMath.Max(point->Push + (point->Target - vn) * point->NormalMass, FP._0);
        state.Apply(a, point->Ra, point->Normal * (push - point->Push), useRotation);
        point->Push = push;
      }
    }
  }

  /// <summary>
  /// The index of the one of four points that the new point replaces so that they span the most
  /// area, or -1 when they span most as they are.
  /// </summary>
  private static int ReplaceForArea(FPVector3* points, FPVector3 point) {
    int replace = -1;
    long best = Spread(points);
    for (int i = 0; i < CollisionManifold3D.MAX_CONTACT_POINTS; ++i) {
      FPVector3 kept = points[i];
      points[i] = point;
      long spread = Spread(points);
      points[i] = kept;
      if (spread > best) {
        best = spread;
        replace = i;
      }
    }
    return replace;
  }

  // Twice the area of the quadrilateral of four coplanar points: the largest of their three
  // pairings into diagonals, the cross product measured by the sum of its raw components.
  private static long Spread(FPVector3* p) {
    return Math.Max(Cross1(p[2] - p[0], p[3] - p[1]), Math.Max(Cross1(p[1] - p[0], p[3] - p[2]), Cross1(p[3] - p[0], p[2] - p[1])));
  }

  private static long Cross1(FPVector3 u, FPVector3 v) {
    FPVector3 c = FPVector3.Cross(u, v);
    return Math.Abs(c.X.RawValue) + Math.Abs(c.Y.RawValue) + Math.Abs(c.Z.RawValue);
  }

  /// <summary>
  /// Sums the impulses linked to each solver entry; Task_VelocitySolverApply applies them.
  /// </summary>
  private static void Task_VelocitySolverAggregate(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    while (true) {
      int i = ((AtomicInt*)indexer)->IncrementPost();
      if (i >= scene->_solverEntriesCount)
        break;

      Entry3D* entry = scene->_solverEntries[i];
      AccumulatedImpulse sum = default;
      for (long adr = entry->SolverImpulsesAdr; adr != 0; adr = ((EntrySolverImpulses*)adr)->NextAdr) {
        EntrySolverImpulses* impulses = (EntrySolverImpulses*)adr;
        AccumulatedImpulse item = default;
        item.Velocity = impulses->Linear;
        item.AngularVelocity = impulses->Angular;
        sum.Accumulate(item, AccumulatedImpulseFlags.All | AccumulatedImpulseFlags.Accumulate);
      }
      entry->SolverLinearImpulse = sum.Velocity;
      entry->SolverAngularImpulse = sum.AngularVelocity;
    }
  }

  private static void Task_VelocitySolverApply(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    bool useRotation = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;
    while (true) {
      int i = ((AtomicInt*)indexer)->IncrementPost();
      if (i >= scene->_solverEntriesCount)
        break;

      Entry3D* entry = scene->_solverEntries[i];
      if (entry->SolverLinearImpulse == default && entry->SolverAngularImpulse == default)
        continue;
      ApplyImpulse(entry, entry->SolverLinearImpulse, useRotation ? entry->SolverAngularImpulse : null);
    }
  }

  /// <summary>
  /// Connects awake dynamic entries that touch through a manifold (union-find over entry indices)
  /// and gives each group an island with its entries and manifolds.
  /// </summary>
  private static void Task_BuildIslands(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Native.Allocator allocator = frame.Context.Allocator;
    int entriesCount = scene->_entriesCount;
    int* parent = (int*)frame.Context.TempAllocate(sizeof(int) * entriesCount, 8);
    int* islandOf = (int*)frame.Context.TempAllocate(sizeof(int) * entriesCount, 8);
    for (int i = 0; i < entriesCount; ++i) {
      parent[i] = i;
      islandOf[i] = -1;
    }

    nint* manifolds = scene->_collisionSolverManifolds.GetBuffer<nint>(out int manifoldsCount);
    for (int i = 0; i < manifoldsCount; ++i) {
      CollisionManifold3D* m = (CollisionManifold3D*)manifolds[i];
      Entry3D* a = RootEntry(scene, m->GetEntryA(scene));
      Entry3D* b = RootEntry(scene, m->GetEntryB(scene));
      if (a->HasDynamicBody && b->HasDynamicBody) {
        Union(parent, a->Index, b->Index);
      }
    }

    nint* joints = scene->_jointEntries.GetBuffer<nint>(out int jointEntriesCount);
    for (int i = 0; i < jointEntriesCount; ++i) {
      Entry3D* entry = (Entry3D*)joints[i];
      int jointsCount;
      Joint3D* list = entry->Joints->GetJoints((FrameBase)frame, out jointsCount);
      for (int j = 0; j < jointsCount; ++j) {
        if (list[j].Enabled && scene->TryGetDynamicEntry(list[j].ConnectedEntity, out Entry3D* other) && other->HasDynamicBody) {
          Union(parent, entry->Index, other->Index);
        }
      }
    }

    scene->_islandsCount = 0;
    scene->_solverEntriesCount = 0;
    Entry3D* dynamics = scene->DynamicEntries;
    for (int i = 0; i < scene->DynamicEntriesCount; ++i) {
      Entry3D* entry = dynamics + i;
      entry->Island = null;
      if (entry->CompoundRootIndex >= 0 || IsAwakeDynamic(entry) == false)
        continue;
      int root = Find(parent, entry->Index);
      if (islandOf[root] < 0) {
        scene->GetNextIsland(allocator);
        islandOf[root] = scene->_islandsCount - 1;
      }
      scene->_islands[islandOf[root]].AddEntry(allocator, entry);
      scene->_solverEntries[scene->_solverEntriesCount++] = entry;
    }

    // Compound children share their root's body, so they join the root's island.
    for (int i = 0; i < scene->DynamicEntriesCount; ++i) {
      Entry3D* entry = dynamics + i;
      Entry3D* root = RootEntry(scene, entry);
      int r = Find(parent, root->Index);
      entry->Island = root->HasDynamicBody && islandOf[r] >= 0 ? scene->_islands + islandOf[r] : null;
    }

    for (int i = 0; i < manifoldsCount; ++i) {
      CollisionManifold3D* m = (CollisionManifold3D*)manifolds[i];
      Island3D* island = m->GetEntryA(scene)->Island;
      if (island == null) island = m->GetEntryB(scene)->Island;
      if (island != null && m->TriIndex == 0) {
        island->AddManifold(allocator, m);
      }
    }

    // A mesh contact joins its island through its mesh manifold, which chains its triangles.
    for (int b = 0; b < scene->_bucketsCount; ++b) {
      Bucket3D* bucket = scene->_buckets + b;
      for (int m = 1; m < bucket->MeshCollisionManifoldsCount; ++m) {
        CollisionManifold3D* mesh = bucket->MeshCollisionManifolds + m;
        Entry3D* a = mesh->GetEntryA(scene);
        if (mesh->Ignore == false && mesh->NextInMesh != 0 && IsAwakeDynamic(a) && a->Island != null) {
          a->Island->AddManifold(allocator, mesh);
        }
      }
    }
  }

  private static Entry3D* RootEntry(Scene3D* scene, Entry3D* entry) {
    return entry->CompoundRootIndex >= 0 ? scene->_entries + entry->CompoundRootIndex : entry;
  }

  private static int Find(int* parent, int i) {
    while (parent[i] != i) {
      parent[i] = parent[parent[i]];
      i = parent[i];
    }
    return i;
  }

  private static void Union(int* parent, int a, int b) {
    a = Find(parent, a);
    b = Find(parent, b);
    // The smaller index stays the root so the result does not depend on the pair order.
    if (a < b) parent[b] = a;
    else if (b < a) parent[a] = b;
  }

  /// <summary>
  /// Pushes penetrating pairs apart along the normal, split by inverse mass. Corrections from
  /// several manifolds are merged with AccumulatedImpulse's rule so that they do not add up.
  /// </summary>
  private static void Task_PenetrationCorrection(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    FP allowance = scene->CachedSettings.PenetrationAllowance;
    FP correction = scene->CachedSettings.PenetrationCorrection;

    for (int i = 0; i < scene->_solverEntriesCount; ++i) {
      scene->_solverEntries[i]->AccumulatedCorrection = default;
    }

    nint* manifolds = scene->_collisionSolverManifolds.GetBuffer<nint>(out int manifoldsCount);
    for (int i = 0; i < manifoldsCount; ++i) {
      CollisionManifold3D* m = (CollisionManifold3D*)manifolds[i];
      if (m->Penetration <= allowance)
        continue;
      Entry3D* a = RootEntry(scene, m->GetEntryA(scene));
      Entry3D* b = RootEntry(scene, m->GetEntryB(scene));
      bool moveA = IsAwakeDynamic(a);
      bool moveB = IsAwakeDynamic(b);
      if (moveA == false && moveB == false)
        continue;

      FP wa = moveA ? FP.FromRaw(a->Body3D->_massInverseRawInt) : FP._0;
      FP wb = moveB ? FP.FromRaw(b->Body3D->_massInverseRawInt) : FP._0;
      FP w = wa + wb;
      if (w.RawValue <= 0)
        continue;

      FPVector3 push = m->Normal * ((m->Penetration - allowance) * correction / w);
      if (moveA) AccumulateCorrection(a, -push * wa);
      if (moveB) AccumulateCorrection(b, push * wb);
    }

    for (int i = 0; i < scene->_solverEntriesCount; ++i) {
      Entry3D* entry = scene->_solverEntries[i];
      if (entry->AccumulatedCorrection == default)
        continue;
      entry->Transform3D->Position += entry->AccumulatedCorrection;
      ClampPositionUsableSpace(&entry->Transform3D->Position);
    }
  }

  private static void AccumulateCorrection(Entry3D* entry, FPVector3 correction) {
    AccumulatedImpulse current = default;
    current.Velocity = entry->AccumulatedCorrection;
    AccumulatedImpulse item = default;
    item.Velocity = correction;
    current.Accumulate(item, AccumulatedImpulseFlags.Linear | AccumulatedImpulseFlags.Accumulate);
    entry->AccumulatedCorrection = current.Velocity;
  }

  private static void Task_IntegrateVelocity(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    bool integrateAngular = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;
    PhysicsSceneSettings settings = scene->CachedSettings;

    while (true) {
      int i = scene->_taskData.IndexerIntegrateVelocity.IncrementPost();
      if (i >= scene->_solverEntriesCount)
        break;

      Entry3D* entry = scene->_solverEntries[i];
      entry->IntegrateVelocity(scene->_deltaTime, &settings, true, integrateAngular);
      ClampPositionUsableSpace(&entry->Transform3D->Position);
    }
  }

  /// <summary>
  /// A body rests while its linear and angular speeds stay under the sleep tolerances; its rest
  /// time grows by the step and Task_SleepDetectionIslands puts whole islands to sleep.
  /// </summary>
  private static void Task_SleepDetectionEntries(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    FP linear = scene->CachedSettings.LinearSleepTolerance;
    FP angular = scene->CachedSettings.AngularSleepToleranceInRad;

    while (true) {
      int i = scene->_taskData.IndexerSleepDetection.IncrementPost();
      if (i >= scene->_solverEntriesCount)
        break;

      PhysicsBody3D* body = scene->_solverEntries[i]->Body3D;
      if ((body->Config & PhysicsBody3D.ConfigFlags.IsAllowedToSleep) == 0 || body->Velocity.SqrMagnitude > linear * linear || body->AngularVelocity.SqrMagnitude > angular * angular) {
        body->_sleepTimeRawInt = 0;
      } else {
        body->_sleepTimeRawInt = (int)Math.Min(int.MaxValue, body->_sleepTimeRawInt + scene->_deltaTime.RawValue);
      }
    }
  }
}
