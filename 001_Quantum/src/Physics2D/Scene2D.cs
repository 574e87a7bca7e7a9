/*
 * Holds the 2D physics scene's per-step state in natively allocated arrays: entries, broad-phase
 * buckets, queries, islands, thread-local lists and flat solver buffers. It also holds the static
 * task methods that carry a frame through these arrays. Update stores the step length, refreshes
 * the map and schedules the registered tasks only while a valid map is set. Task_CreateEntries
 * builds entries on the main thread and sizes the buckets and per-thread lists to the new counts.
 * Task_NarrowPhase workers drain bucket manifolds through per-bucket cursors, Task_Callbacks
 * dispatches enter, stay and exit callbacks on thread 0, and the post-callback and cache tasks
 * then gather the surviving collision manifolds into one solver array. Once any user callback has
 * run, `_callbacksWereCalled` makes the later stages recheck entities before they trust an entry
 * or manifold.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Quantum.Task;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Core = Quantum.Core;
  using Native = Photon.Deterministic.Native;
  using static Quantum.PhysicsCommon;
  unsafe partial struct Scene2D {
    private partial struct TaskManagementData {
      /// <summary>
      /// Per-iteration task counts. GetSolverTypeTaskCount returns this value for
      /// HybridJacobiGaussSeidel, and Allocate always uses it for position solver iterations,
      /// whatever solver type is configured.
      /// </summary>
      private const int CollisionSolverHjgsTasksCount = 3;
      private const int CollisionSolverGsTasksCount = 1;
      private const int JointsVelSolverIterationTasksCount = 1;
      private const int JointPosSolverIterationTasksCount = 3;
      /// <summary>
      /// Handles that RegisterCallbacks fills through `ref`; they keep their default value until
      /// that method has run on a task context.
      /// </summary>
      TaskDelegateHandle _taskCreateEntries;
      TaskDelegateHandle _taskCreateEntriesMapping;
      TaskDelegateHandle _taskIntegrateForcesFirstHalf;
      TaskDelegateHandle _taskBroadPhaseEntryPreStep;
      TaskDelegateHandle _taskBroadPhaseQueryPreStep;
      TaskDelegateHandle _taskBroadPhase;
      TaskDelegateHandle _taskNarrowPhase;
      TaskDelegateHandle _taskSortCcdManifolds;
      TaskDelegateHandle _taskCcdCallbacks;
      TaskDelegateHandle _taskCallbacks;
      TaskDelegateHandle _taskCallbacksUpdateEntries;
      TaskDelegateHandle _taskCallbacksUpdateManifolds;
      TaskDelegateHandle _taskBuildIslands;
      TaskDelegateHandle _taskBuildJointIslands;
      TaskDelegateHandle _taskIntegrateFirstToi;
      TaskDelegateHandle _taskVelocitySolverLegacyGS;
      TaskDelegateHandle _taskCollisionSolverCacheManifolds;
      TaskDelegateHandle _taskCollisionSolverInit;
      TaskDelegateHandle _taskCollisionSolverCompute;
      TaskDelegateHandle _taskJointsCacheEntries;
      TaskDelegateHandle _taskJointVelocitySolverInit;
      TaskDelegateHandle _taskJointVelocitySolverCompute;
      TaskDelegateHandle _taskVelocitySolverAggregate;
      TaskDelegateHandle _taskVelocitySolverApply;
      TaskDelegateHandle _taskIntegrateVelocity;
      TaskDelegateHandle _taskPenetrationCorrection;
      TaskDelegateHandle _taskPosSolverCompute;
      TaskDelegateHandle _taskPosSolverAggregate;
      TaskDelegateHandle _taskPosSolverApply;
      TaskDelegateHandle _taskSleepDetectionEntries;
      TaskDelegateHandle _taskSleepDetectionIslands;
      TaskDelegateHandle _taskQueryResolve;
      TaskDelegateHandle _taskEmptyBarrier;

      /// <summary>
      /// Shared work cursors. Workers claim the next item with an atomic post-increment
      /// (Task_PostCallbacksUpdateManifolds uses IndexerPostCallbacksUpdateManifolds this way), so
      /// several threads split one list without locks. Reset sets all ten back to zero before each
      /// step.
      /// </summary>
      internal AtomicInt IndexerForcesFirstHalf;
      internal AtomicInt IndexerEntryPreBuckets;
      internal AtomicInt IndexerQueryPreBuckets;
      internal AtomicInt IndexerPostCallbacksUpdateEntries;
      internal AtomicInt IndexerPostCallbacksUpdateManifolds;
      internal AtomicInt IndexerJointVelocitySolverInit;
      internal AtomicInt IndexerIntegrateFirstToi;
      internal AtomicInt IndexerInitCollisionSolver;
      internal AtomicInt IndexerIntegrateVelocity;
      internal AtomicInt IndexerSleepDetection;
      /// <summary>
      /// One cursor per solver task per iteration. The arrays are natively allocated and owned
      /// here, so Dispose must run before the struct is dropped.
      /// </summary>
      AtomicInt* _indexerVelocitySolverTasks;
      int        _indexerVelocitySolverTasksCapacity;
      AtomicInt* _indexerPositionSolverTasks;
      int        _indexerPositionSolverTasksCapacity;

      /// <summary>
      /// Calls Dispose first so that a repeated Allocate frees the previous arrays instead of
      /// leaking them. Both arrays come back zeroed, the same state Reset produces.
      /// </summary>
      internal void Allocate(Native.Allocator allocator, Config config) {
        Dispose(allocator);
        
        // Example: HybridJacobiGaussSeidel (3 tasks) with 4 solver iterations gives 12 cursors,
        // while LegacyGaussSeidel (1 task) with 4 iterations gives 4.
        _indexerVelocitySolverTasksCapacity = GetSolverTypeTaskCount(config.SolverType) * config.SolverIterations;
        
        _indexerVelocitySolverTasks = (AtomicInt*) allocator.AllocAndClear(sizeof(AtomicInt) * _indexerVelocitySolverTasksCapacity);

        // The position solver is always sized with the hybrid task count. Example: 2 position
        // iterations give 3 * 2 = 6 cursors.
        _indexerPositionSolverTasksCapacity = CollisionSolverHjgsTasksCount * config.PositionSolverIterations;
        _indexerPositionSolverTasks = (AtomicInt*) allocator.AllocAndClear(sizeof(AtomicInt) * _indexerPositionSolverTasksCapacity);
      }

      /// <summary>
      /// Nulls each pointer after freeing it and zeroes both capacities. A second Dispose therefore
      /// frees nothing, and Reset then clears zero bytes.
      /// </summary>
      internal void Dispose(Native.Allocator allocator) {
        if (_indexerVelocitySolverTasks != null) {
          allocator.Free(_indexerVelocitySolverTasks);
          _indexerVelocitySolverTasks = null;
        }
        _indexerVelocitySolverTasksCapacity = 0;
        
        if (_indexerPositionSolverTasks != null) {
          allocator.Free(_indexerPositionSolverTasks);
          _indexerPositionSolverTasks = null;
        }
        _indexerPositionSolverTasksCapacity = 0;
      }

      /// <summary>
      /// Any solver type other than the two listed throws ArgumentOutOfRangeException. Allocate has
      /// already called Dispose at that point, so both arrays are left freed.
      /// </summary>
      private int GetSolverTypeTaskCount(ConstraintsSolverType solverType) {
        switch (solverType) {
          case ConstraintsSolverType.LegacyGaussSeidel:              return CollisionSolverGsTasksCount;
          case ConstraintsSolverType.HybridJacobiGaussSeidel: return CollisionSolverHjgsTasksCount;
          default:                                            throw new ArgumentOutOfRangeException(nameof(solverType), solverType, null);
        }
      }

      /// <summary>
      /// Binds every static task method to its handle together with a dotted name. The handle
      /// fields are written through `ref`, so this must run on the context before any handle is
      /// used.
      /// </summary>
      internal void RegisterCallbacks(TaskContext context) {
        context.RegisterDelegate(Task_CreateEntries,             "Physics2D.CreateEntries",             ref _taskCreateEntries);
        context.RegisterDelegate(Task_CreateEntriesMapping,      "Physics2D.CreateEntriesMapping",      ref _taskCreateEntriesMapping);
        context.RegisterDelegate(Task_IntegrateForcesFirstHalf,  "Physics2D.IntegrateForces",           ref _taskIntegrateForcesFirstHalf);
        context.RegisterDelegate(Task_BroadPhaseEntryPreStep,    "Physics2D.EntryPreStep",              ref _taskBroadPhaseEntryPreStep);
        context.RegisterDelegate(Task_BroadPhaseQueryPreStep,    "Physics2D.QueryPreStep",              ref _taskBroadPhaseQueryPreStep);
        context.RegisterDelegate(Task_BroadPhase,                "Physics2D.BroadPhase",                ref _taskBroadPhase);
        context.RegisterDelegate(Task_NarrowPhase,               "Physics2D.NarrowPhase",               ref _taskNarrowPhase);
        context.RegisterDelegate(Task_SortCcdManifolds,          "Physics2D.SortCcdManifolds",          ref _taskSortCcdManifolds);
        context.RegisterDelegate(Task_CcdCallbacks,              "Physics2D.Callbacks.CCD",             ref _taskCcdCallbacks);
        context.RegisterDelegate(Task_Callbacks,                 "Physics2D.Callbacks",                 ref _taskCallbacks);
        context.RegisterDelegate(Task_PostCallbacksUpdateEntries,   "Physics2D.Callbacks.UpdateEntries",   ref _taskCallbacksUpdateEntries);
        context.RegisterDelegate(Task_PostCallbacksUpdateManifolds, "Physics2D.Callbacks.UpdateManifolds", ref _taskCallbacksUpdateManifolds);
        context.RegisterDelegate(Task_JointsCacheEntries,        "Physics2D.Joints.CacheEntries",       ref _taskJointsCacheEntries);
        context.RegisterDelegate(Task_BuildIslands,              "Physics2D.Islands.Manifolds",         ref _taskBuildIslands);
        context.RegisterDelegate(Task_BuildJointIslands,         "Physics2D.Islands.Joints",            ref _taskBuildJointIslands);
        context.RegisterDelegate(Task_IntegrateFirstTOI,         "Physics2D.CCD.IntegrateFirstTOI",     ref _taskIntegrateFirstToi);
        context.RegisterDelegate(Task_VelociySolverLegacyGS,     "Physics2D.VelocitySolver.LGS",                  ref _taskVelocitySolverLegacyGS);
        context.RegisterDelegate(Task_CollisionSolverCacheManifolds, "Physics2D.CollisionSolver.CacheManifolds", ref _taskCollisionSolverCacheManifolds);
        context.RegisterDelegate(Task_CollisionSolverInit,           "Physics2D.CollisionSolver.Init",           ref _taskCollisionSolverInit);
        context.RegisterDelegate(Task_CollisionSolverCompute,        "Physics2D.CollisionSolver.Compute",        ref _taskCollisionSolverCompute);
        context.RegisterDelegate(Task_JointVelocitySolverInit,       "Physics2D.JointsVelocity.Init",            ref _taskJointVelocitySolverInit);
        context.RegisterDelegate(Task_JointVelocitySolverCompute,    "Physics2D.JointsVelocity.Compute",         ref _taskJointVelocitySolverCompute);
        context.RegisterDelegate(Task_VelocitySolverAggregate,   "Physics2D.VelocitySolver.Aggregate",  ref _taskVelocitySolverAggregate);
        context.RegisterDelegate(Task_VelocitySolverApply,       "Physics2D.VelocitySolver.Apply",      ref _taskVelocitySolverApply);
        context.RegisterDelegate(Task_PenetrationCorrection,     "Physics2D.PenetrationCorrection",     ref _taskPenetrationCorrection);
        context.RegisterDelegate(Task_IntegrateVelocity,         "Physics2D.VelocityIntegration",                 ref _taskIntegrateVelocity);
        context.RegisterDelegate(Task_PositionSolverCompute,     "Physics2D.PositionSolver.Compute",    ref _taskPosSolverCompute);
        context.RegisterDelegate(Task_PositionSolverAggregate,   "Physics2D.PositionSolver.Aggregate",  ref _taskPosSolverAggregate);
        context.RegisterDelegate(Task_PositionSolverApply,       "Physics2D.PositionSolver.Apply",      ref _taskPosSolverApply);
        context.RegisterDelegate(Task_SleepDetectionEntries,     "Physics2D.SleepDetection.Entries",    ref _taskSleepDetectionEntries);
        context.RegisterDelegate(Task_SleepDetectionIslands,     "Physics2D.SleepDetection.Islands",    ref _taskSleepDetectionIslands);
        context.RegisterDelegate(Task_QueryResolve,              "Physics2D.QueryResolve",              ref _taskQueryResolve);
        context.RegisterDelegate(Task_EmptyBarrier,              "Physics2D.Barrier",                   ref _taskEmptyBarrier);
      }

      /// <summary>
      /// Restarts every shared cursor at zero and zeroes both per-iteration cursor arrays, so the
      /// next step hands out work from item 0. ResetScene calls it at the end of its own reset.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal void Reset() {
        IndexerForcesFirstHalf.Exchange(0);
        IndexerEntryPreBuckets.Exchange(0);
        IndexerQueryPreBuckets.Exchange(0);
        IndexerInitCollisionSolver.Exchange(0);
        IndexerPostCallbacksUpdateEntries.Exchange(0);
        IndexerPostCallbacksUpdateManifolds.Exchange(0);
        IndexerJointVelocitySolverInit.Exchange(0);
        IndexerIntegrateVelocity.Exchange(0);
        IndexerSleepDetection.Exchange(0);
        IndexerIntegrateFirstToi.Exchange(0);
        
        Native.Utils.Clear(_indexerVelocitySolverTasks, sizeof(AtomicInt) * _indexerVelocitySolverTasksCapacity);
        Native.Utils.Clear(_indexerPositionSolverTasks, sizeof(AtomicInt) * _indexerPositionSolverTasksCapacity);
      }
      
      /// <summary>
      /// Grows only when the requested count exceeds the current capacity. The old array is freed
      /// and a zeroed one is allocated, so existing cursor values are discarded, not copied. The
      /// new size is rounded up with Utils.GetNextPowerOfTwo.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private void EnsureVelocitySolverIndexerCapacity(Native.Allocator allocator, int capacity) {
        if (_indexerVelocitySolverTasksCapacity >= capacity)
          return;
        if (_indexerVelocitySolverTasks != null) {
          allocator.Free(_indexerVelocitySolverTasks);
          _indexerVelocitySolverTasksCapacity = 0;
        }
        _indexerVelocitySolverTasksCapacity = Utils.GetNextPowerOfTwo(capacity);
        
        _indexerVelocitySolverTasks = (AtomicInt*) allocator.AllocAndClear(sizeof(AtomicInt) * _indexerVelocitySolverTasksCapacity);
      }

      /// <summary>
      /// Same grow-by-replacement rule as the velocity version, applied to the position solver
      /// cursors.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private void EnsurePositionSolverIndexerCapacity(Native.Allocator allocator, int capacity) {
        if (_indexerPositionSolverTasksCapacity >= capacity)
          return;
        if (_indexerPositionSolverTasks != null) {
          allocator.Free(_indexerPositionSolverTasks);
          _indexerPositionSolverTasksCapacity = 0;
        }
        _indexerPositionSolverTasksCapacity = Utils.GetNextPowerOfTwo(capacity);

        _indexerPositionSolverTasks = (AtomicInt*) allocator.AllocAndClear(sizeof(AtomicInt) * _indexerPositionSolverTasksCapacity);
      }

      /// <summary>
      /// Does no work. Its only effect is to exist as a task that can be scheduled like the others.
      /// </summary>
      private static void Task_EmptyBarrier(FrameThreadSafe frame, int start, int count, void* arg) {
      }
    }

    /// <summary>
    /// Velocity change accumulated for one body. Add sums raw fixed-point values directly, and the
    /// type argument selects the linear part, the angular part or both.
    /// </summary>
    private struct AccumulatedImpulse {
      public FPVector2 Velocity;
      public FP        AngularVelocity;

      /// <summary>
      /// Linear adds both X and Y raw values, Angular adds only the angular raw value, and All adds
      /// all three.
      /// </summary>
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
      /// Applies impulse `im` at arm `cv`. The linear change is im times the body's inverse mass;
      /// the angular change is the inverse inertia times cross(cv, im). `&gt;&gt; 16` rescales each
      /// raw product back to FP. Example: im.X raw 65536 (1.0) with inverse mass raw 32768 (0.5)
      /// gives 65536 * 32768 &gt;&gt; 16 = 32768, which adds 0.5 to Velocity.X.
      /// </summary>
      public void Integrate(PhysicsBody2D* body, ref FPVector2 im, ref FPVector2 cv, bool useRotation) {
        Velocity.X.RawValue += im.X.RawValue * body->_massInverseRawInt >> 16;
        Velocity.Y.RawValue += im.Y.RawValue * body->_massInverseRawInt >> 16;
        // Rotation is skipped either when the caller passes useRotation false or when the body has
        // FreezeRotation set.
        if (useRotation && (body->Config & PhysicsBody2D.ConfigFlags.FreezeRotation) == 0) {
          FP cross;
          // Each cross-product term is shifted on its own before the subtraction, so each term is
          // rounded separately.
          cross.RawValue = (cv.X.RawValue * im.Y.RawValue >> 16) - (cv.Y.RawValue * im.X.RawValue >> 16);
          AngularVelocity.RawValue += body->InertiaInverse.RawValue * cross.RawValue >> 16;
        }
      }
    }

    /// <summary>
    /// Holds the accumulated impulses for both bodies of a pair; Add forwards the same impulse type
    /// to A and B.
    /// </summary>
    private struct AccumulatedImpulseCollection {
      public AccumulatedImpulse A;
      public AccumulatedImpulse B;

      public void Add(AccumulatedImpulseCollection impulses, AccumulatedImpulseType addImpulseType) {
        A.Add(impulses.A, addImpulseType);
        B.Add(impulses.B, addImpulseType);
      }
    }

    /// <summary>
    /// Selects which parts of an AccumulatedImpulse Add combines.
    /// </summary>
    private enum AccumulatedImpulseType {
      Linear  = 0,
      Angular = 1,
      All     = 2,
    }

    const CallbackFlags StaticTriggerCallbacks  = CallbackFlags.OnStaticTrigger | CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit;
    const CallbackFlags DynamicTriggerCallbacks = CallbackFlags.OnDynamicTrigger | CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit;

    const int MIN_STATIC_CAPACITY     = 64;
    const int MIN_ENTRY_CAPACITY      = 32;
    const int MIN_QUERY_CAPACITY      = 32;
    const int MIN_QUERY_ITEM_CAPACITY = 128;
    const int MIN_ISLAND_CAPACITY     = 16;
    const int MIN_MANIFOLD_CAPACITY   = 32;
    const int MIN_BUCKETS_CAPACITY    = 4;
    const int MIN_JOINTS_CAPACITY     = 0;

    /// <summary>
    /// Broad-phase slices of the world along a single axis. `_bucketOnX` picks the axis used to
    /// assign buckets, `_bucketsSizeRaw` is the raw width of one slice, and `_sortOnX` picks the
    /// axis whose end points are sorted inside each bucket.
    /// </summary>
    Bucket* _buckets;
    long    _bucketsSizeRaw;
    int     _bucketsSubdivisions;
    int     _bucketsCount;
    int     _bucketsCapacity;
    int     _bucketsProcessedBroadPhase;
    bool    _bucketOnX;
    bool    _sortOnX;
    /// <summary>
    /// Set by every path that invokes a user callback; ResetScene clears it. While it is false, the
    /// manifolds and entries built earlier in the step are used without revalidation.
    /// </summary>
    bool    _callbacksWereCalled;

    /// <summary>
    /// Per-thread lists, indexed directly by thread number in GetTLS; `_tlsCount` is the number of
    /// them.
    /// </summary>
    Tls* _tls;
    int  _tlsCount;

    /// <summary>
    /// `_worldOffsetRaw` is added to a raw coordinate before dividing by `_bucketsSizeRaw`, which
    /// shifts the world's lower edge toward bucket 0.
    /// </summary>
    AssetRefMap _currentMap;
    long        _worldSizeRaw;
    long        _worldOffsetRaw;
    bool        _mapInitialized;

    /// <summary>
    /// The `Processed` counters are progress markers for island passes; ResetScene zeroes them
    /// together with `_islandsCount`.
    /// </summary>
    Island2D* _islands;
    int       _islandsCount;
    int       _islandsCapacity;
    int       _islandsProcessedCorrection;
    int       _islandsProcessedSleepDetection;

    /// <summary>
    /// Entries are laid out as static-collider entries first, which survive ResetScene, then the
    /// remaining entries. The dynamic range returned by DynamicEntries starts after
    /// `_staticComponentsCount + _queriesCount - 1` entries.
    /// </summary>
    Entry2D* _entries;
    int      _entriesCount;
    int      _entriesCapacity;

    /// <summary>
    /// Slot 0 is reserved: ResetScene sets both `_queriesCount` and `_queriesProcessed` to 1, so
    /// real queries start at index 1.
    /// </summary>
    Query2D* _queries;
    int      _queriesCount;
    int      _queriesCapacity;
    int      _queriesProcessed;
    /// <summary>
    /// One list head per (query, bucket) pair, `_queriesCount * _bucketsCount` ints in all.
    /// AddQueryItem pushes QueryManifold indices onto these heads.
    /// </summary>
    int*     _queriesPerBucketManifolds;
    int      _queriesPerBucketManifoldsCapacity;

    internal HitCollection* HitCollections;
    internal int            HitCollectionsCount;
    int                     _hitCollectionsCapacity;

    StaticComponents* _staticComponents;
    int               _staticComponentsCount;
    int               _staticComponentsCapacity;

    /// <summary>
    /// `_collisionSolverManifolds` is the flat array of manifold pointers across all buckets, and
    /// `_collisionSolverData` holds the constraint slots that each manifold's ConstraintDataIndex
    /// points into.
    /// </summary>
    UnsafeBuffer _collisionSolverManifolds;
    UnsafeBuffer _collisionSolverData;
    UnsafeBuffer _jointEntries;
    UnsafeBuffer _jointConstraintData;

    FP           _deltaTime;
    ComponentSet _minComponentSet;

    internal PhysicsSceneSettings CachedSettings;

    TaskManagementData _taskData;

    /// <summary>
    /// Pointer array over entries. Its size is managed by ResetAndEnsureSolverEntriesCapacity,
    /// which Task_CreateEntries calls each step.
    /// </summary>
    Entry2D** _solverEntries;
    int       _solverEntriesCount;
    int       _solverEntriesCapacity;

    UnsafeBuffer   _ccdManifolds;
    UnsafeHashMap* _dynamicEntityRefToEntryIndex;

    /// <summary>
    /// Runs only on the main thread, as the first assert requires. It builds the minimum component
    /// set once, then creates entries, then sizes the thread-local lists, buckets and solver and
    /// per-bucket buffers. The resizing runs after CreateEntries so that it reads the entry and
    /// query counts CreateEntries has just produced.
    /// </summary>
    static unsafe void Task_CreateEntries(FrameThreadSafe frame, int start, int count, void* arg) {
      Assert.Check(frame.IsMainThread);

      var scene = (Scene2D*)arg;

      // Transform2D plus PhysicsCollider2D is the minimum an entity must keep to stay usable. The
      // revalidation checks after callbacks compare component masks against this set.
      if (scene->_minComponentSet.IsEmpty) {
        scene->_minComponentSet = ComponentSet.Create<Transform2D, PhysicsCollider2D>();
      }

      CreateEntries(frame, scene);
      ResetBucketsAndTls(frame, scene);
      ResetAndEnsureSolverEntriesCapacity(frame, scene);
      EnsurePerBucketBuffersCapacity(frame, scene);
    }

    /// <summary>
    /// Flattens a compound shape into one entry per leaf shape. Each leaf entry copies the root's
    /// entity, transform, collider, body and callback data, and points back to the root through
    /// CompoundRootIndex. Nested compounds recurse with the same root index, and empty nested
    /// compounds add nothing.
    /// </summary>
    private static unsafe void CreateCompoundEntries(FrameThreadSafe frame, Scene2D* scene, int rootEntryIndex, Shape2D* compoundShape) {
      Assert.Check(compoundShape->_type == Shape2DType.Compound);
      Assert.Check(compoundShape->Compound._count > 0);

      var allocator = frame.Context.Allocator;

      compoundShape->Compound.GetShapes((Core.FrameBase)frame, out var shapes, out var shapeCount);
      for (int i = 0; i < shapeCount; i++) {
        var shape = shapes + i;
        if (shape->_type == Shape2DType.Compound) {
          if (shape->Compound._count > 0) {
            CreateCompoundEntries(frame, scene, rootEntryIndex, shape);
          }
          continue;
        }
        // GetNextEntry can move `_entries` when it grows the array, so the root pointer is fetched
        // again after it on every iteration instead of being kept from before the loop.
        var entry = scene->GetNextEntry(allocator, out var subIndex);
        var rootEntry = scene->GetEntry(rootEntryIndex);
        entry->Ref = rootEntry->Ref;
        entry->Transform2D = rootEntry->Transform2D;
        entry->Transform2DVertical = rootEntry->Transform2DVertical;
        entry->Collider = rootEntry->Collider;
        // Leaf entries never stand for a map static collider, so the index is -1 even when the
        // root is static.
        entry->StaticColliderIndex = -1;
        entry->Body = rootEntry->Body;
        entry->HasDynamicBody = rootEntry->HasDynamicBody;
        entry->Callbacks = rootEntry->Callbacks;
        entry->HasDynamicTriggerCallbacks = rootEntry->HasDynamicTriggerCallbacks;
        entry->HasStaticTriggerCallbacks = rootEntry->HasStaticTriggerCallbacks;
        entry->Shape = shape;
        entry->CompoundRootIndex = rootEntryIndex;
      }
    }

    /// <summary>
    /// Pushes a new QueryManifold onto the front of one (query, bucket) list. Index 0 is never
    /// handed out after a reset, because QueryManifoldsCount restarts at 1, so a head of 0 can end
    /// the list. Example: head 0, add 5 gives 5 -&gt; 0; then add 7 gives 7 -&gt; 5 -&gt; 0, newest
    /// first.
    /// </summary>
    private unsafe void AddQueryItem(Native.Allocator allocator, int bucketIndex, int* queryBucketManifold, int entryIndex) {
      var queryManifold = _buckets[bucketIndex].GetNextQueryManifold(allocator, out var qmIndex);
      queryManifold->Entry = entryIndex;

      // insert at the bucket's inlined linked list header
      queryManifold->NextInBucket = *queryBucketManifold;
      *queryBucketManifold = qmIndex;
    }

    /// <summary>
    /// Each worker walks every bucket, starting at its own `start` offset and wrapping around.
    /// Example: 4 buckets with start 2 visit 2, 3, 0, 1. Manifolds are taken through each bucket's
    /// GetNext...ToProcess cursor, so several workers can drain the same bucket, and each manifold
    /// goes to one caller. Manifolds that fail the narrow checks are marked Ignore instead of being
    /// removed.
    /// </summary>
    private static unsafe void Task_NarrowPhase(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*)arg;
      var bucket = scene->_buckets;
      for (int b = 0; b < scene->_bucketsCount; b++) {
        var bucketIdx = (start + b) % scene->_bucketsCount;
        Bucket* bucketPtr = bucket + bucketIdx;
        // check collision manifolds
        var manifoldIndex = bucketPtr->GetNextCollisionManifoldToProcess();
        // The pointer may be computed one past the last manifold, but it is dereferenced only
        // inside the loop, where the index is below the count.
        var manifold      = bucketPtr->CollisionManifolds + manifoldIndex;
        for (; manifoldIndex < bucketPtr->CollisionManifoldsCount; manifoldIndex = bucketPtr->GetNextCollisionManifoldToProcess(), manifold = bucketPtr->CollisionManifolds + manifoldIndex) {
          // fill info
          var entryA = manifold->GetEntryA(scene);
          var entryB = manifold->GetEntryB(scene);

          var info = new CollisionManifoldInfo2D(manifold, entryA, entryB);

          // The last argument is true for collision manifolds and false for triggers. A passing
          // collision must have at least one contact point and a non-negative penetration.
          var passed = NarrowChecks.Check(frame, scene, &info, true);
          if (passed) {
            Assert.Check(manifold->ContactPointsCount > 0);
            Assert.Check(manifold->Penetration.RawValue >= 0);
          }
          else {
            manifold->Ignore = true;
          }
        }

        // check triggers
        var manifolds = bucketPtr->TriggerManifoldsBuffer.GetBuffer<ManifoldData2D>(out var manifoldCount);

        var tmIndex = bucketPtr->GetNextTriggerManifoldToProcess();
        while (tmIndex < manifoldCount) {
          var m = manifolds + tmIndex;

          // Triggers are checked through a temporary CollisionManifold2D built from the pair. Only
          // its TimeOfImpact is copied back into the trigger manifold data.
          CollisionManifold2D cm = default;
          cm.SetEntries(scene, m->EntryIndexA, m->EntryIndexB, true);

          var info = new CollisionManifoldInfo2D(&cm, m->GetEntryA(scene), m->GetEntryB(scene));

          var passed = NarrowChecks.Check(frame, scene, &info, false);
          if (passed) {
            m->TimeOfImpact = cm.TimeOfImpact;
          }
          else {
            m->Ignore = true;
          }

          tmIndex = bucketPtr->GetNextTriggerManifoldToProcess();
        }

      }
    }

    /// <summary>
    /// Used only after a user callback has run. It marks an entry ignored when its entity no longer
    /// exists, lacks the minimum components or has a disabled collider. Entries with a zero Ref are
    /// never newly marked. Returns true, with the manifold marked Ignore, when the pair must be
    /// skipped.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe bool CheckIgnoreTriggerManifold(FrameThreadSafe frame, Core.FrameBase frameUnsafe, ComponentSet minComponentSet, int callbacksComponentIdx, ManifoldData2D* m, Entry2D* entryA, Entry2D* entryB) {
      var rA = entryA->Ref;
      var rB = entryB->Ref;

      // `|=` makes Ignore sticky: once an entry is marked during this step, later checks cannot
      // clear it.
      entryA->Ignore |= rA.Raw != 0 && (!frame.Exists(rA) || !frameUnsafe._componentMasks[rA.Index].IsSupersetOf(minComponentSet) || entryA->Collider->Enabled == false);
      entryB->Ignore |= rB.Raw != 0 && (!frame.Exists(rB) || !frameUnsafe._componentMasks[rB.Index].IsSupersetOf(minComponentSet) || entryB->Collider->Enabled == false);
      // A trigger pair needs exactly one trigger side. When both sides have the same IsTrigger
      // value, or either side is ignored, the manifold is dropped.
      if ((entryA->Ignore == false && entryB->Ignore == false) == false || entryA->Collider->IsTrigger == entryB->Collider->IsTrigger) {
        m->Ignore = true;
        return true;
      }

      // Refreshes the cached callbacks pointer when the PhysicsCallbacks2D component was added or
      // removed since the entry was built. Otherwise the cached pointer is left as it is.
      if ((entryA->Callbacks != null && frameUnsafe._componentMasks[rA.Index].IsSet(callbacksComponentIdx) == false) || (entryA->Callbacks == null && frameUnsafe._componentMasks[rA.Index].IsSet(callbacksComponentIdx))) {
        frame.TryGetPointer(rA, out entryA->Callbacks);
      }

      if ((entryB->Callbacks != null && frameUnsafe._componentMasks[rB.Index].IsSet(callbacksComponentIdx) == false) || (entryB->Callbacks == null && frameUnsafe._componentMasks[rB.Index].IsSet(callbacksComponentIdx))) {
        frame.TryGetPointer(rB, out entryB->Callbacks);
      }

      return false;
    }

    /// <summary>
    /// Collision counterpart of CheckIgnoreTriggerManifold. Here a trigger collider on either side
    /// also marks that entry ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe bool CheckIgnoreCollisionManifold(FrameThreadSafe frame, Core.FrameBase frameUnsafe, ComponentSet minComponentSet, int callbacksComponentIdx, ManifoldData2D* m, Entry2D* entryA, Entry2D* entryB) {
      var rA = entryA->Ref;
      var rB = entryB->Ref;

      entryA->Ignore |= rA.Raw != 0 && (!frame.Exists(rA) || !frameUnsafe._componentMasks[rA.Index].IsSupersetOf(minComponentSet) || entryA->Collider->Enabled == false || entryA->Collider->IsTrigger == true);
      entryB->Ignore |= rB.Raw != 0 && (!frame.Exists(rB) || !frameUnsafe._componentMasks[rB.Index].IsSupersetOf(minComponentSet) || entryB->Collider->Enabled == false || entryB->Collider->IsTrigger == true);
      // `&&` binds tighter than `||`: the manifold is dropped when either entry is ignored, or
      // when neither side has a PhysicsBody2D with a nonzero Status that is not kinematic.
      if ((entryA->Ignore == false && entryB->Ignore == false) == false
        || (rA.Raw != 0 && frame.TryGetPointer<PhysicsBody2D>(rA, out var body) && body->Status != 0 && (body->Config & PhysicsBody2D.ConfigFlags.IsKinematic) != PhysicsBody2D.ConfigFlags.IsKinematic) == false
        && (rB.Raw != 0 && frame.TryGetPointer<PhysicsBody2D>(rB, out body) && body->Status != 0 && (body->Config & PhysicsBody2D.ConfigFlags.IsKinematic) != PhysicsBody2D.ConfigFlags.IsKinematic) == false) {
        m->Ignore = true;
        return true;
      }

      if ((entryA->Callbacks != null && frameUnsafe._componentMasks[rA.Index].IsSet(callbacksComponentIdx) == false) || (entryA->Callbacks == null && frameUnsafe._componentMasks[rA.Index].IsSet(callbacksComponentIdx))) {
        frame.TryGetPointer(rA, out entryA->Callbacks);
      }

      if ((entryB->Callbacks != null && frameUnsafe._componentMasks[rB.Index].IsSet(callbacksComponentIdx) == false) || (entryB->Callbacks == null && frameUnsafe._componentMasks[rB.Index].IsSet(callbacksComponentIdx))) {
        frame.TryGetPointer(rB, out entryB->Callbacks);
      }
      
      return false;
    }

    /// <summary>
    /// Dispatches callbacks for a trigger pair between two entities, once from A's side and once
    /// from B's; the final TriggerInfo2D flag tells which side is reporting. Enter fires only when
    /// the side's callback list does not already hold the other entity. Stay fires every time its
    /// flag is set. Example: on the first overlapping step Enter fires and the pair is added; on
    /// later steps the record is found, so only Stay fires and the record is marked active.
    /// </summary>
    private static unsafe void HandleDynamicTrigger(Core.FrameBase f, Core.ICollisionCallbacks2D callbacks, ManifoldData2D* manifold, Entry2D* entryA, Entry2D* entryB, ref bool callbacksCalled) {
      // assert assumptions
      Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
      Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
      Assert.Check(manifold->IsDynamic);
      Assert.Check(manifold->IsTrigger);
      bool isTryTriggerEnter_A = false;
      bool isTryTriggerEnter_B = false;
      bool isActiveA = false;
      bool isActiveB = false;
      int indexA = 0;
      int indexB = 0;

      {
        var cbA = entryA->Callbacks;
        var hasCallbacks = cbA != null && cbA->Flags != CallbackFlags.None;
        if (hasCallbacks) {
          TriggerInfo2D info = new TriggerInfo2D(manifold, entryA, entryB, null, false, false);
          isTryTriggerEnter_A = (cbA->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != 0;
          if (isTryTriggerEnter_A) {
            // IsCollidingWith reports whether the other entity is already recorded and returns its
            // slot in `indexA`, which is reused below to mark that record active.
            isActiveA = cbA->IsCollidingWith(f, entryB->Ref, out indexA);
            if (isActiveA == false && (cbA->Flags & CallbackFlags.OnDynamicTriggerEnter) == CallbackFlags.OnDynamicTriggerEnter) {
              callbacks.OnTriggerEnter2D(f, info);
              callbacksCalled = true;
            }
          }

          if ((cbA->Flags & CallbackFlags.OnDynamicTrigger) == CallbackFlags.OnDynamicTrigger) {
            callbacks.OnTrigger2D(f, info);
            callbacksCalled = true;
          }
        }
      }

      {
        var cbB = entryB->Callbacks;
        var hasCallbacks = cbB != null && cbB->Flags != CallbackFlags.None;
        if (hasCallbacks) {
          TriggerInfo2D info = new TriggerInfo2D(manifold, entryA, entryB, null, false, true);
          isTryTriggerEnter_B = (cbB->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != 0;
          if (isTryTriggerEnter_B) {
            isActiveB = cbB->IsCollidingWith(f, entryA->Ref, out indexB);
            if (isActiveB == false && (cbB->Flags & CallbackFlags.OnDynamicTriggerEnter) == CallbackFlags.OnDynamicTriggerEnter) {
              callbacks.OnTriggerEnter2D(f, info);
              callbacksCalled = true;
            }
          }

          if ((cbB->Flags & CallbackFlags.OnDynamicTrigger) == CallbackFlags.OnDynamicTrigger) {
            callbacks.OnTrigger2D(f, info);
            callbacksCalled = true;
          }
        }
      }

      // Read only after all callbacks for this pair have run. When the manifold is ignored, no
      // record is added or refreshed, so the pair is not treated as touching in the exit pass.
      if (manifold->Ignore)
        return;

      // Flags are read again here, after the callbacks, before the record is changed.
      if (isTryTriggerEnter_A && (entryA->Callbacks->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != 0) {
        if (isActiveA) {
          entryA->Callbacks->SetEntryIsActive(f, indexA, true);
        }
        else {
          entryA->Callbacks->AddCollision(f, entryB->Ref);
        }
      }

      if (isTryTriggerEnter_B && (entryB->Callbacks->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != 0) {
        if (isActiveB) {
          entryB->Callbacks->SetEntryIsActive(f, indexB, true);
        }
        else {
          entryB->Callbacks->AddCollision(f, entryA->Ref);
        }
      }
    }

    /// <summary>
    /// Trigger between one entity and one map static collider. Only the dynamic side's callbacks
    /// are used, and records are keyed by the map Guid and the static collider index. The bool
    /// passed to TriggerInfo2D is false when entry A is the dynamic side and true otherwise.
    /// </summary>
    private static unsafe void HandleStaticTrigger(Core.FrameBase f, Core.ICollisionCallbacks2D callbacks, Map map, ManifoldData2D* manifold, Entry2D* entryA, Entry2D* entryB, ref bool callbacksCalled) {
      // assert assumptions
      Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
      Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
      Assert.Check(manifold->IsDynamic == false);
      Assert.Check(manifold->IsTrigger);

      PhysicsCallbacks2D* callbacksPtr;
      Entry2D* nonDynamicEntryPtr;
      bool isEntryADynamic;
      if (entryA->IsDynamic) {
        callbacksPtr = entryA->Callbacks;
        nonDynamicEntryPtr = entryB;
        isEntryADynamic = false;
      }
      else {
        callbacksPtr = entryB->Callbacks;
        nonDynamicEntryPtr = entryA;
        isEntryADynamic = true;
      }
      
      // The non-dynamic side must be a map static: it has no valid entity and has a static
      // collider index.
      Assert.Check(nonDynamicEntryPtr->Ref.IsValid == false && nonDynamicEntryPtr->StaticColliderIndex >= 0, nonDynamicEntryPtr->Ref, nonDynamicEntryPtr->StaticColliderIndex);
      
      if (callbacksPtr == null || callbacksPtr->Flags == CallbackFlags.None)
        return;
      
      TriggerInfo2D info = new TriggerInfo2D(manifold, entryA, entryB, map, true, isEntryADynamic);
      bool isTryTriggerEnter = (callbacksPtr->Flags & (CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit)) != 0;
      bool isActive = false;
      int index = 0;
      if (isTryTriggerEnter) {
        isActive = callbacksPtr->IsCollidingWith(f, map.Guid, nonDynamicEntryPtr->StaticColliderIndex, out index);
        if (isActive == false && (callbacksPtr->Flags & CallbackFlags.OnStaticTriggerEnter) == CallbackFlags.OnStaticTriggerEnter) {
          callbacks.OnTriggerEnter2D(f, info);
          callbacksCalled = true;
        }
      }

      if ((callbacksPtr->Flags & CallbackFlags.OnStaticTrigger) == CallbackFlags.OnStaticTrigger) {
        callbacks.OnTrigger2D(f, info);
        callbacksCalled = true;
      }
      
      // Same record rule as the dynamic case: the record is refreshed when it already exists,
      // otherwise it is added, storing whether the static collider is a trigger.
      if (manifold->Ignore == false && isTryTriggerEnter && (callbacksPtr->Flags & (CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit)) != 0) {
        if (isActive) {
          callbacksPtr->SetEntryIsActive(f, index, true);
        }
        else {
          callbacksPtr->AddCollision(f, map.Guid, nonDynamicEntryPtr->StaticColliderIndex, nonDynamicEntryPtr->Collider->IsTrigger);
        }
      }
    }

    /// <summary>
    /// Collision counterpart of HandleDynamicTrigger. It follows the same Enter, Stay and record
    /// steps, but uses the collision callback flags and CollisionInfo2D.
    /// </summary>
    private static unsafe void HandleDynamicCollision(Core.FrameBase f, Core.ICollisionCallbacks2D callbacks, CollisionManifold2D* manifold, Entry2D* entryA, Entry2D* entryB, ref bool callbacksCalled) {
      // assert assumptions
      Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
      Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
      Assert.Check(manifold->IsDynamic);

      bool isTryTriggerEnter_A = false;
      bool isTryTriggerEnter_B = false;
      bool isActiveA = false;
      bool isActiveB = false;
      int indexA = 0;
      int indexB = 0;

      {
        var cbA = entryA->Callbacks;
        var hasCallbacks = cbA != null && cbA->Flags != CallbackFlags.None;
        if (hasCallbacks) {
          CollisionInfo2D info = new CollisionInfo2D(manifold, entryA, entryB, null, false, false);
          isTryTriggerEnter_A = (cbA->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != 0;
          if (isTryTriggerEnter_A) {
            isActiveA = cbA->IsCollidingWith(f, entryB->Ref, out indexA);
            if (isActiveA == false && (cbA->Flags & CallbackFlags.OnDynamicCollisionEnter) == CallbackFlags.OnDynamicCollisionEnter) {
              callbacks.OnCollisionEnter2D(f, info);
              callbacksCalled = true;
            }
          }

          if ((cbA->Flags & CallbackFlags.OnDynamicCollision) == CallbackFlags.OnDynamicCollision) {
            callbacks.OnCollision2D(f, info);
            callbacksCalled = true;
          }
        }
      }

      {
        var cbB = entryB->Callbacks;
        var hasCallbacks = cbB != null && cbB->Flags != CallbackFlags.None;
        if (hasCallbacks) {
          CollisionInfo2D info = new CollisionInfo2D(manifold, entryA, entryB, null, false, true);
          isTryTriggerEnter_B = (cbB->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != 0;
          if (isTryTriggerEnter_B) {
            isActiveB = cbB->IsCollidingWith(f, entryA->Ref, out indexB);
            if (isActiveB == false && (cbB->Flags & CallbackFlags.OnDynamicCollisionEnter) == CallbackFlags.OnDynamicCollisionEnter) {
              callbacks.OnCollisionEnter2D(f, info);
              callbacksCalled = true;
            }
          }

          if ((cbB->Flags & CallbackFlags.OnDynamicCollision) == CallbackFlags.OnDynamicCollision) {
            callbacks.OnCollision2D(f, info);
            callbacksCalled = true;
          }
        }
      }

      // A manifold ignored by this point is not recorded, so no Enter or Stay bookkeeping is kept
      // for it.
      if (manifold->Ignore)
        return;

      if (isTryTriggerEnter_A && (entryA->Callbacks->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != 0) {
        if (isActiveA) {
          entryA->Callbacks->SetEntryIsActive(f, indexA, true);
        }
        else {
          entryA->Callbacks->AddCollision(f, entryB->Ref);
        }
      }

      if (isTryTriggerEnter_B && (entryB->Callbacks->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != 0) {
        if (isActiveB) {
          entryB->Callbacks->SetEntryIsActive(f, indexB, true);
        }
        else {
          entryB->Callbacks->AddCollision(f, entryA->Ref);
        }
      }
    }

    /// <summary>
    /// Collision counterpart of HandleStaticTrigger, keyed by the map Guid and the static collider
    /// index.
    /// </summary>
    private static unsafe void HandleStaticCollision(Core.FrameBase f, Core.ICollisionCallbacks2D callbacks, Map map, CollisionManifold2D* manifold, Entry2D* entryA, Entry2D* entryB, ref bool callbacksCalled) {
      // assert assumptions
      Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
      Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
      Assert.Check(manifold->IsDynamic == false);

      PhysicsCallbacks2D* callbacksPtr;
      Entry2D* nonDynamicEntryPtr;
      bool isEntryADynamic;
      if (entryA->IsDynamic) {
        callbacksPtr = entryA->Callbacks;
        nonDynamicEntryPtr = entryB;
        isEntryADynamic = false;
      }
      else {
        callbacksPtr = entryB->Callbacks;
        nonDynamicEntryPtr = entryA;
        isEntryADynamic = true;
      }
      
      Assert.Check(nonDynamicEntryPtr->Ref.IsValid == false && nonDynamicEntryPtr->StaticColliderIndex >= 0, nonDynamicEntryPtr->Ref, nonDynamicEntryPtr->StaticColliderIndex);
      
      if (callbacksPtr == null || callbacksPtr->Flags == CallbackFlags.None)
        return;
      
      CollisionInfo2D info = new CollisionInfo2D(manifold, entryA, entryB, map, true, isEntryADynamic);
      bool isTryTriggerEnter = (callbacksPtr->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != 0;
      bool isActive = false;
      int index = 0;
      if (isTryTriggerEnter) {
        isActive = callbacksPtr->IsCollidingWith(f, map.Guid, nonDynamicEntryPtr->StaticColliderIndex, out index);
        if (isActive == false && (callbacksPtr->Flags & CallbackFlags.OnStaticCollisionEnter) == CallbackFlags.OnStaticCollisionEnter) {
          callbacks.OnCollisionEnter2D(f, info);
          callbacksCalled = true;
        }
      }

      if ((callbacksPtr->Flags & CallbackFlags.OnStaticCollision) == CallbackFlags.OnStaticCollision) {
        callbacks.OnCollision2D(f, info);
        callbacksCalled = true;
      }
      
      if (manifold->Ignore == false && isTryTriggerEnter && (callbacksPtr->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != 0) {
        if (isActive) {
          callbacksPtr->SetEntryIsActive(f, index, true);
        }
        else {
          // In a collision the static side is never a trigger, so its record is stored with a
          // static-trigger value of false.
          Assert.Check(nonDynamicEntryPtr->Collider->IsTrigger == false);
          callbacksPtr->AddCollision(f, map.Guid, nonDynamicEntryPtr->StaticColliderIndex, false);
        }
      }
    }

    /// <summary>
    /// Runs on thread 0 and dispatches all non-CCD callbacks in three passes: collision manifolds
    /// per bucket, then trigger manifolds per bucket, then exit detection over dynamic entries.
    /// Manifolds that are ignored or that use CCD are skipped here.
    /// </summary>
    static unsafe void Task_Callbacks(FrameThreadSafe frame, int start, int count, void* arg) {
      Assert.Check(frame.Thread == 0);

      var scene = (Scene2D*)arg;

      var buckets = scene->_buckets;
      var callbacks = frame.Context.Physics2D._callbacks;

      var f                    = (Core.FrameBase)frame;
      var callbacksComponentId = ComponentTypeId<PhysicsCallbacks2D>.Id;
      var minCompSet           = scene->_minComponentSet;

      // Static-collider info and exit info carry this map asset, looked up from the scene's
      // current map.
      var map                  = frame.FindAsset<Map>(scene->CurrentMap.Id);

      for (int i = 0; i < scene->_bucketsCount; i++) {
        var bucket = buckets + i;
        // process regular collision manifolds
        for (int j = 0; j < bucket->CollisionManifoldsCount; j++) {
          var m = bucket->CollisionManifolds + j;
          if (m->Ignore || m->UsesCcd)
            continue;

          var entryA = m->GetEntryA(scene);
          var entryB = m->GetEntryB(scene);

          // Revalidation only starts once some callback has run in this step. Before that, the
          // entries built by Task_CreateEntries are taken as they are.
          if (scene->_callbacksWereCalled &&
              CheckIgnoreCollisionManifold(frame, f, minCompSet, callbacksComponentId, (ManifoldData2D*)m,
                                           entryA, entryB))
            continue;

          if (m->IsDynamic) {
            HandleDynamicCollision(f, callbacks, m, entryA, entryB, ref scene->_callbacksWereCalled);
          }
          else {
            HandleStaticCollision(f, callbacks, map, m, entryA, entryB, ref scene->_callbacksWereCalled);
          }
        }

        // process triggers
        var mb = bucket->TriggerManifoldsBuffer.GetBuffer<ManifoldData2D>(out var tmCount);
        for (int j = 0; j < tmCount; j++) {
          var m = mb + j;
          if (m->Ignore || m->UsesCcd)
            continue;

          var entryA = m->GetEntryA(scene);
          var entryB = m->GetEntryB(scene);

          if (scene->_callbacksWereCalled && CheckIgnoreTriggerManifold(frame, f, minCompSet, callbacksComponentId, m, entryA, entryB))
            continue;

          if (m->IsDynamic) {
            HandleDynamicTrigger(f, callbacks, m, entryA, entryB, ref scene->_callbacksWereCalled);
          }
          else {
            HandleStaticTrigger(f, callbacks, map, m, entryA, entryB, ref scene->_callbacksWereCalled);
          }
        }
      }
      
      var dynamicsCount = scene->DynamicEntriesCount;
      var dynamicEntry = scene->DynamicEntries;

      // check callbacks and run exits
      for (int i = 0; i < dynamicsCount; i++, dynamicEntry++) {
        // Skips entries with no callback records and compound children; only root entries hold the
        // records.
        if (dynamicEntry->Callbacks == null || dynamicEntry->Callbacks->ListCount == 0 || dynamicEntry->CompoundRootIndex >= 0)
          continue;

        // A sleeping body is skipped entirely, so its records stay as they are and no exits fire
        // while it sleeps.
        if (dynamicEntry->Body != null && dynamicEntry->Body->IsSleeping)
          continue;

        var callback    = dynamicEntry->Callbacks;
        var callbackPtr = (CollisionCallbackInfo*)frame.Void(callback->ListBufferPtr);
        
        for (int c = 0; c < callback->ListCount;) {
          Assert.Check(frame.Exists(dynamicEntry->Ref));
          // When the entry itself has lost its required components or its collider is disabled
          // after a callback, all its records are dropped and the entry is marked ignored, without
          // firing any exits.
          if (scene->_callbacksWereCalled && (!f._componentMasks[dynamicEntry->Ref.Index].IsSupersetOf(in scene->_minComponentSet) || dynamicEntry->Collider->Enabled == false)) {
            dynamicEntry->Callbacks->ListCount = 0;
            dynamicEntry->Ignore               = true;
            break;
          }

          var tryRunExit = (callback->Flags & (CallbackFlags.OnDynamicCollisionExit | CallbackFlags.OnStaticCollisionExit |
                                               CallbackFlags.OnDynamicTriggerExit    | CallbackFlags.OnStaticTriggerExit)) != 0;
          var info = callbackPtr + c;
          // An active record was refreshed during this step, so it is kept and its flag is cleared
          // for the next step. When the partner body is sleeping, the flag stays set, so the
          // record survives steps in which it is not refreshed.
          if (info->IsActive) {
            if (frame.TryGetPointer(info->Entity, out PhysicsBody2D* body) == false || body->IsSleeping == false) {
              info->IsActive = false;
            }

            ++c;
            continue;
          }
          
          // A record that was not refreshed means the contact ended. An exit may fire below, and
          // the record is then removed at the end of this iteration.
          if (tryRunExit) {
            if (info->IsStatic) {
              // Static exits fire only for records from the current map and never for a pair in
              // which both sides are triggers.
              var runStaticExit = (callback->Flags & (CallbackFlags.OnStaticCollisionExit | CallbackFlags.OnStaticTriggerExit)) != 0 &&
                                  scene->CurrentMap.Id.Value == info->MapGuid.Value &&
                                  (dynamicEntry->Collider->IsTrigger && info->IsStaticTrigger) == false;
              if (runStaticExit) {
                // Exactly one trigger side gives a trigger exit. Two solid sides give a collision
                // exit, and only when the entry's own body has a nonzero Status and is not
                // kinematic.
                if (dynamicEntry->Collider->IsTrigger ^ info->IsStaticTrigger) {
                  if ((callback->Flags & CallbackFlags.OnStaticTriggerExit) == CallbackFlags.OnStaticTriggerExit) {
                    callbacks.OnTriggerExit2D(f, new ExitInfo2D(map, dynamicEntry->Ref, info->StaticColliderIndex));
                    scene->_callbacksWereCalled = true;
                  }
                }
                else if ((callback->Flags & CallbackFlags.OnStaticCollisionExit) == CallbackFlags.OnStaticCollisionExit && 
                         frame.TryGetPointer(dynamicEntry->Ref, out PhysicsBody2D* bodyA) && 
                         bodyA->Status != 0 && (bodyA->Config & PhysicsBody2D.ConfigFlags.IsKinematic) == 0) {
                  callbacks.OnCollisionExit2D(f, new ExitInfo2D(map, dynamicEntry->Ref, info->StaticColliderIndex));
                  scene->_callbacksWereCalled = true;
                }
              }
            }
            else if ((callback->Flags & (CallbackFlags.OnDynamicCollisionExit | CallbackFlags.OnDynamicTriggerExit)) != 0 && frame.Exists(info->Entity) && f._componentMasks[info->Entity.Index].IsSupersetOf(in scene->_minComponentSet)) {
              // Dynamic exits need the partner entity to still exist with the minimum components
              // and an enabled collider, and the pair must not be trigger against trigger. If the
              // partner entity is gone, no exit fires and the record is simply removed.
              var colliderB = f.GetPointer<PhysicsCollider2D>(info->Entity);
              if (colliderB->Enabled && (dynamicEntry->Collider->IsTrigger && colliderB->IsTrigger) == false) {
                if (dynamicEntry->Collider->IsTrigger ^ colliderB->IsTrigger) {
                  if ((callback->Flags & CallbackFlags.OnDynamicTriggerExit) == CallbackFlags.OnDynamicTriggerExit) {
                    callbacks.OnTriggerExit2D(f, new ExitInfo2D(map, dynamicEntry->Ref, info->Entity));
                    scene->_callbacksWereCalled = true;
                  }
                }
                else if ((callback->Flags & CallbackFlags.OnDynamicCollisionExit) == CallbackFlags.OnDynamicCollisionExit && (frame.TryGetPointer(info->Entity, out PhysicsBody2D* bodyB) && bodyB->Status != 0 && (bodyB->Config & PhysicsBody2D.ConfigFlags.IsKinematic) == 0 ||
                          frame.TryGetPointer(dynamicEntry->Ref, out PhysicsBody2D* bodyA) && bodyA->Status != 0 && (bodyA->Config & PhysicsBody2D.ConfigFlags.IsKinematic) == 0)) {
                  // `bodyB` comes from the first lookup in the condition, which always runs. If
                  // the partner is asleep, the record is reactivated and kept instead of firing an
                  // exit.
                  if (bodyB != null && bodyB->IsSleeping) {
                    info->IsActive = true;
                    ++c;
                    continue;
                  }
                  callbacks.OnCollisionExit2D(f, new ExitInfo2D(map, dynamicEntry->Ref, info->Entity));
                  scene->_callbacksWereCalled = true;
                }
              }
            }
          }

          // Removes record c by moving the last record into its slot. `c` is not advanced, so the
          // moved record is checked next. Example: with [r0, r1, r2] and r0 stale, the list
          // becomes [r2, r1] and index 0 is checked again.
          if (callback->ListCount > 0) {
            if (c < callback->ListCount) {
              callbackPtr[c] = callbackPtr[--callback->ListCount];
            }
            else {
              --callback->ListCount;
            }
          }
        }
      }
    }

    /// <summary>
    /// Workers claim whole buckets through a shared atomic cursor and stop once the claimed index
    /// reaches the bucket count. For each bucket they collect pointers to the non-ignored collision
    /// manifolds into SolverManifolds, which ResetBucketsAndTls left empty.
    /// </summary>
    static unsafe void Task_PostCallbacksUpdateManifolds(FrameThreadSafe frame, int start, int count, void* arg)
    {
      var scene = (Scene2D*)arg;
      var buckets = scene->_buckets;
      
      for (;;) {
        var bucketIdx = scene->_taskData.IndexerPostCallbacksUpdateManifolds.IncrementPost();
        if (bucketIdx >= scene->_bucketsCount)
          break;
        Bucket* bucket = buckets + bucketIdx;
        
        var bucketManifold = bucket->CollisionManifolds;
        var bucketManifoldCount = bucket->CollisionManifoldsCount;
        
        // Growth frees the old pointer array without copying it, which is fine because its count
        // is still zero here. Example: capacity 32 with 70 manifolds gives max(64, 128) = 128.
        if (bucketManifoldCount > bucket->SolverManifoldsCapacity) {
          frame.Context.Allocator.Free(bucket->SolverManifolds);
          bucket->SolverManifoldsCapacity = System.Math.Max(bucket->SolverManifoldsCapacity * 2, Utils.GetNextPowerOfTwo(bucketManifoldCount));
          Assert.Check(bucket->SolverManifoldsCapacity >= bucketManifoldCount);
          bucket->SolverManifolds = (CollisionManifold2D**)frame.Context.Allocator.AllocAndClear(sizeof(CollisionManifold2D*) * bucket->SolverManifoldsCapacity);
        }
        for (var i = 0; i < bucketManifoldCount; ++i, bucketManifold++) {
          if (bucketManifold->Ignore) {
            continue;
          }
          
          // After callbacks, a pair is also dropped when either entry was marked ignored or
          // neither entry has a dynamic body. The manifold is marked Ignore so later stages skip
          // it as well.
          if (scene->_callbacksWereCalled) {
            var entryA = bucketManifold->GetEntryA(scene);
            var entryB = bucketManifold->GetEntryB(scene);
            if ((entryA->Ignore == false && entryB->Ignore == false) == false || entryA->HasDynamicBody == false && entryB->HasDynamicBody == false) {
              bucketManifold->Ignore = true;
              continue;
            }
          }
          bucket->SolverManifolds[bucket->SolverManifoldsCount++] = bucketManifold;
        }
      }
    }
    
    /// <summary>
    /// Runs as a single pass. It concatenates every bucket's solver manifold pointers, in bucket
    /// order, into one flat buffer and gives each manifold its constraint slots. Both buffers must
    /// be empty on entry, which ResetScene ensures.
    /// </summary>
    static unsafe void Task_CollisionSolverCacheManifolds(FrameThreadSafe frame, int start, int count, void* arg) {
      var scene = (Scene2D*) arg;
      var buckets = scene->_buckets;

      Assert.Check(scene->_collisionSolverManifolds.Count == 0);
      Assert.Check(scene->_collisionSolverData.Count      == 0);
      int totalManifolds = 0;
      for (int i = 0; i < scene->_bucketsCount; i++, buckets++) {
        totalManifolds += buckets->SolverManifoldsCount;
      }
      // With no manifolds the buffers are left empty and untouched.
      if (totalManifolds == 0)
        return;

      scene->_collisionSolverManifolds.ResetAndEnsureCapacity<IntPtr>(frame.Context.Allocator, totalManifolds);
      // Each manifold uses at most three slots: one shared slot, plus one per contact point when
      // it has more than one. The 3x sizing covers this only while a manifold has at most two
      // contact points.
      scene->_collisionSolverData.ResetAndEnsureCapacity<ConstraintData>(frame.Context.Allocator, totalManifolds * 3);

      var collisionSolverManifolds = (CollisionManifold2D**)scene->_collisionSolverManifolds.GetBuffer<IntPtr>();

      buckets = scene->_buckets;
      for (int bucket = 0; bucket < scene->_bucketsCount; bucket++, buckets++) {
        if (buckets->SolverManifoldsCount == 0)
          continue;

        // Appends this bucket's pointers right after those already copied, then advances the
        // buffer count by the same amount.
        Native.Utils.Copy((collisionSolverManifolds + scene->_collisionSolverManifolds.Count), buckets->SolverManifolds, buckets->SolverManifoldsCount * sizeof(CollisionManifold2D*));
        scene->_collisionSolverManifolds.Count += buckets->SolverManifoldsCount;

        for (int i = 0; i < buckets->SolverManifoldsCount; i++) {
          var manifold = *(CollisionManifold2D**)(buckets->SolverManifolds + i);
          Assert.Check(manifold->Ignore == false);

          // Slot assignment example: manifolds with 1, 2 and 1 contact points get indices 0, 1 and
          // 4, leaving the data count at 5.
          manifold->ConstraintDataIndex = scene->_collisionSolverData.Count++;

          if (manifold->ContactPointsCount > 1) {
            scene->_collisionSolverData.Count += manifold->ContactPointsCount;
          }
        }
      }

      Assert.Check(scene->_collisionSolverManifolds.Count == totalManifolds);
    }

    /// <summary>
    /// Compiled only when DEBUG is defined; otherwise every call is removed. It logs a warning,
    /// without throwing, when the raw inverse mass falls outside the 32-bit range. The message
    /// names each side by entity or by static collider index.
    /// </summary>
    [Conditional("DEBUG")]
    private static unsafe void AssertPerceivedMassInverseRawIsWithinUseableRange(Entry2D* entryA, Entry2D* entryB, long perceivedMassInverseRaw, bool isNormalMass) {
      if (perceivedMassInverseRaw >= int.MinValue && perceivedMassInverseRaw <= int.MaxValue) {
        // the value is ok
        return;
      }

      var perceivedMassInverse = FP.FromRaw(perceivedMassInverseRaw);
      var massDirectionName = isNormalMass ? "normal-direction mass" : "tangent-direction mass";

      var message = $"The perceived inverse {massDirectionName} during the collision resolution between ";
      if (entryA->Ref.IsValid)
        message += $"entity {entryA->Ref} ";
      else
        message += $"static collider '{entryA->StaticColliderIndex}' ";

      message += "and ";
      
      if (entryB->Ref.IsValid)
        message += $"entity {entryB->Ref} ";
      else
        message += $"static collider '{entryB->StaticColliderIndex}' ";

      message += $"is out of the FP Useable range: {perceivedMassInverse}, " +
                 $"Raw: {perceivedMassInverseRaw}";
      Log.Warn(message);
    }
    
    /// <summary>
    /// Clamps each raw component into the 32-bit range. It returns true when any component was
    /// changed. Example: X raw 2^32 becomes int.MaxValue.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe bool ClampPositionUsableSpace(FPVector2* pos) {
      bool modified = false;
      if (pos->X.RawValue < int.MinValue) {
        pos->X.RawValue = int.MinValue;
        modified      = true;
      }

      if (pos->X.RawValue > int.MaxValue) {
        pos->X.RawValue = int.MaxValue;
        modified      = true;
      }

      if (pos->Y.RawValue < int.MinValue) {
        pos->Y.RawValue = int.MinValue;
        modified      = true;
      }

      if (pos->Y.RawValue > int.MaxValue) {
        pos->Y.RawValue = int.MaxValue;
        modified      = true;
      }

      return modified;
    }

    /// <summary>
    /// Grows to exactly the requested count, with no rounding. ExpandArray keeps the existing
    /// buckets, and `_buckets` is reassigned because the array may move.
    /// </summary>
    private unsafe void EnsureBucketCapacity(Native.Allocator allocator, int capacity) {
      if (_bucketsCapacity < capacity) {
        if (_buckets != null) {
          _buckets = allocator.ExpandArray(_buckets, _bucketsCapacity, capacity);
        }
        else {
          _buckets = (Bucket*)allocator.AllocAndClear(sizeof(Bucket) * capacity);
        }
        _bucketsCapacity = capacity;
      }
      Assert.Check(_bucketsCapacity >= capacity);
    }

    /// <summary>
    /// Requires the array to exist already with a nonzero capacity. It grows by doubling, or to the
    /// next power of two when doubling is not enough, and ExpandArray keeps the old heads. Example:
    /// capacity 64 with 10 queries and 8 buckets needs 80, so the capacity becomes 128.
    /// </summary>
    private static unsafe void EnsurePerBucketBuffersCapacity(FrameThreadSafe frame, Scene2D* scene) {
      Assert.Check(scene->_queriesPerBucketManifolds != null);

      var required = scene->_queriesCount * scene->_bucketsCount;
      if (required <= scene->_queriesPerBucketManifoldsCapacity)
        return;

      Assert.Check(scene->_queriesPerBucketManifoldsCapacity > 0);
      var grown = scene->_queriesPerBucketManifoldsCapacity * 2;
      if (grown < required) {
        grown = Utils.GetNextPowerOfTwo(required);
        Assert.Check(grown >= required);
      }

      scene->_queriesPerBucketManifolds         = frame.Context.Allocator.ExpandArray(scene->_queriesPerBucketManifolds, scene->_queriesPerBucketManifoldsCapacity, grown);
      scene->_queriesPerBucketManifoldsCapacity = grown;
    }

    /// <summary>
    /// Allocates every per-bucket buffer for a new bucket. The two 256-int tables are sized for one
    /// byte of sort key per pass. End points get twice the entry and query capacities because each
    /// AABB adds a min and a max end point.
    /// </summary>
    private static unsafe void AllocateBroadphaseBucket(Bucket* b, Native.Allocator allocator, int entryCapacity, int queryCapacity, int queryItemCapacity, int manifoldCapacity) {
      b->RadixPref  = (int*)allocator.AllocAndClear(sizeof(int) * 256);
      b->RadixCount = (int*)allocator.AllocAndClear(sizeof(int) * 256);
      b->EnsureEndPointsCapacity(allocator, entryCapacity * 2, queryCapacity * 2);

      b->QueryManifolds         = (QueryManifold*)allocator.AllocAndClear(sizeof(QueryManifold) * queryItemCapacity);
      b->QueryManifoldsCapacity = queryItemCapacity;

      b->TriggerManifoldsBuffer = UnsafeBuffer.InitBuffer<ManifoldData2D>(allocator, manifoldCapacity);

      b->CollisionManifoldsCapacity = manifoldCapacity;
      b->CollisionManifolds         = (CollisionManifold2D*)allocator.AllocAndClear(sizeof(CollisionManifold2D) * manifoldCapacity);

      b->SolverManifoldsCapacity = manifoldCapacity;
      b->SolverManifolds         = (CollisionManifold2D**)allocator.AllocAndClear(sizeof(CollisionManifold2D*) * manifoldCapacity);
    }

    /// <summary>
    /// Example: 10 static entries and `_queriesCount` 3 place the first dynamic entry at index 12.
    /// </summary>
    public Entry2D* DynamicEntries {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _entries + (_staticComponentsCount + _queriesCount - 1);
    }

    /// <summary>
    /// Continuing that example with 20 entries: 20 - 12 = 8 dynamic entries.
    /// </summary>
    public int DynamicEntriesCount {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _entriesCount - (_staticComponentsCount + _queriesCount - 1);
    }

    internal AssetRefMap CurrentMap {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _currentMap;
    }

    /// <summary>
    /// Switches the scene to a map. When the frame already tracks this map, its static collider
    /// count must match and is only asserted. Otherwise the frame's static collider state is reset
    /// and sized for the new count on the tracked heap.
    /// </summary>
    internal unsafe void ResetCurrentMap(Core.FrameBase f, AssetRefMap mapId, int staticCollidersCount = 0) {
      _currentMap = mapId;

      if (f._physicsStateInternal2D->MapStaticCollidersState.TrackedMap == mapId) {
        Assert.Check(f._physicsStateInternal2D->MapStaticCollidersState.StaticCollidersCount == staticCollidersCount, f._physicsStateInternal2D->MapStaticCollidersState.StaticCollidersCount, staticCollidersCount);
        Assert.Check(f._physicsStateInternal2D->MapStaticCollidersState.StaticCollidersCapacity >= staticCollidersCount);
      }
      else {
        f._physicsStateInternal2D->MapStaticCollidersState.ResetAndEnsureStaticColliderCapacity(f.TrackedHeap, mapId, staticCollidersCount);
      }
    }

    /// <summary>
    /// Index 0 counts as invalid here, while GetEntry and GetEntryUnchecked accept it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool EntryIndexIsValid(int entryIdx) {
      return entryIdx > 0 && entryIdx < _entriesCount;
    }

    /// <summary>
    /// The cast to uint catches negative indices in the same comparison: -1 becomes 4294967295,
    /// which fails the check and throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe Entry2D* GetEntry(int index) {
      if ((uint)index >= _entriesCount) {
        throw new IndexOutOfRangeException($"Index: {index}, Range: (0, {_entriesCount}]");
      }
      return _entries + index;
    }

    /// <summary>
    /// Checked only by an assert, so the returned pointer is not bounds-checked when asserts are
    /// off.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe Entry2D* GetEntryUnchecked(int index) {
      Assert.Check((uint)index < _entriesCount, "Entry index out of range: {0}, Range: (0, {1}]", index, _entriesCount);
      return _entries + index;
    }

    /// <summary>
    /// No bounds check: `thread` must be below `_tlsCount`.
    /// </summary>
    public unsafe Tls* GetTLS(int thread) {
      return _tls + thread;
    }

    public FP DeltaTime {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _deltaTime;
    }

    /// <summary>
    /// Unlike InsertEndPoints, this does not clamp the result to [0, _bucketsCount). Example with
    /// offset 65536 and bucket size 131072: coordinate 0 maps to bucket 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe int GetPointBucket(FPVector2* point) {
      var coordinate = _bucketOnX ? point->X.RawValue : point->Y.RawValue;
      return (int)((_worldOffsetRaw + coordinate) / _bucketsSizeRaw);
    }

    /// <summary>
    /// Builds the min and max sort keys for one AABB on the sort axis and inserts them into every
    /// bucket the AABB spans on the bucket axis. Bit 0x40000000 of `index` routes the pair to the
    /// static insert, and the sign bit marks the min end point.
    /// </summary>
    public unsafe void InsertEndPoints(IntAABB aabb, int index, out int minBucket, out int maxBucket) {
      Radix.EndPoint min = default;
      Radix.EndPoint max = default;

      // the highest bit marks the opening end point
      min.Index = index | int.MinValue;
      max.Index = index;

      if (_sortOnX) {
        min.Value = aabb.MinX;
        max.Value = aabb.MaxX;
      }
      else {
        min.Value = aabb.MinY;
        max.Value = aabb.MaxY;
      }

      // keep the end points inside the sortable range
      if (max.Value > 0x3FFFFFFF) {
        max.Value = 0x3FFFFFFF;
      }
      else if (max.Value < -0x3FFFFFFE) {
        max.Value = -0x3FFFFFFE;
      }

      // Keeps min strictly below max: a zero-width box with min 5 and max 5 gets min 4. The
      // earlier lower bound on max keeps max - 1 at or above -0x3FFFFFFF.
      if (min.Value >= max.Value) {
        min.Value = max.Value - 1;
      }
      else if (min.Value < -0x3FFFFFFF) {
        min.Value = -0x3FFFFFFF;
      }

      // Shifting by 0x3FFFFFFF moves the clamped range [-0x3FFFFFFF, 0x3FFFFFFF] to [0,
      // 0x7FFFFFFE], so every key is non-negative. Example: MinX -10 and MaxX 20 become 0x3FFFFFF5
      // and 0x4000001D.
      min.Value += 0x3FFFFFFF;
      max.Value += 0x3FFFFFFF;

      Assert.Check(min.Value >= 0, min.Value);
      Assert.Check(min.Value <= int.MaxValue - 1, min.Value);
      Assert.Check(max.Value > min.Value, max.Value, min.Value);
      Assert.Check(max.Value - min.Value - 1 <= (_sortOnX ? aabb.MaxX - aabb.MinX : aabb.MaxY - aabb.MinY), max.Value, min.Value, aabb);

      // Buckets come from the unclamped AABB bounds and are clamped afterwards, so a box outside
      // the world still lands in the first or last bucket.
      if (_bucketOnX) {
        minBucket = (int)((_worldOffsetRaw + aabb.MinX) / _bucketsSizeRaw);
        maxBucket = (int)((_worldOffsetRaw + aabb.MaxX) / _bucketsSizeRaw);
      }
      else {
        minBucket = (int)((_worldOffsetRaw + aabb.MinY) / _bucketsSizeRaw);
        maxBucket = (int)((_worldOffsetRaw + aabb.MaxY) / _bucketsSizeRaw);
      }

      if (minBucket < 0) {
        minBucket = 0;
      }
      else if (minBucket >= _bucketsCount) {
        minBucket = _bucketsCount - 1;
      }

      if (maxBucket < 0) {
        maxBucket = 0;
      }
      else if (maxBucket >= _bucketsCount) {
        maxBucket = _bucketsCount - 1;
      }

      var isStatic = (index & 0x40000000) != 0;
      for (int bucket = minBucket; bucket <= maxBucket; bucket++) {
        if (isStatic) {
          _buckets[bucket].InsertEndPointsStatic(min, max);
        }
        else {
          _buckets[bucket].InsertEndPoints(min, max);
        }
      }
    }

    /// <summary>
    /// Stores the step length and updates the map first. Without a valid map it returns the
    /// incoming handle unchanged, and no physics task is scheduled for that frame.
    /// </summary>
    public TaskHandle Update(Core.FrameBase frame, FP dt, TaskHandle taskHandle) {
      _deltaTime = dt;
      UpdateMap(frame, (AssetRefMap)frame.Map);

      if (CurrentMap.Id.IsValid == false)
        return taskHandle;

      return _taskData.ScheduleTasks(frame.Context, taskHandle);
    }

    /// <summary>
    /// On the first initialization the world gets a single bucket as wide as the world, with the
    /// offset at half the world size. It then resets per-step state and loads the map.
    /// </summary>
    internal void InitScene(Core.FrameBase frame, AssetRefMap mapRef) {
      if (_worldSizeRaw == 0) {
        _worldSizeRaw   = 131072;
        _worldOffsetRaw = 65536;
        _bucketsSizeRaw = _worldSizeRaw;
        _bucketsCount   = 1;
      }

      ResetScene(frame);
      UpdateMap(frame, mapRef);
    }

    /// <summary>
    /// Copies the frame's physics settings and clears the callback flag. Static entries are kept,
    /// while all other entries, queries and per-bucket heads are zeroed. The clears use the old
    /// counts, so they must run before the counts are reset below.
    /// </summary>
    internal unsafe void ResetScene(Core.FrameBase frame) {
      CachedSettings       = *frame.PhysicsSceneSettings;
      _callbacksWereCalled = false;

      Native.Utils.Clear(_entries + _staticComponentsCount, sizeof(Entry2D) * (_entriesCount - _staticComponentsCount));
      Native.Utils.Clear(_queries, sizeof(Query2D) * _queriesCount);
      Native.Utils.Clear(_queriesPerBucketManifolds, sizeof(int) * _queriesCount * _bucketsCount);

      _collisionSolverData.ResetAndClear(true);
      _jointConstraintData.ResetAndClear(true);

      _entriesCount                    = _staticComponentsCount;
      _islandsCount                    = 0;
      // Query slot 0 stays reserved, so counting restarts at 1.
      _queriesCount                    = 1;
      _collisionSolverManifolds.Count  = 0;
      _ccdManifolds.Count              = 0;
      _jointEntries.Count              = 0;
      HitCollectionsCount              = 0;
      _bucketsProcessedBroadPhase      = 0;
      _islandsProcessedCorrection      = 0;
      _islandsProcessedSleepDetection  = 0;
      _queriesProcessed                = 1;

      _taskData.Reset();
    }

    /// <summary>
    /// Sizes each thread's dynamic, kinematic and query lists to the current entry and query
    /// counts, but only resets the counts of its Static lists. Each bucket gets end point room for
    /// two per entry and query, and its manifold counts are emptied.
    /// </summary>
    private static unsafe void ResetBucketsAndTls(FrameThreadSafe frame, Scene2D* scene) {
      var allocator = frame.Context.Allocator;

      for (int t = 0; t < scene->_tlsCount; t++) {
        var tls = scene->_tls + t;
        tls->Dynamic.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
        tls->Kinematic.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
        tls->KinematicTrigger.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
        tls->Static.ResetCount();
        tls->StaticTrigger.ResetCount();
        tls->QueryAll.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
        tls->QueryDynamic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
        tls->QueryKinematic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
        tls->QueryKinematicTrigger.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
        tls->QueryStatic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
        tls->QueryStaticTrigger.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
      }

      for (int b = 0; b < scene->_bucketsCount; b++) {
        var bucket = scene->_buckets + b;
        bucket->DynamicsStabbingList.ResetAndEnsureCapacity(allocator, scene->_bucketsSubdivisions, scene->_entriesCount);
        bucket->EnsureEndPointsCapacity(allocator, scene->_entriesCount * 2, scene->_queriesCount * 2);
        bucket->EndPointsCount                 = 0;
        // Starting at 1 keeps query manifold index 0 unused, so a list head of 0 marks an empty
        // list.
        bucket->QueryManifoldsCount            = 1;
        bucket->CollisionManifoldsCount        = 0;
        bucket->CollisionManifoldsProcessCount = 0;
        bucket->SolverManifoldsCount           = 0;
        bucket->TriggerManifoldsBuffer.Reset();
        bucket->TriggerManifoldsProcessCount   = 0;
      }
    }

    /// <summary>
    /// When the capacity is too small, the array is freed and replaced by a zeroed one, so contents
    /// are discarded, not copied. The count is zeroed in every case.
    /// </summary>
    private unsafe void ResetAndEnsureStaticComponentsCapacity(Native.Allocator allocator, int capacity) {
      if (_staticComponentsCapacity < capacity) {
        var newCapacity = Utils.GetNextPowerOfTwo(capacity);
        Assert.Check(newCapacity >= capacity);

        if (_staticComponents != null) {
          allocator.Free(_staticComponents);
        }

        _staticComponents         = (StaticComponents*)allocator.AllocAndClear(sizeof(StaticComponents) * newCapacity);
        _staticComponentsCapacity = newCapacity;
      }

      _staticComponentsCount = 0;
    }

    /// <summary>
    /// Doubles the capacity when full, which requires a nonzero starting capacity. Growth can move
    /// `_entries`, so entry pointers taken before this call may no longer be valid.
    /// </summary>
    private unsafe Entry2D* GetNextEntry(Native.Allocator allocator, out int index) {
      if (_entriesCount == _entriesCapacity) {
        Assert.Check(_entriesCapacity > 0);
        var newCapacity = _entriesCapacity * 2;
        _entries         = allocator.ExpandArray(_entries, _entriesCapacity, newCapacity);
        _entriesCapacity = newCapacity;
      }

      // The entry stores its own index, which the callback handlers later compare with the
      // manifold's entry indices.
      index = _entriesCount++;
      var entry = _entries + index;
      entry->Index = index;
      return entry;
    }

    /// <summary>
    /// Doubles the capacity when full and initializes only the new islands. Every island handed out
    /// is reset first, so leftovers from a previous step are cleared.
    /// </summary>
    private unsafe Island2D* GetNextIsland(Native.Allocator allocator) {
      if (_islandsCount == _islandsCapacity) {
        Assert.Check(_islandsCapacity > 0);
        var newCapacity = _islandsCapacity * 2;
        _islands = allocator.ExpandArray(_islands, _islandsCapacity, newCapacity);
        for (int i = _islandsCapacity; i < newCapacity; i++) {
          _islands[i].Init(allocator, 1024, 2048);
        }
        _islandsCapacity = newCapacity;
      }

      var island = _islands + _islandsCount++;
      island->Reset();
      island->AssertInitialized();
      return island;
    }
  }
}
