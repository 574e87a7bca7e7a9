/*
 * Runs the solver stages of a 2D physics step as task callbacks; each gets the scene either
 * through its pointer argument or, when that argument is a slice indexer, from the frame context.
 * CCD manifolds are gathered and sorted by time of impact, and that sorted list drives their
 * callbacks and limits how far CCD bodies move this step. After user callbacks, the dynamic
 * entries are refreshed. Joints then get constraint slots, and union-find groups solver bodies
 * into islands that take their manifolds and joint constraints. Contact and joint velocities are
 * solved either Gauss-Seidel or in Jacobi compute, aggregate and apply passes over per-body
 * impulse lists, followed by position correction, integration, sleep detection and query
 * resolution. All arithmetic is on raw fixed-point values with 16 fractional bits, so each product
 * is shifted right by 16.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Quantum.Task;
  using Core = Quantum.Core;
  using static Quantum.PhysicsCommon;

  unsafe partial struct Scene2D {
    /// <summary>
    /// Below this approach speed (raw 1.0) contacts do not bounce.
    /// </summary>
    const long RESTITUTION_VELOCITY_THRESHOLD_RAW = FP.RAW_ONE;

    /// <summary>
    /// The friction of the default material (0.4), used when a collider's material is not found.
    /// </summary>
    static FP DefaultFriction => FP.FromRaw(26214);

    /// <summary>
    /// Rotates the local point by the transform's rotation and adds its position. Sine and cosine
    /// come back as raw values. For example, with sin 1 and cos 0, local (1,0) lands at position +
    /// (0,1).
    /// </summary>
    static FPVector2 TransformPoint(Transform2D* transform, FPVector2 local) {
      FPMath.SinCosRaw(transform->Rotation, out var sin, out var cos);
      var world = transform->Position;
      world.X.RawValue += (local.X.RawValue * cos >> 16) - (local.Y.RawValue * sin >> 16);
      world.Y.RawValue += (local.X.RawValue * sin >> 16) + (local.Y.RawValue * cos >> 16);
      return world;
    }

    #region CCD and callbacks

    /// <summary>
    /// Gathers the manifolds of CCD pairs from every bucket and orders them by time of impact, so
    /// their callbacks and the first-impact integration follow the order of the impacts.
    /// </summary>
    static void Task_SortCcdManifolds(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene     = (Scene2D*)arg;
      var allocator = frame.Context.Allocator;
      // Cleared first, so the list holds only this step's CCD pairs.
      scene->_ccdManifolds.Reset();
      for (int b = 0; b < scene->_bucketsCount; b++) {
        var bucket = scene->_buckets + b;
        for (int i = 0; i < bucket->CollisionManifoldsCount; i++) {
          var m = bucket->CollisionManifolds + i;
          // Ignored manifolds are left out, so neither the CCD callbacks nor the first-impact
          // search see them.
          if (m->Ignore == false && m->UsesCcd) {
            *scene->_ccdManifolds.GetNextEntry<IntPtr>(allocator) = (IntPtr)m;
          }
        }
        // Triggers sit in a separate buffer, so the sorted list mixes collision and trigger
        // manifolds; IsTrigger tells them apart later.
        var triggers = bucket->TriggerManifoldsBuffer.GetBuffer<ManifoldData2D>(out var triggersCount);
        for (int i = 0; i < triggersCount; i++) {
          if (triggers[i].Ignore == false && triggers[i].UsesCcd) {
            *scene->_ccdManifolds.GetNextEntry<IntPtr>(allocator) = (IntPtr)(triggers + i);
          }
        }
      }

      // insertion sort: CCD pairs are few
      var items = (ManifoldData2D**)scene->_ccdManifolds.GetBuffer<IntPtr>(out var n);
      // Insertion sort moves an item down only while it is strictly less, so items with equal keys
      // keep the order they were gathered in.
      for (int i = 1; i < n; i++) {
        var item = items[i];
        var j    = i - 1;
        while (j >= 0 && CcdLess(item, items[j])) {
          items[j + 1] = items[j];
          j--;
        }
        items[j + 1] = item;
      }
    }

    /// <summary>
    /// Orders by time of impact, then by entry A index, then by entry B index. For example, two
    /// manifolds with the same time of impact and entry A indices 3 and 7 put the one with 3 first.
    /// It returns false when all three keys are equal.
    /// </summary>
    static bool CcdLess(ManifoldData2D* a, ManifoldData2D* b) {
      if (a->TimeOfImpact.RawValue != b->TimeOfImpact.RawValue) return a->TimeOfImpact.RawValue < b->TimeOfImpact.RawValue;
      if (a->EntryIndexA != b->EntryIndexA) return a->EntryIndexA < b->EntryIndexA;
      return a->EntryIndexB < b->EntryIndexB;
    }

    /// <summary>
    /// The CCD manifolds skipped by Task_Callbacks are reported here, in time of impact order.
    /// </summary>
    static void Task_CcdCallbacks(FrameThreadSafe frame, int start, int count, void* arg) {
      // User callbacks run only on thread 0, one after another in the sorted order.
      Assert.Check(frame.Thread == 0);
      var scene      = (Scene2D*)arg;
      var callbacks  = frame.Context.Physics2D._callbacks;
      var f          = (Core.FrameBase)frame;
      var callbackId = ComponentTypeId<PhysicsCallbacks2D>.Id;
      // The map asset is passed to the static handlers, which report hits against map colliders.
      var map        = frame.FindAsset<Map>(scene->CurrentMap.Id);
      var items      = (ManifoldData2D**)scene->_ccdManifolds.GetBuffer<IntPtr>(out var n);
      for (int i = 0; i < n; i++) {
        var m      = items[i];
        var entryA = m->GetEntryA(scene);
        var entryB = m->GetEntryB(scene);
        if (m->IsTrigger) {
          // The manifold is checked again only once some callback has already run this step; a
          // true result skips it.
          if (scene->_callbacksWereCalled && CheckIgnoreTriggerManifold(frame, f, scene->_minComponentSet, callbackId, m, entryA, entryB))
            continue;
          // Dynamic and static pairs go to separate handlers. Each handler may set
          // _callbacksWereCalled, which later tasks read.
          if (m->IsDynamic) {
            HandleDynamicTrigger(f, callbacks, m, entryA, entryB, ref scene->_callbacksWereCalled);
          } else {
            HandleStaticTrigger(f, callbacks, map, m, entryA, entryB, ref scene->_callbacksWereCalled);
          }
        } else {
          if (scene->_callbacksWereCalled && CheckIgnoreCollisionManifold(frame, f, scene->_minComponentSet, callbackId, m, entryA, entryB))
            continue;
          if (m->IsDynamic) {
            // A non-trigger manifold is a collision manifold, so it is cast for the collision
            // handlers.
            HandleDynamicCollision(f, callbacks, (CollisionManifold2D*)m, entryA, entryB, ref scene->_callbacksWereCalled);
          } else {
            HandleStaticCollision(f, callbacks, map, (CollisionManifold2D*)m, entryA, entryB, ref scene->_callbacksWereCalled);
          }
        }
      }
    }

    /// <summary>
    /// User callbacks may have added or removed components and entities, which can move component
    /// buffers, so after them the pointers of every dynamic entry are fetched again.
    /// </summary>
    static void Task_PostCallbacksUpdateEntries(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*)arg;
      // When no callback ran this step, the cached pointers are kept as they are.
      if (scene->_callbacksWereCalled == false)
        return;
      var f       = (Core.FrameBase)frame;
      var entries = scene->DynamicEntries;
      // NextChunk hands out ranges from a shared indexer, so several threads can split the entries
      // between them.
      while (NextChunk(&scene->_taskData.IndexerPostCallbacksUpdateEntries, scene->DynamicEntriesCount, out var s, out var e)) {
        for (int i = s; i < e; i++) {
          var entry = entries + i;
          // An entity that is gone, or no longer has the minimum component set, is dropped from
          // the step: it is ignored and loses its body.
          if (frame.Exists(entry->Ref) == false || f._componentMasks[entry->Ref.Index].IsSupersetOf(scene->_minComponentSet) == false) {
            entry->Ignore         = true;
            entry->HasDynamicBody = false;
            entry->Body           = null;
            continue;
          }
          var collider = frame.GetPointer<PhysicsCollider2D>(entry->Ref);
          // Only entries that are not compound children point Shape at the collider's shape; a
          // child keeps its own shape.
          if (entry->CompoundRootIndex < 0) {
            entry->Shape = &collider->Shape;
          }
          entry->Collider    = collider;
          entry->Transform2D = frame.GetPointer<Transform2D>(entry->Ref);
          // The |= keeps an Ignore set earlier and adds a disabled collider to it.
          entry->Ignore     |= collider->Enabled == false;
          frame.TryGetPointer(entry->Ref, out entry->Transform2DVertical);
          frame.TryGetPointer(entry->Ref, out entry->Callbacks);
          frame.TryGetPointer(entry->Ref, out entry->Joints);
          // A body counts only while enabled. A kinematic body keeps its Body pointer but has
          // HasDynamicBody false.
          if (frame.TryGetPointer(entry->Ref, out PhysicsBody2D* body) && body->Enabled) {
            entry->Body           = body;
            entry->HasDynamicBody = body->IsKinematic == false;
          } else {
            entry->Body           = null;
            entry->HasDynamicBody = false;
          }
        }
      }
    }

    #endregion

    #region Joints and islands

    /// <summary>
    /// One constraint slot per enabled joint. Entry B is the connected entity's entry when it has
    /// one; otherwise the connected transform (or the world, when there is no connected entity) is
    /// the fixed side.
    /// </summary>
    static void Task_JointsCacheEntries(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene     = (Scene2D*)arg;
      var allocator = frame.Context.Allocator;
      var f         = (Core.FrameBase)frame;
      // Both lists are cleared before the UseJoints check, so with joints off the later tasks see
      // zero joint constraints.
      scene->_jointEntries.Reset();
      scene->_jointConstraintData.Reset();
      if (scene->CachedSettings.UseJoints == false)
        return;

      var total   = 0;
      var entries = scene->DynamicEntries;
      for (int i = 0; i < scene->DynamicEntriesCount; i++) {
        var entry = entries + i;
        // Entries without joints, compound children and ignored entries get no joint slots.
        if (entry->Joints == null || entry->CompoundRootIndex >= 0 || entry->Ignore || entry->Joints->Count == 0)
          continue;
        *scene->_jointEntries.GetNextEntry<IntPtr>(allocator) = (IntPtr)entry;
        // The total includes disabled joints, so it is an upper bound for the capacity reserved
        // below.
        total += entry->Joints->Count;
      }
      if (total == 0)
        return;

      scene->_jointConstraintData.ResetAndEnsureCapacity<ConstraintData>(allocator, total);
      var jointEntries = (Entry2D**)scene->_jointEntries.GetBuffer<IntPtr>(out var jointEntriesCount);
      for (int i = 0; i < jointEntriesCount; i++) {
        var entry  = jointEntries[i];
        // The entry's joint constraints start at this index in the constraint buffer.
        entry->JointSolverDataIndex = scene->_jointConstraintData.Count;
        var joints = entry->Joints->GetJoints(f, out var jointsCount);
        for (int j = 0; j < jointsCount; j++) {
          var joint = joints + j;
          // Disabled joints and joints of type None take no slot.
          if (joint->Enabled == false || joint->Type == JointType.None)
            continue;
          var cst = scene->_jointConstraintData.GetNextEntry<ConstraintData>(allocator);
          // Entries, joints and transforms are stored as raw addresses in long fields; zero means
          // not set.
          cst->JointCst.EntryAdrA = (long)entry;
          cst->JointCst.JointAdr  = (long)joint;
          cst->JointCst.AnchorA   = joint->Anchor;
          cst->JointCst.AnchorB   = joint->ConnectedAnchor;
          var connected = joint->ConnectedEntity;
          // A connected entity with a dynamic entry becomes entry B. One with only a transform
          // gives a fixed transform. With neither, both B addresses stay zero, and AnchorB is
          // later used as a world point.
          if (connected != default && frame.Exists(connected)) {
            if (scene->_dynamicEntityRefToEntryIndex->TryGetValue(connected.Raw, out var indexB)) {
              cst->JointCst.EntryAdrB = (long)scene->GetEntryUnchecked(indexB);
            } else if (frame.TryGetPointer(connected, out Transform2D* transformB)) {
              cst->JointCst.TransformAdrB = (long)transformB;
            }
          }
        }
      }
    }

    /// <summary>
    /// Solver bodies joined by a contact (or a joint) share an island. Every solver body ends in
    /// exactly one island, a body touching nothing in an island of its own.
    /// </summary>
    static void Task_BuildIslands(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene     = (Scene2D*)arg;
      var allocator = frame.Context.Allocator;
      // Each entry starts as its own set. Math.Max(1, …) keeps the allocation non-empty when there
      // are no entries.
      var parent    = (int*)frame.Context.TempAllocateAndClear(sizeof(int) * Math.Max(1, scene->_entriesCount), 8);
      for (int i = 0; i < scene->_entriesCount; i++) {
        parent[i] = i;
      }

      var manifolds = (CollisionManifold2D**)scene->_collisionSolverManifolds.GetBuffer<IntPtr>(out var manifoldsCount);
      for (int i = 0; i < manifoldsCount; i++) {
        var a = Root(manifolds[i]->GetEntryA(scene));
        var b = Root(manifolds[i]->GetEntryB(scene));
        // Only pairs in which both roots are solver bodies are joined, so touching a non-solver
        // body never merges islands.
        if (IsSolverBody(a) && IsSolverBody(b)) {
          Union(parent, a->Index, b->Index);
        }
      }
      var joints = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      for (int i = 0; i < jointsCount; i++) {
        var a = (Entry2D*)joints[i].JointCst.EntryAdrA;
        var b = (Entry2D*)joints[i].JointCst.EntryAdrB;
        // A joint fixed to the world or to a bare transform has no entry B and joins nothing.
        if (b != null && IsSolverBody(a) && IsSolverBody(b)) {
          Union(parent, a->Index, b->Index);
        }
      }

      // one island per set, in entry order
      var islandOfRoot = (Island2D**)frame.Context.TempAllocateAndClear(sizeof(Island2D*) * Math.Max(1, scene->_entriesCount), 8);
      // Island and solver-entry counts start from zero each time this task runs.
      scene->_islandsCount       = 0;
      scene->_solverEntriesCount = 0;
      var entries = scene->DynamicEntries;
      for (int i = 0; i < scene->DynamicEntriesCount; i++) {
        var entry = entries + i;
        // Every dynamic entry's island is cleared first, so non-solver entries and compound
        // children end with a null island, which later tasks test for.
        entry->Island = null;
        if (entry->CompoundRootIndex >= 0 || IsSolverBody(entry) == false)
          continue;
        var set = Find(parent, entry->Index);
        // The first entry of a set creates its island, so islands come out in entry order whatever
        // order the unions happened in.
        if (islandOfRoot[set] == null) {
          islandOfRoot[set] = scene->GetNextIsland(allocator);
        }
        entry->Island = islandOfRoot[set];
        entry->Island->AddEntry(allocator, entry);
        // _solverEntries lists solver bodies in entry order; its index matches the slot in
        // _solverEntriesImpulses.
        scene->_solverEntries[scene->_solverEntriesCount++] = entry;
      }

      for (int i = 0; i < manifoldsCount; i++) {
        var a = Root(manifolds[i]->GetEntryA(scene));
        var b = Root(manifolds[i]->GetEntryB(scene));
        // A manifold goes to A's island, or to B's when A has none. When both are solver bodies
        // they were united, so both sides are in the same island. A manifold with no solver body
        // goes to no island.
        var island = a->Island != null ? a->Island : b->Island;
        if (island != null) {
          island->AddManifold(allocator, manifolds[i]);
        }
      }
    }

    /// <summary>
    /// Path halving: each visited node is pointed at its grandparent. For the chain 3→2→1→0,
    /// Find(3) sets parent[3]=1, then parent[1]=0, and returns 0.
    /// </summary>
    static int Find(int* parent, int i) {
      while (parent[i] != i) {
        parent[i] = parent[parent[i]];
        i         = parent[i];
      }
      return i;
    }

    static void Union(int* parent, int a, int b) {
      // Both roots are found first, so joining two members of a merged set is a no-op. For
      // example, roots 5 and 2 give parent[5]=2.
      a = Find(parent, a);
      b = Find(parent, b);
      // the lower index stays the representative, so the result does not depend on the order
      if (a < b) parent[b] = a; else if (b < a) parent[a] = b;
    }

    static void Task_BuildJointIslands(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = (Scene2D*)arg;
      var joints = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      for (int i = 0; i < jointsCount; i++) {
        var a = (Entry2D*)joints[i].JointCst.EntryAdrA;
        var b = (Entry2D*)joints[i].JointCst.EntryAdrB;
        // B may be null for world or transform joints, so only A's island is looked at then.
        var island = a->Island != null ? a->Island : (b != null ? b->Island : null);
        if (island != null) {
          island->AddJointConstraint(joints + i);
        } else {
          // A joint with no island on either side is switched off for both the velocity and the
          // position solver, and is never linked into impulse lists.
          joints[i].IgnoreVelocitySolver = true;
          joints[i].IgnorePositionSolver = true;
        }
      }
    }

    /// <summary>
    /// A CCD body moves this step only up to its earliest impact, found in the sorted CCD manifolds.
    /// </summary>
    static void Task_IntegrateFirstTOI(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*)arg;
      var items = (ManifoldData2D**)scene->_ccdManifolds.GetBuffer<IntPtr>(out var n);
      for (int i = 0; i < n; i++) {
        var m = items[i];
        // Triggers, ignored manifolds and impacts at time zero or earlier do not limit a body's
        // motion.
        if (m->Ignore || m->IsTrigger || m->TimeOfImpact.RawValue <= 0)
          continue;
        var a = Root(m->GetEntryA(scene));
        var b = Root(m->GetEntryB(scene));
        // Keeps the smallest time of impact per CCD body. For example, impacts at 0.6 and then 0.3
        // leave 0.3.
        if (a->_useCCD && m->TimeOfImpact.RawValue < a->_firstTimeOfImpact.RawValue) a->_firstTimeOfImpact = m->TimeOfImpact;
        if (b->_useCCD && m->TimeOfImpact.RawValue < b->_firstTimeOfImpact.RawValue) b->_firstTimeOfImpact = m->TimeOfImpact;
      }
    }

    #endregion

    #region Velocity solver

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static void GetBodyState(Scene2D* scene, Entry2D* root, out long invMass, out long invInertia, out FPVector2 velocity, out long angularVelocity) {
      // No body reads as immovable, with zero mass terms and zero velocity.
      var body = root->Body;
      if (body == null) {
        invMass = 0; invInertia = 0; velocity = default; angularVelocity = 0;
        return;
      }
      velocity        = body->Velocity;
      angularVelocity = body->AngularVelocity.RawValue;
      // A non-solver body keeps its real velocity but gets zero inverse mass and inertia, so
      // contacts push against it without changing it.
      if (IsSolverBody(root)) {
        invMass    = body->_massInverseRawInt;
        // Inverse inertia is zero when the scene does not use angular velocity or the body's
        // rotation is frozen, so no impulse can spin it.
        invInertia = scene->UseAngularVelocity && (body->Config & PhysicsBody2D.ConfigFlags.FreezeRotation) == 0 ? body->InertiaInverse.RawValue : 0;
      } else {
        invMass = 0; invInertia = 0;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static long Cross(FPVector2 a, FPVector2 b) {
      // 2D cross product a.x·b.y − a.y·b.x as a raw scalar. For example, (1,0)×(0,1) = 1.
      return (a.X.RawValue * b.Y.RawValue >> 16) - (a.Y.RawValue * b.X.RawValue >> 16);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static FPVector2 PointVelocity(FPVector2 v, long w, FPVector2 r) {
      v.X.RawValue -= w * r.Y.RawValue >> 16;
      v.Y.RawValue += w * r.X.RawValue >> 16;
      return v;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static FPVector2 CenterOfMass(Entry2D* root) {
      // World center of mass: the transform's position plus the rotated center-of-mass offset.
      var c = root->Transform2D->Position;
      c.X.RawValue += root->RotatedCenterOfMass.X.RawValue;
      c.Y.RawValue += root->RotatedCenterOfMass.Y.RawValue;
      return c;
    }

    /// <summary>
    /// Inverse of an effective inverse mass, or zero when nothing can move.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static long InverseRaw(long k) {
      // (1<<32)/k is the raw value of 1/k. For example, k = 2.0 (raw 131072) gives raw 32768, that
      // is 0.5. A zero or negative k gives 0.
      return k > 0 ? (1L << 32) / k : 0;
    }

    static FP Combine(PhysicsCombineFunction function, FP a, FP b) {
      // Unknown functions fall to Max. For example, Average of 0.2 and 0.6 gives 0.4, and Multiply
      // gives 0.12.
      switch (function) {
        case PhysicsCombineFunction.Min:      return FPMath.Min(a, b);
        case PhysicsCombineFunction.Average:  return FP.FromRaw((a.RawValue + b.RawValue) >> 1);
        case PhysicsCombineFunction.Multiply: return FP.FromRaw(a.RawValue * b.RawValue >> 16);
        default:                              return FPMath.Max(a, b);
      }
    }

    /// <summary>
    /// Adds the constraint's impulse blocks to the impulse lists of its solver bodies.
    /// </summary>
    static void LinkImpulses(ConstraintData* cst, Entry2D* rootA, Entry2D* rootB) {
      // Pushes the constraint's block onto the front of the body's singly linked impulse list,
      // whose head is SolverImpulsesAdr. Non-solver bodies get no list entry.
      if (rootA != null && IsSolverBody(rootA)) {
        cst->ImpulsesA.NextAdr  = rootA->SolverImpulsesAdr;
        rootA->SolverImpulsesAdr = (long)&cst->ImpulsesA;
      }
      if (rootB != null && IsSolverBody(rootB)) {
        cst->ImpulsesB.NextAdr  = rootB->SolverImpulsesAdr;
        rootB->SolverImpulsesAdr = (long)&cst->ImpulsesB;
      }
    }

    /// <summary>
    /// Materials are combined per manifold; each contact point gets its own constraint with arms
    /// and effective masses. With two contacts the first slot is left out of the solver.
    /// </summary>
    static void Task_CollisionSolverInit(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene      = (Scene2D*)arg;
      // Each manifold's slots in this buffer begin at its ConstraintDataIndex.
      var data       = scene->_collisionSolverData.GetBuffer<ConstraintData>();
      var manifolds  = (CollisionManifold2D**)scene->_collisionSolverManifolds.GetBuffer<IntPtr>(out var manifoldsCount);
      for (int i = 0; i < manifoldsCount; i++) {
        var m     = manifolds[i];
        var rootA = Root(m->GetEntryA(scene));
        var rootB = Root(m->GetEntryB(scene));
        // Materials come from the manifold's own entries, not the roots, so a compound child's
        // collider material applies.
        var matA  = frame.FindAsset<PhysicsMaterial>(m->GetEntryA(scene)->Collider->Material.Id);
        var matB  = frame.FindAsset<PhysicsMaterial>(m->GetEntryB(scene)->Collider->Material.Id);
        // A missing material gives restitution 0 and the default friction 0.4 on that side.
        var restitutionA = matA != null ? matA.Restitution : FP._0;
        var restitutionB = matB != null ? matB.Restitution : FP._0;
        var staticA      = matA != null ? matA.FrictionStatic : DefaultFriction;
        var staticB      = matB != null ? matB.FrictionStatic : DefaultFriction;
        var dynamicA     = matA != null ? matA.FrictionDynamic : DefaultFriction;
        var dynamicB     = matB != null ? matB.FrictionDynamic : DefaultFriction;
        // Of the two combine functions, the one with the larger enum value is used; a missing
        // material counts as Max.
        var restitutionFn = (PhysicsCombineFunction)Math.Max((int)(matA?.RestitutionCombineFunction ?? PhysicsCombineFunction.Max), (int)(matB?.RestitutionCombineFunction ?? PhysicsCombineFunction.Max));
        var frictionFn    = (PhysicsCombineFunction)Math.Max((int)(matA?.FrictionCombineFunction ?? PhysicsCombineFunction.Max), (int)(matB?.FrictionCombineFunction ?? PhysicsCombineFunction.Max));
        m->CombinedRestitution     = Combine(restitutionFn, restitutionA, restitutionB);
        m->CombinedStaticFriction  = Combine(frictionFn, staticA, staticB);
        m->CombinedDynamicFriction = Combine(frictionFn, dynamicA, dynamicB);

        // Roots carry the body, so mass terms come from the root of each side.
        GetBodyState(scene, rootA, out var imA, out var iiA, out _, out _);
        GetBodyState(scene, rootB, out var imB, out var iiB, out _, out _);
        var comA = CenterOfMass(rootA);
        var comB = CenterOfMass(rootB);
        var n    = m->Normal;
        var t    = default(FPVector2);
        // The tangent is the normal turned a quarter turn, (−n.y, n.x). For example, n=(0,1) gives
        // t=(−1,0).
        t.X.RawValue = -n.Y.RawValue;
        t.Y.RawValue = n.X.RawValue;

        var contacts = (FPVector2*)m->_contactPoints;
        var first    = m->ConstraintDataIndex;
        // One contact uses one slot. With n > 1 contacts, n+1 slots are used: slot 0 is left out
        // of the solver and slot s holds contact s−1. For example, two contacts take three slots.
        var slots    = m->ContactPointsCount > 1 ? m->ContactPointsCount + 1 : 1;
        for (int s = 0; s < slots; s++) {
          var cst = data + first + s;
          *cst = default;
          if (slots > 1 && s == 0) {
            cst->IgnoreVelocitySolver = true;
            continue;
          }
          var p = contacts[slots > 1 ? s - 1 : 0];
          cst->CollisionCst.ManifoldAdr = (long)m;
          // The arms run from each body's center of mass to the contact point and are fixed for
          // the whole step.
          cst->CollisionCst.Ra.X.RawValue = p.X.RawValue - comA.X.RawValue;
          cst->CollisionCst.Ra.Y.RawValue = p.Y.RawValue - comA.Y.RawValue;
          cst->CollisionCst.Rb.X.RawValue = p.X.RawValue - comB.X.RawValue;
          cst->CollisionCst.Rb.Y.RawValue = p.Y.RawValue - comB.Y.RawValue;
          var raN = Cross(cst->CollisionCst.Ra, n);
          var rbN = Cross(cst->CollisionCst.Rb, n);
          var raT = Cross(cst->CollisionCst.Ra, t);
          var rbT = Cross(cst->CollisionCst.Rb, t);
          // Effective inverse mass along the normal: imA + imB + raN²·iiA + rbN²·iiB. For example,
          // two non-rotating bodies with inverse mass 1 give kN=2, so NormalMass=0.5.
          var kN = imA + imB + ((raN * raN >> 16) * iiA >> 16) + ((rbN * rbN >> 16) * iiB >> 16);
          var kT = imA + imB + ((raT * raT >> 16) * iiA >> 16) + ((rbT * rbT >> 16) * iiB >> 16);
          AssertPerceivedMassInverseRawIsWithinUseableRange(rootA, rootB, kN, true);
          AssertPerceivedMassInverseRawIsWithinUseableRange(rootA, rootB, kT, false);
          cst->CollisionCst.NormalMass.RawValue  = InverseRaw(kN);
          cst->CollisionCst.TangentMass.RawValue = InverseRaw(kT);
          // a contact that lies in the future (CCD) or cannot move anything is not solved
          cst->IgnoreVelocitySolver = kN <= 0 || (m->UsesCcd && m->TimeOfImpact.RawValue > 0);
          if (cst->IgnoreVelocitySolver == false) {
            // Only solved contacts are linked, so aggregation counts only these blocks.
            LinkImpulses(cst, rootA, rootB);
          }
        }
      }
    }

    /// <summary>
    /// One contact impulse from the current velocities: no impulse when the bodies separate;
    /// otherwise the normal impulse stops the approach (with bounce above a threshold) and friction
    /// is capped by the normal impulse. The velocity changes are written into the impulse blocks.
    /// </summary>
    static void ComputeContactImpulse(Scene2D* scene, ConstraintData* cst) {
      var m     = (CollisionManifold2D*)cst->CollisionCst.ManifoldAdr;
      var rootA = Root(m->GetEntryA(scene));
      var rootB = Root(m->GetEntryB(scene));
      // Velocities are read fresh on each call, so in the Gauss-Seidel path each contact sees the
      // impulses applied just before it.
      GetBodyState(scene, rootA, out var imA, out var iiA, out var vA, out var wA);
      GetBodyState(scene, rootB, out var imB, out var iiB, out var vB, out var wB);
      var ra = cst->CollisionCst.Ra;
      var rb = cst->CollisionCst.Rb;
      var pa = PointVelocity(vA, wA, ra);
      var pb = PointVelocity(vB, wB, rb);
      var n  = m->Normal;
      // Relative velocity of B's contact point against A's; vn is its part along the normal.
      var rvX = pb.X.RawValue - pa.X.RawValue;
      var rvY = pb.Y.RawValue - pa.Y.RawValue;
      var vn  = (rvX * n.X.RawValue >> 16) + (rvY * n.Y.RawValue >> 16);

      // The blocks are zeroed before the early return, so a separating contact holds zeros rather
      // than last iteration's values.
      cst->ImpulsesA.Linear = default; cst->ImpulsesA.Angular = default;
      cst->ImpulsesB.Linear = default; cst->ImpulsesB.Angular = default;
      if (vn >= 0)
        return;

      // Bounce applies only above the threshold. For example, vn=−0.5 gives e=0, and vn=−3 with
      // restitution 0.5 gives e=0.5.
      var e = -vn > RESTITUTION_VELOCITY_THRESHOLD_RAW ? m->CombinedRestitution.RawValue : 0;
      // j = −(1+e)·vn·NormalMass. For example, vn=−2, e=0 and NormalMass 0.5 give j=1.
      var j = ((-(FP.RAW_ONE + e) * vn >> 16) * cst->CollisionCst.NormalMass.RawValue) >> 16;

      // friction along the tangent
      var tX  = -n.Y.RawValue;
      var tY  = n.X.RawValue;
      var vt  = (rvX * tX >> 16) + (rvY * tY >> 16);
      // jt is the impulse that would stop sliding along the tangent.
      var jt  = -vt * cst->CollisionCst.TangentMass.RawValue >> 16;
      var maxStatic = j * m->CombinedStaticFriction.RawValue >> 16;
      // Beyond the static limit μs·j, friction drops to μd·j with jt's sign. For example, j=1,
      // μs=0.4, μd=0.3 and jt=0.6 give jt=0.3.
      if (Math.Abs(jt) > maxStatic) {
        var maxDynamic = j * m->CombinedDynamicFriction.RawValue >> 16;
        jt = jt < 0 ? -maxDynamic : maxDynamic;
      }

      var P = default(FPVector2);
      // The total impulse is P = j·n + jt·t.
      P.X.RawValue = (n.X.RawValue * j >> 16) + (tX * jt >> 16);
      P.Y.RawValue = (n.Y.RawValue * j >> 16) + (tY * jt >> 16);
      // A receives −P and B receives +P. SetImpulse turns these into velocity changes.
      SetImpulse(&cst->ImpulsesA, P, ra, -1, imA, iiA);
      SetImpulse(&cst->ImpulsesB, P, rb, 1, imB, iiB);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static void SetImpulse(EntrySolverImpulses* impulses, FPVector2 P, FPVector2 r, int sign, long invMass, long invInertia) {
      // The blocks hold velocity changes, not impulses: sign·P·invMass for linear and
      // sign·(r×P)·invInertia for angular.
      impulses->Linear.X.RawValue = sign * (P.X.RawValue * invMass >> 16);
      impulses->Linear.Y.RawValue = sign * (P.Y.RawValue * invMass >> 16);
      impulses->Angular.RawValue  = sign * (Cross(r, P) * invInertia >> 16);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static void ApplyImpulse(Entry2D* root, EntrySolverImpulses* impulses) {
      // Velocities of non-solver bodies are never changed.
      if (IsSolverBody(root) == false)
        return;
      root->Body->Velocity.X.RawValue       += impulses->Linear.X.RawValue;
      root->Body->Velocity.Y.RawValue       += impulses->Linear.Y.RawValue;
      root->Body->AngularVelocity.RawValue  += impulses->Angular.RawValue;
    }

    /// <summary>
    /// Gauss-Seidel: each constraint's impulse is applied before the next one is computed.
    /// </summary>
    static void Task_VelociySolverLegacyGS(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene      = (Scene2D*)arg;
      var data       = scene->_collisionSolverData.GetBuffer<ConstraintData>(out var dataCount);
      var joints     = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      // At least one iteration runs even when the setting is zero.
      var iterations = Math.Max(1, (int)scene->CachedSettings.SolverIterations);
      for (int it = 0; it < iterations; it++) {
        // Contacts and then joints are solved in each iteration, with each impulse applied at
        // once.
        for (int i = 0; i < dataCount; i++) {
          var cst = data + i;
          if (cst->IgnoreVelocitySolver)
            continue;
          ComputeContactImpulse(scene, cst);
          var m = (CollisionManifold2D*)cst->CollisionCst.ManifoldAdr;
          ApplyImpulse(Root(m->GetEntryA(scene)), &cst->ImpulsesA);
          ApplyImpulse(Root(m->GetEntryB(scene)), &cst->ImpulsesB);
        }
        for (int i = 0; i < jointsCount; i++) {
          var cst = joints + i;
          if (cst->IgnoreVelocitySolver)
            continue;
          SolveJointVelocity(scene, cst);
          ApplyImpulse((Entry2D*)cst->JointCst.EntryAdrA, &cst->ImpulsesA);
          // A joint fixed to the world or to a bare transform has no entry B to push.
          if (cst->JointCst.EntryAdrB != 0) {
            ApplyImpulse((Entry2D*)cst->JointCst.EntryAdrB, &cst->ImpulsesB);
          }
        }
      }
    }

    /// <summary>
    /// Jacobi part of the hybrid solver: every contact impulse of an iteration is computed from the
    /// same velocities. The argument is this iteration's slice indexer.
    /// </summary>
    static void Task_CollisionSolverCompute(FrameThreadSafe frame, int start, int count, void* arg) {
      // The argument is the slice indexer, so the scene comes from the physics context.
      var scene  = frame.Context.Physics2D._scene;
      var data   = scene->_collisionSolverData.GetBuffer<ConstraintData>(out var dataCount);
      var slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
      // SlicePerThread shares the constraint range among threads, so each constraint is computed
      // once per pass.
      var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)arg, dataCount, slices);
      while (slicer.Next(out var slice)) {
        for (int i = slice.StartInclusive; i < slice.EndExclusive; i++) {
          if (data[i].IgnoreVelocitySolver == false) {
            // Each call writes only its own constraint's blocks and reads velocities that no
            // thread changes in this pass, so every contact sees the same starting state.
            ComputeContactImpulse(scene, data + i);
          }
        }
      }
    }

    /// <summary>
    /// Sums the impulse list of every solver body; the sum is shared out over the constraints that
    /// act on the body, so bodies with many contacts are not pushed several times over.
    /// </summary>
    static void Task_VelocitySolverAggregate(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = frame.Context.Physics2D._scene;
      var slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
      // Work is sliced over solver entries, so each thread writes only the sums of its own
      // entries.
      var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)arg, scene->_solverEntriesCount, slices);
      while (slicer.Next(out var slice)) {
        for (int i = slice.StartInclusive; i < slice.EndExclusive; i++) {
          AggregateImpulses(scene->_solverEntries[i], scene->_solverEntriesImpulses + i);
        }
      }
    }

    /// <summary>
    /// With a range, only the impulse blocks inside that constraint buffer are summed.
    /// </summary>
    static void AggregateImpulses(Entry2D* entry, AccumulatedImpulse* sum, ConstraintData* rangeStart = null, int rangeCount = 0) {
      *sum = default;
      // n counts the blocks that were summed.
      var n = 0;
      for (var node = (EntrySolverImpulses*)entry->SolverImpulsesAdr; node != null; node = (EntrySolverImpulses*)node->NextAdr) {
        // With a range, a block counts only if its address lies within rangeCount ConstraintData
        // items from rangeStart. This is how the position pass picks joint blocks out of lists
        // that also hold contact blocks.
        if (rangeStart != null && ((byte*)node < (byte*)rangeStart || (byte*)node >= (byte*)(rangeStart + rangeCount)))
          continue;
        sum->Add(new AccumulatedImpulse { Velocity = node->Linear, AngularVelocity = node->Angular }, AccumulatedImpulseType.All);
        n++;
      }
      // The sum is averaged over the blocks. For example, three blocks summing to 0.9 give 0.3.
      // Integer division rounds toward zero.
      if (n > 1) {
        sum->Velocity.X.RawValue      /= n;
        sum->Velocity.Y.RawValue      /= n;
        sum->AngularVelocity.RawValue /= n;
      }
    }

    static void Task_VelocitySolverApply(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = frame.Context.Physics2D._scene;
      var slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
      var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)arg, scene->_solverEntriesCount, slices);
      while (slicer.Next(out var slice)) {
        for (int i = slice.StartInclusive; i < slice.EndExclusive; i++) {
          var body    = scene->_solverEntries[i]->Body;
          var impulse = scene->_solverEntriesImpulses + i;
          // The averaged change is added on top of the current velocity.
          body->Velocity.X.RawValue      += impulse->Velocity.X.RawValue;
          body->Velocity.Y.RawValue      += impulse->Velocity.Y.RawValue;
          body->AngularVelocity.RawValue += impulse->AngularVelocity.RawValue;
        }
      }
    }

    #endregion

    #region Joint solver

    /// <summary>
    /// World anchors, arms and the per-kind masses and bounds, computed once per step.
    /// </summary>
    static void Task_JointVelocitySolverInit(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = (Scene2D*)arg;
      var joints = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      var dt     = scene->_deltaTime.RawValue;
      for (int i = 0; i < jointsCount; i++) {
        var cst = joints + i;
        // Joints switched off by the island pass are neither prepared nor linked.
        if (cst->IgnoreVelocitySolver)
          continue;
        var jc    = &cst->JointCst;
        var rootA = (Entry2D*)jc->EntryAdrA;
        var rootB = (Entry2D*)jc->EntryAdrB;
        var joint = (Joint*)jc->JointAdr;
        // Anchors are refreshed from the current transforms before the masses are computed.
        UpdateJointAnchors(scene, cst);
        GetBodyState(scene, rootA, out var imA, out var iiA, out _, out _);
        long imB = 0, iiB = 0;
        // A world or transform side has zero mass terms.
        if (rootB != null) GetBodyState(scene, rootB, out imB, out iiB, out _, out _);

        var d = default(FPVector2);
        d.X.RawValue = jc->PositionB.X.RawValue - jc->PositionA.X.RawValue;
        d.Y.RawValue = jc->PositionB.Y.RawValue - jc->PositionA.Y.RawValue;
        // dir points from A's anchor towards B's; length is the anchor distance.
        var dir = FPVector2.Normalize(d, out var length);
        var raN = Cross(jc->Ra, dir);
        var rbN = Cross(jc->Rb, dir);
        var k   = imA + imB + ((raN * raN >> 16) * iiA >> 16) + ((rbN * rbN >> 16) * iiB >> 16);

        switch (joint->Type) {
          case JointType.DistanceJoint: {
            var dj = &cst->DistanceJointCst;
            dj->Direction                  = dir;
            dj->ActiveMassInverse.RawValue = InverseRaw(k);
            // At or below the minimum length, the relative speed along dir may not drop below
            // zero; at or above the maximum, it may not rise above zero. For example, min 1, max 2
            // and length 2.5 clamp only the separating speed.
            dj->LowerVelBounds = length.RawValue <= joint->DistanceJoint._minDistance.RawValue ? FP._0 : FP.UseableMin;
            dj->UpperVelBounds = length.RawValue >= joint->DistanceJoint._maxDistance.RawValue ? FP._0 : FP.UseableMax;
            break;
          }
          case JointType.SpringJoint: {
            var sj = &cst->SpringJointCst;
            sj->Direction = dir;
            var spring = joint->SpringJoint.Spring.RawValue;
            var damper = joint->SpringJoint.Damper.RawValue;
            // Gamma = 1/(dt·(damper + dt·spring)). For example, dt 0.1, damper 1 and spring 10
            // give 0.2, so Gamma=5. With c=0.5, Bias is 0.5·0.1·10·5 = 2.5.
            var gammaDen = dt * (damper + (dt * spring >> 16)) >> 16;
            sj->Gamma.RawValue = InverseRaw(gammaDen);
            var c = length.RawValue - joint->SpringJoint.Distance.RawValue;
            sj->Bias.RawValue = ((c * dt >> 16) * spring >> 16) * sj->Gamma.RawValue >> 16;
            // The soft mass term adds Gamma to k, and the accumulated impulse restarts each step.
            sj->ActiveMassInverse.RawValue = InverseRaw(k + sj->Gamma.RawValue);
            sj->AccumulatedImpulsesMag     = default;
            break;
          }
          case JointType.HingeJoint: {
            var hj = &cst->HingeJointCst;
            var ra = jc->Ra;
            var rb = jc->Rb;
            // 2×2 effective inverse mass matrix of the point constraint, symmetric, built from the
            // arms and the inverse masses and inertias.
            hj->K.M00.RawValue = imA + imB + ((ra.Y.RawValue * ra.Y.RawValue >> 16) * iiA >> 16) + ((rb.Y.RawValue * rb.Y.RawValue >> 16) * iiB >> 16);
            hj->K.M01.RawValue = -((ra.X.RawValue * ra.Y.RawValue >> 16) * iiA >> 16) - ((rb.X.RawValue * rb.Y.RawValue >> 16) * iiB >> 16);
            hj->K.M10          = hj->K.M01;
            hj->K.M11.RawValue = imA + imB + ((ra.X.RawValue * ra.X.RawValue >> 16) * iiA >> 16) + ((rb.X.RawValue * rb.X.RawValue >> 16) * iiB >> 16);
            // The angular effective mass 1/(iiA+iiB) is shared by the motor and the angle limits.
            hj->ActiveInertiaInv.RawValue = InverseRaw(iiA + iiB);
            hj->SolveMotor       = joint->HingeJoint._useMotor;
            hj->SolveAngleLimits = joint->HingeJoint._useAngleLimits;
            // The motor's impulse per step is capped at MaxMotorTorque·dt.
            hj->MaxMotorImpulse.RawValue = joint->HingeJoint.MaxMotorTorque.RawValue * dt >> 16;
            hj->AccMotorImpulse  = default;
            // The angle is B's rotation minus A's; a world side counts as 0. The limit bounds
            // follow the same pattern as the distance bounds.
            var angle = (rootB != null ? rootB->Transform2D->Rotation.RawValue : 0) - rootA->Transform2D->Rotation.RawValue;
            hj->LowerAngVelBounds = angle <= joint->HingeJoint.LowerLimitRad.RawValue ? FP._0 : FP.UseableMin;
            hj->UpperAngVelBounds = angle >= joint->HingeJoint.UpperLimitRad.RawValue ? FP._0 : FP.UseableMax;
            break;
          }
        }
        // The joint's blocks join the impulse lists of its solver bodies.
        LinkImpulses(cst, rootA, rootB);
      }
    }

    static void UpdateJointAnchors(Scene2D* scene, ConstraintData* cst) {
      var jc    = &cst->JointCst;
      var rootA = (Entry2D*)jc->EntryAdrA;
      var rootB = (Entry2D*)jc->EntryAdrB;
      // A's world anchor and arm come from its transform and center of mass.
      jc->PositionA = TransformPoint(rootA->Transform2D, jc->AnchorA);
      var comA = CenterOfMass(rootA);
      jc->Ra.X.RawValue = jc->PositionA.X.RawValue - comA.X.RawValue;
      jc->Ra.Y.RawValue = jc->PositionA.Y.RawValue - comA.Y.RawValue;
      // A B entry works like A. A bare transform gives a world anchor with zero arm. With neither,
      // AnchorB is taken as a world point.
      if (rootB != null) {
        jc->PositionB = TransformPoint(rootB->Transform2D, jc->AnchorB);
        var comB = CenterOfMass(rootB);
        jc->Rb.X.RawValue = jc->PositionB.X.RawValue - comB.X.RawValue;
        jc->Rb.Y.RawValue = jc->PositionB.Y.RawValue - comB.Y.RawValue;
      } else if (jc->TransformAdrB != 0) {
        jc->PositionB = TransformPoint((Transform2D*)jc->TransformAdrB, jc->AnchorB);
        jc->Rb        = default;
      } else {
        jc->PositionB = jc->AnchorB;
        jc->Rb        = default;
      }
    }

    static void SolveJointVelocity(Scene2D* scene, ConstraintData* cst) {
      var jc    = &cst->JointCst;
      var rootA = (Entry2D*)jc->EntryAdrA;
      var rootB = (Entry2D*)jc->EntryAdrB;
      var joint = (Joint*)jc->JointAdr;
      // Velocities are read fresh, so this sees whatever impulses have been applied so far.
      GetBodyState(scene, rootA, out var imA, out var iiA, out var vA, out var wA);
      long imB = 0, iiB = 0, wB = 0;
      var vB = default(FPVector2);
      if (rootB != null) GetBodyState(scene, rootB, out imB, out iiB, out vB, out wB);
      var pa = PointVelocity(vA, wA, jc->Ra);
      var pb = PointVelocity(vB, wB, jc->Rb);
      var rv = default(FPVector2);
      rv.X.RawValue = pb.X.RawValue - pa.X.RawValue;
      rv.Y.RawValue = pb.Y.RawValue - pa.Y.RawValue;

      var P = default(FPVector2);
      long angular = 0;
      switch (joint->Type) {
        case JointType.DistanceJoint: {
          var dj   = &cst->DistanceJointCst;
          // cdot is the relative anchor speed along dir. lambda is non-zero only outside [Lower,
          // Upper] and pushes the speed back to the bound. For example, Upper 0, cdot 0.2 and
          // ActiveMassInverse 2 give lambda = −0.4.
          var cdot = (rv.X.RawValue * dj->Direction.X.RawValue >> 16) + (rv.Y.RawValue * dj->Direction.Y.RawValue >> 16);
          long lambda = 0;
          if (cdot > dj->UpperVelBounds.RawValue) lambda = (dj->UpperVelBounds.RawValue - cdot) * dj->ActiveMassInverse.RawValue >> 16;
          else if (cdot < dj->LowerVelBounds.RawValue) lambda = (dj->LowerVelBounds.RawValue - cdot) * dj->ActiveMassInverse.RawValue >> 16;
          P.X.RawValue = dj->Direction.X.RawValue * lambda >> 16;
          P.Y.RawValue = dj->Direction.Y.RawValue * lambda >> 16;
          break;
        }
        case JointType.SpringJoint: {
          var sj   = &cst->SpringJointCst;
          var cdot = (rv.X.RawValue * sj->Direction.X.RawValue >> 16) + (rv.Y.RawValue * sj->Direction.Y.RawValue >> 16);
          // Soft constraint: lambda = −(cdot + Bias + Gamma·accumulated)·ActiveMassInverse. The
          // accumulated value grows across iterations within the step.
          var lambda = -(cdot + sj->Bias.RawValue + (sj->Gamma.RawValue * sj->AccumulatedImpulsesMag.RawValue >> 16)) * sj->ActiveMassInverse.RawValue >> 16;
          sj->AccumulatedImpulsesMag.RawValue += lambda;
          P.X.RawValue = sj->Direction.X.RawValue * lambda >> 16;
          P.Y.RawValue = sj->Direction.Y.RawValue * lambda >> 16;
          break;
        }
        case JointType.HingeJoint: {
          var hj  = &cst->HingeJointCst;
          // When the determinant is zero, P stays zero and only the angular parts act.
          var det = (hj->K.M00.RawValue * hj->K.M11.RawValue >> 16) - (hj->K.M01.RawValue * hj->K.M10.RawValue >> 16);
          if (det != 0) {
            // P = -K^-1 * rv
            P.X.RawValue = -(((hj->K.M11.RawValue * rv.X.RawValue >> 16) - (hj->K.M01.RawValue * rv.Y.RawValue >> 16)) << 16) / det;
            P.Y.RawValue = -(((hj->K.M00.RawValue * rv.Y.RawValue >> 16) - (hj->K.M10.RawValue * rv.X.RawValue >> 16)) << 16) / det;
          }
          // wRel is B's angular velocity minus A's; a world side counts as 0.
          var wRel = wB - wA;
          if (hj->SolveMotor != 0) {
            var motor = (joint->HingeJoint.MotorSpeed.RawValue - wRel) * hj->ActiveInertiaInv.RawValue >> 16;
            var old   = hj->AccMotorImpulse.RawValue;
            // The accumulated motor impulse is clamped to ±MaxMotorImpulse and only its change is
            // applied. For example, max 1, old 0.8 and motor 0.5 give 1.0, an increment of 0.2.
            hj->AccMotorImpulse.RawValue = Math.Max(-hj->MaxMotorImpulse.RawValue, Math.Min(hj->MaxMotorImpulse.RawValue, old + motor));
            angular += hj->AccMotorImpulse.RawValue - old;
          }
          if (hj->SolveAngleLimits != 0) {
            // Outside the angle bounds, the relative spin is pushed back to the bound.
            if (wRel > hj->UpperAngVelBounds.RawValue) angular += (hj->UpperAngVelBounds.RawValue - wRel) * hj->ActiveInertiaInv.RawValue >> 16;
            else if (wRel < hj->LowerAngVelBounds.RawValue) angular += (hj->LowerAngVelBounds.RawValue - wRel) * hj->ActiveInertiaInv.RawValue >> 16;
          }
          break;
        }
      }
      SetImpulse(&cst->ImpulsesA, P, jc->Ra, -1, imA, iiA);
      SetImpulse(&cst->ImpulsesB, P, jc->Rb, 1, imB, iiB);
      // The angular part is split by inverse inertia: A takes −, B takes +.
      cst->ImpulsesA.Angular.RawValue -= angular * iiA >> 16;
      cst->ImpulsesB.Angular.RawValue += angular * iiB >> 16;
    }

    static void Task_JointVelocitySolverCompute(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = (Scene2D*)arg;
      var joints = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      for (int i = 0; i < jointsCount; i++) {
        // Computes joint blocks one by one on this thread without applying them; the aggregate and
        // apply passes use them through the impulse lists.
        if (joints[i].IgnoreVelocitySolver == false) {
          SolveJointVelocity(scene, joints + i);
        }
      }
    }

    /// <summary>
    /// Position errors of distance and hinge joints are corrected by moving the bodies in
    /// proportion to their inverse masses. The argument is this iteration's slice indexer.
    /// </summary>
    static void Task_PositionSolverCompute(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = frame.Context.Physics2D._scene;
      var joints = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      var factor = scene->CachedSettings.PenetrationCorrection.RawValue;
      var slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
      var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)arg, jointsCount, slices);
      while (slicer.Next(out var slice)) {
        for (int i = slice.StartInclusive; i < slice.EndExclusive; i++) {
          var cst = joints + i;
          // Blocks are cleared first, so skipped or immovable joints give zero corrections.
          cst->ImpulsesA.Linear = default; cst->ImpulsesA.Angular = default;
          cst->ImpulsesB.Linear = default; cst->ImpulsesB.Angular = default;
          if (cst->IgnorePositionSolver)
            continue;
          var jc    = &cst->JointCst;
          var rootA = (Entry2D*)jc->EntryAdrA;
          var rootB = (Entry2D*)jc->EntryAdrB;
          var joint = (Joint*)jc->JointAdr;
          // Anchors are recomputed from the current transforms, so each position iteration sees
          // the corrections already applied.
          UpdateJointAnchors(scene, cst);
          GetBodyState(scene, rootA, out var imA, out _, out _, out _);
          long imB = 0;
          if (rootB != null) GetBodyState(scene, rootB, out imB, out _, out _, out _);
          // mass is 1/(imA+imB); zero means neither side can move.
          var mass = InverseRaw(imA + imB);
          if (mass == 0)
            continue;

          var d = default(FPVector2);
          d.X.RawValue = jc->PositionB.X.RawValue - jc->PositionA.X.RawValue;
          d.Y.RawValue = jc->PositionB.Y.RawValue - jc->PositionA.Y.RawValue;
          var error = default(FPVector2);
          // A hinge's error is the whole anchor separation. A distance joint's error is only the
          // overshoot past min or max along dir; other joint types leave zero. For example, max 2
          // and length 2.5 give an error of 0.5·dir.
          if (joint->Type == JointType.HingeJoint) {
            error = d;
          } else if (joint->Type == JointType.DistanceJoint) {
            var dir = FPVector2.Normalize(d, out var length);
            long c = 0;
            if (length.RawValue > joint->DistanceJoint._maxDistance.RawValue) c = length.RawValue - joint->DistanceJoint._maxDistance.RawValue;
            else if (length.RawValue < joint->DistanceJoint._minDistance.RawValue) c = length.RawValue - joint->DistanceJoint._minDistance.RawValue;
            error.X.RawValue = dir.X.RawValue * c >> 16;
            error.Y.RawValue = dir.Y.RawValue * c >> 16;
          }
          // error * factor / (imA + imB), shared by inverse mass: A moves along the error, B against it
          var share = default(FPVector2);
          // A's share is error·factor·imA/(imA+imB). For example, factor 0.5, imA=imB=1 and error
          // 1 move each side by 0.25.
          share.X.RawValue = ((error.X.RawValue * factor >> 16) * mass) >> 16;
          share.Y.RawValue = ((error.Y.RawValue * factor >> 16) * mass) >> 16;
          cst->ImpulsesA.Linear.X.RawValue = share.X.RawValue * imA >> 16;
          cst->ImpulsesA.Linear.Y.RawValue = share.Y.RawValue * imA >> 16;
          cst->ImpulsesB.Linear.X.RawValue = -(share.X.RawValue * imB >> 16);
          cst->ImpulsesB.Linear.Y.RawValue = -(share.Y.RawValue * imB >> 16);
        }
      }
    }

    static void Task_PositionSolverAggregate(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = frame.Context.Physics2D._scene;
      var joints = scene->_jointConstraintData.GetBuffer<ConstraintData>(out var jointsCount);
      var slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
      var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)arg, scene->_solverEntriesCount, slices);
      while (slicer.Next(out var slice)) {
        for (int i = slice.StartInclusive; i < slice.EndExclusive; i++) {
          // The range restricts summing to joint blocks; contact blocks linked to the same bodies
          // hold velocity changes.
          AggregateImpulses(scene->_solverEntries[i], scene->_solverEntriesImpulses + i, joints, jointsCount);
        }
      }
    }

    static void Task_PositionSolverApply(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene  = frame.Context.Physics2D._scene;
      var slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
      var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)arg, scene->_solverEntriesCount, slices);
      while (slicer.Next(out var slice)) {
        for (int i = slice.StartInclusive; i < slice.EndExclusive; i++) {
          var transform  = scene->_solverEntries[i]->Transform2D;
          var correction = scene->_solverEntriesImpulses + i;
          // The averaged correction, held in the Velocity field, moves the position only; rotation
          // is untouched.
          transform->Position.X.RawValue += correction->Velocity.X.RawValue;
          transform->Position.Y.RawValue += correction->Velocity.Y.RawValue;
        }
      }
    }

    #endregion

    #region Integration, penetration and sleep

    /// <summary>
    /// Moves every awake dynamic body by its velocity (CCD bodies only up to their first impact),
    /// applies the second half of the forces and clears them. Kinematic bodies move by their
    /// velocity too.
    /// </summary>
    static void Task_IntegrateVelocity(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene    = (Scene2D*)arg;
      var entries  = scene->DynamicEntries;
      var settings = &scene->CachedSettings;
      var dt       = scene->_deltaTime;
      while (NextChunk(&scene->_taskData.IndexerIntegrateVelocity, scene->DynamicEntriesCount, out var s, out var e)) {
        for (int i = s; i < e; i++) {
          var entry = entries + i;
          // Compound children, bodiless entries and ignored entries are not moved.
          if (entry->CompoundRootIndex >= 0 || entry->Body == null || entry->Ignore)
            continue;
          var body = entry->Body;
          // Kinematic or disabled-dynamic bodies move by velocity·dt, with no sleep check and no
          // forces.
          if (entry->HasDynamicBody == false) {
            entry->Transform2D->Position.X.RawValue += body->Velocity.X.RawValue * dt.RawValue >> 16;
            entry->Transform2D->Position.Y.RawValue += body->Velocity.Y.RawValue * dt.RawValue >> 16;
            entry->Transform2D->Rotation.RawValue   += body->AngularVelocity.RawValue * dt.RawValue >> 16;
            continue;
          }
          if (body->IsSleeping)
            continue;
          var stepDt = dt;
          // A CCD body moves only up to its first impact. For example, a TOI of 0.25 turns dt 1/60
          // into 1/240.
          if (entry->_useCCD && entry->_firstTimeOfImpact.RawValue < FP._1.RawValue) {
            stepDt.RawValue = dt.RawValue * entry->_firstTimeOfImpact.RawValue >> 16;
          }
          entry->IntegrateVelocity(stepDt, settings, true, scene->UseAngularVelocity);
          // Forces use half of dt here and are cleared right after.
          IntegrateForces(scene, entry, dt.RawValue >> 1);
          body->ClearForce();
          body->ClearTorque();
          // When the position is clamped to the usable space, the velocity is zeroed.
          if (ClampPositionUsableSpace(&entry->Transform2D->Position)) {
            body->Velocity = default;
          }
        }
      }
    }

    /// <summary>
    /// Penetration past the allowance is corrected by the configured share, split by inverse mass:
    /// A against the normal and B along it. Corrections are summed per body and applied at the end.
    /// </summary>
    static void Task_PenetrationCorrection(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene      = (Scene2D*)arg;
      var allowance  = scene->CachedSettings.PenetrationAllowance.RawValue;
      var correction = scene->CachedSettings.PenetrationCorrection.RawValue;
      var manifolds  = (CollisionManifold2D**)scene->_collisionSolverManifolds.GetBuffer<IntPtr>(out var manifoldsCount);
      for (int i = 0; i < manifoldsCount; i++) {
        var m = manifolds[i];
        // Ignored contacts and CCD contacts that lie in the future are not corrected.
        if (m->Ignore || (m->UsesCcd && m->TimeOfImpact.RawValue > 0))
          continue;
        var a = Root(m->GetEntryA(scene));
        var b = Root(m->GetEntryB(scene));
        GetBodyState(scene, a, out var imA, out _, out _, out _);
        GetBodyState(scene, b, out var imB, out _, out _, out _);
        // Two immovable sides would divide by zero, so they are skipped.
        if (imA + imB == 0)
          continue;
        // amount = max(penetration − allowance, 0)/(imA+imB)·correction. For example, penetration
        // 0.3, allowance 0.1, imA=imB=1 and correction 0.5 give 0.05 per body, 0.1 in total.
        var amount = ((Math.Max(m->Penetration.RawValue - allowance, 0L) << 16) / (imA + imB)) * correction >> 16;
        var cx = m->Normal.X.RawValue * amount >> 16;
        var cy = m->Normal.Y.RawValue * amount >> 16;
        // Corrections are summed, so a body with several contacts gets all of them, and every
        // manifold reads positions from before any correction. Non-solver sides have zero inverse
        // mass and add nothing.
        a->AccumulatedCorrection.X.RawValue -= cx * imA >> 16;
        a->AccumulatedCorrection.Y.RawValue -= cy * imA >> 16;
        b->AccumulatedCorrection.X.RawValue += cx * imB >> 16;
        b->AccumulatedCorrection.Y.RawValue += cy * imB >> 16;
      }
      // Only solver entries apply and reset their sums.
      for (int i = 0; i < scene->_solverEntriesCount; i++) {
        var entry = scene->_solverEntries[i];
        entry->Transform2D->Position.X.RawValue += entry->AccumulatedCorrection.X.RawValue;
        entry->Transform2D->Position.Y.RawValue += entry->AccumulatedCorrection.Y.RawValue;
        entry->AccumulatedCorrection = default;
      }
    }

    /// <summary>
    /// A body that stays within both sleep tolerances of its last reference pose accumulates rest
    /// time; drifting out of a tolerance resets it and moves that part of the pose forward. The
    /// pose, not the velocity, is compared: after the step a resting body still holds the second
    /// half of the gravity step in its velocity.
    /// </summary>
    static void Task_SleepDetectionEntries(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene    = (Scene2D*)arg;
      var settings = &scene->CachedSettings;
      if (settings->AllowSleeping == false)
        return;
      // Squared distance is compared with the squared tolerance. For example, a tolerance of 0.1
      // becomes 0.01.
      var linear  = settings->LinearSleepTolerance.RawValue * settings->LinearSleepTolerance.RawValue >> 16;
      var angular = settings->AngularSleepToleranceInRad.RawValue;
      while (NextChunk(&scene->_taskData.IndexerSleepDetection, scene->_solverEntriesCount, out var s, out var e)) {
        for (int i = s; i < e; i++) {
          var body = scene->_solverEntries[i]->Body;
          var t    = scene->_solverEntries[i]->Transform2D;
          var dx   = body->LastPosition.X.RawValue - t->Position.X.RawValue;
          var dy   = body->LastPosition.Y.RawValue - t->Position.Y.RawValue;
          var still   = (dx * dx >> 16) + (dy * dy >> 16) < linear;
          var unTurned = Math.Abs(body->LastRotation.RawValue - t->Rotation.RawValue) < angular;
          // A body gains rest time only while it is allowed to sleep and both the position and the
          // rotation are within tolerance.
          if ((body->Config & PhysicsBody2D.ConfigFlags.IsAllowedToSleep) != 0 && still && unTurned) {
            body->SleepTime.RawValue += scene->_deltaTime.RawValue;
            continue;
          }
          // Only the drifted part of the reference pose moves, so slow drift within tolerance is
          // measured from the old pose until it crosses.
          body->SleepTime.RawValue = 0;
          if (still == false) body->LastPosition = t->Position;
          if (unTurned == false) body->LastRotation = t->Rotation;
        }
      }
    }

    /// <summary>
    /// An island sleeps as a whole, once every body in it has rested for the configured time.
    /// </summary>
    static void Task_SleepDetectionIslands(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene    = (Scene2D*)arg;
      var settings = &scene->CachedSettings;
      if (settings->AllowSleeping == false)
        return;
      for (int i = 0; i < scene->_islandsCount; i++) {
        var island  = scene->_islands + i;
        var entries = (Entry2D**)island->Entries.GetBuffer<IntPtr>(out var n);
        // An empty island never sleeps.
        var sleep   = n > 0;
        for (int j = 0; j < n && sleep; j++) {
          // The check stops at the first body that has rested too briefly.
          sleep = entries[j]->Body->SleepTime.RawValue >= settings->SleepTimeSec.RawValue;
        }
        if (sleep == false)
          continue;
        for (int j = 0; j < n; j++) {
          var body = entries[j]->Body;
          // The whole island goes to sleep together, with velocities and rest time cleared.
          body->Status          = PhysicsBodyStatus.Asleep;
          body->SleepTime       = default;
          body->Velocity        = default;
          body->AngularVelocity = default;
        }
      }
    }

    #endregion

    #region Queries

    /// <summary>
    /// Resolves the queries added for this step, each into its own hit collection.
    /// </summary>
    static void Task_QueryResolve(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*)arg;
      for (;;) {
        // Interlocked.Increment returns the new count, so −1 gives each thread a unique index; a
        // counter at 0 hands out index 0. Each query writes into its own hit collection.
        var q = System.Threading.Interlocked.Increment(ref scene->_queriesProcessed) - 1;
        if (q >= scene->_queriesCount)
          break;
        var query = scene->_queries + q;
        ResolveQuery(frame, scene, query, scene->HitCollections + query->HitCollectionIndex);
      }
    }

    /// <summary>
    /// Tests the query against the map's static colliders and against every entity collider in its
    /// current state, so it gives the same answer before, during or after the step.
    /// </summary>
    internal static void ResolveQuery(FrameThreadSafe frame, Scene2D* scene, Query2D* query, HitCollection* hits) {
      var f        = (Core.FrameBase)frame;
      var tls      = scene->GetTLS(frame.Thread);
      // Linecasts are always detailed.
      var detailed = (query->Options & QueryOptions.ComputeDetailedInfo) != 0 || query->Type == QueryType.Linecast;
      var mapGuid  = scene->CurrentMap.Id;

      var queryEntry = &tls->Entry;
      *queryEntry = default;
      // Index −1 and static index −1 keep the query entry from matching any scene entry.
      queryEntry->Index = -1;
      queryEntry->StaticColliderIndex = -1;
      queryEntry->Collider = &tls->Collider;
      PrepareQueryEntry(queryEntry, query);

      // Statics take the first _staticComponentsCount slots of _entries; disabled ones are
      // skipped.
      if ((query->Options & QueryOptions.HitStatics) != 0 && scene->_mapInitialized) {
        var statics = f._physicsStateInternal2D->MapStaticCollidersState.GetStaticColliderStateAccessor(f.TrackedHeap);
        for (int i = 0; i < scene->_staticComponentsCount; i++) {
          var entry = scene->_entries + i;
          if (statics.IsStaticColliderEnabled(i) == false)
            continue;
          QueryEntry(frame, scene, query, queryEntry, entry, mapGuid, detailed, hits);
        }
      }

      var candidate = default(Entry2D);
      // Colliders are read straight from the components, not from the step's cached entries.
      var it = f.GetComponentBlockIterator<PhysicsCollider2D>();
      while (it.NextBlock(out var entities, out var colliders, out var n)) {
        for (int i = 0; i < n; i++) {
          var collider = colliders + i;
          if (collider->Enabled == false || frame.TryGetPointer(entities[i], out Transform2D* transform) == false)
            continue;
          // Only an enabled, non-kinematic body counts as dynamic; bodiless colliders fall under
          // HitKinematics.
          var isDynamic = frame.TryGetPointer(entities[i], out PhysicsBody2D* body) && body->Enabled && body->IsKinematic == false;
          if ((query->Options & (isDynamic ? QueryOptions.HitDynamics : QueryOptions.HitKinematics)) == 0)
            continue;
          candidate = default;
          candidate.Ref                 = entities[i];
          candidate.Collider            = collider;
          candidate.Transform2D         = transform;
          candidate.StaticColliderIndex = -1;
          // Each child of a compound is tested as its own shape with the same candidate; when
          // GetShapes fails, nothing is tested.
          if (collider->Shape._type == Shape2DType.Compound) {
            if (collider->Shape.Compound.GetShapes(f, out var shapes, out var shapesCount)) {
              for (int s = 0; s < shapesCount; s++) {
                QueryShape(frame, scene, query, queryEntry, &candidate, shapes + s, mapGuid, detailed, hits);
              }
            }
          } else {
            QueryShape(frame, scene, query, queryEntry, &candidate, &collider->Shape, mapGuid, detailed, hits);
          }
        }
      }

      // Overlap hits are sorted relative to the query position; cast hits are sorted by cast
      // distance.
      if (query->Type == QueryType.ShapeOverlap) {
        hits->Sort(queryEntry->Narrow.Position);
      } else {
        hits->SortCastDistance();
      }
    }

    static void QueryShape(FrameThreadSafe frame, Scene2D* scene, Query2D* query, Entry2D* queryEntry, Entry2D* candidate, Shape2D* shape, AssetGuid mapGuid, bool detailed, HitCollection* hits) {
      // Compound and None shapes are not tested directly.
      if (shape->_type == Shape2DType.Compound || shape->_type == Shape2DType.None)
        return;
      candidate->Shape = shape;
      if (shape->_type == Shape2DType.Polygon) {
        // A polygon whose asset is missing is skipped.
        var asset = frame.FindAsset<PolygonCollider>(shape->Polygon._assetRef.Id);
        if (asset == null)
          return;
        candidate->Polygon.Init(asset);
      }
      // The candidate's narrow data and box are computed for this one shape.
      ComputeNarrow(candidate, candidate->Transform2D, shape);
      Entry2D.ComputeEntryAabb(shape, &candidate->Narrow, &candidate->AABB);
      QueryEntry(frame, scene, query, queryEntry, candidate, mapGuid, detailed, hits);
    }

    static void QueryEntry(FrameThreadSafe frame, Scene2D* scene, Query2D* query, Entry2D* queryEntry, Entry2D* entry, AssetGuid mapGuid, bool detailed, HitCollection* hits) {
      // The layer's bit must be in the mask. For example, layer 3 needs bit value 8.
      if ((query->LayerMask & (1 << entry->Collider->Layer)) == 0)
        return;
      if (entry->Collider->IsTrigger && (query->Options & QueryOptions.HitTriggers) == 0)
        return;
      // Boxes that merely touch still pass, since only a strict gap rejects them.
      if (entry->AABB.MinX > queryEntry->AABB.MaxX || queryEntry->AABB.MinX > entry->AABB.MaxX ||
          entry->AABB.MinY > queryEntry->AABB.MaxY || queryEntry->AABB.MinY > entry->AABB.MaxY)
        return;

      Hit hit;
      switch (query->Type) {
        case QueryType.Linecast:
          var lineStart = query->Parameters.Linecast.Start;
          var lineEnd   = query->Parameters.Linecast.End;
          if (NarrowChecks.LinecastBody.Check(frame, mapGuid, entry, ref lineStart, ref lineEnd, detailed, out hit) == false)
            return;
          break;
        default: {
          var m    = default(CollisionManifold2D);
          var info = new CollisionManifoldInfo2D(&m, queryEntry, entry);
          FP toi;
          // An overlap has no travel, so toi is 0. A shape cast sweeps the query by its
          // translation against a target that does not move.
          if (query->Type == QueryType.ShapeOverlap) {
            if (NarrowChecks.CheckUnindexed(frame, &info, true) == false)
              return;
            toi = FP._0;
          } else if (NarrowChecks.Sweep(frame, &info, query->Parameters.ShapeCast.Translation, FPVector2.Zero, scene->CachedSettings.CCDSettings.MaxTimeOfImpactIterations, out toi) == false) {
            return;
          }
          hit = default;
          hit._staticColliderIndex = entry->StaticColliderIndex;
          // A hit names either the entity, or the map and the static collider index.
          if (entry->StaticColliderIndex < 0) hit._entity = entry->Ref; else hit._mapGuid = mapGuid;
          hit.ShapeUserTag = entry->Shape->UserTag;
          hit.IsTrigger    = entry->Collider->IsTrigger;
          if (query->Type == QueryType.ShapeOverlap) {
            hit.OverlapPenetration = m.Penetration;
          } else {
            hit.CastDistanceNormalized = toi;
          }
          // Without contact points, the hit point falls back to the entry's narrow position.
          hit.Point  = m.ContactPointsCount > 0 ? ((FPVector2*)m._contactPoints)[0] : entry->Narrow.Position;
          // the normal points from the hit collider towards the query shape
          hit.Normal = info.EntryA == queryEntry ? -m.Normal : m.Normal;
          break;
        }
      }
      // The hit is added to this query's own collection.
      hits->Add(hit, frame.Context);
    }

    #endregion
  }
}
