/*
 * Runs linecasts and shape overlaps directly against the current frame state. Linecast and
 * OverlapShape fill a Query3D, reset the caller's hit collection and pass the query to
 * ResolveQuery. ResolveQuery walks the entity colliders from the component blocks, then the
 * enabled static colliders and the scene mesh, filtering each by layer and option flags. Each
 * candidate shape goes through TestShape, which expands compounds, to TestEntry, which runs the
 * narrow check and appends one Hit3D. Queries registered for the step are resolved by
 * Task_QueryResolve, which ScheduleTasks places after integration and position solving.
 */
namespace Quantum.Physics3D;

using System;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Task;
using static Quantum.PhysicsCommon;

/// <summary>
/// Immediate queries. They read the colliders from the frame's components (not from the last
/// step's entries), so results match the current transforms; static colliders come from the
/// scene's static entries and mesh triangles from the scene mesh.
/// </summary>
internal unsafe partial struct Scene3D {

  /// <summary>
  /// Asserts first that the segment's squared length is in the usable range. EntryIndex -1 and a
  /// null query entry mark an immediate linecast; no entry is needed because TestEntry and the mesh
  /// traversal read Start and End from the query parameters.
  /// </summary>
  internal static void Linecast(FrameThreadSafe frame, Scene3D* scene, HitCollection3D* hits, FPVector3* start, FPVector3* end, bool firstHitOnly, int layerMask, QueryOptions options) {
    AssertLineSquaredMagnitudeInUsableRange(*start, *end);
    hits->Reset();

    Query3D query = default;
    query.Type = QueryType.Linecast;
    query.Options = options;
    query.LayerMask = layerMask;
    query.Parameters.Linecast.Start = *start;
    query.Parameters.Linecast.End = *end;
    query.Parameters.Linecast.FirstHitOnly = firstHitOnly;
    query.EntryIndex = -1;

    ResolveQuery(frame, scene, hits, &query, null);
  }

  /// <summary>
  /// The hits are reset before any branch, so a compound with zero shapes returns with an empty
  /// collection. A compound is handed whole to OverlapCompoundShape. Any other shape becomes a
  /// temporary query entry whose AABB and narrow data feed the checks.
  /// </summary>
  internal static void OverlapShape(FrameThreadSafe frame, Scene3D* scene, HitCollection3D* hits, FPVector3* pos, FPQuaternion* rot, Shape3D* shape, int layerMask, QueryOptions options) {
    hits->Reset();

    Query3D query = default;
    query.Type = QueryType.ShapeOverlap;
    query.Options = options;
    query.LayerMask = layerMask;
    query.Parameters.ShapeOverlap.Position = *pos;
    query.Parameters.ShapeOverlap.Rotation = *rot;
    query.Parameters.ShapeOverlap.Shape = *shape;
    query.EntryIndex = -1;

    Entry3D queryEntry = default;
    if (shape->Type == Shape3DType.Compound) {
      if (shape->Compound._count > 0) {
        OverlapCompoundShape(frame, scene, &query, &queryEntry, hits, shape);
      }
      return;
    }

    InitShapeOverlapEntry(scene, &query, shape, &queryEntry);
    ResolveQuery(frame, scene, hits, &query, &queryEntry);
  }

  /// <summary>
  /// Builds a stand-alone entry from the overlap pose. Index and StaticColliderIndex of -1 keep it
  /// apart from scene entries. The AABB computed last is what TestEntry compares with each target
  /// before the narrow check.
  /// </summary>
  private static void InitShapeOverlapEntry(Scene3D* scene, Query3D* query, Shape3D* shape, Entry3D* queryEntry) {
    *queryEntry = default;
    queryEntry->Index = -1;
    queryEntry->Shape = shape;
    queryEntry->StaticColliderIndex = -1;
    NarrowData3D.InitFromTransform(&queryEntry->Narrow, queryEntry, query->Parameters.ShapeOverlap.Position, query->Parameters.ShapeOverlap.Rotation, out _);
    Entry3D.ComputeAabb(queryEntry);
  }

  /// <summary>
  /// A collider passes when its layer's bit is set in the mask; for example, layer 3 needs bit 8 (1
  /// &lt;&lt; 3). A trigger also needs HitTriggers, while a solid collider needs nothing more.
  /// </summary>
  private static bool QueryAccepts(Query3D* query, PhysicsCollider3D* collider) {
    if ((query->LayerMask & (1 << collider->Layer)) == 0)
      return false;
    return collider->IsTrigger ? (query->Options & QueryOptions.HitTriggers) != 0 : true;
  }

  /// <summary>
  /// Tests the query against every enabled entity collider, every enabled static collider and the
  /// scene mesh, adding one hit per shape touched.
  /// </summary>
  private static void ResolveQuery(FrameThreadSafe f, Scene3D* scene, HitCollection3D* hits, Query3D* query, Entry3D* queryEntry) {
    // The FrameBase cast gives access to body lookups, the internal physics state and the tracked
    // heap that holds the static collider enabled state.
    FrameBase frame = (FrameBase)f;
    FrameContext context = f.Context;
    AssetGuid mapGuid = scene->CurrentMap.Id;
    Entry3D target = default;

    var iterator = f.GetComponentBlockIterator<PhysicsCollider3D>();
    while (iterator.NextBlock(out EntityRef* entities, out PhysicsCollider3D* colliders, out int count)) {
      for (int i = 0; i < count; ++i) {
        PhysicsCollider3D* collider = colliders + i;
        // Skips disabled colliders, colliders rejected by layer or trigger rules, and entities
        // without a Transform3D.
        if (collider->Enabled == false || QueryAccepts(query, collider) == false || f.TryGetPointer(entities[i], out Transform3D* transform) == false)
          continue;
        // With a body, a kinematic one needs HitKinematics and any other needs HitDynamics. A
        // collider with no body counts as kinematic and also needs HitKinematics.
        if (frame.TryGetPointer(entities[i], out PhysicsBody3D* body)) {
          if ((query->Options & (body->IsKinematic ? QueryOptions.HitKinematics : QueryOptions.HitDynamics)) == 0)
            continue;
        } else if ((query->Options & QueryOptions.HitKinematics) == 0) {
          continue;
        }

        // target is reused across entities, so it is cleared each time. StaticColliderIndex -1
        // makes TestEntry report the entity rather than the map.
        target = default;
        target.Ref = entities[i];
        target.Collider3D = collider;
        target.Transform3D = transform;
        target.StaticColliderIndex = -1;
        TestShape(f, scene, hits, query, queryEntry, &target, &collider->Shape, mapGuid);
      }
    }

    // Static colliders are visited when statics or triggers are wanted. With only HitTriggers,
    // non-trigger statics are skipped below, and the scene mesh is tested only with HitStatics.
    if ((query->Options & (QueryOptions.HitStatics | QueryOptions.HitTriggers)) != 0) {
      var staticState = frame._physicsStateInternal3D->MapStaticCollidersState.GetStaticColliderStateAccessor(frame.TrackedHeap);
      // The first _staticComponentsCount entries are the static colliders, and s also indexes
      // their enabled state. Mesh entries are skipped here because ResolveQueryMesh tests their
      // triangles.
      for (int s = 0; s < scene->_staticComponentsCount; ++s) {
        Entry3D* entry = scene->_entries + s;
        if (entry->Shape->_type == Shape3DType.Mesh || staticState.IsStaticColliderEnabled(s) == false)
          continue;
        if ((query->Options & QueryOptions.HitStatics) == 0 && entry->Collider3D->IsTrigger == false)
          continue;
        if (QueryAccepts(query, entry->Collider3D) == false)
          continue;
        TestEntry(f, scene, hits, query, queryEntry, entry, mapGuid);
      }

      if ((query->Options & QueryOptions.HitStatics) != 0) {
        ResolveQueryMesh(f, scene, hits, query, queryEntry);
      }
    }
  }

  /// <summary>
  /// Compound shapes recurse into their child shapes with the same target, so one entity can add
  /// one hit per touched child. Only sphere and box shapes are tested; other types add nothing. The
  /// target's narrow data and AABB are rebuilt from the entity transform for each shape.
  /// </summary>
  private static void TestShape(FrameThreadSafe f, Scene3D* scene, HitCollection3D* hits, Query3D* query, Entry3D* queryEntry, Entry3D* target, Shape3D* shape, AssetGuid mapGuid) {
    if (shape->_type == Shape3DType.Compound) {
      if (shape->Compound.GetShapes((FrameBase)f, out Shape3D* shapes, out int count)) {
        for (int s = 0; s < count; ++s) {
          TestShape(f, scene, hits, query, queryEntry, target, shapes + s, mapGuid);
        }
      }
      return;
    }
    if (shape->_type != Shape3DType.Sphere && shape->_type != Shape3DType.Box)
      return;

    target->Shape = shape;
    NarrowData3D.InitFromTransform(&target->Narrow, target, target->Transform3D->Position, target->Transform3D->Rotation, out _);
    Entry3D.ComputeAabb(target);
    TestEntry(f, scene, hits, query, queryEntry, target, mapGuid);
  }

  private static void TestEntry(FrameThreadSafe f, Scene3D* scene, HitCollection3D* hits, Query3D* query, Entry3D* queryEntry, Entry3D* target, AssetGuid mapGuid) {
    Hit3D hit;
    // A linecast hit comes wholly from LinecastBody.Check. The overlap path compares AABBs first
    // and runs the full narrow check only when they touch.
    if (query->Type == QueryType.Linecast) {
      ref var p = ref query->Parameters.Linecast;
      if (NarrowChecks.LinecastBody.Check(mapGuid, target, ref p.Start, ref p.End, (query->Options & QueryOptions.ComputeDetailedInfo) != 0, out hit) == false)
        return;
    } else {
      if (Overlaps(ref queryEntry->AABB, ref target->AABB) == false)
        return;
      CollisionManifold3D manifold = default;
      // The query entry is A and the target is B in the manifold.
      var info = new CollisionManifoldInfo3D { Manifold = &manifold, EntryA = queryEntry, EntryB = target };
      if (NarrowChecks.Check(f, scene, &info, (query->Options & QueryOptions.ComputeDetailedInfo) != 0) == false)
        return;
      hit = default;
      // Static hits carry the map guid and entity hits carry the entity; StaticColliderIndex tells
      // them apart.
      hit._staticColliderIndex = target->StaticColliderIndex;
      if (target->StaticColliderIndex < 0) hit._entity = target->Ref;
      else hit._mapGuid = mapGuid;
      // The manifold normal, computed with the query shape as A, is reported negated. The point is
      // the average contact point, or the target's position when the check gave no contact points.
      hit.Normal = -manifold.Normal;
      hit.OverlapPenetration = manifold.Penetration;
      hit.Point = manifold.ContactPointsCount > 0 ? CollisionManifold3D.GetAverageContactPoint(&manifold) : target->Narrow.Position;
    }

    // Set after both branches, so linecast and overlap hits carry the same trigger flag and shape
    // tag.
    hit.IsTrigger = target->Collider3D->IsTrigger;
    hit.ShapeUserTag = target->Shape->UserTag;
    hits->Add(hit, f.Context);
  }

  private static void ResolveQueryMesh(FrameThreadSafe f, Scene3D* scene, HitCollection3D* hits, Query3D* query, Entry3D* queryEntry) {
    TriangleMesh mesh = f.Context.Physics3D._sceneMesh;
    // A scene mesh with one triangle or none is skipped.
    if (mesh.TriangleCount <= 1)
      return;

    // Thread-local storage is grown to at least f.Thread + 1 slots, so GetTLS(f.Thread) below has
    // a slot for this worker.
    scene->EnsureTls(f.Context.Allocator, f.Thread + 1);
    var info = new QueryContextInfo3D {
      Frame = f,
      Scene = scene,
      SceneMesh = mesh,
      HitCollection = hits,
      CurrentTls = scene->GetTLS(f.Thread),
      Query = query,
      ComputeDetailedInfo = (query->Options & QueryOptions.ComputeDetailedInfo) != 0,
      QueryEntry = queryEntry,
    };

    if (query->Type == QueryType.Linecast) {
      // The lambdas are static and read everything through the QueryContextInfo3D passed by
      // reference, with Tri and MeshEntry set per triangle.
      TraverseSceneMeshLinecast(ref info, static (ref QueryContextInfo3D tri) => {
        ref var p = ref tri.Query->Parameters.Linecast;
        // The ray's direction is End - Start, so distance is a fraction of the segment. For
        // example, 0.5 is the midpoint, and anything above 1 lies past End and is rejected.
        if (tri.Tri->RayIntersectsTriangle(ref p.Start, p.End - p.Start, out FPVector3 point, out FP distance) == false || distance > FP._1)
          return;
        Hit3D hit = default;
        hit._staticColliderIndex = tri.MeshEntry->StaticColliderIndex;
        hit._mapGuid = tri.Scene->CurrentMap.Id;
        hit.Point = point;
        hit.Normal = tri.Tri->Normal;
        hit.CastDistanceNormalized = distance;
        hit.IsTrigger = tri.MeshEntry->Collider3D->IsTrigger;
        tri.HitCollection->Add(hit, tri.Frame.Context);
      });
    } else {
      TraverseSceneMeshShapeOverlap(ref info, static (ref QueryContextInfo3D tri) => {
        CollisionManifold3D manifold = default;
        var manifoldInfo = new CollisionManifoldInfo3D { Manifold = &manifold, EntryA = tri.QueryEntry, EntryB = tri.MeshEntry, Tri = tri.Tri };
        // Detailed info is always computed for triangles, whatever ComputeDetailedInfo says.
        // Without contact points, the hit point falls back to the triangle centre.
        if (NarrowChecks.Check(tri.Frame, tri.Scene, &manifoldInfo, true) == false)
          return;
        Hit3D hit = default;
        hit._staticColliderIndex = tri.MeshEntry->StaticColliderIndex;
        hit._mapGuid = tri.Scene->CurrentMap.Id;
        hit.Point = manifold.ContactPointsCount > 0 ? CollisionManifold3D.GetAverageContactPoint(&manifold) : tri.Tri->Center;
        hit.Normal = -manifold.Normal;
        hit.OverlapPenetration = manifold.Penetration;
        hit.IsTrigger = tri.MeshEntry->Collider3D->IsTrigger;
        tri.HitCollection->Add(hit, tri.Frame.Context);
      });
    }
  }

  /// <summary>
  /// Resolves the queries registered for this step into their hit collections.
  /// </summary>
  private static void Task_QueryResolve(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    while (true) {
      // Workers claim queries through Interlocked.Increment on _queriesProcessed, and subtracting
      // one gives the index this worker owns. Each query is therefore resolved once, whichever
      // threads run, and a worker stops once the counter passes _queriesCount.
      int q = System.Threading.Interlocked.Increment(ref scene->_queriesProcessed) - 1;
      if (q >= scene->_queriesCount)
        break;

      Query3D* query = scene->_queries + q;
      // A query without a valid hit collection index is skipped and produces nothing.
      if (query->HitCollectionIndex < 0 || query->HitCollectionIndex >= scene->HitCollectionsCount)
        continue;
      HitCollection3D* hits = scene->HitCollections + query->HitCollectionIndex;
      // Linecasts work without an entry; shape queries use the scene entry at EntryIndex.
      Entry3D* queryEntry = query->Type == QueryType.Linecast ? null : scene->_entries + query->EntryIndex;
      ResolveQuery(frame, scene, hits, query, queryEntry);
      // For first-hit queries with more than one hit, the hits are sorted: linecasts by distance
      // from Start, others by cast distance. They are then cut to the first by setting Count to 1.
      if (query->Parameters.FirstHitOnly && hits->Count > 1) {
        if (query->Type == QueryType.Linecast) {
          hits->Sort(query->Parameters.Linecast.Start);
        } else {
          hits->SortCastDistance();
        }
        hits->Count = 1;
      }
    }
  }

  private unsafe partial struct TaskManagementData {
    /// <summary>
    /// Chains the step: entries, broad and narrow phase, callbacks, islands, the velocity solver
    /// of the configured type, penetration correction, integration, the joint position solver,
    /// sleep detection and the queries.
    /// </summary>
    internal TaskHandle ScheduleTasks(FrameContext context, TaskHandle handle) {
      TaskContext tasks = context.TaskContext;
      Scene3D* scene = context.Physics3D._scene3D;
      ref PhysicsSceneSettings settings = ref scene->CachedSettings;

      // Each Add call depends on the handle returned by the previous one, so the tasks run
      // strictly in this order, and each step sees the data the earlier steps left.
      handle = tasks.AddMainThreadTask(_taskCreateEntries, scene, handle);
      handle = tasks.AddSingletonTask(_taskCreateEntriesMapping, scene, handle);
      handle = tasks.AddThreadedTask(_taskIntegrateForcesFirstHalf, scene, handle);
      handle = tasks.AddThreadedTask(_taskBroadPhaseEntryPreStep, scene, handle);
      handle = tasks.AddThreadedTask(_taskBroadPhaseQueryPreStep, scene, handle);
      handle = tasks.AddThreadedTask(_taskBroadPhase, scene, handle);
      handle = tasks.AddThreadedTask(_taskNarrowPhase, scene, handle);
      handle = tasks.AddThreadedTask(_taskNarrowPhaseMeshes, scene, handle);
      handle = tasks.AddSingletonTask(_taskSortCcdManifolds, scene, handle);
      handle = tasks.AddMainThreadTask(_taskCcdCallbacks, scene, handle);
      handle = tasks.AddMainThreadTask(_taskCallbacks, scene, handle);
      handle = tasks.AddThreadedTask(_taskCallbacksUpdateEntries, scene, handle);
      handle = tasks.AddThreadedTask(_taskCallbacksUpdateManifolds, scene, handle);
      handle = tasks.AddSingletonTask(_taskCollisionSolverCacheManifolds, scene, handle);
      handle = tasks.AddSingletonTask(_taskJointsCacheEntries, scene, handle);
      handle = tasks.AddSingletonTask(_taskBuildIslands, scene, handle);
      handle = tasks.AddSingletonTask(_taskBuildJointIslands, scene, handle);
      handle = tasks.AddThreadedTask(_taskIntegrateFirstToi, scene, handle);
      handle = tasks.AddThreadedTask(_taskJointVelocitySolverInit, scene, handle);

      // At least one velocity iteration is scheduled, even when SolverIterations is 0.
      int iterations = Math.Max(1, (int)settings.SolverIterations);
      if (settings.SolverType == ConstraintsSolverType.LegacyGaussSeidel) {
        handle = tasks.AddSingletonTask(_taskCollisionSolverInitLegacyGS, scene, handle);
        handle = tasks.AddSingletonTask(_taskVelocitySolverLegacyGS, scene, handle);
      } else {
        // Each iteration's tasks get their own indexer; the joint pass is one more per iteration.
        EnsureVelocitySolverIndexerCapacity(context.Allocator, iterations * (CollisionSolverHjgsTasksCount + JointsVelSolverIterationTasksCount));
        handle = tasks.AddSingletonTask(_taskCollisionSolverInit, scene, handle);
        AtomicInt* indexer = _indexerVelocitySolverTasks;
        // Each iteration takes six indexers, one per task, so the threaded workers of a task share
        // a counter that no other task touches. For example, 4 iterations use 24.
        for (int i = 0; i < iterations; ++i) {
          handle = tasks.AddThreadedTask(_taskCollisionSolverCompute, indexer++, handle);
          handle = tasks.AddThreadedTask(_taskCollisionSolverAggregate, indexer++, handle);
          handle = tasks.AddThreadedTask(_taskCollisionSolverAggregateMesh, indexer++, handle);
          handle = tasks.AddThreadedTask(_taskVelocitySolverAggregate, indexer++, handle);
          handle = tasks.AddThreadedTask(_taskVelocitySolverApply, indexer++, handle);
          handle = tasks.AddThreadedTask(_taskJointVelocitySolverCompute, indexer++, handle);
        }
      }

      handle = tasks.AddSingletonTask(_taskPenetrationCorrection, scene, handle);
      handle = tasks.AddThreadedTask(_taskIntegrateVelocity, scene, handle);

      // Unlike the velocity loop, no minimum applies here: zero position iterations schedule no
      // position solver tasks.
      int positionIterations = settings.PositionSolverIterations;
      EnsurePositionSolverIndexerCapacity(context.Allocator, positionIterations * JointPosSolverIterationTasksCount);
      AtomicInt* posIndexer = _indexerPositionSolverTasks;
      for (int i = 0; i < positionIterations; ++i) {
        handle = tasks.AddThreadedTask(_taskPosSolverCompute, posIndexer++, handle);
        handle = tasks.AddThreadedTask(_taskPosSolverAggregate, posIndexer++, handle);
        handle = tasks.AddThreadedTask(_taskPosSolverApply, posIndexer++, handle);
      }

      // Sleep detection runs only when sleeping is allowed and the sleep time is positive.
      if (settings.AllowSleeping && settings.SleepTimeSec.RawValue > 0) {
        handle = tasks.AddThreadedTask(_taskSleepDetectionEntries, scene, handle);
        handle = tasks.AddThreadedTask(_taskSleepDetectionIslands, scene, handle);
      }

      // Queries come after integration and position solving, so they see the step's final
      // transforms. The barrier task closes the chain, and its handle is returned.
      handle = tasks.AddThreadedTask(_taskQueryResolve, scene, handle);
      return tasks.AddSingletonTask(_taskEmptyBarrier, scene, handle);
    }
  }
}
