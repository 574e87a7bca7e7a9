/*
 * Builds, rebuilds and tears down a native 3D physics scene, turns collider components and the
 * map's static colliders into entries, and pairs overlapping entries into trigger, collision and
 * mesh-triangle manifolds. Allocate sizes every buffer from the physics config, UpdateMap fills
 * the leading entry slots with static colliders, and CreateEntries appends the frame's collider
 * entities after them. The Task_ methods run as parallel jobs: most claim indices from shared
 * counters in _taskData or _bucketsProcessedBroadPhase, so each worker handles distinct items. CCD
 * manifolds are sorted by time of impact before their callbacks run, and entries are then
 * re-validated because callbacks may change components.
 */
namespace Quantum.Physics3D;

using System;
using System.Threading;
using Photon.Deterministic;
using Quantum.Core;
using static Quantum.PhysicsCommon;
using Native = Photon.Deterministic.Native;

/// <summary>
/// Scene life cycle, entry creation, broad phase and the map's static colliders.
/// The broad phase keeps one bucket: every entry pair whose AABBs overlap becomes a manifold.
/// </summary>
internal unsafe partial struct Scene3D {

  /// <summary>
  /// Allocates a zeroed scene and all of its buffers from the context allocator, raising each
  /// configured capacity to its MIN_ constant, so a config value of 0 still yields usable buffers.
  /// </summary>
  internal static Scene3D* Allocate(FrameContext context) {
    Native.Allocator allocator = context.Allocator;
    PhysicsCommon.Config config = context._physicsConfig;

    Scene3D* scene = (Scene3D*)allocator.AllocAndClear(sizeof(Scene3D));

    scene->_entriesCapacity = Math.Max(MIN_ENTRY_CAPACITY, config.DefaultEntriesCapacity);
    scene->_entries = (Entry3D*)allocator.AllocAndClear(sizeof(Entry3D) * scene->_entriesCapacity);

    scene->_queriesCapacity = Math.Max(MIN_QUERY_CAPACITY, config.DefaultQueriesCapacity);
    scene->_queries = (Query3D*)allocator.AllocAndClear(sizeof(Query3D) * scene->_queriesCapacity);
    // Query slot 0 is reserved: the count starts at 1 and Task_BroadPhaseQueryPreStep begins at
    // index 1.
    scene->_queriesCount = 1;
    scene->_queriesPerBucketManifoldsCapacity = scene->_queriesCapacity;
    scene->_queriesPerBucketManifolds = (int*)allocator.AllocAndClear(sizeof(int) * scene->_queriesPerBucketManifoldsCapacity);
    scene->_meshEntriesCapacity = MIN_STATIC_CAPACITY;
    // Sized to twice the static capacity, two ints per mesh entry.
    scene->_meshPerBucketManifolds = (int*)allocator.AllocAndClear(sizeof(int) * scene->_meshEntriesCapacity * 2);

    scene->_hitCollectionsCapacity = scene->_queriesCapacity;
    scene->HitCollections = (HitCollection3D*)allocator.AllocAndClear(sizeof(HitCollection3D) * scene->_hitCollectionsCapacity);

    scene->_islandsCapacity = Math.Max(MIN_ISLAND_CAPACITY, config.DefaultIslandsCapacity);
    scene->_islands = (Island3D*)allocator.AllocAndClear(sizeof(Island3D) * scene->_islandsCapacity);
    for (int i = 0; i < scene->_islandsCapacity; ++i) {
      scene->_islands[i].Init(allocator, 16, 16);
    }

    int manifolds = Math.Max(MIN_MANIFOLD_CAPACITY, config.DefaultManifoldsCapacity);
    // EnsureBucketCapacity sets _bucketsCapacity, which the next loop needs; every bucket gets its
    // storage up front, although only one bucket is active afterwards.
    scene->EnsureBucketCapacity(allocator, MIN_BUCKETS_CAPACITY);
    for (int b = 0; b < scene->_bucketsCapacity; ++b) {
      AllocateBroadphaseBucket(scene->_buckets + b, allocator, b, scene->_entriesCapacity, scene->_queriesCapacity, Math.Max(MIN_QUERY_ITEM_CAPACITY, config.DefaultQueryItemsCapacity), manifolds);
    }
    scene->_bucketsCount = 1;

    scene->_solverEntriesCapacity = scene->_entriesCapacity;
    scene->_solverEntries = (Entry3D**)allocator.AllocAndClear(sizeof(Entry3D*) * scene->_solverEntriesCapacity);
    scene->_collisionSolverManifolds = UnsafeBuffer.InitBuffer<nint>(allocator, manifolds);
    scene->_collisionSolverData = UnsafeBuffer.InitBuffer<ConstraintData>(allocator, manifolds);
    scene->_jointEntries = UnsafeBuffer.InitBuffer<nint>(allocator, Math.Max(8, config.DefaultJointsCapacity));
    scene->_jointConstraintData = UnsafeBuffer.InitBuffer<ConstraintData>(allocator, Math.Max(8, config.DefaultJointsCapacity));
    scene->_ccdManifolds = UnsafeBuffer.InitBuffer<nint>(allocator, MIN_MANIFOLD_CAPACITY);
    scene->_dynamicEntityRefToEntryIndex = UnsafeHashMap.Allocate(allocator, scene->_entriesCapacity);

    // The task data is allocated before its callbacks are registered with the context's task
    // scheduler.
    scene->_taskData.Allocate(allocator, config);
    scene->_taskData.RegisterCallbacks(context.TaskContext);
    return scene;
  }

  /// <summary>
  /// Releases everything Allocate, EnsureTls and UpdateMap created; the scene itself is freed last
  /// because every earlier step reads its fields.
  /// </summary>
  internal static void Free(Scene3D* scene, Native.Allocator allocator) {
    // Each per-thread block owns its query and result lists, and they are freed before the block
    // array itself.
    for (int t = 0; t < scene->_tlsCount; ++t) {
      Tls* tls = scene->_tls + t;
      tls->QueryAll.Free(allocator);
      tls->QueryDynamic.Free(allocator);
      tls->QueryKinematic.Free(allocator);
      tls->QueryKinematicTrigger.Free(allocator);
      tls->QueryStatic.Free(allocator);
      tls->QueryStaticTrigger.Free(allocator);
      tls->Dynamic.Free(allocator);
      tls->Kinematic.Free(allocator);
      tls->KinematicTrigger.Free(allocator);
      tls->Static.Free(allocator);
      tls->StaticTrigger.Free(allocator);
      tls->Free(allocator);
    }
    if (scene->_tls != null) allocator.Free(scene->_tls);

    for (int b = 0; b < scene->_bucketsCapacity; ++b) {
      Bucket3D* bucket = scene->_buckets + b;
      // A bucket whose RadixPref is null is skipped entirely, and none of its other buffers are
      // freed.
      if (bucket->RadixPref == null) continue;
      allocator.Free(bucket->RadixPref);
      allocator.Free(bucket->RadixCount);
      if (bucket->EndPoints != null) allocator.Free(bucket->EndPoints);
      if (bucket->EndPointsSortTemp != null) allocator.Free(bucket->EndPointsSortTemp);
      if (bucket->EndPointsStatic != null) allocator.Free(bucket->EndPointsStatic);
      FreeStabbingList(allocator, &bucket->StaticsStabbingList);
      FreeStabbingList(allocator, &bucket->DynamicsStabbingList);
      allocator.Free(bucket->QueryManifolds);
      allocator.Free(bucket->CollisionManifolds);
      allocator.Free(bucket->MeshCollisionManifolds);
      allocator.Free(bucket->TriangleCollisionManifolds);
      allocator.Free(bucket->SolverManifolds);
      bucket->TriggerManifoldsBuffer.Dispose(allocator);
      bucket->TriangleTriggerManifoldsBuffer.Dispose(allocator);
    }
    if (scene->_buckets != null) allocator.Free(scene->_buckets);

    for (int i = 0; i < scene->_islandsCapacity; ++i) {
      scene->_islands[i].Dispose(allocator);
    }
    allocator.Free(scene->_islands);

    for (int i = 0; i < scene->_hitCollectionsCapacity; ++i) {
      scene->HitCollections[i].Free(allocator);
    }
    allocator.Free(scene->HitCollections);

    allocator.Free(scene->_entries);
    allocator.Free(scene->_queries);
    allocator.Free(scene->_queriesPerBucketManifolds);
    allocator.Free(scene->_meshPerBucketManifolds);
    if (scene->_staticComponents != null) allocator.Free(scene->_staticComponents);
    allocator.Free(scene->_solverEntries);
    scene->_collisionSolverManifolds.Dispose(allocator);
    scene->_collisionSolverData.Dispose(allocator);
    scene->_jointEntries.Dispose(allocator);
    scene->_jointConstraintData.Dispose(allocator);
    scene->_ccdManifolds.Dispose(allocator);
    UnsafeHashMap.Free(allocator, scene->_dynamicEntityRefToEntryIndex);
    scene->_taskData.Dispose(allocator);
    allocator.Free(scene);
  }

  /// <summary>
  /// Frees each inner list up to Capacity, then the list array and the stabbing numbers; null
  /// arrays are skipped.
  /// </summary>
  private static void FreeStabbingList(Native.Allocator allocator, StabbingList* list) {
    if (list->Lists != null) {
      for (int i = 0; i < list->Capacity; ++i) {
        list->Lists[i].Free(allocator);
      }
      allocator.Free(list->Lists);
    }
    if (list->StabbingNumbers != null) allocator.Free(list->StabbingNumbers);
  }

  /// <summary>
  /// Rebuilds the static entries when the frame's map differs from the one loaded. Static entry i is
  /// the map's static collider i, so triangles find their mesh entry by their StaticDataIndex.
  /// </summary>
  internal void UpdateMap(FrameBase frame, AssetRefMap mapRef) {
    // An invalid map reference gives a null map, which leaves zero static colliders.
    Map map = mapRef.Id.IsValid ? frame.FindAsset<Map>(mapRef.Id) : null;
    int staticCount = map?.StaticColliders3D?.Length ?? 0;
    // changed is true on the first call and whenever the map id differs; ResetCurrentMap runs on
    // every call, even when nothing else is rebuilt.
    bool changed = _mapInitialized == false || _currentMap.Id.Value != mapRef.Id.Value;

    ResetCurrentMap(frame, mapRef, staticCount);
    if (changed == false)
      return;

    _mapInitialized = true;
    Native.Allocator allocator = frame.Context.Allocator;

    if (map != null) {
      // World size is at least one unit; for example, WorldSize 0 gives RAW_ONE, with half of that
      // as the offset, and the bucket size spans the whole world.
      _worldSizeRaw = Math.Max(1, map.WorldSize) * FP.RAW_ONE;
      _worldOffsetRaw = _worldSizeRaw / 2;
      _bucketsSizeRaw = _worldSizeRaw;
      frame.Context.Physics3D._sceneMesh.InitializeFromMap(frame, map);
    }
    _bucketsCount = 1;
    _bucketOnX = true;
    _sortOnX = true;

    ResetAndEnsureStaticComponentsCapacity(allocator, Math.Max(MIN_STATIC_CAPACITY, staticCount));
    // Resetting the count to 0 makes GetNextEntry hand out indices 0, 1, 2… in step with i, which
    // the Assert below checks, so static collider i is entry i.
    _entriesCount = 0;

    for (int i = 0; i < staticCount; ++i) {
      ref MapStaticCollider3D sc = ref map.StaticColliders3D[i];
      StaticComponents3D* comp = _staticComponents + i;
      comp->Transform3D.Position = sc.Position;
      comp->Transform3D.Rotation = sc.Rotation;
      comp->Collider3D = default;
      switch (sc.ShapeType) {
        case Shape3DType.Sphere: comp->Collider3D.Shape = Shape3D.CreateSphere(sc.SphereRadius); break;
        case Shape3DType.Box:    comp->Collider3D.Shape = Shape3D.CreateBox(sc.BoxExtents); break;
        // Any shape type other than sphere or box becomes a mesh shape that stores its static
        // collider index.
        default:                 comp->Collider3D.Shape = Shape3D.CreateMesh(i); break;
      }
      comp->Collider3D._material = sc.PhysicsMaterial;
      comp->Collider3D.IsTrigger = sc.StaticData.IsTrigger;
      comp->Collider3D.Layer = sc.StaticData.Layer;

      Entry3D* entry = GetNextEntry(allocator, out int index);
      Assert.Check(index == i);
      *entry = default;
      entry->Index = index;
      entry->Transform3D = &comp->Transform3D;
      entry->Collider3D = &comp->Collider3D;
      entry->Shape = &comp->Collider3D.Shape;
      entry->StaticColliderIndex = i;
      entry->UseSmoothSphereMeshCollision = sc.SmoothSphereMeshCollisions;
      // Mesh entries get no narrow data or AABB here; the broad phase skips them in its static
      // loop and reaches them through scene-mesh triangles instead.
      if (entry->Shape->_type != Shape3DType.Mesh) {
        NarrowData3D.InitFromTransform(&entry->Narrow, entry, sc.Position, sc.Rotation, out _);
        Entry3D.ComputeAabb(entry);
      }
    }

    _staticComponentsCount = staticCount;
    // The entry count equals the static count, so dynamic entries created later start right after
    // the statics.
    _entriesCount = staticCount;
  }

  /// <summary>
  /// Only grows: old per-thread blocks are copied into the new array so their buffers stay owned,
  /// and the added slots start zeroed.
  /// </summary>
  private void EnsureTls(Native.Allocator allocator, int threadCount) {
    if (_tlsCount >= threadCount)
      return;
    Tls* tls = (Tls*)allocator.AllocAndClear(sizeof(Tls) * threadCount);
    if (_tls != null) {
      Native.Utils.Copy(tls, _tls, sizeof(Tls) * _tlsCount);
      allocator.Free(_tls);
    }
    _tls = tls;
    _tlsCount = threadCount;
  }

  /// <summary>
  /// Grows to the next power of two above the entry count, for example 100 entries gives 128 slots;
  /// old contents are not kept, and the count always restarts at 0.
  /// </summary>
  private static void ResetAndEnsureSolverEntriesCapacity(Native.Allocator allocator, Scene3D* scene) {
    if (scene->_solverEntriesCapacity < scene->_entriesCount) {
      allocator.Free(scene->_solverEntries);
      scene->_solverEntriesCapacity = Utils.GetNextPowerOfTwo(scene->_entriesCount);
      scene->_solverEntries = (Entry3D**)allocator.AllocAndClear(sizeof(Entry3D*) * scene->_solverEntriesCapacity);
    }
    scene->_solverEntriesCount = 0;
  }

  /// <summary>
  /// Appends an entry for each enabled collider whose entity has every component in
  /// _minComponentSet, using frame pointers to the components, so entries read and write the live
  /// component data.
  /// </summary>
  private static void CreateEntries(FrameThreadSafe frame, Scene3D* scene) {
    FrameBase f = (FrameBase)frame;
    Native.Allocator allocator = frame.Context.Allocator;
    scene->EnsureTls(allocator, Math.Max(1, frame.Context.TaskContext.ThreadCount));

    bool allowCcd = scene->CachedSettings.CCDSettings.AllowCCD;
    var iterator = frame.GetComponentBlockIterator<PhysicsCollider3D>();
    while (iterator.NextBlock(out EntityRef* entities, out PhysicsCollider3D* colliders, out int count)) {
      for (int i = 0; i < count; ++i) {
        EntityRef entity = entities[i];
        PhysicsCollider3D* collider = colliders + i;
        if (collider->Enabled == false || f._componentMasks[entity.Index].IsSupersetOf(scene->_minComponentSet) == false)
          continue;

        Shape3DType type = collider->Shape._type;
        // Mesh, terrain, None and empty compound shapes get no entry.
        if (type == Shape3DType.Mesh || type == Shape3DType.Terrain || type == Shape3DType.None || (type == Shape3DType.Compound && collider->Shape.Compound._count == 0))
          continue;

        Entry3D* entry = scene->GetNextEntry(allocator, out int index);
        *entry = default;
        entry->Index = index;
        entry->Ref = entity;
        entry->Collider3D = collider;
        entry->Shape = &collider->Shape;
        entry->Transform3D = frame.GetPointer<Transform3D>(entity);
        entry->StaticColliderIndex = -1;
        if (frame.TryGetPointer(entity, out PhysicsBody3D* body) && body->Enabled) {
          entry->Body3D = body;
          // A kinematic body still sets Body3D but leaves HasDynamicBody false, and the broad
          // phase uses that combination to mean a moving, non-dynamic entry.
          entry->HasDynamicBody = (body->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0;
          // CCD needs three things: the scene setting, a dynamic body and the body's own CCD flag.
          entry->_useCCD = allowCcd && entry->HasDynamicBody && (body->Config & PhysicsBody3D.ConfigFlags.UseContinuousCollisionDetection) != 0;
        }
        // TryGetPointer leaves these pointers as its out values when the component is missing, and
        // the flag checks below run only when Callbacks is non-null.
        frame.TryGetPointer(entity, out entry->Callbacks);
        frame.TryGetPointer(entity, out entry->Joints);
        if (entry->Callbacks != null) {
          entry->HasStaticTriggerCallbacks = (entry->Callbacks->Flags & StaticTriggerCallbacks) != 0;
          entry->HasDynamicTriggerCallbacks = (entry->Callbacks->Flags & DynamicTriggerCallbacks) != 0;
        }
        // -1 marks an entry not yet given joint solver data.
        entry->JointSolverDataIndex = -1;

        if (type == Shape3DType.Compound) {
          // Child entries are appended behind the root and may grow the entries array.
          CreateCompoundEntries(frame, scene, index, entry->Shape);
        }
      }
    }

    // The entries array may have moved while growing, so compound roots are resolved last.
    Entry3D* dynamicEntries = scene->DynamicEntries;
    for (int i = 0; i < scene->DynamicEntriesCount; ++i) {
      dynamicEntries[i].Init(scene);
    }
  }

  /// <summary>
  /// Rebuilds the entity-to-entry map from scratch, keyed by the entity's raw value, so
  /// TryGetDynamicEntry finds the compound root or the single entry for an entity.
  /// </summary>
  private static void Task_CreateEntriesMapping(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    UnsafeHashMap* map = scene->_dynamicEntityRefToEntryIndex;
    map->Clear();

    Entry3D* entry = scene->DynamicEntries;
    for (int i = 0; i < scene->DynamicEntriesCount; ++i, ++entry) {
      // Compound children share the root's entity; the root is the entry joints refer to.
      if (entry->CompoundRootIndex < 0) {
        map->Set(frame.Context.Allocator, entry->Ref.Raw, entry->Index);
      }
    }
  }

  /// <summary>
  /// Returns false with a null entry for an invalid entity or one with no mapped entry; the result
  /// points into _entries, so it is valid only until the array grows.
  /// </summary>
  private bool TryGetDynamicEntry(EntityRef entity, out Entry3D* entry) {
    if (entity.IsValid && _dynamicEntityRefToEntryIndex->TryGetValue(entity.Raw, out int index)) {
      entry = _entries + index;
      return true;
    }
    entry = null;
    return false;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  private static bool IsAwakeDynamic(Entry3D* entry) {
    // Ignored or sleeping dynamic bodies count as not awake; Body3D is only read after
    // HasDynamicBody is confirmed.
    return entry->HasDynamicBody && entry->Ignore == false && entry->Body3D->IsSleeping == false;
  }

  /// <summary>
  /// Applies gravity, force and torque to the velocities of dynamic root bodies, then clears the
  /// accumulated force and torque so they last for one step.
  /// </summary>
  private static void Task_IntegrateForcesFirstHalf(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    FP dt = scene->_deltaTime;
    FPVector3 gravity = scene->CachedSettings.Gravity;

    while (true) {
      // Workers share one counter, so each index is integrated by exactly one thread, and a worker
      // stops once the counter passes the entry count.
      int i = scene->_taskData.IndexerForcesFirstHalf.IncrementPost();
      if (i >= scene->DynamicEntriesCount)
        break;

      Entry3D* entry = scene->DynamicEntries + i;
      // Compound children are skipped; only the root carries the body.
      if (entry->CompoundRootIndex >= 0 || entry->HasDynamicBody == false)
        continue;

      PhysicsBody3D* body = entry->Body3D;
      if (body->IsSleeping) {
        // A sleeping body stays asleep, with its force and torque left uncleared, unless it is
        // flagged to wake on forces and has a nonzero force or torque.
        if ((body->Config & PhysicsBody3D.ConfigFlags.IsAwakenedByForces) == 0 || (body->Force == default && body->Torque == default))
          continue;
        body->WakeUpInternal();
      }

      FP massInverse = FP.FromRaw(body->_massInverseRawInt);
      FP gravityScale = FP.FromRaw(body->_gravityScaleRawInt);
      // For example, gravity (0,-10,0), gravity scale 1, no force and dt 1/60 lower the Y velocity
      // by 1/6 each step.
      body->Velocity += (gravity * gravityScale + body->Force * massInverse) * dt;

      if ((scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0 && body->Torque != default) {
        // Torque is turned into angular acceleration through the inverse inertia tensor in world
        // space, using the current rotation.
        body->GetWorldInertiaTensorInverse(entry->Transform3D->Rotation, out FPMatrix3x3 inertia);
        body->AngularVelocity += Multiply(inertia, body->Torque) * dt;
      }

      body->ClearForce();
      body->ClearTorque();
    }
  }

  /// <summary>
  /// Computes each entry's narrow data, world inertia and AABB and inserts its end points.
  /// </summary>
  private static void Task_BroadPhaseEntryPreStep(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;

    while (true) {
      // Compound roots are skipped; their child entries carry the actual shapes and AABBs.
      int i = scene->_taskData.IndexerEntryPreBuckets.IncrementPost();
      if (i >= scene->DynamicEntriesCount)
        break;

      Entry3D* entry = scene->DynamicEntries + i;
      if (entry->Shape->_type == Shape3DType.Compound)
        continue;

      if (entry->HasDynamicBody) {
        Entry3D.CalculateWorldBodySettings(entry, entry->Transform3D->Rotation);
      }

      NarrowData3D.InitFromTransform(&entry->Narrow, entry, entry->Transform3D->Position, entry->Transform3D->Rotation, out _);
      Entry3D.ComputeAabb(entry);
      scene->InsertEndPoints(entry->AABB, entry->Index, out entry->BucketStart, out int maxBucket);
      // BucketEnd is exclusive. For example, buckets 2 to 4 give an end of 5 and an increment of
      // 1, while a single bucket 3 gives an end of 4 and an increment of 0.
      entry->BucketEnd = maxBucket + 1;
      entry->BucketIncrement = entry->BucketEnd - entry->BucketStart > 1 ? 1 : 0;
    }
  }

  /// <summary>
  /// Computes each query's AABB and inserts it into the buckets under the query index rather than
  /// the entry index.
  /// </summary>
  private static void Task_BroadPhaseQueryPreStep(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;

    while (true) {
      // The +1 skips reserved query slot 0, so the first claim gets query 1.
      int q = scene->_taskData.IndexerQueryPreBuckets.IncrementPost() + 1;
      if (q >= scene->_queriesCount)
        break;

      Query3D* query = scene->_queries + q;
      Entry3D* entry = scene->_entries + query->EntryIndex;
      if (query->Type == QueryType.Linecast) {
        ref var p = ref query->Parameters.Linecast;
        // A linecast's box is spanned by its two endpoints in raw fixed-point units; for example,
        // a start X of 1 and an end X of -2 give MinX equal to the raw value of -2.
        entry->AABB.MinX = (int)FPMath.Min(p.Start.X, p.End.X).RawValue;
        entry->AABB.MaxX = (int)FPMath.Max(p.Start.X, p.End.X).RawValue;
        entry->AABB.MinY = (int)FPMath.Min(p.Start.Y, p.End.Y).RawValue;
        entry->AABB.MaxY = (int)FPMath.Max(p.Start.Y, p.End.Y).RawValue;
        entry->AABB.MinZ = (int)FPMath.Min(p.Start.Z, p.End.Z).RawValue;
        entry->AABB.MaxZ = (int)FPMath.Max(p.Start.Z, p.End.Z).RawValue;
      } else {
        Entry3D.ComputeAabb(entry);
      }
      scene->InsertEndPoints(entry->AABB, q, out entry->BucketStart, out int maxBucket);
      entry->BucketEnd = maxBucket + 1;
    }
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  private static bool Overlaps(ref IntAABB a, ref IntAABB b) {
    // The bounds are inclusive, so boxes that only touch count as overlapping; for example, a.MaxX
    // 5 and b.MinX 5 overlap.
    return a.MinX <= b.MaxX && b.MinX <= a.MaxX && a.MinY <= b.MaxY && b.MinY <= a.MaxY && a.MinZ <= b.MaxZ && b.MinZ <= a.MaxZ;
  }

  private bool LayersCollide(Entry3D* a, Entry3D* b) {
    fixed (int* layers = CachedSettings.Layers) {
      // Checks only one direction: bit b.Layer in a's layer mask. For example, layers 2 and 3 test
      // bit 3 (mask 8) of layers[2].
      return (layers[a->Collider3D->Layer] & (1 << b->Collider3D->Layer)) != 0;
    }
  }

  /// <summary>
  /// Pairs every dynamic entry with the dynamic entries after it, with the static colliders and
  /// with the scene mesh triangles. The first shape in Shape3DType order becomes entry A, so a
  /// mesh is always B.
  /// </summary>
  private static void Task_BroadPhase(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    FrameBase f = (FrameBase)frame;
    Native.Allocator allocator = frame.Context.Allocator;
    TriangleMesh mesh = frame.Context.Physics3D._sceneMesh;
    var staticState = f._physicsStateInternal3D->MapStaticCollidersState.GetStaticColliderStateAccessor(f.TrackedHeap);

    while (true) {
      // Increment minus 1 gives the first claimer bucket 0, and each bucket is processed by one
      // worker.
      int b = Interlocked.Increment(ref scene->_bucketsProcessedBroadPhase) - 1;
      if (b >= scene->_bucketsCount)
        break;

      Bucket3D* bucket = scene->_buckets + b;
      Entry3D* dynamics = scene->DynamicEntries;
      int dynamicsCount = scene->DynamicEntriesCount;

      for (int i = 0; i < dynamicsCount; ++i) {
        Entry3D* a = dynamics + i;
        if (a->Shape->_type == Shape3DType.Compound)
          continue;
        // An entry moves if it is an awake dynamic body or a kinematic body (Body3D set, not
        // dynamic); at least one side of a dynamic pair must move.
        bool aMoves = IsAwakeDynamic(a) || (a->Body3D != null && a->HasDynamicBody == false);

        // Starting at i + 1 visits each unordered pair once; entries sharing an entity, such as
        // children of one compound, are never paired.
        for (int j = i + 1; j < dynamicsCount; ++j) {
          Entry3D* other = dynamics + j;
          if (other->Shape->_type == Shape3DType.Compound || other->Ref == a->Ref)
            continue;
          if ((aMoves || IsAwakeDynamic(other) || (other->Body3D != null && other->HasDynamicBody == false)) == false)
            continue;
          if (Overlaps(ref a->AABB, ref other->AABB) == false || scene->LayersCollide(a, other) == false)
            continue;
          scene->AddPair(allocator, bucket, a, other);
        }

        // Sleeping bodies keep their contacts with statics out of the step until woken.
        if (a->HasDynamicBody && a->Body3D->IsSleeping)
          continue;

        for (int s = 0; s < scene->_staticComponentsCount; ++s) {
          Entry3D* st = scene->_entries + s;
          // Mesh statics are left to AddMeshPairs, and disabled static colliders are read from the
          // frame's static collider state.
          if (st->Shape->_type == Shape3DType.Mesh || staticState.IsStaticColliderEnabled(s) == false)
            continue;
          if (Overlaps(ref a->AABB, ref st->AABB) == false || scene->LayersCollide(a, st) == false)
            continue;
          scene->AddPair(allocator, bucket, a, st);
        }

        // Entries without a dynamic body, including kinematic ones, also reach this call;
        // AddMeshPairs returns early for them unless they are triggers.
        scene->AddMeshPairs(frame, allocator, mesh, bucket, a);
      }
    }
  }

  /// <summary>
  /// Orders the pair by shape type, then records a trigger manifold when exactly one side is a
  /// trigger, or otherwise a collision manifold; two triggers produce nothing.
  /// </summary>
  private void AddPair(Native.Allocator allocator, Bucket3D* bucket, Entry3D* a, Entry3D* b) {
    if (a->Shape->_type > b->Shape->_type) {
      Entry3D* tmp = a;
      a = b;
      b = tmp;
    }

    bool triggerA = a->Collider3D->IsTrigger;
    bool triggerB = b->Collider3D->IsTrigger;
    // A trigger pair is recorded even when neither entry has a dynamic body.
    if (triggerA || triggerB) {
      if (triggerA && triggerB)
        return;
      ManifoldData3D* trigger = bucket->TriggerManifoldsBuffer.GetNextEntry<ManifoldData3D>(allocator);
      trigger->SetEntries(AsPointer(), a->Index, b->Index);
      trigger->IsTrigger = true;
      trigger->BucketIndex = bucket->Index;
      return;
    }

    // Collisions only matter when one side has a dynamic body.
    if (a->HasDynamicBody == false && b->HasDynamicBody == false)
      return;

    CollisionManifold3D* manifold = bucket->GetNextCollisionManifold(allocator, out _);
    manifold->SetEntries(AsPointer(), a->Index, b->Index, 0);
    manifold->BucketIndex = bucket->Index;
  }

  /// <summary>
  /// Returns this scene's address for the manifolds' SetEntries calls.
  /// </summary>
  private Scene3D* AsPointer() {
    fixed (Scene3D* self = &this) {
      return self;
    }
  }

  /// <summary>
  /// One mesh manifold per (entry, mesh collider) pair chains its triangle manifolds through
  /// NextInMesh; triggers do the same in the trigger buffers.
  /// </summary>
  private void AddMeshPairs(FrameThreadSafe frame, Native.Allocator allocator, TriangleMesh mesh, Bucket3D* bucket, Entry3D* entry) {
    // A mesh with at most one triangle yields no pairs.
    if (mesh.TriangleCount <= 1)
      return;

    Tls* tls = GetTLS(frame.Thread);
    // Each call takes a new per-thread sequence number; stamping triangles with it ensures a
    // triangle found in several grid cells is handled once per entry, without clearing the
    // mailboxes between calls.
    ulong sequence = ++tls->OverlapSequence;
    ulong* mailboxes = tls->GetTrianglesMailboxes(allocator, mesh.TriangleCapacity);
    bool isTrigger = entry->Collider3D->IsTrigger;
    // A non-trigger entry needs a dynamic body for mesh collisions.
    if (isTrigger == false && entry->HasDynamicBody == false)
      return;

    // At most 16 distinct mesh colliders are tracked per entry; triangles of any further mesh are
    // skipped.
    const int MaxMeshes = 16;
    int* meshEntries = stackalloc int[MaxMeshes];
    int* meshManifolds = stackalloc int[MaxMeshes];
    int* lastTriangle = stackalloc int[MaxMeshes];
    int meshCount = 0;

    // Visits every grid cell of the mesh that the entry's AABB covers.
    var bounds = mesh.GetBounds(entry->AABB);
    FP radius = entry->Shape->BroadRadius;
    for (int z = bounds.MinZ; z <= bounds.MaxZ; ++z) {
      for (int y = bounds.MinY; y <= bounds.MaxY; ++y) {
        for (int x = bounds.MinX; x <= bounds.MaxX; ++x) {
          if (mesh.TryGetTriangles(x, y, z, out int* list, out int listCount) == false)
            continue;

          for (int l = 0; l < listCount; ++l) {
            int t = list[l];
            if (mailboxes[t] == sequence)
              continue;
            mailboxes[t] = sequence;

            TriangleCCW* tri = mesh.GetTriangle(t);
            Entry3D* meshEntry = _entries + tri->StaticDataIndex;
            // Trigger mesh colliders and layer mismatches are skipped.
            if (meshEntry->Collider3D->IsTrigger || LayersCollide(entry, meshEntry) == false)
              continue;

            FP reach = tri->BroadRadius + radius;
            // This is a sphere test on squared distances. For example, radii 1 and 2 give a reach
            // of 3, so a squared distance of 10 exceeds 9 and the triangle is skipped.
            if ((tri->Center - entry->Narrow.Position).SqrMagnitude > reach * reach)
              continue;

            int slot = 0;
            // Linear search for this mesh's slot; slot == meshCount means the mesh is new for this
            // entry.
            while (slot < meshCount && meshEntries[slot] != meshEntry->Index) {
              ++slot;
            }

            if (slot == meshCount) {
              if (meshCount == MaxMeshes)
                continue;
              meshEntries[slot] = meshEntry->Index;
              // A lastTriangle of 0 means the chain has no triangle yet, so the next link is
              // written to the mesh head manifold.
              lastTriangle[slot] = 0;
              if (isTrigger) {
                ManifoldData3D* head = bucket->TriggerManifoldsBuffer.GetNextEntry<ManifoldData3D>(allocator, out meshManifolds[slot]);
                head->SetEntries(AsPointer(), entry->Index, meshEntry->Index);
                head->IsTrigger = true;
                head->BucketIndex = bucket->Index;
              } else {
                CollisionManifold3D* head = bucket->GetNextMeshCollisionManifold(allocator, out meshManifolds[slot]);
                head->SetEntries(AsPointer(), entry->Index, meshEntry->Index, 0);
                head->BucketIndex = bucket->Index;
              }
              meshCount++;
            }

            if (isTrigger) {
              ManifoldData3D* triManifold = bucket->TriangleTriggerManifoldsBuffer.GetNextEntry<ManifoldData3D>(allocator, out int triIdx);
              // Triangle manifolds carry the triangle index t as their extra argument.
              triManifold->SetEntries(AsPointer(), entry->Index, meshEntry->Index, t);
              triManifold->IsTrigger = true;
              // The new triangle manifold is linked after the chain's tail, which is the head at
              // first and then the previous triangle manifold.
              ManifoldData3D* prev = lastTriangle[slot] == 0
                ? bucket->TriggerManifoldsBuffer.GetBuffer<ManifoldData3D>() + meshManifolds[slot]
                : bucket->TriangleTriggerManifoldsBuffer.GetBuffer<ManifoldData3D>() + lastTriangle[slot];
              prev->NextInMesh = triIdx;
              lastTriangle[slot] = triIdx;
            } else {
              CollisionManifold3D* triManifold = bucket->GetNextTriangleCollisionManifold(allocator, out int triIdx);
              triManifold->SetEntries(AsPointer(), entry->Index, meshEntry->Index, t);
              triManifold->BucketIndex = bucket->Index;
              CollisionManifold3D* prev = lastTriangle[slot] == 0
                ? bucket->MeshCollisionManifolds + meshManifolds[slot]
                : bucket->TriangleCollisionManifolds + lastTriangle[slot];
              prev->NextInMesh = triIdx;
              lastTriangle[slot] = triIdx;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Collects the manifolds whose pair uses continuous collision detection, earliest time of
  /// impact first, so their callbacks run once in that order.
  /// </summary>
  private static void Task_SortCcdManifolds(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Native.Allocator allocator = frame.Context.Allocator;
    // Rebuilds the list every time it is called; slot 0 of each bucket's manifold arrays is never
    // collected because the loops start at 1.
    scene->_ccdManifolds.Reset();

    for (int b = 0; b < scene->_bucketsCount; ++b) {
      Bucket3D* bucket = scene->_buckets + b;
      for (int m = 1; m < bucket->CollisionManifoldsCount; ++m) {
        CollisionManifold3D* manifold = bucket->CollisionManifolds + m;
        if (manifold->Ignore == false && manifold->UsesCcd) {
          *scene->_ccdManifolds.GetNextEntry<nint>(allocator) = (nint)manifold;
        }
      }
      for (int m = 1; m < bucket->MeshCollisionManifoldsCount; ++m) {
        CollisionManifold3D* manifold = bucket->MeshCollisionManifolds + m;
        if (manifold->Ignore == false && manifold->UsesCcd) {
          *scene->_ccdManifolds.GetNextEntry<nint>(allocator) = (nint)manifold;
        }
      }
    }

    // Stable insertion sort on TimeOfImpact: the strict > keeps equal times in collection order,
    // so 0.5, 0.2a, 0.2b becomes 0.2a, 0.2b, 0.5.
    nint* items = scene->_ccdManifolds.GetBuffer<nint>(out int itemsCount);
    for (int i = 1; i < itemsCount; ++i) {
      nint item = items[i];
      FP toi = ((CollisionManifold3D*)item)->TimeOfImpact;
      int j = i - 1;
      while (j >= 0 && ((CollisionManifold3D*)items[j])->TimeOfImpact > toi) {
        items[j + 1] = items[j];
        --j;
      }
      items[j + 1] = item;
    }
  }

  /// <summary>
  /// Runs collision callbacks for the sorted CCD manifolds on one thread, in time-of-impact order.
  /// </summary>
  private static void Task_CcdCallbacks(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    FrameBase frameUnsafe = (FrameBase)frame;
    ICollisionCallbacks3D callbacks = frame.Context.Physics3D._callbacks;
    TriangleMesh mesh = frame.Context.Physics3D._sceneMesh;
    Map map = frame.FindAsset<Map>(scene->CurrentMap.Id);
    int callbacksComponentIdx = ComponentTypeId<PhysicsCallbacks3D>.Id;

    nint* items = scene->_ccdManifolds.GetBuffer<nint>(out int itemsCount);
    for (int i = 0; i < itemsCount; ++i) {
      CollisionManifold3D* manifold = (CollisionManifold3D*)items[i];
      // A manifold can be marked ignored by an earlier callback in this loop.
      if (manifold->Ignore)
        continue;

      Entry3D* entryA = manifold->GetEntryA(scene);
      Entry3D* entryB = manifold->GetEntryB(scene);
      // Mesh pairs always have the mesh as entry B because AddPair orders by shape type.
      if (entryB->Shape->_type == Shape3DType.Mesh) {
        // Once any callback has run, components may have changed, so the manifold is re-checked
        // before it is handled.
        if (scene->_callbacksWereCalled && CheckIgnoreMeshCollisionManifold(frame, frameUnsafe, scene->_minComponentSet, callbacksComponentIdx, (ManifoldData3D*)manifold, entryA))
          continue;
        HandleMeshCollision(frameUnsafe, callbacks, map, mesh, manifold, entryA, entryB, scene->_buckets[manifold->BucketIndex].TriangleCollisionManifolds, ref scene->_callbacksWereCalled);
      } else {
        if (scene->_callbacksWereCalled && CheckIgnoreCollisionManifold(frame, frameUnsafe, scene->_minComponentSet, callbacksComponentIdx, (ManifoldData3D*)manifold, entryA, entryB))
          continue;
        // IsDynamic selects the handler for dynamic pairs; other manifolds go to the static
        // handler with the map.
        if (manifold->IsDynamic) {
          HandleDynamicCollision(frameUnsafe, callbacks, manifold, entryA, entryB, ref scene->_callbacksWereCalled);
        } else {
          HandleStaticCollision(frameUnsafe, callbacks, map, manifold, entryA, entryB, ref scene->_callbacksWereCalled);
        }
      }
    }
  }

  /// <summary>
  /// After user callbacks, entries whose entity lost a required component, or whose collider was
  /// disabled, are ignored for the rest of the step; bodies removed by a callback are dropped.
  /// </summary>
  private static void Task_PostCallbacksUpdateEntries(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    // Nothing could have changed if no callback ran.
    if (scene->_callbacksWereCalled == false)
      return;

    FrameBase f = (FrameBase)frame;
    while (true) {
      // Indices come from a shared counter, as in the other entry tasks.
      int i = scene->_taskData.IndexerPostCallbacksUpdateEntries.IncrementPost();
      if (i >= scene->DynamicEntriesCount)
        break;

      Entry3D* entry = scene->DynamicEntries + i;
      if (frame.Exists(entry->Ref) == false || f._componentMasks[entry->Ref.Index].IsSupersetOf(scene->_minComponentSet) == false || entry->Collider3D->Enabled == false) {
        entry->Ignore = true;
        // Clearing HasDynamicBody also stops the entry from counting as an awake dynamic body in
        // IsAwakeDynamic.
        entry->HasDynamicBody = false;
        continue;
      }

      // The entry is kept as a plain collider when its body component was removed or disabled.
      if (entry->Body3D != null && (frame.TryGetPointer(entry->Ref, out PhysicsBody3D* body) == false || body->Enabled == false)) {
        entry->Body3D = null;
        entry->HasDynamicBody = false;
      }
    }
  }
}
