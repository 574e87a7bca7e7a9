/*
 * Builds the 2D physics scene's per-step data. Allocate and Free own every native buffer.
 * UpdateMap turns the map's static colliders into the first entries, and the step fills the rest
 * of the entry array with the query entries and the collider entities. The entry array is ordered
 * as statics, then the query entries, then dynamic entities, and bucket end points refer back to
 * entries by index. ScheduleTasks chains the step's tasks in dependency order, and threaded tasks
 * split their work by claiming 64-entry chunks or whole buckets from shared atomic counters. The
 * broad phase passes the pairs that survive its filters into per-bucket trigger or collision
 * manifold lists.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Quantum.Task;
  using Core = Quantum.Core;
  using Native = Photon.Deterministic.Native;
  using static Quantum.PhysicsCommon;

  unsafe partial struct Scene2D {
    /// <summary>
    /// Size of the block of indices one thread claims at a time through NextChunk.
    /// </summary>
    const int ENTRIES_PER_CHUNK = 64;
    /// <summary>
    /// Set in the end point index of a static map collider so the broad phase can tell it apart
    /// from dynamic entries.
    /// </summary>
    const int STATIC_INDEX_BIT  = 0x40000000;
    /// <summary>
    /// Masks off both the static bit and the sign bit of an end point index, leaving the entry
    /// index.
    /// </summary>
    const int ENDPOINT_INDEX    = 0x3FFFFFFF;

    /// <summary>
    /// One aggregated velocity (or position) change per solver entry, in the order of _solverEntries.
    /// </summary>
    AccumulatedImpulse* _solverEntriesImpulses;

    #region Allocation

    /// <summary>
    /// Allocates and zeroes the scene and every buffer it owns. Each buffer gets the larger of its
    /// MIN_ constant and the physics config default, and the entry capacity is rounded up to a
    /// power of two; for example, a default of 300 becomes 512 when the minimum is lower.
    /// </summary>
    internal static Scene2D* Allocate(Core.FrameContext context) {
      var allocator = context.Allocator;
      var config    = context._physicsConfig;
      var scene     = (Scene2D*)allocator.AllocAndClear(sizeof(Scene2D));

      scene->_entriesCapacity = Utils.GetNextPowerOfTwo(Math.Max(MIN_ENTRY_CAPACITY, config.DefaultEntriesCapacity));
      scene->_entries         = (Entry2D*)allocator.AllocAndClear(sizeof(Entry2D) * scene->_entriesCapacity);

      scene->_queriesCapacity = Math.Max(MIN_QUERY_CAPACITY, config.DefaultQueriesCapacity);
      scene->_queries         = (Query2D*)allocator.AllocAndClear(sizeof(Query2D) * scene->_queriesCapacity);
      // Query slot 0 is never used, so a count of 1 means no pending queries; the step works on
      // queries 1 to _queriesCount - 1.
      scene->_queriesCount    = 1;

      var bucketsCapacity = Math.Max(MIN_BUCKETS_CAPACITY, config.DefaultBucketsCapacity);
      // The table holds one manifold counter per query per bucket, so 64 queries and 16 buckets
      // give 1024 ints.
      scene->_queriesPerBucketManifoldsCapacity = scene->_queriesCapacity * bucketsCapacity;
      scene->_queriesPerBucketManifolds         = (int*)allocator.AllocAndClear(sizeof(int) * scene->_queriesPerBucketManifoldsCapacity);

      scene->_islandsCapacity = Math.Max(MIN_ISLAND_CAPACITY, config.DefaultIslandsCapacity);
      scene->_islands         = (Island2D*)allocator.AllocAndClear(sizeof(Island2D) * scene->_islandsCapacity);
      // Every island slot is initialised here, and Free disposes each one up to _islandsCapacity.
      for (int i = 0; i < scene->_islandsCapacity; i++) {
        scene->_islands[i].Init(allocator, 32, 32);
      }

      scene->_hitCollectionsCapacity = MIN_QUERY_CAPACITY;
      scene->HitCollections          = (HitCollection*)allocator.AllocAndClear(sizeof(HitCollection) * scene->_hitCollectionsCapacity);

      scene->ResetAndEnsureStaticComponentsCapacity(allocator, Math.Max(MIN_STATIC_CAPACITY, config.DefaultStaticsCapacity));

      // There is at least one thread-local block even when the task context reports no threads,
      // and each block gets its own four-vertex box scratch arrays.
      scene->_tlsCount = Math.Max(1, context.TaskContext.ThreadCount);
      scene->_tls      = (Tls*)allocator.AllocAndClear(sizeof(Tls) * scene->_tlsCount);
      for (int t = 0; t < scene->_tlsCount; t++) {
        scene->_tls[t].BoxVertices = (FPVector2*)allocator.AllocAndClear(sizeof(FPVector2) * 4);
        scene->_tls[t].BoxNormals  = (FPVector2*)allocator.AllocAndClear(sizeof(FPVector2) * 4);
      }

      var manifolds = Math.Max(MIN_MANIFOLD_CAPACITY, config.DefaultManifoldsCapacity);
      // Every bucket up to the configured count is set up now; UpdateMap later sets up only the
      // buckets beyond the old capacity.
      scene->EnsureBucketCapacity(allocator, bucketsCapacity);
      for (int b = 0; b < bucketsCapacity; b++) {
        AllocateBroadphaseBucket(scene->_buckets + b, allocator, scene->_entriesCapacity, scene->_queriesCapacity, Math.Max(MIN_QUERY_ITEM_CAPACITY, config.DefaultQueryItemsCapacity), manifolds);
      }

      // The collision solver buffers start at the manifold capacity, while the CCD list starts at
      // the minimum.
      scene->_collisionSolverManifolds = UnsafeBuffer.InitBuffer<IntPtr>(allocator, manifolds);
      scene->_collisionSolverData      = UnsafeBuffer.InitBuffer<ConstraintData>(allocator, manifolds);
      scene->_ccdManifolds             = UnsafeBuffer.InitBuffer<IntPtr>(allocator, MIN_MANIFOLD_CAPACITY);
      scene->_jointEntries             = UnsafeBuffer.InitBuffer<IntPtr>(allocator, Math.Max(MIN_JOINTS_CAPACITY, config.DefaultJointsCapacity));
      scene->_jointConstraintData      = UnsafeBuffer.InitBuffer<ConstraintData>(allocator, Math.Max(MIN_JOINTS_CAPACITY, config.DefaultJointsCapacity));

      // Maps a dynamic entity's raw ref to its entry index; Task_CreateEntriesMapping clears and
      // refills it every step.
      scene->_dynamicEntityRefToEntryIndex = UnsafeHashMap.Allocate(allocator, scene->_entriesCapacity);

      // The task callbacks are registered once here, before ScheduleTasks adds them to the task
      // graph.
      scene->_taskData.Allocate(allocator, config);
      scene->_taskData.RegisterCallbacks(context.TaskContext);
      return scene;
    }

    /// <summary>
    /// Releases everything Allocate and later growth created, freeing inner buffers before the
    /// arrays that hold them and the scene itself last. The pointer must not be used afterwards.
    /// </summary>
    internal static void Free(Scene2D* scene, Native.Allocator allocator) {
      for (int b = 0; b < scene->_bucketsCapacity; b++) {
        var bucket = scene->_buckets + b;
        // A bucket with no radix prefix buffer was never set up, so none of its buffers are freed.
        if (bucket->RadixPref == null)
          continue;
        allocator.Free(bucket->RadixPref);
        allocator.Free(bucket->RadixCount);
        allocator.Free(bucket->EndPoints);
        allocator.Free(bucket->EndPointsSortTemp);
        // Static end points exist only once a map has given the bucket some, so they are freed
        // only when present.
        if (bucket->EndPointsStatic != null) allocator.Free(bucket->EndPointsStatic);
        allocator.Free(bucket->QueryManifolds);
        allocator.Free(bucket->CollisionManifolds);
        allocator.Free(bucket->SolverManifolds);
        bucket->TriggerManifoldsBuffer.Dispose(allocator);
        FreeStabbingList(allocator, &bucket->DynamicsStabbingList);
        FreeStabbingList(allocator, &bucket->StaticsStabbingList);
      }
      allocator.Free(scene->_buckets);

      for (int t = 0; t < scene->_tlsCount; t++) {
        var tls = scene->_tls + t;
        allocator.Free(tls->BoxVertices);
        allocator.Free(tls->BoxNormals);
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
      }
      allocator.Free(scene->_tls);

      for (int i = 0; i < scene->_islandsCapacity; i++) {
        scene->_islands[i].Dispose(allocator);
      }
      allocator.Free(scene->_islands);

      for (int i = 0; i < scene->_hitCollectionsCapacity; i++) {
        scene->HitCollections[i].Free(allocator);
      }
      allocator.Free(scene->HitCollections);

      allocator.Free(scene->_entries);
      allocator.Free(scene->_queries);
      allocator.Free(scene->_queriesPerBucketManifolds);
      allocator.Free(scene->_staticComponents);
      // The solver entry buffers exist only after ResetAndEnsureSolverEntriesCapacity has run at
      // least once.
      if (scene->_solverEntries != null) allocator.Free(scene->_solverEntries);
      if (scene->_solverEntriesImpulses != null) allocator.Free(scene->_solverEntriesImpulses);

      scene->_collisionSolverManifolds.Dispose(allocator);
      scene->_collisionSolverData.Dispose(allocator);
      scene->_ccdManifolds.Dispose(allocator);
      scene->_jointEntries.Dispose(allocator);
      scene->_jointConstraintData.Dispose(allocator);
      UnsafeHashMap.Free(allocator, scene->_dynamicEntityRefToEntryIndex);

      scene->_taskData.Dispose(allocator);
      allocator.Free(scene);
    }

    /// <summary>
    /// Frees each per-slot list and both arrays, then resets the struct to default so that a
    /// repeated call returns at the null check.
    /// </summary>
    static void FreeStabbingList(Native.Allocator allocator, StabbingList* list) {
      if (list->Lists == null)
        return;
      for (int i = 0; i < list->Capacity; i++) {
        list->Lists[i].Free(allocator);
      }
      allocator.Free(list->Lists);
      allocator.Free(list->StabbingNumbers);
      *list = default;
    }

    /// <summary>
    /// Both buffers are sized for every entry of the step; their contents are rebuilt by the island
    /// build.
    /// </summary>
    static void ResetAndEnsureSolverEntriesCapacity(FrameThreadSafe frame, Scene2D* scene) {
      var allocator = frame.Context.Allocator;
      // The buffers grow only when the entry count has outgrown them or they were never made. Old
      // contents are dropped, not copied, because the island build refills them; for example, 300
      // entries with a capacity of 256 free both buffers and allocate 512 slots of each.
      if (scene->_solverEntriesCapacity < scene->_entriesCount || scene->_solverEntries == null) {
        if (scene->_solverEntries != null) {
          allocator.Free(scene->_solverEntries);
          allocator.Free(scene->_solverEntriesImpulses);
        }
        scene->_solverEntriesCapacity = Utils.GetNextPowerOfTwo(Math.Max(MIN_ENTRY_CAPACITY, scene->_entriesCount));
        scene->_solverEntries         = (Entry2D**)allocator.AllocAndClear(sizeof(Entry2D*) * scene->_solverEntriesCapacity);
        scene->_solverEntriesImpulses = (AccumulatedImpulse*)allocator.AllocAndClear(sizeof(AccumulatedImpulse) * scene->_solverEntriesCapacity);
      }
      // The count is reset on every call, so callers append from zero even when nothing was
      // reallocated.
      scene->_solverEntriesCount = 0;
    }

    #endregion

    #region Map and entries

    /// <summary>
    /// The static colliders of the map become the first entries of the scene. They are built only
    /// when the map changes and are kept from one step to the next.
    /// </summary>
    internal void UpdateMap(Core.FrameBase frame, AssetRefMap mapRef) {
      // When the map is unchanged, the static entries, their end points and the static components
      // from the last build are reused as they are.
      if (_mapInitialized && _currentMap == mapRef)
        return;

      var allocator = frame.Context.Allocator;
      var map       = mapRef.Id.IsValid ? frame.FindAsset<Map>(mapRef.Id) : null;
      // With no valid map, all statics and entries are dropped and _mapInitialized is false, so
      // the next call with a valid map rebuilds everything.
      if (map == null) {
        _currentMap            = default;
        _mapInitialized        = false;
        _staticComponentsCount = 0;
        _entriesCount          = 0;
        return;
      }

      // The world size is held in raw fixed point with 16 fractional bits, and the offset is half
      // of it. Each bucket covers the world size divided by the bucket count, so WorldSize 1024
      // with 16 buckets gives 64 units per bucket. Every count and size is clamped to at least 1,
      // so neither the division nor the bucket math sees zero.
      _worldSizeRaw        = (long)Math.Max(1, map.WorldSize) << 16;
      _worldOffsetRaw      = _worldSizeRaw / 2;
      _bucketsCount        = Math.Max(1, map.BucketsCount);
      _bucketsSizeRaw      = Math.Max(1, _worldSizeRaw / _bucketsCount);
      _bucketsSubdivisions = Math.Max(1, map.BucketsSubdivisions);
      _bucketOnX           = map.BucketingAxis == BucketAxis.X;
      _sortOnX             = map.SortingAxis == SortAxis.X;

      // Only the slots past the old capacity are cleared and set up, so existing buckets keep
      // their buffers.
      var oldCapacity = _bucketsCapacity;
      EnsureBucketCapacity(allocator, _bucketsCount);
      for (int b = oldCapacity; b < _bucketsCapacity; b++) {
        _buckets[b] = default;
        AllocateBroadphaseBucket(_buckets + b, allocator, _entriesCapacity, _queriesCapacity, MIN_QUERY_ITEM_CAPACITY, MIN_MANIFOLD_CAPACITY);
      }
      // The per-query-per-bucket counter table grows to a power of two once queries times buckets
      // outgrows it; the old counters are discarded.
      if (_queriesPerBucketManifoldsCapacity < _queriesCapacity * _bucketsCount) {
        allocator.Free(_queriesPerBucketManifolds);
        _queriesPerBucketManifoldsCapacity = Utils.GetNextPowerOfTwo(_queriesCapacity * _bucketsCount);
        _queriesPerBucketManifolds         = (int*)allocator.AllocAndClear(sizeof(int) * _queriesPerBucketManifoldsCapacity);
      }

      // A map with no static colliders still builds, with zero statics.
      var colliders = map.StaticColliders2D ?? Array.Empty<MapStaticCollider2D>();
      var count     = colliders.Length;
      // This is read before ResetCurrentMap runs. Colliders marked ToggleableStartOff are switched
      // off only when the tracked state did not already belong to this map, so enabled states
      // already stored for this map are left untouched.
      var wasTracked = frame._physicsStateInternal2D->MapStaticCollidersState.TrackedMap == mapRef;
      ResetAndEnsureStaticComponentsCapacity(allocator, count);
      ResetCurrentMap(frame, mapRef, count);
      if (wasTracked == false) {
        var accessor = frame._physicsStateInternal2D->MapStaticCollidersState.GetStaticColliderStateAccessor(frame.TrackedHeap);
        for (int i = 0; i < count; i++) {
          if (colliders[i].StaticData.MutableMode == StaticColliderMutableMode.ToggleableStartOff) {
            accessor.SetStaticColliderEnabled(i, false);
          }
        }
      }

      // The array must hold all statics plus at least MIN_ENTRY_CAPACITY more, rounded to a power
      // of two. The whole array is then cleared, because every entry is rebuilt.
      if (_entriesCapacity < count + MIN_ENTRY_CAPACITY) {
        allocator.Free(_entries);
        _entriesCapacity = Utils.GetNextPowerOfTwo(count + MIN_ENTRY_CAPACITY);
        _entries         = (Entry2D*)allocator.AllocAndClear(sizeof(Entry2D) * _entriesCapacity);
      }
      Native.Utils.Clear(_entries, sizeof(Entry2D) * _entriesCapacity);
      _staticComponentsCount = count;
      // Statics occupy indices 0 to count - 1, followed by one entry per pending query; for
      // example, 10 statics and a _queriesCount of 3 give 12 entries, and dynamics start at index
      // 12.
      _entriesCount          = count + _queriesCount - 1;

      for (int b = 0; b < _bucketsCount; b++) {
        // A static collider adds an opening and a closing end point, so the capacity is twice the
        // collider count, with a floor of 2.
        _buckets[b].EnsureEndPointsStaticCapacity(allocator, Math.Max(2, count * 2));
        _buckets[b].EndPointsStaticCount = 0;
      }

      for (int i = 0; i < count; i++) {
        var msc = colliders[i];
        var sc  = _staticComponents + i;

        Shape2D shape;
        switch (msc.ShapeType) {
          case Shape2DType.Circle:  shape = Shape2D.CreateCircle(msc.CircleRadius); break;
          case Shape2DType.Box:     shape = Shape2D.CreateBox(msc.BoxExtents); break;
          case Shape2DType.Edge:    shape = Shape2D.CreateEdge(msc.EdgeExtent); break;
          case Shape2DType.Polygon: shape = Shape2D.CreatePolygon(msc.PolygonCollider); break;
          // Any other shape type, compound included, cannot be a map static and throws.
          default:                  throw new ArgumentOutOfRangeException(nameof(msc.ShapeType), msc.ShapeType, null);
        }

        var material = msc.PhysicsMaterial.Id.IsValid ? frame.FindAsset<PhysicsMaterial>(msc.PhysicsMaterial.Id) : null;
        // The entry pointers below point into _staticComponents, so that array must not be moved
        // while these entries are in use.
        sc->Transform2D         = new Transform2D { Position = msc.Position, Rotation = msc.Rotation };
        sc->Transform2DVertical = new Transform2DVertical { Position = msc.VerticalOffset, Height = msc.Height };
        sc->Collider            = PhysicsCollider2D.Create(frame, shape, material, msc.StaticData.IsTrigger, msc.Layer);

        var entry = _entries + i;
        entry->Index               = i;
        entry->Collider            = &sc->Collider;
        entry->Shape               = &sc->Collider.Shape;
        entry->Transform2D         = &sc->Transform2D;
        entry->Transform2DVertical = &sc->Transform2DVertical;
        // This index ties the entry to its enabled flag in the tracked static collider state,
        // which CreatePair checks.
        entry->StaticColliderIndex = i;
        if (msc.ShapeType == Shape2DType.Polygon) {
          entry->Polygon.Init(msc.PolygonCollider);
        }

        // Static bounds are computed once here, because statics are rebuilt only when the map
        // changes.
        ComputeNarrow(entry, entry->Transform2D, entry->Shape);
        Entry2D.ComputeEntryAabb(entry->Shape, &entry->Narrow, &entry->AABB, msc.ShapeType == Shape2DType.Polygon, msc.PolygonCollider);
        // Masking the static bit off again gives back i, which is also this entry's index in
        // _entries.
        InsertEndPoints(entry->AABB, i | STATIC_INDEX_BIT, out entry->BucketStart, out entry->BucketEnd);
        entry->BucketIncrement = 1;
      }

      _currentMap     = mapRef;
      _mapInitialized = true;
    }

    /// <summary>
    /// The shape's local transform is applied on top of the entity transform.
    /// </summary>
    static void ComputeNarrow(Entry2D* entry, Transform2D* transform, Shape2D* shape) {
      // The position rotates the shape's local offset by the entity rotation only and adds the
      // entity position, while the rotation adds the local rotation. For example, an entity at (1,
      // 0) rotated by 90 degrees with an offset of (2, 0) ends up at (1, 2). A compound root takes
      // the entity transform unchanged.
      FP rotation;
      FPVector2 offset;
      if (shape->_type == Shape2DType.Compound) {
        rotation = transform->Rotation;
        offset   = default;
      } else {
        rotation = transform->Rotation + shape->LocalTransform.Rotation;
        offset   = shape->LocalTransform.Position;
      }
      FPMath.SinCosRaw(transform->Rotation, out var sin, out var cos);
      // Each product of raw values is shifted right by 16 to return to the fixed-point scale.
      entry->Narrow.Position.X.RawValue = transform->Position.X.RawValue + (offset.X.RawValue * cos >> 16) - (offset.Y.RawValue * sin >> 16);
      entry->Narrow.Position.Y.RawValue = transform->Position.Y.RawValue + (offset.X.RawValue * sin >> 16) + (offset.Y.RawValue * cos >> 16);
      FPMath.SinCosRaw(rotation, out sin, out cos);
      entry->Narrow.RotSin.RawValue = sin;
      entry->Narrow.RotCos.RawValue = cos;
    }

    /// <summary>
    /// Every entity with a transform and an enabled or disabled collider becomes an entry; compound
    /// colliders add one child entry per shape after their root.
    /// </summary>
    static void CreateEntries(FrameThreadSafe frame, Scene2D* scene) {
      var f         = (Core.FrameBase)frame;
      var allocator = frame.Context.Allocator;

      // Dynamic entries follow the statics and the query entries.
      var dynamicStart = scene->_staticComponentsCount + scene->_queriesCount - 1;
      // Stale dynamic entries from the previous step are zeroed so that no field carries over into
      // a reused slot.
      if (scene->_entriesCount > dynamicStart) {
        Native.Utils.Clear(scene->_entries + dynamicStart, sizeof(Entry2D) * (scene->_entriesCount - dynamicStart));
      }
      scene->_entriesCount = dynamicStart;

      var it = f.GetComponentBlockIterator<PhysicsCollider2D>();
      while (it.NextBlock(out var entities, out var colliders, out var count)) {
        for (int i = 0; i < count; i++) {
          var entity = entities[i];
          // Entities lacking any component of the minimum set get no entry.
          if (f._componentMasks[entity.Index].IsSupersetOf(scene->_minComponentSet) == false)
            continue;

          var collider = colliders + i;
          var entry    = scene->GetNextEntry(allocator, out var index);
          entry->Ref                 = entity;
          entry->Collider            = collider;
          entry->Shape               = &collider->Shape;
          entry->Transform2D         = frame.GetPointer<Transform2D>(entity);
          entry->StaticColliderIndex = -1;
          // A disabled collider still gets an entry, but it is flagged Ignore, which both the
          // broad phase and CreatePair skip.
          entry->Ignore              = collider->Enabled == false;
          entry->_firstTimeOfImpact  = FP._1;
          frame.TryGetPointer(entity, out entry->Transform2DVertical);
          frame.TryGetPointer(entity, out entry->Joints);

          // Only an enabled body is attached to the entry; a kinematic body is attached but does
          // not count as dynamic.
          if (frame.TryGetPointer(entity, out PhysicsBody2D* body) && body->Enabled) {
            entry->Body           = body;
            entry->HasDynamicBody = body->IsKinematic == false;
          }

          if (frame.TryGetPointer(entity, out entry->Callbacks)) {
            entry->HasStaticTriggerCallbacks  = (entry->Callbacks->Flags & StaticTriggerCallbacks) != 0;
            entry->HasDynamicTriggerCallbacks = (entry->Callbacks->Flags & DynamicTriggerCallbacks) != 0;
          }

          if (collider->Shape._type == Shape2DType.Polygon) {
            var asset = f.FindAsset<PolygonCollider>(collider->Shape.Polygon._assetRef.Id);
            // A polygon whose collider asset cannot be found is kept as an entry but ignored.
            if (asset == null) {
              entry->Ignore = true;
            } else {
              entry->Polygon.Init(asset);
            }
          } else if (collider->Shape._type == Shape2DType.Compound && collider->Shape.Compound._count > 0) {
            CreateCompoundEntries(frame, scene, index, &scene->GetEntry(index)->Collider->Shape);
          }
        }
      }

      // polygon children of compounds resolve their asset here, once all entries exist
      for (int i = dynamicStart; i < scene->_entriesCount; i++) {
        var e = scene->_entries + i;
        if (e->CompoundRootIndex >= 0 && e->Shape->_type == Shape2DType.Polygon) {
          var asset = f.FindAsset<PolygonCollider>(e->Shape->Polygon._assetRef.Id);
          if (asset == null) {
            e->Ignore = true;
          } else {
            e->Polygon.Init(asset);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static Entry2D* Root(Entry2D* entry) {
      // A compound child resolves to its root entry; every other entry is its own root.
      return entry->CompoundRootIndex >= 0 ? entry->CompoundRoot : entry;
    }

    /// <summary>
    /// A solver body is a dynamic, awake, non-kinematic root entry.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool IsSolverBody(Entry2D* root) {
      return root->HasDynamicBody && root->Ignore == false && root->Body->Status == PhysicsBodyStatus.Active;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool NextChunk(AtomicInt* indexer, int total, out int start, out int end) {
      // Each call claims the next block of 64 indices. With 150 entries, for example, successive
      // calls give 0-64, 64-128 and 128-150, then return false once the start reaches 150. Each
      // index is handled once, provided the counter starts at zero.
      start = indexer->IncrementPost() * ENTRIES_PER_CHUNK;
      end   = Math.Min(total, start + ENTRIES_PER_CHUNK);
      return start < total;
    }

    bool UseAngularVelocity {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;
    }

    bool UseVerticalTransform {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseVerticalTransform) != 0;
    }

    #endregion

    private partial struct TaskManagementData {
      /// <summary>
      /// Chains the step's tasks: entries, broad and narrow phase, callbacks, islands, the velocity
      /// solver (Gauss-Seidel, or per iteration compute, aggregate and apply), integration,
      /// penetration and joint position correction, and sleep. The queries resolve beside the
      /// callbacks and join at the end.
      /// </summary>
      internal TaskHandle ScheduleTasks(Core.FrameContext context, TaskHandle taskHandle) {
        var tc       = context.TaskContext;
        var scene    = context.Physics2D._scene;
        var settings = &scene->CachedSettings;

        // Entries are created on the main thread and then mapped by a single task before any
        // threaded work reads them.
        var handle   = tc.AddMainThreadTask(_taskCreateEntries, scene, taskHandle);
        handle       = tc.AddSingletonTask(_taskCreateEntriesMapping, scene, handle);
        handle       = tc.AddThreadedTask(_taskIntegrateForcesFirstHalf, scene, handle);
        // The entry and query pre-steps run in parallel after the first half of the forces, and
        // the barrier waits for both before the broad phase.
        var entries  = tc.AddThreadedTask(_taskBroadPhaseEntryPreStep, scene, handle);
        var queries  = tc.AddThreadedTask(_taskBroadPhaseQueryPreStep, scene, handle);
        handle       = tc.AddSingletonTask(_taskEmptyBarrier, scene, entries);
        handle.AddDependency(queries);
        handle       = tc.AddThreadedTask(_taskBroadPhase, scene, handle);
        handle       = tc.AddThreadedTask(_taskNarrowPhase, scene, handle);
        // Query resolution branches off after the narrow phase and runs beside the callbacks and
        // the solver; only the final barrier joins it.
        var resolve  = tc.AddThreadedTask(_taskQueryResolve, scene, handle);
        handle       = tc.AddSingletonTask(_taskSortCcdManifolds, scene, handle);
        handle       = tc.AddMainThreadTask(_taskCcdCallbacks, scene, handle);
        handle       = tc.AddMainThreadTask(_taskCallbacks, scene, handle);
        handle       = tc.AddThreadedTask(_taskCallbacksUpdateEntries, scene, handle);
        handle       = tc.AddThreadedTask(_taskCallbacksUpdateManifolds, scene, handle);
        handle       = tc.AddSingletonTask(_taskCollisionSolverCacheManifolds, scene, handle);
        handle       = tc.AddSingletonTask(_taskJointsCacheEntries, scene, handle);
        handle       = tc.AddSingletonTask(_taskBuildIslands, scene, handle);
        handle       = tc.AddSingletonTask(_taskBuildJointIslands, scene, handle);
        handle       = tc.AddSingletonTask(_taskIntegrateFirstToi, scene, handle);
        handle       = tc.AddSingletonTask(_taskCollisionSolverInit, scene, handle);
        handle       = tc.AddSingletonTask(_taskJointVelocitySolverInit, scene, handle);

        // At least one iteration runs even when the settings ask for zero.
        var iterations = Math.Max(1, (int)settings->SolverIterations);
        if (settings->SolverType == ConstraintsSolverType.LegacyGaussSeidel) {
          handle = tc.AddSingletonTask(_taskVelocitySolverLegacyGS, scene, handle);
        } else {
          // Each iteration gets its own block of CollisionSolverHjgsTasksCount counters: compute
          // uses the first, aggregate the second and apply the third, so no counter is shared
          // across iterations. The block must be grown before the loop takes pointers into it.
          EnsureVelocitySolverIndexerCapacity(context.Allocator, CollisionSolverHjgsTasksCount * iterations);
          for (int i = 0; i < iterations; i++) {
            var indexers = _indexerVelocitySolverTasks + i * CollisionSolverHjgsTasksCount;
            var compute  = tc.AddThreadedTask(_taskCollisionSolverCompute, indexers, handle);
            // Joint velocity compute runs beside the collision compute, and aggregate waits for
            // both.
            var joints   = tc.AddSingletonTask(_taskJointVelocitySolverCompute, scene, handle);
            handle       = tc.AddThreadedTask(_taskVelocitySolverAggregate, indexers + 1, compute);
            handle.AddDependency(joints);
            handle       = tc.AddThreadedTask(_taskVelocitySolverApply, indexers + 2, handle);
          }
        }

        handle = tc.AddThreadedTask(_taskIntegrateVelocity, scene, handle);
        handle = tc.AddSingletonTask(_taskPenetrationCorrection, scene, handle);

        // The position iterations follow the same per-iteration counter layout, with the three
        // phases running one after another, and run only when joints are in use.
        if (settings->UseJoints) {
          var positionIterations = Math.Max(1, (int)settings->PositionSolverIterations);
          EnsurePositionSolverIndexerCapacity(context.Allocator, JointPosSolverIterationTasksCount * positionIterations);
          for (int i = 0; i < positionIterations; i++) {
            var indexers = _indexerPositionSolverTasks + i * JointPosSolverIterationTasksCount;
            handle = tc.AddThreadedTask(_taskPosSolverCompute, indexers, handle);
            handle = tc.AddThreadedTask(_taskPosSolverAggregate, indexers + 1, handle);
            handle = tc.AddThreadedTask(_taskPosSolverApply, indexers + 2, handle);
          }
        }

        handle = tc.AddThreadedTask(_taskSleepDetectionEntries, scene, handle);
        handle = tc.AddSingletonTask(_taskSleepDetectionIslands, scene, handle);
        // The final barrier joins the solver chain with the query resolution branch and is the
        // handle returned to the caller.
        handle = tc.AddSingletonTask(_taskEmptyBarrier, scene, handle);
        handle.AddDependency(resolve);
        return handle;
      }
    }

    #region Step: entries, forces and broad phase

    static void Task_CreateEntriesMapping(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene     = (Scene2D*)arg;
      var map       = scene->_dynamicEntityRefToEntryIndex;
      var allocator = frame.Context.Allocator;
      // The map is cleared every step because entry indices can change whenever entities are added
      // or removed.
      map->Clear();

      var entry = scene->DynamicEntries;
      for (int i = 0; i < scene->DynamicEntriesCount; i++, entry++) {
        entry->Init(scene);
        // Compound children are left out, so a lookup by entity always finds the root entry.
        if (entry->CompoundRootIndex < 0) {
          map->Set(allocator, entry->Ref.Raw, entry->Index);
        }
      }
    }

    /// <summary>
    /// Half of the step's acceleration is applied before the solver and the other half after the
    /// position integration.
    /// </summary>
    static void Task_IntegrateForcesFirstHalf(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*)arg;
      // Half the step in raw fixed point; a step of 1/60 gives 1/120.
      var halfDt = scene->_deltaTime.RawValue >> 1;
      var entries = scene->DynamicEntries;
      while (NextChunk(&((Scene2D*)arg)->_taskData.IndexerForcesFirstHalf, scene->DynamicEntriesCount, out var s, out var e)) {
        for (int i = s; i < e; i++) {
          IntegrateForces(scene, entries + i, halfDt);
        }
      }
    }

    static void IntegrateForces(Scene2D* scene, Entry2D* entry, long dt) {
      // Only roots that are solver bodies are integrated, so children, and sleeping, ignored or
      // kinematic bodies, are skipped.
      if (entry->CompoundRootIndex >= 0 || IsSolverBody(entry) == false)
        return;
      var body    = entry->Body;
      var gravity = scene->CachedSettings.Gravity;
      var gScale  = (long)body->_gravityScaleRawInt;
      // Acceleration is force times inverse mass plus gravity times the gravity scale. For
      // example, gravity (0, -10) with scale 1, no force and dt 1/120 lowers the Y velocity by
      // 1/12.
      var ax = (body->Force.X.RawValue * body->_massInverseRawInt >> 16) + (gravity.X.RawValue * gScale >> 16);
      var ay = (body->Force.Y.RawValue * body->_massInverseRawInt >> 16) + (gravity.Y.RawValue * gScale >> 16);
      body->Velocity.X.RawValue += ax * dt >> 16;
      body->Velocity.Y.RawValue += ay * dt >> 16;
      // Angular velocity changes only when the scene uses it and the body's rotation is not
      // frozen.
      if (scene->UseAngularVelocity && (body->Config & PhysicsBody2D.ConfigFlags.FreezeRotation) == 0) {
        body->AngularVelocity.RawValue += (body->Torque.RawValue * body->InertiaInverse.RawValue >> 16) * dt >> 16;
      }
    }

    /// <summary>
    /// Computes each entry's world shape data and bounds, and inserts it into the buckets it spans.
    /// CCD entries use bounds swept over the step.
    /// </summary>
    static void Task_BroadPhaseEntryPreStep(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene    = (Scene2D*)arg;
      var settings = &scene->CachedSettings;
      var entries  = scene->DynamicEntries;
      while (NextChunk(&scene->_taskData.IndexerEntryPreBuckets, scene->DynamicEntriesCount, out var s, out var e)) {
        for (int i = s; i < e; i++) {
          var entry = entries + i;
          ComputeNarrow(entry, entry->Transform2D, entry->Shape);
          // A child is ignored when its root's collider is disabled; the |= keeps any earlier
          // Ignore flag.
          if (entry->CompoundRootIndex >= 0) {
            // children are placed relative to the root transform
            var root = scene->GetEntryUnchecked(entry->CompoundRootIndex);
            entry->Ignore |= root->Collider->Enabled == false;
          }

          // CCD is chosen per dynamic root from this step's velocity. The settings must allow it,
          // the body must ask for it and be awake, and either the squared linear speed or the
          // squared angular speed must exceed its squared threshold.
          if (entry->HasDynamicBody && entry->CompoundRootIndex < 0) {
            Entry2D.CalculateRotatedCenterOfMass(entry, null);
            var body = entry->Body;
            entry->_useCCD = settings->CCDSettings.AllowCCD && body->UseContinuousCollisionDetection && body->IsSleeping == false &&
                             (body->Velocity.SqrMagnitude.RawValue > settings->CCDSettings._linearVelocityThresholdSqr.RawValue ||
                              (body->AngularVelocity.RawValue * body->AngularVelocity.RawValue >> 16) > settings->CCDSettings._angularVelocityThresholdSqr.RawValue);
          }

          // Ignored entries and compound roots get no bounds or end points, because their children
          // carry the shapes.
          if (entry->Ignore || entry->Shape->_type == Shape2DType.Compound)
            continue;

          Entry2D.ComputeEntryAabb(entry->Shape, &entry->Narrow, &entry->AABB);
          // The bounds grow in the direction of motion by the root body's velocity times the step.
          // For example, velocity (2, -3) with dt 0.5 raises MaxX by 1 and lowers MinY by 1.5, so
          // anything the entry can reach this step falls in the same buckets.
          if (entry->UseCCD) {
            var body = Root(entry)->Body;
            var dx   = body->Velocity.X.RawValue * scene->_deltaTime.RawValue >> 16;
            var dy   = body->Velocity.Y.RawValue * scene->_deltaTime.RawValue >> 16;
            if (dx < 0) entry->AABB.MinX += (int)dx; else entry->AABB.MaxX += (int)dx;
            if (dy < 0) entry->AABB.MinY += (int)dy; else entry->AABB.MaxY += (int)dy;
          }
          // BucketStart and BucketEnd record the range of buckets the bounds were inserted into,
          // and the broad phase uses BucketStart so that each pair is made only once.
          scene->InsertEndPoints(entry->AABB, entry->Index, out entry->BucketStart, out entry->BucketEnd);
          entry->BucketIncrement = 1;
        }
      }
    }

    /// <summary>
    /// A query entry holds the bounds of what the query can touch: the segment of a linecast, the
    /// shape of an overlap, or the shape swept along its translation for a cast.
    /// </summary>
    static void Task_BroadPhaseQueryPreStep(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*)arg;
      // The counter covers _queriesCount - 1 queries, and the loop shifts by one to skip slot 0;
      // with a _queriesCount of 5, queries 1 to 4 are prepared.
      while (NextChunk(&scene->_taskData.IndexerQueryPreBuckets, scene->_queriesCount - 1, out var s, out var e)) {
        for (int q = s + 1; q < e + 1; q++) {
          var query = scene->_queries + q;
          PrepareQueryEntry(scene->GetEntryUnchecked(query->EntryIndex), query);
        }
      }
    }

    static void PrepareQueryEntry(Entry2D* entry, Query2D* query) {
      switch (query->Type) {
        case QueryType.Linecast: {
          var p = &query->Parameters.Linecast;
          // A linecast has no shape: its position is the start point and its bounds are the box
          // spanned by the start and end points.
          entry->Narrow.Position = p->Start;
          entry->AABB.MinX = (int)Math.Min(p->Start.X.RawValue, p->End.X.RawValue);
          entry->AABB.MaxX = (int)Math.Max(p->Start.X.RawValue, p->End.X.RawValue);
          entry->AABB.MinY = (int)Math.Min(p->Start.Y.RawValue, p->End.Y.RawValue);
          entry->AABB.MaxY = (int)Math.Max(p->Start.Y.RawValue, p->End.Y.RawValue);
          break;
        }
        default: {
          // Overlap and cast queries point the entry at the query's own shape and transform, so
          // the narrow phase treats them like collider entries.
          entry->Shape       = &query->Parameters.Shape;
          entry->Transform2D = &query->Parameters.Transform;
          ComputeNarrow(entry, entry->Transform2D, entry->Shape);
          Entry2D.ComputeEntryAabb(entry->Shape, &entry->Narrow, &entry->AABB);
          // A shape cast extends its bounds by the whole translation, in the same way as the CCD
          // sweep.
          if (query->Type == QueryType.ShapeCast) {
            var t = query->Parameters.ShapeCast.Translation;
            if (t.X.RawValue < 0) entry->AABB.MinX += (int)t.X.RawValue; else entry->AABB.MaxX += (int)t.X.RawValue;
            if (t.Y.RawValue < 0) entry->AABB.MinY += (int)t.Y.RawValue; else entry->AABB.MaxY += (int)t.Y.RawValue;
          }
          break;
        }
      }
    }

    /// <summary>
    /// Sweep and prune per bucket: the end points are sorted on the sort axis, and every opening end
    /// point is tested on the other axis against the entries still open. A pair spanning several
    /// buckets is made only in the first bucket both share.
    /// </summary>
    static void Task_BroadPhase(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene     = (Scene2D*)arg;
      var allocator = frame.Context.Allocator;
      var tls       = scene->GetTLS(frame.Thread);
      var f         = (Core.FrameBase)frame;
      var statics   = f._physicsStateInternal2D->MapStaticCollidersState.GetStaticColliderStateAccessor(f.TrackedHeap);

      for (;;) {
        // Threads claim whole buckets through a shared counter. The -1 turns the incremented value
        // into a zero-based index, and a thread stops once the index passes the last bucket.
        var b = System.Threading.Interlocked.Increment(ref scene->_bucketsProcessedBroadPhase) - 1;
        if (b >= scene->_bucketsCount)
          break;

        var bucket  = scene->_buckets + b;
        // Each entry has two end points, so the counts double; the dynamic points are copied into
        // the temporary buffer first, followed by the bucket's static points.
        var dynamic = bucket->EndPointsCount * 2;
        var total   = dynamic + bucket->EndPointsStaticCount * 2;
        var points = bucket->EndPointsSortTemp;
        Native.Utils.Copy(points, bucket->EndPoints, sizeof(Radix.EndPoint) * dynamic);
        Native.Utils.Copy(points + dynamic, bucket->EndPointsStatic, sizeof(Radix.EndPoint) * (total - dynamic));
        SortEndPoints(points, total);

        // The thread's Dynamic list holds the entries that are open along the sort axis; it is
        // sized for every entry, since any of them may be open at once.
        var active = &tls->Dynamic;
        active->ResetAndEnsureCapacity(allocator, scene->_entriesCount);
        for (int p = 0; p < total; p++) {
          var index = points[p].Index & ENDPOINT_INDEX;
          // A non-negative index marks a closing end point, which only removes its entry from the
          // open set.
          if (points[p].Index >= 0) {
            active->Remove(index);
            continue;
          }

          var entry = scene->_entries + index;
          for (int a = 0; a < active->Count; a++) {
            var other = scene->_entries + active->Items[a].Index;
            // Both axes are tested, so the overlap check holds whichever axis was sorted; bounds
            // that only touch still count as overlapping.
            if (other->AABB.MinY > entry->AABB.MaxY || entry->AABB.MinY > other->AABB.MaxY)
              continue;
            if (other->AABB.MinX > entry->AABB.MaxX || entry->AABB.MinX > other->AABB.MaxX)
              continue;
            // The pair is made only in the later of the two start buckets, which is the first
            // bucket both share; for example, one entry spanning buckets 2-4 and another spanning
            // 3-5 pair only in bucket 3.
            if (Math.Max(other->BucketStart, entry->BucketStart) != b)
              continue;
            CreatePair(scene, allocator, bucket, statics, other, entry);
          }
          // The entry joins the open set after it has been tested, so it is never paired with
          // itself.
          active->Add(new ActiveEntry { Index = index, Min = points[p].Value });
        }
      }
    }

    /// <summary>
    /// Heap sort on the value, then the raw index, so equal values always come out in one order.
    /// </summary>
    static void SortEndPoints(Radix.EndPoint* points, int count) {
      // Builds a max-heap, then repeatedly swaps the largest point to the end and sifts the new
      // root down. Breaking ties on the raw index puts an opening point, which has a negative
      // index, before a closing point at the same value, so bounds that touch still pair.
      for (int i = count / 2 - 1; i >= 0; i--) {
        SiftDown(points, i, count);
      }
      for (int end = count - 1; end > 0; end--) {
        var t = points[0]; points[0] = points[end]; points[end] = t;
        SiftDown(points, 0, end);
      }
    }

    static void SiftDown(Radix.EndPoint* points, int root, int count) {
      for (;;) {
        var child = root * 2 + 1;
        if (child >= count)
          return;
        // The larger child is chosen so that every parent stays at least as large as its children.
        if (child + 1 < count && EndPointLess(points + child, points + child + 1)) {
          child++;
        }
        if (EndPointLess(points + root, points + child) == false)
          return;
        var t = points[root]; points[root] = points[child]; points[child] = t;
        root = child;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool EndPointLess(Radix.EndPoint* a, Radix.EndPoint* b) {
      return a->Value < b->Value || (a->Value == b->Value && a->Index < b->Index);
    }

    static void CreatePair(Scene2D* scene, Native.Allocator allocator, Bucket* bucket, StaticCollidersState.Accessor statics, Entry2D* a, Entry2D* b) {
      // The filters reject ignored entries, static-static pairs and two parts of one entity. They
      // then test b's layer bit in the layer matrix row for a's layer.
      if (a->Ignore || b->Ignore)
        return;
      if (a->IsDynamic == false && b->IsDynamic == false)
        return;
      if (a->IsDynamic && b->IsDynamic && a->Ref == b->Ref)
        return;
      if ((scene->CachedSettings.Layers[a->Collider->Layer] & (1 << b->Collider->Layer)) == 0)
        return;
      // A map static whose collider has been toggled off takes part in no pair.
      if ((a->StaticColliderIndex >= 0 && statics.IsStaticColliderEnabled(a->StaticColliderIndex) == false) ||
          (b->StaticColliderIndex >= 0 && statics.IsStaticColliderEnabled(b->StaticColliderIndex) == false))
        return;
      // When both entries have vertical extents, they must overlap vertically. Spans 0-2 and 2-5
      // touch and still pair, while spans 0-2 and 3-5 do not.
      if (scene->UseVerticalTransform && a->Transform2DVertical != null && b->Transform2DVertical != null) {
        var va = a->Transform2DVertical;
        var vb = b->Transform2DVertical;
        if (!(va->Position.RawValue + va->Height.RawValue >= vb->Position.RawValue && vb->Position.RawValue + vb->Height.RawValue >= va->Position.RawValue))
          return;
      }

      var rootA = Root(a);
      var rootB = Root(b);

      if (a->Collider->IsTrigger || b->Collider->IsTrigger) {
        // Two triggers never pair. A trigger pair is kept only if one side wants its callbacks:
        // the dynamic trigger flags apply when both entries are dynamic, and the static trigger
        // flags apply otherwise.
        if (a->Collider->IsTrigger && b->Collider->IsTrigger)
          return;
        var wanted = a->IsDynamic && b->IsDynamic
          ? a->HasDynamicTriggerCallbacks || b->HasDynamicTriggerCallbacks
          : a->HasStaticTriggerCallbacks || b->HasStaticTriggerCallbacks;
        if (wanted == false)
          return;
        var trigger = bucket->GetNextTriggerManifold(allocator);
        trigger->SetEntries(scene, a->Index, b->Index);
        return;
      }

      // A root counts as awake when it is a solver body or a kinematic body with non-zero
      // velocity. A pair with neither side awake, or with no dynamic body on either side, gets no
      // collision manifold.
      var awakeA = IsSolverBody(rootA) || rootA->Body != null && rootA->Body->IsKinematic && rootA->Body->Velocity.SqrMagnitude.RawValue != 0;
      var awakeB = IsSolverBody(rootB) || rootB->Body != null && rootB->Body->IsKinematic && rootB->Body->Velocity.SqrMagnitude.RawValue != 0;
      if (awakeA == false && awakeB == false)
        return;
      if (rootA->HasDynamicBody == false && rootB->HasDynamicBody == false)
        return;
      // an awake body touching a sleeping one wakes it
      if (awakeA && rootB->HasDynamicBody && rootB->Body->IsSleeping) rootB->Body->WakeUpInternal();
      if (awakeB && rootA->HasDynamicBody && rootA->Body->IsSleeping) rootA->Body->WakeUpInternal();

      // The manifold storage doubles when it is full, for example from 64 to 128.
      if (bucket->CollisionManifoldsCount == bucket->CollisionManifoldsCapacity) {
        var capacity = bucket->CollisionManifoldsCapacity * 2;
        bucket->CollisionManifolds         = allocator.ExpandArray(bucket->CollisionManifolds, bucket->CollisionManifoldsCapacity, capacity);
        bucket->CollisionManifoldsCapacity = capacity;
      }
      var m = bucket->CollisionManifolds + bucket->CollisionManifoldsCount++;
      *m = default;
      m->SetEntries(scene, a->Index, b->Index);
    }

    #endregion
  }
}
