/*
 * Runs a 3D physics scene over unmanaged buffers. An entry array holds static colliders first,
 * then a region skipped for queries, then dynamic bodies. Broad-phase buckets split the world
 * along one axis, and each bucket owns its manifold arrays, while per-thread Tls data and islands
 * hold the rest. Update stores the time step, refreshes the map and, when the map is valid, hands
 * the tasks registered in TaskManagementData to the scheduler. ResetScene clears last frame's
 * counters, non-static entries and the atomic indexers that worker tasks use to claim buckets,
 * islands or slices. Index 0 of most manifold arrays is kept as a null link.
 */
namespace Quantum.Physics3D;

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using static Quantum.PhysicsCommon;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Task;
using Native = Photon.Deterministic.Native;

internal unsafe partial struct Scene3D {

  private const int MIN_STATIC_CAPACITY = 32 * 2;
  private const int MIN_ENTRY_CAPACITY = 32;
  private const int MIN_QUERY_CAPACITY = 32;
  private const int MIN_QUERY_ITEM_CAPACITY = 128;
  private const int MIN_ISLAND_CAPACITY = 16;
  private const int MIN_MANIFOLD_CAPACITY = 32;
  private const int MIN_BUCKETS_CAPACITY = 4;
  private const int MIN_JOINTS_CAPACITY = 0;

  /// <summary>
  /// Buckets cover the world along X or Z, chosen by _bucketOnX. _bucketsSizeRaw is the raw width
  /// of one bucket, so a coordinate falls in bucket (_worldOffsetRaw + coordinate) /
  /// _bucketsSizeRaw. InsertEndPoints clamps that result to 0 through _bucketsCount - 1.
  /// </summary>
  private Bucket3D* _buckets;
  private long _bucketsSizeRaw;
  private int _bucketsSubdivisions;
  // Always power of two
  private int _bucketsCount;
  private int _bucketsCapacity;
  /// <summary>
  /// Atomic claim counter for bucket work. ResetScene sets it back to 0 with the other counters, so
  /// tasks never start from last frame's value.
  /// </summary>
  private int _bucketsProcessedBroadPhase;
  /// <summary>
  /// _bucketOnX picks the axis that assigns buckets and _sortOnX the axis whose values go into the
  /// sorted endpoints; the two are read separately. The pair tests in QueryCheckEntryList and
  /// EntryCheckQueryList then compare the other horizontal axis (Z when sorting on X) plus Y.
  /// </summary>
  private bool _bucketOnX;
  private bool _sortOnX;

  /// <summary>
  /// Set by every Handle* method as soon as it invokes a user callback. While it is false,
  /// Task_Callbacks and Task_PostCallbacksUpdateManifolds skip their checks for destroyed entities,
  /// removed components and disabled colliders, because no user code has run yet.
  /// </summary>
  private bool _callbacksWereCalled;

  /// <summary>
  /// Per-thread scratch blocks, _tlsCount of them, reached through GetTLS. Each holds the thread's
  /// classified entry and query lists, its overlap sequence counter and its triangle mailboxes.
  /// </summary>
  private Tls* _tls;
  private int _tlsCount;
  private AssetRefMap _currentMap;
  /// <summary>
  /// Raw world extent and half-extent. InitScene defaults them to 131072 and 65536, so raw
  /// coordinates from -65536 to 65535 map into the first bucket.
  /// </summary>
  private long _worldSizeRaw;
  private long _worldOffsetRaw;

  internal HitCollection3D* HitCollections;
  internal int HitCollectionsCount;
  private int _hitCollectionsCapacity;

  // Islands
  private bool _mapInitialized;
  private Island3D* _islands;
  private int _islandsCount;
  private int _islandsCapacity;
  /// <summary>
  /// Shared claim counters for island passes. Task_SleepDetectionIslands takes its next island with
  /// Interlocked.Increment(...) - 1, so each index is handed to one thread.
  /// </summary>
  private int _islandsProcessedCorrection;
  private int _islandsProcessedSleepDetection;

  // Entries
  private Entry3D* _entries;
  private int _entriesCount;
  /// <summary>
  /// Sizes _meshPerBucketManifolds, which ResetScene clears as two ints per mesh entry per bucket.
  /// </summary>
  private int _meshEntriesCount;
  private int _entriesCapacity;

  // Queries
  private Query3D* _queries;
  /// <summary>
  /// Slot 0 is reserved. ResetScene sets this count and _queriesProcessed to 1, so real queries use
  /// indices 1 to _queriesCount - 1.
  /// </summary>
  private int _queriesCount;
  private int _queriesCapacity;
  private int _queriesProcessed;
  /// <summary>
  /// One list head per query per bucket, _queriesCount * _bucketsCount ints. A head holds an index
  /// into that bucket's QueryManifolds chain built by AddQueryItem; 0 means the list is empty.
  /// </summary>
  private int* _queriesPerBucketManifolds;
  private int _queriesPerBucketManifoldsCapacity;
  private int* _meshPerBucketManifolds;
  private int _meshEntriesCapacity;

  // Scene Static Components
  private StaticComponents3D* _staticComponents;
  private int _staticComponentsCount;
  private int _staticComponentsCapacity;

  // Other
  private FP _deltaTime;

  /// <summary>
  /// Snapshot of the frame's settings, copied in ResetScene so all tasks of a step read the same
  /// values.
  /// </summary>
  internal PhysicsSceneSettings CachedSettings;
  /// <summary>
  /// Transform3D plus PhysicsCollider3D, created on first use in Task_CreateEntries. An entity
  /// whose component mask is no longer a superset of this set is treated as removed by the callback
  /// checks.
  /// </summary>
  private ComponentSet _minComponentSet;
  private TaskManagementData _taskData;
  private int _solverEntriesCount;
  private int _solverEntriesCapacity;
  private Entry3D** _solverEntries;
  private UnsafeBuffer _collisionSolverManifolds;
  private UnsafeBuffer _collisionSolverData;
  private UnsafeBuffer _jointEntries;
  private UnsafeBuffer _jointConstraintData;
  private UnsafeBuffer _ccdManifolds;
  private UnsafeHashMap* _dynamicEntityRefToEntryIndex;

  /// <summary>
  /// Each constant groups the per-frame, enter and exit flags of one trigger kind, so a single mask
  /// test covers all three.
  /// </summary>
  private const CallbackFlags StaticTriggerCallbacks = CallbackFlags.OnStaticTrigger | CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit;
  private const CallbackFlags DynamicTriggerCallbacks = CallbackFlags.OnDynamicTrigger | CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit;

  /// <summary>
  /// Dynamic entries come after the static entries and _queriesCount - 1 further entries. The minus
  /// one accounts for the reserved query slot 0.
  /// </summary>
  public Entry3D* DynamicEntries {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    get => _entries + (_staticComponentsCount + _queriesCount - 1);
  }

  /// <summary>
  /// Counts from that offset up to _entriesCount. Example: 10 statics, _queriesCount 3 and
  /// _entriesCount 20 give a start at index 12 and a count of 8. Task_Callbacks walks exactly this
  /// range.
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
  /// Selects the active map. When the frame already tracks this map, the existing static collider
  /// setup is kept and only checked against the expected count. Otherwise the tracked state is
  /// reset and given room for staticCollidersCount colliders on the frame's tracked heap.
  /// </summary>
  internal void ResetCurrentMap(FrameBase f, AssetRefMap mapId, int staticCollidersCount = 0) {
    _currentMap = mapId;

    if (f._physicsStateInternal3D->MapStaticCollidersState.TrackedMap == mapId) {
      // Using the passed count here instead of the collection's as this method is called 
      // at the beginning of the scene's update, ensuring the correct ownership of 
      // the static collider setup.
      Assert.Check(f._physicsStateInternal3D->MapStaticCollidersState.StaticCollidersCount == staticCollidersCount, f._physicsStateInternal3D->MapStaticCollidersState.StaticCollidersCount, staticCollidersCount);
      Assert.Check(f._physicsStateInternal3D->MapStaticCollidersState.StaticCollidersCapacity >= staticCollidersCount);
      return;
    }

    // Reached only when a different map is tracked; this discards the old tracking and sizes it
    // for the new map.
    f._physicsStateInternal3D->MapStaticCollidersState.ResetAndEnsureStaticColliderCapacity(f.TrackedHeap, mapId, staticCollidersCount);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public bool EntryIndexIsValid(int entryIdx) => entryIdx > 0 && entryIdx < _entriesCount;

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Entry3D* GetEntry(int index) {
    // Casting to uint turns a negative index into a huge value, so one unsigned compare rejects
    // both negative and too-large indices. Example: -1 becomes 4294967295.
    if ((ulong)(uint)index >= (ulong)_entriesCount)
      throw new IndexOutOfRangeException(string.Format("Index: {0}, Range: (0, {1}]", index, _entriesCount));
    return _entries + index;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Entry3D* GetEntryUnchecked(int index) {
    // Same bounds rule as GetEntry, but only enforced through Assert.Check, with no exception
    // thrown.
    Assert.Check((ulong)(uint)index < (ulong)_entriesCount, "Entry index out of range: {0}, Range: (0, {1}]", index, _entriesCount);
    return _entries + index;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Tls* GetTLS(int thread) => _tls + thread;

  public FP DeltaTime {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    get => _deltaTime;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public int GetPointBucket(FPVector3* point) =>
    (int)((_bucketOnX ? _worldOffsetRaw + point->X.RawValue : _worldOffsetRaw + point->Z.RawValue) / _bucketsSizeRaw);

  /// <summary>
  /// Builds one min and one max endpoint for an AABB on the sort axis. It clamps and shifts them
  /// into a non-negative range and inserts them into every bucket the AABB spans on the bucket
  /// axis. Both bucket indices are returned so callers know the range.
  /// </summary>
  public void InsertEndPoints(IntAABB aabb, int index, out int minBucket, out int maxBucket) {
    var endPointMin = default(Radix.EndPoint);
    var endPointMax = default(Radix.EndPoint);

    // Setting the sign bit tags the min endpoint. The low bits still carry the index, so a sorted
    // sweep can tell an opening endpoint from a closing one.
    endPointMin.Index = index | int.MinValue;
    endPointMax.Index = index;

    if (_sortOnX) {
      endPointMin.Value = aabb.MinX;
      endPointMax.Value = aabb.MaxX;
    } else {
      endPointMin.Value = aabb.MinZ;
      endPointMax.Value = aabb.MaxZ;
    }

    // Max is always greater than min by at least 1
    // Max must be clamped in order to ensure usable range
    if (endPointMax.Value > 1073741823) {
      endPointMax.Value = 1073741823;
    } else if (endPointMax.Value < -1073741822) {
      endPointMax.Value = -1073741822;
    }

    // Forces min strictly below max. When clamping or a flat box leaves min >= max, min becomes
    // max - 1. Example: MinX = MaxX = -5 yields min -6 and max -5.
    if (!(endPointMin.Value < endPointMax.Value)) {
      endPointMin.Value = endPointMax.Value - 1;
    } else if (endPointMin.Value < -1073741823) {
      endPointMin.Value = -1073741823;
    }

    // Shift it so it's always grater than 0
    endPointMin.Value += int.MaxValue / 2;
    endPointMax.Value += int.MaxValue / 2;

    // After adding int.MaxValue / 2 (1073741823), values land in 0 to 2147483646. The -6 and -5
    // pair above becomes 1073741817 and 1073741818.
    Assert.Check(endPointMin.Value >= 0, endPointMin.Value);
    Assert.Check(endPointMin.Value <= int.MaxValue - 1, endPointMin.Value);
    Assert.Check(endPointMax.Value > endPointMin.Value, endPointMax.Value, endPointMin.Value);
    Assert.Check(endPointMax.Value - endPointMin.Value - 1 <= (_sortOnX ? aabb.MaxX - aabb.MinX : aabb.MaxZ - aabb.MinZ), endPointMax.Value, endPointMin.Value, aabb);

    // Bucket bounds use the bucket axis, which may differ from the sort axis. With InitScene
    // defaults (offset 65536, size 131072, one bucket), MinX -65536 gives bucket 0, and MaxX
    // 200000 gives bucket 2, which is clamped to 0.
    minBucket = (int)((_worldOffsetRaw + (_bucketOnX ? aabb.MinX : aabb.MinZ)) / _bucketsSizeRaw);
    maxBucket = (int)((_worldOffsetRaw + (_bucketOnX ? aabb.MaxX : aabb.MaxZ)) / _bucketsSizeRaw);

    if (minBucket < 0) {
      minBucket = 0;
    } else if (minBucket >= _bucketsCount) {
      minBucket = _bucketsCount - 1;
    }

    if (maxBucket < 0) {
      maxBucket = 0;
    } else if (maxBucket >= _bucketsCount) {
      maxBucket = _bucketsCount - 1;
    }

    // Bit 30 of the index, as passed in, selects the static insert path for every spanned bucket.
    // The test reads the index argument, not the sign-tagged min endpoint.
    if ((index & 1 << 30) == 0) {
      for (var b = minBucket; b <= maxBucket; ++b) {
        _buckets[b].InsertEndPoints(endPointMin, endPointMax);
      }
    } else {
      for (var b = minBucket; b <= maxBucket; ++b) {
        _buckets[b].InsertEndPointsStatic(endPointMin, endPointMax);
      }
    }
  }

  /// <summary>
  /// Stores dt before anything else, so tasks scheduled below read this step's value through
  /// DeltaTime.
  /// </summary>
  public TaskHandle Update(FrameBase frame, FP dt, TaskHandle taskHandle) {
    _deltaTime = dt;

    UpdateMap(frame, (AssetRefMap)frame.Map);
    AssetRefMap mapId = CurrentMap;
    // With no valid map, nothing is scheduled and the caller's handle is returned unchanged.
    if (mapId.Id.IsValid == false)
      return taskHandle;

    return _taskData.ScheduleTasks(frame.Context, taskHandle);
  }

  /// <summary>
  /// Only the first call, while _worldSizeRaw is still 0, sets up the default single-bucket world.
  /// Later calls keep the current world and bucket layout and just reset state and apply the map.
  /// </summary>
  internal void InitScene(FrameBase frame, AssetRefMap mapRef) {
    // Default world of raw 131072 with half of it as offset, split into one bucket of the same
    // width, so every coordinate maps to bucket 0.
    if (_worldSizeRaw == 0) {
      _worldSizeRaw = 65536 * 2;
      _worldOffsetRaw = _worldSizeRaw / 2;
      _bucketsSizeRaw = _worldSizeRaw;
      _bucketsCount = 1;
    }

    ResetScene(frame);
    UpdateMap(frame, mapRef);
  }

  /// <summary>
  /// Returns the scene to an empty step while keeping the static entries at the front of _entries.
  /// Dynamic and query entries, manifold counters, solver buffers and atomic indexers all restart
  /// from their base values.
  /// </summary>
  internal void ResetScene(FrameBase frame) {
    CachedSettings = *frame.PhysicsSceneSettings;

    // Reset all callbacks
    _callbacksWereCalled = false;

    // Clear all but Static entries
    Native.Utils.Clear(_entries + _staticComponentsCount, sizeof(Entry3D) * (_entriesCount - _staticComponentsCount));
    // These clears use last step's counts, so they must come before the counts are reset below.
    // Clearing afterwards would cover only the new, smaller ranges and leave stale data.
    Native.Utils.Clear(_queries, sizeof(Query3D) * _queriesCount);
    Native.Utils.Clear(_queriesPerBucketManifolds, sizeof(int) * _queriesCount * _bucketsCount);
    Native.Utils.Clear(_meshPerBucketManifolds, sizeof(int) * _meshEntriesCount * 2 * _bucketsCount);

    // Get rid of data that is not needed.
    _collisionSolverData.ResetAndClear(true);
    _jointConstraintData.ResetAndClear(true);
    // Everything after the static block will be rebuilt by entry creation.
    _entriesCount = _staticComponentsCount;
    _islandsCount = 0;
    // Query and manifold counts restart at 1 so slot 0 stays unused.
    _queriesCount = 1;
    _collisionSolverManifolds.Count = 0;
    _ccdManifolds.Count = 0;
    _jointEntries.Count = 0;
    HitCollectionsCount = 0;

    // Reset atomic values
    _bucketsProcessedBroadPhase = 0;
    _islandsProcessedCorrection = 0;
    _islandsProcessedSleepDetection = 0;
    _queriesProcessed = 1;

    // Zeroes every atomic claim counter and the per-iteration solver indexer arrays.
    _taskData.Reset();
  }

  /// <summary>
  /// Grows to exactly the requested capacity, with no rounding. Existing buckets are kept through
  /// ExpandArray, and a first allocation is zeroed.
  /// </summary>
  private void EnsureBucketCapacity(Native.Allocator allocator, int capacity) {
    if (_bucketsCapacity < capacity) {
      if (_buckets != default) {
        _buckets = allocator.ExpandArray(_buckets, _bucketsCapacity, capacity);
      } else {
        _buckets = (Bucket3D*)allocator.AllocAndClear(sizeof(Bucket3D) * capacity);
      }

      _bucketsCapacity = capacity;
    }

    Assert.Check(_bucketsCapacity >= capacity);
  }

  /// <summary>
  /// Makes room for one list head per query per bucket. It requires the array to exist already,
  /// since it only expands. Growth doubles, or jumps to the next power of two when doubling is not
  /// enough. Example: capacity 64 and need 100 gives 128; need 300 gives 512.
  /// </summary>
  private static void EnsurePerBucketBuffersCapacity(Native.Allocator allocator, Scene3D* scene) {
    Assert.Check(scene->_queriesPerBucketManifolds != default);

    int requiredCapacity = scene->_queriesCount * scene->_bucketsCount;
    if (requiredCapacity > scene->_queriesPerBucketManifoldsCapacity) {
      Assert.Check(scene->_queriesPerBucketManifoldsCapacity > 0);
      int capacity = scene->_queriesPerBucketManifoldsCapacity * 2;
      if (capacity < requiredCapacity) {
        capacity = Utils.GetNextPowerOfTwo(requiredCapacity);
        Assert.Check(capacity >= requiredCapacity);
      }

      scene->_queriesPerBucketManifolds = allocator.ExpandArray(scene->_queriesPerBucketManifolds, scene->_queriesPerBucketManifoldsCapacity, capacity);
      scene->_queriesPerBucketManifoldsCapacity = capacity;
    }
  }

  /// <summary>
  /// Gives a bucket all of its arrays at their starting sizes. The two radix tables have 256 zeroed
  /// ints each. The collision, mesh, triangle and solver manifold arrays, plus both trigger
  /// buffers, all start at manifoldCapacity.
  /// </summary>
  private static void AllocateBroadphaseBucket(Bucket3D* bucket, Native.Allocator allocator, int index, int entryCapacity, int queryCapacity, int queryItemCapacity, int manifoldCapacity) {
    bucket->Index = index;
    bucket->RadixPref = (int*)allocator.AllocAndClear(sizeof(int) * 256);
    bucket->RadixCount = (int*)allocator.AllocAndClear(sizeof(int) * 256);
    // Each entry and each query adds one min and one max endpoint, hence the doubled capacities.
    bucket->EnsureEndPointsCapacity(allocator, entryCapacity * 2, queryCapacity * 2);
    bucket->QueryManifolds = (QueryManifold3D*)allocator.AllocAndClear(sizeof(QueryManifold3D) * queryItemCapacity);
    bucket->QueryManifoldsCapacity = queryItemCapacity;
    bucket->TriggerManifoldsBuffer = UnsafeBuffer.InitBuffer<ManifoldData3D>(allocator, manifoldCapacity);
    bucket->TriangleTriggerManifoldsBuffer = UnsafeBuffer.InitBuffer<ManifoldData3D>(allocator, manifoldCapacity);
    bucket->CollisionManifoldsCapacity = manifoldCapacity;
    bucket->CollisionManifolds = (CollisionManifold3D*)allocator.AllocAndClear(sizeof(CollisionManifold3D) * manifoldCapacity);
    bucket->MeshCollisionManifoldsCapacity = manifoldCapacity;
    bucket->MeshCollisionManifolds = (CollisionManifold3D*)allocator.AllocAndClear(sizeof(CollisionManifold3D) * manifoldCapacity);
    bucket->TriangleCollisionManifoldsCapacity = manifoldCapacity;
    bucket->TriangleCollisionManifolds = (CollisionManifold3D*)allocator.AllocAndClear(sizeof(CollisionManifold3D) * manifoldCapacity);
    bucket->SolverManifoldsCapacity = manifoldCapacity;
    bucket->SolverManifolds = (CollisionManifold3D**)allocator.AllocAndClear(sizeof(CollisionManifold3D*) * manifoldCapacity);
  }

  /// <summary>
  /// Must run after this step's entries and queries exist, because each thread's lists and each
  /// bucket's endpoint buffers are sized from _entriesCount and _queriesCount. It also rewinds
  /// every bucket's manifold and process counters.
  /// </summary>
  private static void ResetBucketsAndTls(Native.Allocator allocator, Scene3D* scene) {
    for (int t = 0; t < scene->_tlsCount; ++t) {
      Tls* tls = scene->_tls + t;
      tls->Dynamic.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
      tls->Kinematic.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
      tls->KinematicTrigger.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
      // The two static lists are only emptied here, not grown.
      tls->Static.ResetCount();
      tls->StaticTrigger.ResetCount();
      tls->QueryAll.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
      tls->QueryDynamic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
      tls->QueryKinematic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
      tls->QueryKinematicTrigger.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
      tls->QueryStatic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
      tls->QueryStaticTrigger.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
    }

    for (int b = 0; b < scene->_bucketsCount; ++b) {
      Bucket3D* bucket = scene->_buckets + b;
      bucket->DynamicsStabbingList.ResetAndEnsureCapacity(allocator, scene->_bucketsSubdivisions, scene->_entriesCount);
      bucket->EnsureEndPointsCapacity(allocator, scene->_entriesCount * 2, scene->_queriesCount * 2);
      bucket->EndPointsCount = 0;
      // Start counting at 1 because 0 means NullIndex
      bucket->QueryManifoldsCount = 1;
      bucket->CollisionManifoldsCount = 1;
      bucket->CollisionManifoldsProcessCount = 1;
      bucket->MeshCollisionManifoldsCount = 1;
      bucket->MeshCollisionManifoldsProcessCount = 1;
      bucket->TriangleCollisionManifoldsCount = 1;
      bucket->TriangleCollisionManifoldsProcessCount = 1;
      // SolverManifolds is a flat pointer array filled from 0 in
      // Task_PostCallbacksUpdateManifolds. It is not linked by index, so it needs no null slot.
      bucket->SolverManifoldsCount = 0;
      bucket->TriggerManifoldsBuffer.Count = 1;
      bucket->TriggerManifoldsProcessCount = 1;
      bucket->TriangleTriggerManifoldsBuffer.Count = 1;
    }
  }

  /// <summary>
  /// Guarantees room for at least capacity static components and sets the count to 0. A too-small
  /// buffer is freed rather than expanded, so its old contents are dropped.
  /// </summary>
  private void ResetAndEnsureStaticComponentsCapacity(Native.Allocator allocator, int capacity) {
    if (_staticComponentsCapacity < capacity) {
      if (_staticComponents != default) {
        // Clear / Free the old memory if exists
        allocator.Free(_staticComponents);
      }

      // Example: a request for 40 components allocates 64 zeroed slots.
      _staticComponentsCapacity = Utils.GetNextPowerOfTwo(capacity);
      _staticComponents = (StaticComponents3D*)allocator.AllocAndClear(sizeof(StaticComponents3D) * _staticComponentsCapacity);
    }

    Assert.Check(_staticComponentsCapacity >= capacity);
    _staticComponentsCount = 0;
  }

  /// <summary>
  /// Appends one entry and stamps its own index into it. When full, capacity doubles, which is why
  /// a capacity above 0 is asserted: doubling 0 would stay 0. ExpandArray returns a new pointer, so
  /// Entry3D pointers held across this call can go stale.
  /// </summary>
  private Entry3D* GetNextEntry(Native.Allocator allocator, out int index) {
    if (_entriesCount == _entriesCapacity) {
      Assert.Check(_entriesCapacity > 0);
      int capacity = _entriesCapacity * 2;
      _entries = allocator.ExpandArray(_entries, _entriesCapacity, capacity);
      _entriesCapacity = capacity;
    }

    index = _entriesCount++;

    Entry3D* entry = _entries + index;
    entry->Index = index;
    return entry;
  }

  /// <summary>
  /// Hands out the next island, reset for reuse. When the array is full it doubles, and the new
  /// slots are initialised once with Init(allocator, 1024, 2048). Reused islands keep their buffers
  /// and only get Reset.
  /// </summary>
  private Island3D* GetNextIsland(Native.Allocator allocator) {
    if (_islandsCount == _islandsCapacity) {
      Assert.Check(_islandsCapacity > 0);
      int capacity = _islandsCapacity * 2;
      _islands = allocator.ExpandArray(_islands, _islandsCapacity, capacity);

      // Initialize the islands that were created
      for (int i = _islandsCapacity; i < capacity; ++i) {
        Island3D* island = _islands + i;
        island->Init(allocator, 1024, 2048);
      }

      _islandsCapacity = capacity;
    }

    Island3D* result = _islands + _islandsCount++;
    result->Reset();
    result->AssertInitialized();
    return result;
  }

  /// <summary>
  /// First stage of a step, asserted to run on the main thread.
  /// </summary>
  private static void Task_CreateEntries(FrameThreadSafe frame, int start, int count, void* arg) {
    Assert.Check(frame.IsMainThread);

    Scene3D* scene = (Scene3D*)arg;
    FrameContext ctx = frame.Context;
    Native.Allocator allocator = ctx.Allocator;

    if (scene->_minComponentSet.IsEmpty) {
      scene->_minComponentSet = ComponentSet.Create<Transform3D, PhysicsCollider3D>();
    }

    // Entries are created first, because the following resets size the per-thread lists, bucket
    // buffers, solver entries and per-bucket query heads from the new entry and query counts.
    CreateEntries(frame, scene);
    ResetBucketsAndTls(allocator, scene);
    ResetAndEnsureSolverEntriesCapacity(allocator, scene);
    EnsurePerBucketBuffersCapacity(allocator, scene);
  }

  /// <summary>
  /// Flattens a compound collider into one entry per leaf shape. Nested compounds are entered
  /// recursively, and empty nested compounds are skipped. Every leaf points CompoundRootIndex at
  /// the top-level root and copies the root's entity, components and callback data. No entry is
  /// added for the nested compound shapes themselves.
  /// </summary>
  private static void CreateCompoundEntries(FrameThreadSafe frame, Scene3D* scene, int rootEntryIdx, Shape3D* compoundShape) {
    Assert.Check(compoundShape->Type == Shape3DType.Compound);
    Assert.Check(compoundShape->Compound._count > 0);

    FrameContext ctx = frame.Context;
    Native.Allocator allocator = ctx.Allocator;

    // Create one entry per child of the collider.
    compoundShape->Compound.GetShapes((FrameBase)frame, out Shape3D* shapes, out int count);
    for (int s = 0; s < count; s++) {
      Shape3D* childShape = shapes + s;

      if (childShape->Type == Shape3DType.Compound) {
        if (childShape->Compound._count > 0) {
          CreateCompoundEntries(frame, scene, rootEntryIdx, childShape);
        }
        continue;
      }

      Entry3D* childEntry = scene->GetNextEntry(allocator, out _);
      // The root is looked up again after GetNextEntry, because growing _entries can move the
      // array and leave an earlier root pointer stale.
      Entry3D* rootEntry = scene->GetEntry(rootEntryIdx);
      childEntry->Ref = rootEntry->Ref;
      childEntry->Transform3D = rootEntry->Transform3D;
      childEntry->Collider3D = rootEntry->Collider3D;
      // Children made here never stand for a static collider slot.
      childEntry->StaticColliderIndex = -1;
      childEntry->Body3D = rootEntry->Body3D;
      childEntry->HasDynamicBody = rootEntry->HasDynamicBody;
      childEntry->Callbacks = rootEntry->Callbacks;
      childEntry->HasDynamicTriggerCallbacks = rootEntry->HasDynamicTriggerCallbacks;
      childEntry->HasStaticTriggerCallbacks = rootEntry->HasStaticTriggerCallbacks;

      childEntry->Shape = childShape;
      // Callback code uses a non-negative CompoundRootIndex to recognise children and skip them,
      // so each entity's callback list is processed once, through its root.
      childEntry->CompoundRootIndex = rootEntryIdx;
    }
  }

  #region Thread Workload Tasks

  /// <summary>
  /// Pushes a query hit onto the front of a singly linked list inside the bucket, and
  /// *queryBucketManifold holds the list head. Example: head 0, first add gets index 1 with
  /// NextInBucket 0, and head becomes 1. A second add gets 2 with NextInBucket 1, and head becomes
  /// 2. Lists therefore run newest first and end at 0.
  /// </summary>
  private static void AddQueryItem(Native.Allocator allocator, Bucket3D* bucket, int* queryBucketManifold, int entryIndex, int triIndex = -1) {
    QueryManifold3D* queryManifold = bucket->GetNextQueryManifold(allocator, out int queryManifoldIdx);
    queryManifold->Entry = entryIndex;
    queryManifold->NextInBucket = *queryBucketManifold;
    queryManifold->TriIndex = triIndex;
    *queryBucketManifold = queryManifoldIdx;
  }

  /// <summary>
  /// Tests one query (epIdx indexes _queries) against the active entries of a bucket and records
  /// every candidate that passes the layer, bucket, cross-axis and Y tests. Mesh entries are
  /// asserted absent here; triangles go through QueryCheckTriangles.
  /// </summary>
  private void QueryCheckEntryList(Native.Allocator allocator, ActiveEntryList* list, int bucket, int epIdx, int* queryBucketManifolds) {
    Query3D * query = _queries + epIdx;
    Entry3D* entry = _entries + query->EntryIndex;

    int entryMinOnAxis = _sortOnX ? entry->AABB.MinZ : entry->AABB.MinX;
    int entryMaxOnAxis = _sortOnX ? entry->AABB.MaxZ : entry->AABB.MaxX;
    // An object spanning several buckets is seen in each of them. When the query's entry does not
    // start in this bucket, a pair is kept only in the bucket where the other entry starts or ends
    // (depending on BucketIncrement), so the same pair is not added twice.
    bool entryIsStart = entry->BucketStart == bucket;

    int endPointsCount = list->Count;
    ActiveEntry* endPoints = list->Items;
    for (int i = 0; i < endPointsCount; i++) {
      ActiveEntry endPoint = endPoints[i];
      Entry3D * other = _entries + endPoint.Index;
      Assert.Check(other->Shape->Type != Shape3DType.Mesh);

      if ((query->LayerMask & (1 << other->Collider3D->Layer)) == 0)
        continue;

      if (entryIsStart == false && (entry->BucketIncrement == 1 ? other->BucketStart != bucket : other->BucketEnd != bucket))
        continue;

      // The active list already matched on the sort axis. The interval test here uses the other
      // horizontal axis, followed by a Y test.
      if (endPoint.Min > entryMaxOnAxis || endPoint.Max < entryMinOnAxis)
        continue;

      if (entry->AABB.MinY > other->AABB.MaxY || other->AABB.MinY > entry->AABB.MaxY)
        continue;

      AddQueryItem(allocator, _buckets + bucket, queryBucketManifolds, endPoint.Index);
    }
  }

  /// <summary>
  /// Runs only in the bucket where the query entry starts, so a mesh triangle is reported once per
  /// query. FirstHitOnly queries skip this step. Unknown query types throw.
  /// </summary>
  private void QueryCheckTriangles(ref QueryContextInfo3D info) {
    if (info.QueryEntry->BucketStart != info.BroadphaseBucketIndex || info.Query->Parameters.FirstHitOnly)
      return;

    switch (info.Query->Type) {
      case QueryType.ShapeOverlap:
        // The lambdas are static, so they capture nothing and all their state comes through
        // triInfo, the same struct the traversal fills per triangle.
        TraverseSceneMeshShapeOverlap(ref info, static (ref QueryContextInfo3D triInfo) =>
          AddQueryItem(triInfo.Frame.Context.Allocator, triInfo.BroadphaseBucket, triInfo.BroadphaseQueryBucketManifold, triInfo.MeshEntry->Index, triInfo.TriIndex));
        break;
      case QueryType.ShapeCast:
        TraverseSceneMeshShapeCast(ref info, static (ref QueryContextInfo3D triInfo) =>
          AddQueryItem(triInfo.Frame.Context.Allocator, triInfo.BroadphaseBucket, triInfo.BroadphaseQueryBucketManifold, triInfo.MeshEntry->Index, triInfo.TriIndex));
        break;
      case QueryType.Linecast:
        TraverseSceneMeshLinecast(ref info, static (ref QueryContextInfo3D triInfo) =>
          AddQueryItem(triInfo.Frame.Context.Allocator, triInfo.BroadphaseBucket, triInfo.BroadphaseQueryBucketManifold, triInfo.MeshEntry->Index, triInfo.TriIndex));
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  /// <summary>
  /// Mirror of QueryCheckEntryList: one entry (epIdx indexes _entries) against the bucket's active
  /// queries. A passing pair goes into that query's list in this bucket, so the head used is
  /// bucketQueryManifolds + query index.
  /// </summary>
  private void EntryCheckQueryList(Native.Allocator allocator, ActiveEntryList* list, int bucket, int epIdx, int* bucketQueryManifolds) {
    Entry3D* entry = _entries + epIdx;

    int entryMinOnAxis = _sortOnX ? entry->AABB.MinZ : entry->AABB.MinX;
    int entryMaxOnAxis = _sortOnX ? entry->AABB.MaxZ : entry->AABB.MaxX;
    bool entryIsStart = entry->BucketStart == bucket;

    int endPointsCount = list->Count;
    ActiveEntry* endPoints = list->Items;
    for (int i = 0; i < endPointsCount; i++) {
      ActiveEntry endPoint = endPoints[i];
      Query3D* query = _queries + endPoint.Index;
      Entry3D* queryEntry = _entries + query->EntryIndex;

      if ((query->LayerMask & (1 << entry->Collider3D->Layer)) == 0)
        continue;

      // Same duplicate rule as in QueryCheckEntryList, but the bucket span that decides is the
      // query entry's.
      if (entryIsStart == false && (queryEntry->BucketIncrement == 1 ? queryEntry->BucketStart != bucket : queryEntry->BucketEnd != bucket))
        continue;

      if (entryMinOnAxis > endPoint.Max || entryMaxOnAxis < endPoint.Min)
        continue;

      if (entry->AABB.MinY > queryEntry->AABB.MaxY || queryEntry->AABB.MinY > entry->AABB.MaxY)
        continue;

      AddQueryItem(allocator, _buckets + bucket, bucketQueryManifolds + endPoint.Index, epIdx);
    }
  }

  /// <summary>
  /// Carries everything triangle traversal and its delegate need. MeshEntry, Tri and TriIndex are
  /// overwritten for each triangle just before the delegate runs; the other fields stay fixed for
  /// one query.
  /// </summary>
  private struct QueryContextInfo3D {
    public FrameThreadSafe               Frame;
    public Scene3D*                      Scene;
    public TriangleMesh                  SceneMesh;
    public HitCollection3D*              HitCollection;
    public Tls*                          CurrentTls;
    public Query3D*                      Query;
    public bool                          ComputeDetailedInfo;
    public Entry3D*                      QueryEntry;
    public Entry3D*                      MeshEntry;
    public TriangleCCW*                  Tri;
    public int                           TriIndex;
    public GJKSettings*                  GjkSettings;
    public int                           BroadphaseBucketIndex;
    public Bucket3D*                     BroadphaseBucket;
    public int*                          BroadphaseQueryBucketManifold;
  }

  /// <summary>
  /// Called once per candidate triangle, after the layer and trigger filters.
  /// </summary>
  private delegate void TriTraversalDelegate(ref QueryContextInfo3D info);

  /// <summary>
  /// Walks the scene mesh grid cell by cell along the segment from Start to End with a 3D DDA.
  /// Every triangle in each visited cell that passes the layer and trigger filters goes to
  /// triDelegate, at most once per call. For FirstHitOnly casts it stops as soon as a new hit
  /// cannot be beaten by cells further along.
  /// </summary>
  private static void TraverseSceneMeshLinecast(ref QueryContextInfo3D info, TriTraversalDelegate triDelegate) {
    var query = *info.Query;
    Assert.Check(query.Type == QueryType.Linecast);

    var start = query.Parameters.Linecast.Start;
    var end   = query.Parameters.Linecast.End;

    ref var overlapSequence = ref info.CurrentTls->OverlapSequence;
    // Bumping the thread's sequence gives this traversal a fresh stamp. A triangle whose mailbox
    // already holds the stamp was met in an earlier cell and is skipped, and the mailboxes never
    // need clearing between traversals.
    ulong sequence = ++overlapSequence;

    var scene = info.Frame.Context.Physics3D._scene3D;
    var hitCollection = info.HitCollection;
    int beforeCastCount = hitCollection != null ? hitCollection->Count : 0;

    var trianglesSequence = info.CurrentTls->GetTrianglesMailboxes(info.Frame.Context.Allocator, info.SceneMesh.TriangleCapacity);

    // World positions are turned into fixed-point cell coordinates by multiplying with the raw
    // inverse cell size and shifting 16 bits.
    long cellSizeInverseRaw = FP.RAW_ONE / info.SceneMesh.CellSize;
    FPVector3 scPos = default;
    scPos.X.RawValue = start.X.RawValue * cellSizeInverseRaw >> 16;
    scPos.Y.RawValue = start.Y.RawValue * cellSizeInverseRaw >> 16;
    scPos.Z.RawValue = start.Z.RawValue * cellSizeInverseRaw >> 16;
    FPVector3 ecPos = default;
    ecPos.X.RawValue = end.X.RawValue * cellSizeInverseRaw >> 16;
    ecPos.Y.RawValue = end.Y.RawValue * cellSizeInverseRaw >> 16;
    ecPos.Z.RawValue = end.Z.RawValue * cellSizeInverseRaw >> 16;
    // The integer cell index is the fixed-point cell coordinate shifted down 16 bits. Arithmetic
    // shift floors negative values, so -0.5 lands in cell -1.
    var scx = (int)(scPos.X.RawValue >> 16);
    var scy = (int)(scPos.Y.RawValue >> 16);
    var scz = (int)(scPos.Z.RawValue >> 16);
    var ecx = (int)(ecPos.X.RawValue >> 16);
    var ecy = (int)(ecPos.Y.RawValue >> 16);
    var ecz = (int)(ecPos.Z.RawValue >> 16);

    // i counts the cells to visit: 1 plus the cell distance on each axis. Example: start cell
    // (0,0,0) and end cell (3,-1,0) give i = 1 + 3 + 1 + 0 = 5.
    int i = 1;
    int stepX, stepY, stepZ;
    FPVector3 tDelta = default, tMax = default;
    // An axis with no movement gets long.MaxValue for tMax, so the branch below never steps along
    // it.
    if (end.X == start.X) {
      stepX = 1;
      tDelta.X.RawValue = long.MaxValue;
      tMax.X.RawValue = long.MaxValue;
    } else if (end.X > start.X) {
      stepX = 1;
      i += ecx - scx;
      // tDelta is the parametric step per cell crossed, and tMax the parameter at the next cell
      // boundary on that axis. The same scale applies on all three axes, so only their ordering
      // matters.
      tDelta.X.RawValue = 0x1_00000000L / (end.X.RawValue - start.X.RawValue);
      tMax.X.RawValue = (((long)(scx + 1) << 16) - scPos.X.RawValue) * tDelta.X.RawValue >> 16;
    } else {
      stepX = -1;
      i += scx - ecx;
      tDelta.X.RawValue = 0x1_00000000L / (start.X.RawValue - end.X.RawValue);
      tMax.X.RawValue = (scPos.X.RawValue - ((long)scx << 16)) * tDelta.X.RawValue >> 16;
    }

    if (end.Y == start.Y) {
      stepY = 1;
      tDelta.Y.RawValue = long.MaxValue;
      tMax.Y.RawValue = long.MaxValue;
    } else if (end.Y > start.Y) {
      stepY = 1;
      i += ecy - scy;
      tDelta.Y.RawValue = 0x1_00000000L / (end.Y.RawValue - start.Y.RawValue);
      tMax.Y.RawValue = (((long)(scy + 1) << 16) - scPos.Y.RawValue) * tDelta.Y.RawValue >> 16;
    } else {
      stepY = -1;
      i += scy - ecy;
      tDelta.Y.RawValue = 0x1_00000000L / (start.Y.RawValue - end.Y.RawValue);
      tMax.Y.RawValue = (scPos.Y.RawValue - ((long)scy << 16)) * tDelta.Y.RawValue >> 16;
    }

    if (end.Z == start.Z) {
      stepZ = 1;
      tDelta.Z.RawValue = long.MaxValue;
      tMax.Z.RawValue = long.MaxValue;
    } else if (end.Z > start.Z) {
      stepZ = 1;
      i += ecz - scz;
      tDelta.Z.RawValue = 0x1_00000000L / (end.Z.RawValue - start.Z.RawValue);
      tMax.Z.RawValue = (((long)(scz + 1) << 16) - scPos.Z.RawValue) * tDelta.Z.RawValue >> 16;
    } else {
      stepZ = -1;
      i += scz - ecz;
      tDelta.Z.RawValue = 0x1_00000000L / (start.Z.RawValue - end.Z.RawValue);
      tMax.Z.RawValue = (scPos.Z.RawValue - ((long)scz << 16)) * tDelta.Z.RawValue >> 16;
    }

    // Each pass handles the current cell, then moves to the neighbour whose boundary the line
    // reaches first.
    for (; i > 0; --i) {
      if (info.SceneMesh.TryGetTriangles(scx, scy, scz, out int* list, out int listCount)) {
        for (int l = 0; l < listCount; l++) {
          int t = list[l];

          // Triangle already handled in this traversal, because it spans several cells.
          if (trianglesSequence[t] == sequence)
            continue;
          trianglesSequence[t] = sequence;

          var tri = info.SceneMesh.GetTriangle(t);
          var meshEntry = scene->_entries + tri->StaticDataIndex;
          Assert.Check(meshEntry->Shape->_type == Shape3DType.Mesh);
          Assert.Check(meshEntry->StaticColliderIndex == tri->StaticDataIndex);

          // Triangles whose mesh collider layer is not in the query mask are skipped. Trigger
          // meshes are skipped unless the query asks for HitTriggers.
          if ((query.LayerMask & (1 << meshEntry->Collider3D->Layer)) == 0)
            continue;

          if (meshEntry->Collider3D->_isTrigger == 1 && (query.Options & QueryOptions.HitTriggers) == 0)
            continue;

          info.MeshEntry = meshEntry;
          info.Tri = tri;
          info.TriIndex = t;
          triDelegate(ref info);
        }
      }

      // For FirstHitOnly, any hit added since the cast began may allow an early exit.
      if (query.Parameters.Linecast.FirstHitOnly && info.HitCollection->Count > beforeCastCount) {
        // early exit
        bool canEarlyExit = false;
        for (int h = beforeCastCount; h < info.HitCollection->Count; ++h) {
          var hit = info.HitCollection->HitsBuffer + h;
          info.SceneMesh.ToCell(hit->Point, out var hitCellX, out var hitCellY, out var hitCellZ);
          // Stop when a new hit's cell lies at or behind the current cell on every axis, along the
          // direction of travel. Cells still to come lie further along the segment, so the hit
          // cannot be beaten.
          if ((hitCellX - scx) * stepX <= 0 && (hitCellY - scy) * stepY <= 0 && (hitCellZ - scz) * stepZ <= 0) {
            canEarlyExit = true;
            break;
          }
        }

        if (canEarlyExit) {
          break;
        }
      }

      // The smallest tMax picks the axis to step. A tie between X and Y falls to the Y/Z branch,
      // and a tie with Z steps Z.
      if (tMax.X < tMax.Y) {
        if (tMax.X < tMax.Z) {
          scx    += stepX;
          tMax.X += tDelta.X;
        } else {
          scz    += stepZ;
          tMax.Z += tDelta.Z;
        }
      } else if (tMax.Y < tMax.Z) {
        scy    += stepY;
        tMax.Y += tDelta.Y;
      } else {
        scz    += stepZ;
        tMax.Z += tDelta.Z;
      }
    }
  }
  
  /// <summary>
  /// DEBUG-only check that squaring the segment length fits in raw 64-bit arithmetic. The checked
  /// context makes the multiplications throw on overflow, and the catch turns that into an assert
  /// failure that names both endpoints.
  /// </summary>
  [Conditional("DEBUG")]
  private static void AssertLineSquaredMagnitudeInUsableRange(FPVector3 start, FPVector3 end) {
    FPVector3 delta = end - start;
    try {
      _ = FP.FromRaw(checked(
        (delta.X.RawValue * delta.X.RawValue >> 16) +
        (delta.Y.RawValue * delta.Y.RawValue >> 16) +
        (delta.Z.RawValue * delta.Z.RawValue >> 16)));
    } catch (OverflowException) {
      Assert.Fail($"An FP multiplication overflow occurred while computing the squared magnitude of a linecast query. Start {start}, End {end}");
    }
  }

  /// <summary>
  /// Like the linecast walk, but the cast shape has volume, so around each DDA cell it scans a cube
  /// of cells castRadiusCells deep on every side. Cells whose centre lies farther from the sweep
  /// line than the widened radius are dropped. After the first full cube, only the new slab on the
  /// face just stepped through is scanned.
  /// </summary>
  private static void TraverseSceneMeshShapeCast(ref QueryContextInfo3D info, TriTraversalDelegate triDelegate) {
    var query = *info.Query;
    Assert.Check(query.Type == QueryType.ShapeCast);

    var entry = *info.QueryEntry;

    var start = entry.Narrow.Position;
    var translation = query.Parameters.ShapeCast.Translation;
    var end = start + translation;

    ref var overlapSequence = ref info.CurrentTls->OverlapSequence;
    ulong sequence = ++overlapSequence;

    var scene = info.Frame.Context.Physics3D._scene3D;
    var hitCollection = info.HitCollection;
    int beforeCastCount = hitCollection != null ? hitCollection->Count : 0;

    var trianglesSequence = info.CurrentTls->GetTrianglesMailboxes(info.Frame.Context.Allocator, info.SceneMesh.TriangleCapacity);

    // Sweep direction
    var sweep = translation.Normalized;

    // Cast radius and number of cells
    FP radius = query.Parameters.ShapeCast.Shape.BroadRadius;
    // Number of cells the shape's broad radius can reach, plus one. Example: radius 1.5 with cell
    // size 1 gives 2.
    int castRadiusCells = (int)(radius.RawValue / info.SceneMesh.CellSize >> 16) + 1;
    radius.RawValue += info.SceneMesh.CellBroadRadius.RawValue * castRadiusCells;
    // The radius is widened by one cell broad radius per reach cell and then squared, so it can be
    // compared directly with squared distances below.
    radius = radius * radius;
    // stepX, stepY and stepZ start as the signed reach and are negated for negative movement. The
    // *Delta variables are the unit steps, ±1.
    int stepX = castRadiusCells;
    int stepY = castRadiusCells;
    int stepZ = castRadiusCells;

    long cellSizeInverseRaw = FP.RAW_ONE / info.SceneMesh.CellSize;
    FPVector3 scPos = default;
    scPos.X.RawValue = start.X.RawValue * cellSizeInverseRaw >> 16;
    scPos.Y.RawValue = start.Y.RawValue * cellSizeInverseRaw >> 16;
    scPos.Z.RawValue = start.Z.RawValue * cellSizeInverseRaw >> 16;
    FPVector3 ecPos = default;
    ecPos.X.RawValue = end.X.RawValue * cellSizeInverseRaw >> 16;
    ecPos.Y.RawValue = end.Y.RawValue * cellSizeInverseRaw >> 16;
    ecPos.Z.RawValue = end.Z.RawValue * cellSizeInverseRaw >> 16;
    var scx = (int)(scPos.X.RawValue >> 16);
    var scy = (int)(scPos.Y.RawValue >> 16);
    var scz = (int)(scPos.Z.RawValue >> 16);
    var ecx = (int)(ecPos.X.RawValue >> 16);
    var ecy = (int)(ecPos.Y.RawValue >> 16);
    var ecz = (int)(ecPos.Z.RawValue >> 16);

    int i = 1;

    int stepXDelta, stepYDelta, stepZDelta;
    FPVector3 tDelta = default, tMax = default;
    if (end.X == start.X) {
      stepXDelta = 1;
      tDelta.X.RawValue = long.MaxValue;
      tMax.X.RawValue = long.MaxValue;
    } else if (end.X > start.X) {
      stepXDelta = 1;
      i += ecx - scx;
      tDelta.X.RawValue = 0x1_00000000L / (end.X.RawValue - start.X.RawValue);
      tMax.X.RawValue = (((long)(scx + 1) << 16) - scPos.X.RawValue) * tDelta.X.RawValue >> 16;
    } else {
      stepX = -stepX;
      stepXDelta = -1;
      i += scx - ecx;
      tDelta.X.RawValue = 0x1_00000000L / (start.X.RawValue - end.X.RawValue);
      tMax.X.RawValue = (scPos.X.RawValue - ((long)scx << 16)) * tDelta.X.RawValue >> 16;
    }

    if (end.Y == start.Y) {
      stepYDelta = 1;
      tDelta.Y.RawValue = long.MaxValue;
      tMax.Y.RawValue = long.MaxValue;
    } else if (end.Y > start.Y) {
      stepYDelta = 1;
      i += ecy - scy;
      tDelta.Y.RawValue = 0x1_00000000L / (end.Y.RawValue - start.Y.RawValue);
      tMax.Y.RawValue = (((long)(scy + 1) << 16) - scPos.Y.RawValue) * tDelta.Y.RawValue >> 16;
    } else {
      stepY = -stepY;
      stepYDelta = -1;
      i += scy - ecy;
      tDelta.Y.RawValue = 0x1_00000000L / (start.Y.RawValue - end.Y.RawValue);
      tMax.Y.RawValue = (scPos.Y.RawValue - ((long)scy << 16)) * tDelta.Y.RawValue >> 16;
    }

    if (end.Z == start.Z) {
      stepZDelta = 1;
      tDelta.Z.RawValue = long.MaxValue;
      tMax.Z.RawValue = long.MaxValue;
    } else if (end.Z > start.Z) {
      stepZDelta = 1;
      i += ecz - scz;
      tDelta.Z.RawValue = 0x1_00000000L / (end.Z.RawValue - start.Z.RawValue);
      tMax.Z.RawValue = (((long)(scz + 1) << 16) - scPos.Z.RawValue) * tDelta.Z.RawValue >> 16;
    } else {
      stepZ = -stepZ;
      stepZDelta = -1;
      i += scz - ecz;
      tDelta.Z.RawValue = 0x1_00000000L / (start.Z.RawValue - end.Z.RawValue);
      tMax.Z.RawValue = (scPos.Z.RawValue - ((long)scz << 16)) * tDelta.Z.RawValue >> 16;
    }

    // The first cube runs from scx - stepX to scx + stepX inclusive, and xEnd is one past the far
    // side. Example: reach 1 moving +X from cell 0 scans x = -1 to 1, with xEnd 2; moving -X it
    // scans 1 down to -1, with xEnd -2.
    var xInitial = scx - stepX;
    var yInitial = scy - stepY;
    var zInitial = scz - stepZ;

    var xEnd = scx + stepX + stepXDelta;
    var yEnd = scy + stepY + stepYDelta;
    var zEnd = scz + stepZ + stepZDelta;

    for (; i > 0; --i) {
      // Move down the cells!
      for (var xx = xInitial; xx != xEnd; xx += stepXDelta) {
        for (var yy = yInitial; yy != yEnd; yy += stepYDelta) {
          for (var zz = zInitial; zz != zEnd; zz += stepZDelta) {
            if (info.SceneMesh.TryGetTriangles(xx, yy, zz, out int* list, out int listCount) == false)
              continue;

            // Offset from the start to the cell centre, minus its projection onto the sweep
            // direction, leaves the perpendicular offset. t is then reused as that offset's
            // squared length.
            FPVector3 p = new FPVector3(xx * info.SceneMesh.CellSize + info.SceneMesh.CellExtent, yy * info.SceneMesh.CellSize + info.SceneMesh.CellExtent, zz * info.SceneMesh.CellSize + info.SceneMesh.CellExtent) - start;
            FP t = (p.X * sweep.X + p.Y * sweep.Y + p.Z * sweep.Z);
            p.X -= t * sweep.X;
            p.Y -= t * sweep.Y;
            p.Z -= t * sweep.Z;

            t = (p.X * p.X + p.Y * p.Y + p.Z * p.Z);
            if (t > radius) {
              continue;
            }

            for (int l = 0; l < listCount; l++) {
              int itri = list[l];

              if (trianglesSequence[itri] == sequence)
                continue;
              trianglesSequence[itri] = sequence;

              var tri = info.SceneMesh.GetTriangle(itri);
              var meshEntry = scene->_entries + tri->StaticDataIndex;
              Assert.Check(meshEntry->Shape->_type == Shape3DType.Mesh);
              Assert.Check(meshEntry->StaticColliderIndex == tri->StaticDataIndex);

              if ((query.LayerMask & (1 << meshEntry->Collider3D->Layer)) == 0)
                continue;

              if (meshEntry->Collider3D->_isTrigger == 1 && (query.Options & QueryOptions.HitTriggers) == 0)
                continue;

              info.MeshEntry = meshEntry;
              info.Tri = tri;
              info.TriIndex = itri;
              triDelegate(ref info);
            }
          }
        }
      }

      if (query.Parameters.ShapeCast.FirstHitOnly && info.HitCollection->Count > beforeCastCount) {
        // early exit
        bool canEarlyExit = false;
        for (int h = beforeCastCount; h < info.HitCollection->Count; ++h) {
          var hit = info.HitCollection->HitsBuffer + h;
          info.SceneMesh.ToCell(hit->Point, out int hitCellX, out int hitCellY, out int hitCellZ);

          // A new hit within reach of the current cell on all axes, along the direction of travel,
          // lets a FirstHitOnly cast stop.
          if ((hitCellX - scx) * stepXDelta <= castRadiusCells && (hitCellY - scy) * stepYDelta <= castRadiusCells && (hitCellZ - scz) * stepZDelta <= castRadiusCells) {
            canEarlyExit = true;
            break;
          }
        }

        if (canEarlyExit) {
          break;
        }
      }

      // After a step only the leading slab is new. Example: reach 1, moving +X from scx 0 to 1,
      // makes xInitial 2 and xEnd 3, so only x = 2 is scanned while Y and Z keep their full range.
      if (tMax.X < tMax.Y) {
        if (tMax.X < tMax.Z) {
          scx      += stepXDelta;
          xEnd     += stepXDelta;
          xInitial = scx + stepX;
          yInitial = scy - stepY;
          zInitial = scz - stepZ;
          tMax.X   += tDelta.X;
        } else {
          scz      += stepZDelta;
          zEnd     += stepZDelta;
          xInitial = scx - stepX;
          yInitial = scy - stepY;
          zInitial = scz + stepZ;
          tMax.Z   += tDelta.Z;
        }
      } else if (tMax.Y < tMax.Z) {
        scy      += stepYDelta;
        yEnd     += stepYDelta;
        xInitial = scx - stepX;
        yInitial = scy + stepY;
        zInitial = scz - stepZ;
        tMax.Y   += tDelta.Y;
      } else {
        scz      += stepZDelta;
        zEnd     += stepZDelta;
        xInitial = scx - stepX;
        yInitial = scy - stepY;
        zInitial = scz + stepZ;
        tMax.Z   += tDelta.Z;
      }
    }
  }

  /// <summary>
  /// Resolves an overlap query whose shape is a compound by running it once per leaf shape. Nested
  /// compounds recurse, and each leaf is loaded into qEntry with InitShapeOverlapEntry before
  /// ResolveQuery. All results go into the same hit collection. When GetShapes returns false,
  /// nothing is resolved.
  /// </summary>
  private static void OverlapCompoundShape(FrameThreadSafe f, Scene3D* scene, Query3D* query, Entry3D* qEntry, HitCollection3D* hits, Shape3D* rootShape) {
    Assert.Check(rootShape->Type == Shape3DType.Compound);

    if (rootShape->Compound.GetShapes((FrameBase)f, out Shape3D* shapes, out int count)) {
      for (int s = 0; s < count; s++) {
        Shape3D* child = shapes + s;
        if (child->Type == Shape3DType.Compound) {
          OverlapCompoundShape(f, scene, query, qEntry, hits, child);
          continue;
        }

        InitShapeOverlapEntry(scene, query, child, qEntry);
        ResolveQuery(f, scene, hits, query, qEntry);
      }
    }
  }

  /// <summary>
  /// Visits every mesh grid cell covered by the query entry's AABB, Z outermost then Y then X.
  /// Triangles that pass the mailbox, layer, trigger and bounding-sphere tests go to triDelegate.
  /// </summary>
  private static void TraverseSceneMeshShapeOverlap(ref QueryContextInfo3D info, TriTraversalDelegate triDelegate) {
    Assert.Check(info.Query->Type == QueryType.ShapeOverlap);

    ref var overlapSequence = ref info.CurrentTls->OverlapSequence;
    ulong sequence = ++overlapSequence;

    var pos = info.QueryEntry->Narrow.Position;
    var radius = info.Query->Parameters.ShapeOverlap.Shape.BroadRadius;

    var bounds = info.SceneMesh.GetBounds(info.QueryEntry->AABB);

    var scene = info.Frame.Context.Physics3D._scene3D;
    var trianglesSequence = info.CurrentTls->GetTrianglesMailboxes(info.Frame.Context.Allocator, info.SceneMesh.TriangleCapacity);

    for (var zz = bounds.MinZ; zz <= bounds.MaxZ; ++zz) {
      for (var yy = bounds.MinY; yy <= bounds.MaxY; ++yy) {
        for (var xx = bounds.MinX; xx <= bounds.MaxX; ++xx) {
          if (info.SceneMesh.TryGetTriangles(xx, yy, zz, out int* list, out int listCount) == false)
            continue;
          for (int l = 0; l < listCount; l++) {
            int i = list[l];

            if (trianglesSequence[i] == sequence)
              continue;
            trianglesSequence[i] = sequence;

            var tri = info.SceneMesh.GetTriangle(i);
            var meshEntry = scene->_entries + tri->StaticDataIndex;
            Assert.Check(meshEntry->Shape->_type == Shape3DType.Mesh);
            Assert.Check(meshEntry->StaticColliderIndex == tri->StaticDataIndex);

            if ((info.Query->LayerMask & (1 << meshEntry->Collider3D->Layer)) == 0)
              continue;

            if (meshEntry->Collider3D->_isTrigger == 1 && (info.Query->Options & QueryOptions.HitTriggers) == 0)
              continue;

            // Sphere test in raw units. Example: triangle radius 1 (65536) and query radius 0.5
            // (32768) sum to 98304, and squaring then shifting gives 147456 (2.25). A triangle
            // centre at squared distance 2.5 is skipped.
            var sq = (tri->Center - pos).SqrMagnitude.RawValue;
            var broadRadius = tri->BroadRadius.RawValue + radius.RawValue;
            var broadRadiusSquared = broadRadius * broadRadius >> 16;
            if (broadRadiusSquared < sq)
              continue;

            info.MeshEntry = meshEntry;
            info.Tri = tri;
            info.TriIndex = i;
            triDelegate(ref info);
          }
        }
      }
    }
  }

  /// <summary>
  /// Runs exact narrow-phase checks on a bucket's trigger, collision and triangle manifolds,
  /// marking failures Ignore. The loop visits every bucket, but starts at start and wraps around,
  /// so tasks begin in different buckets. Within a bucket, indices come from the
  /// GetNext...ToProcess methods, which read the ProcessCount fields reset to 1 in
  /// ResetBucketsAndTls.
  /// </summary>
  private static void Task_NarrowPhase(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Bucket3D* buckets = scene->_buckets;

    var mesh = frame.Context.Physics3D._sceneMesh;
    for (int i = 0; i < scene->_bucketsCount; i++) {
      int index = (start + i) % scene->_bucketsCount;
      Bucket3D* bucket = buckets + index;

      ManifoldData3D* triggerManifolds = bucket->TriggerManifoldsBuffer.GetBuffer<ManifoldData3D>(out int triggerManifoldsCount);
      ManifoldData3D* triangleTriggerManifolds = bucket->TriangleTriggerManifoldsBuffer.GetBuffer<ManifoldData3D>(out int triangleTriggerManifoldsCount);

      for (int m = bucket->GetNextTriggerManifoldToProcess(); m < triggerManifoldsCount; m = bucket->GetNextTriggerManifoldToProcess()) {
        var manifold = triggerManifolds + m;

        if (manifold->Ignore) {
          // The manifold was ignored by the callbacks.
          continue;
        }

        var entry = manifold->GetEntryB(scene);
        // A trigger against a mesh is a head manifold with its triangle candidates chained through
        // NextInMesh in the triangle trigger buffer. The head is ignored unless some triangle
        // passes. The first passing triangle supplies the time of impact and stops the walk.
        if (entry->Shape->_type == Shape3DType.Mesh) {
          manifold->Ignore = true;
          var manifoldTriangle = manifold;

          while (manifoldTriangle->NextInMesh != 0) {
            manifoldTriangle = triangleTriggerManifolds + manifoldTriangle->NextInMesh;

            Assert.Check(manifoldTriangle->TriIndex != 0, manifoldTriangle->TriIndex);
            CollisionManifold3D triMeshManifold = default;
            triMeshManifold.SetEntries(scene, manifoldTriangle->EntryIndexA, manifoldTriangle->EntryIndexB, manifoldTriangle->TriIndex, true);
            var meshInfo = new CollisionManifoldInfo3D {
              Manifold = &triMeshManifold,
              EntryA = triMeshManifold.GetEntryA(scene),
              EntryB = triMeshManifold.GetEntryB(scene),
              Tri = mesh.GetTriangle(triMeshManifold.TriIndex),
            };

            if (NarrowChecks.Check(frame, scene, &meshInfo, false)) {
              manifold->TimeOfImpact = triMeshManifold.TimeOfImpact;
              manifold->Ignore       = false;
              break;
            }
          }
        } else {
          Assert.Check(entry->Shape->_type != Shape3DType.Mesh);
          Assert.Check(manifold->TriIndex == 0);

          CollisionManifold3D triggerManifold = default;
          // Non-mesh pairs always use triangle index 0.
          triggerManifold.SetEntries(scene, manifold->EntryIndexA, manifold->EntryIndexB, 0, true);

          var triggerInfo = new CollisionManifoldInfo3D {
            Manifold = &triggerManifold,
            EntryA = triggerManifold.GetEntryA(scene),
            EntryB = triggerManifold.GetEntryB(scene),
            Tri    = default,
          };

          if (NarrowChecks.Check(frame, scene, &triggerInfo, false)) {
            manifold->TimeOfImpact = triggerManifold.TimeOfImpact;
          } else {
            manifold->Ignore = true;
          }
        }
      }

      // Collision manifolds get the full check (last argument true). A pass guarantees at least
      // one contact and a non-negative penetration; a failure is ignored from then on.
      for (int m = bucket->GetNextCollisionManifoldToProcess(); m < bucket->CollisionManifoldsCount; m = bucket->GetNextCollisionManifoldToProcess()) {
        CollisionManifold3D* manifold = bucket->CollisionManifolds + m;
        Assert.Check(manifold->NextInMesh == 0);
        Assert.Check(manifold->TriIndex == 0);

        var collisionInfo = new CollisionManifoldInfo3D {
          Manifold = manifold,
          EntryA   = manifold->GetEntryA(scene),
          EntryB   = manifold->GetEntryB(scene),
          Tri      = default,
        };

        if (NarrowChecks.Check(frame, scene, &collisionInfo, true)) {
          Assert.Check(manifold->ContactPointsCount > 0);
          Assert.Check(manifold->Penetration.RawValue >= 0);
        } else {
          manifold->Ignore = true;
        }
      }

      // Triangle manifolds belong to mesh pairs. Each is checked against its own triangle from the
      // scene mesh, and mesh heads are resolved later by Task_NarrowPhaseMeshes.
      for (int m = bucket->GetNextTriangleManifoldToProcess(); m < bucket->TriangleCollisionManifoldsCount; m = bucket->GetNextTriangleManifoldToProcess()) {
        CollisionManifold3D* manifold = bucket->TriangleCollisionManifolds + m;
        Assert.Check(manifold->TriIndex != 0);

        var collisionInfo = new CollisionManifoldInfo3D {
          Manifold = manifold,
          EntryA   = manifold->GetEntryA(scene),
          EntryB   = manifold->GetEntryB(scene),
          Tri      = mesh.GetTriangle(manifold->TriIndex),
        };

        if (NarrowChecks.Check(frame, scene, &collisionInfo, true)) {
          Assert.Check(manifold->ContactPointsCount > 0);
          Assert.Check(manifold->Penetration.RawValue >= 0);
        } else {
          manifold->Ignore = true;
        }
      }
    }
  }

  /// <summary>
  /// Must run after the triangle manifolds were checked. For each mesh head it rebuilds the
  /// NextInMesh chain so it links only triangles still not ignored, and sets the head's time of
  /// impact to the smallest among them. A head with no triangle left is ignored.
  /// </summary>
  private static void Task_NarrowPhaseMeshes(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Bucket3D* buckets = scene->_buckets;

    for (int i = 0; i < scene->_bucketsCount; i++) {
      int index = (start + i) % scene->_bucketsCount;
      Bucket3D* bucket = buckets + index;

      for (int m = bucket->GetNextMeshManifoldToProcess(); m < bucket->MeshCollisionManifoldsCount; m = bucket->GetNextMeshManifoldToProcess()) {
        CollisionManifold3D* meshManifold = bucket->MeshCollisionManifolds + m;
        if (meshManifold->Ignore) {
          // The manifold was ignored by the callbacks.
          continue;
        }

        CollisionManifold3D* prevMeshTriangleManifold = meshManifold;
        int meshTriManifoldIdx = meshManifold->NextInMesh;

        // Starts at the largest usable value so any kept triangle lowers it.
        meshManifold->TimeOfImpact = FP.UseableMax;

        // Example: chain head→3→5→7 with 5 ignored. 3 is kept and linked. At 5, 3's link is cut to
        // 0 and the walk moves on to 7, which is kept, so 3 links to 7. The result is head→3→7.
        while (meshTriManifoldIdx != 0) {
          CollisionManifold3D* meshTriManifold = bucket->TriangleCollisionManifolds + meshTriManifoldIdx;
          if (meshTriManifold->Ignore == false) {
            if (meshTriManifold->TimeOfImpact < meshManifold->TimeOfImpact) {
              meshManifold->TimeOfImpact = meshTriManifold->TimeOfImpact;
            }

            prevMeshTriangleManifold->NextInMesh = meshTriManifoldIdx;
            prevMeshTriangleManifold = meshTriManifold;
            meshTriManifoldIdx = meshTriManifold->NextInMesh;
          } else {
            prevMeshTriangleManifold->NextInMesh = 0;
            meshTriManifoldIdx = meshTriManifold->NextInMesh;
          }
        }

        if (meshManifold->NextInMesh == 0) {
          meshManifold->Ignore = true;
        }
      }
    }
  }

  /// <summary>
  /// Delivers user collision and trigger callbacks on thread 0 only, since they run user code
  /// against the frame. It walks every bucket's collision, mesh and trigger manifolds, then every
  /// dynamic entry's callback list to send exit events and prune finished contacts. Before any
  /// callback runs, the stored entity state is used as is; after one has, each pair is
  /// re-validated.
  /// </summary>
  private static void Task_Callbacks(FrameThreadSafe frame, int start, int count, void* arg) {
    Assert.Check(frame.Thread == 0);

    Scene3D* scene = (Scene3D*)arg;
    Bucket3D* buckets = scene->_buckets;

    ICollisionCallbacks3D callbacks = frame.Context.Physics3D._callbacks;
    FrameBase frameUnsafe = (FrameBase)frame;

    int callbacksComponentIdx = ComponentTypeId<PhysicsCallbacks3D>.Id;
    ComponentSet minComponentSet = scene->_minComponentSet;

    TriangleMesh mesh = frame.Context.Physics3D._sceneMesh;
    // The current map is looked up once and passed to static and mesh handlers, so their callback
    // data can refer to map colliders.
    Map map = frame.FindAsset<Map>(scene->CurrentMap.Id);

    for (int i = 0; i < scene->_bucketsCount; i++) {
      Bucket3D* bucket = buckets + i;

      for (int m = 1; m < bucket->CollisionManifoldsCount; ++m) {
        CollisionManifold3D* manifold = bucket->CollisionManifolds + m;
        if (manifold->Ignore)
          continue;

        // CCD manifolds are left for the separate CCD callback pass.
        if (manifold->UsesCcd) {
          // Callbacks for one time CCD manifolds are called below 
          continue;
        }

        var entryA = manifold->GetEntryA(scene);
        var entryB = manifold->GetEntryB(scene);

        // Re-validation is gated on _callbacksWereCalled. Until a callback has run, no user code
        // has had a chance to destroy entities or change components.
        if (scene->_callbacksWereCalled && CheckIgnoreCollisionManifold(frame, frameUnsafe, minComponentSet, callbacksComponentIdx, (ManifoldData3D*)manifold, entryA, entryB))
          continue;

        if (manifold->IsDynamic) {
          HandleDynamicCollision(frameUnsafe, callbacks, manifold, entryA, entryB, ref scene->_callbacksWereCalled);
        } else {
          HandleStaticCollision(frameUnsafe, callbacks, map, manifold, entryA, entryB, ref scene->_callbacksWereCalled);
        }
      }

      // A mesh manifold always pairs a dynamic entry A with a static mesh entry B, as the asserts
      // below check.
      for (int m = 1; m < bucket->MeshCollisionManifoldsCount; ++m) {
        CollisionManifold3D* manifold = bucket->MeshCollisionManifolds + m;
        if (manifold->Ignore)
          continue;

        if (manifold->UsesCcd) {
          // Callbacks for one time CCD manifolds are called below 
          continue;
        }

        var entryA = manifold->GetEntryA(scene);
        var entryB = manifold->GetEntryB(scene);

        Assert.Check(entryA->IsDynamic);
        Assert.Check(!entryB->IsDynamic);
        Assert.Check(entryB->Shape->_type == Shape3DType.Mesh);

        if (scene->_callbacksWereCalled && CheckIgnoreMeshCollisionManifold(frame, frameUnsafe, minComponentSet, callbacksComponentIdx, (ManifoldData3D*)manifold, entryA))
          continue;

        HandleMeshCollision(frameUnsafe, callbacks, map, mesh, manifold, entryA, entryB, bucket->TriangleCollisionManifolds, ref scene->_callbacksWereCalled);
      }

      // Triggers
      ManifoldData3D* triggerManifolds = bucket->TriggerManifoldsBuffer.GetBuffer<ManifoldData3D>(out int triggerManifoldCount);
      // Starts at 1 because slot 0 of the trigger buffer is the null slot.
      for (int m = 1; m < triggerManifoldCount; ++m) {
        ManifoldData3D* triggerManifold = triggerManifolds + m;
        if (triggerManifold->Ignore)
          continue;

        if (triggerManifold->UsesCcd) {
          // Callbacks for one time CCD manifolds are called below 
          continue;
        }

        var entryA = triggerManifold->GetEntryA(scene);
        var entryB = triggerManifold->GetEntryB(scene);

        if (scene->_callbacksWereCalled && CheckIgnoreTriggerManifold(frame, frameUnsafe, minComponentSet, callbacksComponentIdx, triggerManifold, entryA, entryB))
          continue;

        if (triggerManifold->IsDynamic) {
          HandleDynamicTrigger(frameUnsafe, callbacks, triggerManifold, entryA, entryB, ref scene->_callbacksWereCalled);
        } else {
          HandleStaticTrigger(frameUnsafe, callbacks, map, triggerManifold, entryA, entryB, ref scene->_callbacksWereCalled);
        }
      }
    }

    // Loop CallbackList to check for removed entities, triggers, also sleeping
    int dynamicEntriesCount = scene->DynamicEntriesCount;
    // Compound children share the root's Callbacks pointer and are skipped by the test below, so
    // each entity's list is processed once. Sleeping bodies are skipped so their contacts are
    // neither ended nor pruned.
    Entry3D* entry = scene->DynamicEntries;
    for (int i = 0; i < dynamicEntriesCount; ++i, ++entry) {
      if (entry->Callbacks == default || entry->Callbacks->ListCount == 0 || entry->CompoundRootIndex >= 0)
        continue;

      if (entry->Body3D != default && entry->Body3D->IsSleeping)
        continue;

      PhysicsCallbacks3D* callbacksComp = entry->Callbacks;
      PhysicsCommon.CollisionCallbackInfo* infoPtr = (PhysicsCommon.CollisionCallbackInfo*)frame.Void(callbacksComp->ListBufferPtr);

      int j = 0;
      while (j < callbacksComp->ListCount) {
        Assert.Check(frame.Exists(entry->Ref));

        // Once user code has run, an entity that lost a required component or had its collider
        // disabled has its whole list dropped and its entry ignored.
        if (scene->_callbacksWereCalled && (!frameUnsafe._componentMasks[entry->Ref.Index].IsSupersetOf(scene->_minComponentSet) || entry->Collider3D->Enabled == false)) {
          // The collider was removed.
          callbacksComp->ListCount = 0;
          entry->Ignore = true;
          break;
        }

        // Exit events are only considered when at least one exit flag is set. Inactive records are
        // still removed either way.
        bool checkForExit = (callbacksComp->Flags & (CallbackFlags.OnDynamicCollisionExit | CallbackFlags.OnStaticCollisionExit | CallbackFlags.OnDynamicTriggerExit | CallbackFlags.OnStaticTriggerExit)) != 0;

        PhysicsCommon.CollisionCallbackInfo* info = infoPtr + j;
        // An active record was refreshed this step. Its flag is cleared so it must be refreshed
        // again next step, unless the other entity is a sleeping body; then the flag stays set and
        // the contact survives without refresh.
        if (info->IsActive) {
          if (frame.TryGetPointer(info->Entity, out PhysicsBody3D* body3D) == false || body3D->IsSleeping == false) {
            // Can't be iterated anymore since the handles can be dead already
            // And because once it's serialized, the manifold is gone.
            info->IsActive = false;
          }

          ++j;
          continue;
        }

        if (checkForExit) {
          if (info->IsStatic) {
            // A static exit fires only if a static exit flag is set, the record belongs to the
            // current map, and the pair is not trigger-with-trigger.
            if (((callbacksComp->Flags & (CallbackFlags.OnStaticCollisionExit | CallbackFlags.OnStaticTriggerExit)) != 0 && scene->CurrentMap.Id.Value == info->MapGuid.Value) && (entry->Collider3D->IsTrigger && info->IsStaticTrigger) == false) {
              // XOR: exactly one side is a trigger, so this is a trigger exit. Otherwise it is a
              // collision exit.
              if (entry->Collider3D->IsTrigger ^ info->IsStaticTrigger) {
                if ((callbacksComp->Flags & CallbackFlags.OnStaticTriggerExit) == CallbackFlags.OnStaticTriggerExit) {
                  callbacks.OnTriggerExit3D(frameUnsafe, new ExitInfo3D(map, entry->Ref, info->StaticColliderIndex));
                  scene->_callbacksWereCalled = true;
                }
              } else if ((callbacksComp->Flags & CallbackFlags.OnStaticCollisionExit) == CallbackFlags.OnStaticCollisionExit && frame.TryGetPointer(entry->Ref, out PhysicsBody3D* body) && body->Status != 0 && (body->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0) {
                // Collision exits need the entity's own body to have non-zero status and not be
                // kinematic.
                callbacks.OnCollisionExit3D(frameUnsafe, new ExitInfo3D(map, entry->Ref, info->StaticColliderIndex));
                scene->_callbacksWereCalled = true;
              }
            }
          } else {
            // Dynamic exits need the other entity alive, still carrying the required components,
            // and its collider enabled.
            if (((callbacksComp->Flags & (CallbackFlags.OnDynamicCollisionExit | CallbackFlags.OnDynamicTriggerExit)) != 0 && frame.Exists(info->Entity)) && frameUnsafe._componentMasks[info->Entity.Index].IsSupersetOf(scene->_minComponentSet)) {
              PhysicsCollider3D* collider = frameUnsafe.GetPointer<PhysicsCollider3D>(info->Entity);
              if (collider->Enabled && (entry->Collider3D->IsTrigger && collider->IsTrigger) == false) {
                if (entry->Collider3D->IsTrigger ^ collider->IsTrigger) {
                  if ((callbacksComp->Flags & CallbackFlags.OnDynamicTriggerExit) == CallbackFlags.OnDynamicTriggerExit) {
                    callbacks.OnTriggerExit3D(frameUnsafe, new ExitInfo3D(map, entry->Ref, info->Entity));
                    scene->_callbacksWereCalled = true;
                  }
                } else if ((callbacksComp->Flags & CallbackFlags.OnDynamicCollisionExit) == CallbackFlags.OnDynamicCollisionExit) {
                  // Fires when either body has non-zero status and is not kinematic. If the other
                  // body is asleep, the record is marked active and kept instead, so no exit is
                  // sent while it sleeps.
                  if ((frame.TryGetPointer(info->Entity, out PhysicsBody3D* body) && body->Status != 0 && (body->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0) || frame.TryGetPointer(entry->Ref, out PhysicsBody3D* body2) && body2->Status != 0 && (body2->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0) {
                    if (body != default && body->IsSleeping) {
                      info->IsActive = true;
                      ++j;
                      continue;
                    }

                    callbacks.OnCollisionExit3D(frameUnsafe, new ExitInfo3D(map, entry->Ref, info->Entity));
                    scene->_callbacksWereCalled = true;
                  }
                }
              }
            }
          }
        }

        // Every record reaching this point is removed by moving the last record into slot j. j is
        // not advanced, so the moved record is checked next. Example: list a,b,c with a removed
        // becomes c,b.
        if (callbacksComp->ListCount > 0) {
          if (j < (--callbacksComp->ListCount)) {
            infoPtr[j] = infoPtr[callbacksComp->ListCount];
          }
        }
      }
    }
  }

  /// <summary>
  /// Re-validates a trigger pair after user code ran. A side with no entity (Raw 0, a static) is
  /// never ignored for lifecycle reasons. The entry Ignore flags only ever turn on here. The
  /// manifold is also ignored when both or neither side is a trigger, since a callback may have
  /// switched IsTrigger.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static bool CheckIgnoreTriggerManifold(FrameThreadSafe frame, FrameBase frameUnsafe, ComponentSet minComponentSet, int callbacksComponentIdx, ManifoldData3D* m, Entry3D* entryA, Entry3D* entryB) {
    var refA = entryA->Ref;
    var refB = entryB->Ref;

    entryA->Ignore |= (refA.Raw != default && (frame.Exists(refA) == false || frameUnsafe._componentMasks[refA.Index].IsSupersetOf(minComponentSet) == false || entryA->Collider3D->Enabled == false));
    entryB->Ignore |= (refB.Raw != default && (frame.Exists(refB) == false || frameUnsafe._componentMasks[refB.Index].IsSupersetOf(minComponentSet) == false || entryB->Collider3D->Enabled == false));
    // When the pair survives, a Callbacks pointer that disagrees with the component mask is
    // re-read, because user code may have added or removed PhysicsCallbacks3D.
    if (entryA->Ignore || entryB->Ignore || (entryA->Collider3D->IsTrigger == entryB->Collider3D->IsTrigger)) {
      m->Ignore = true;
      return true;
    } else {
      // Check for dirty callbacks component
      if ((entryA->Callbacks != default) ^ frameUnsafe._componentMasks[refA.Index].IsSet(callbacksComponentIdx))
        frame.TryGetPointer(refA, out entryA->Callbacks);
      if ((entryB->Callbacks != default) ^ frameUnsafe._componentMasks[refB.Index].IsSet(callbacksComponentIdx))
        frame.TryGetPointer(refB, out entryB->Callbacks);
      return false;
    }
  }

  /// <summary>
  /// Collision version of the check. A side that became a trigger also ignores its entry. The body
  /// condition parses as "either entry ignored, OR (A lacks an active non-kinematic body AND B
  /// lacks one)", so at least one side must be a moving dynamic body.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static bool CheckIgnoreCollisionManifold(FrameThreadSafe frame, FrameBase frameUnsafe, ComponentSet minComponentSet, int callbacksComponentIdx, ManifoldData3D* m, Entry3D* entryA, Entry3D* entryB) {
    var refA = entryA->Ref;
    var refB = entryB->Ref;

    entryA->Ignore |= (refA.Raw != default && (frame.Exists(refA) == false || frameUnsafe._componentMasks[refA.Index].IsSupersetOf(minComponentSet) == false || entryA->Collider3D->Enabled == false || entryA->Collider3D->IsTrigger));
    entryB->Ignore |= (refB.Raw != default && (frame.Exists(refB) == false || frameUnsafe._componentMasks[refB.Index].IsSupersetOf(minComponentSet) == false || entryB->Collider3D->Enabled == false || entryB->Collider3D->IsTrigger));
    if (entryA->Ignore || entryB->Ignore || (refA.Raw == default || frame.TryGetPointer(refA, out PhysicsBody3D* bodyA) == false || bodyA->Status == 0 || (bodyA->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == PhysicsBody3D.ConfigFlags.IsKinematic) && (refB.Raw == default || frame.TryGetPointer(refB, out PhysicsBody3D* bodyB) == false || bodyB->Status == 0 || (bodyB->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == PhysicsBody3D.ConfigFlags.IsKinematic)) {
      m->Ignore = true;
      return true;
    } else {
      // Check for dirty callbacks component
      if ((entryA->Callbacks != default) ^ frameUnsafe._componentMasks[refA.Index].IsSet(callbacksComponentIdx))
        frame.TryGetPointer(refA, out entryA->Callbacks);
      if ((entryB->Callbacks != default) ^ frameUnsafe._componentMasks[refB.Index].IsSet(callbacksComponentIdx))
        frame.TryGetPointer(refB, out entryB->Callbacks);
      return false;
    }
  }

  /// <summary>
  /// Mesh version. Only the dynamic side A is checked, since the static mesh side has no entity,
  /// and A alone must have an active non-kinematic body.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static bool CheckIgnoreMeshCollisionManifold(FrameThreadSafe frame,  FrameBase frameUnsafe, ComponentSet minComponentSet, int callbacksComponentIdx, ManifoldData3D* m, Entry3D* entryA) {
    var refA = entryA->Ref;

    Assert.Check(refA.Raw != default);
    entryA->Ignore |= (frame.Exists(refA) == false || frameUnsafe._componentMasks[refA.Index].IsSupersetOf(minComponentSet) == false || entryA->Collider3D->Enabled == false || entryA->Collider3D->IsTrigger);
    if (entryA->Ignore || frame.TryGetPointer(refA, out PhysicsBody3D* bodyA) == false || bodyA->Status == 0 || (bodyA->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == PhysicsBody3D.ConfigFlags.IsKinematic) {
      m->Ignore = true;
      return true;
    } else {
      // Check for dirty callbacks component
      if ((entryA->Callbacks != default) ^ frameUnsafe._componentMasks[refA.Index].IsSet(callbacksComponentIdx))
        frame.TryGetPointer(refA, out entryA->Callbacks);
      return false;
    }
  }
  
  /// <summary>
  /// Sends dynamic trigger callbacks to each side that has a callbacks component with flags, first
  /// A, then B. Enter fires only when the other entity is not yet in the list. Then the list is
  /// updated: an existing record is marked active, and a new one is added.
  /// </summary>
  private static void HandleDynamicTrigger(FrameBase f, ICollisionCallbacks3D callbacks, ManifoldData3D* manifold, Entry3D* entryA, Entry3D* entryB, ref bool callbacksCalled) {
    Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
    Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
    Assert.Check(manifold->IsDynamic);
    Assert.Check(manifold->IsTrigger);

    bool checkingForEnterA = false, checkingForEnterB = false;
    bool addToListA = false, addToListB = false;
    int entryActiveIdxA = 0, entryActiveIdxB = 0;

    // CallbackFlags = OnDynamicTrigger
    // Keeps sending event while triggered.

    // CallbackFlags = OnDynamicTriggerEnter
    // Sends events once per start of collision (first time collider triggers).

    // CallbackFlags = OnDynamicTriggerExit
    // Sends events once per end of collision (first time collider stops triggering).

    PhysicsCallbacks3D* callbacksA = entryA->Callbacks;
    if (callbacksA != default && callbacksA->Flags != default) {
      var info = new TriggerInfo3D(manifold, entryA, entryB, default, false, false);

      // The list is only consulted when enter or exit tracking is on; pure per-step OnTrigger
      // needs no list.
      checkingForEnterA = (callbacksA->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != default;
      if (checkingForEnterA) {
        addToListA   = callbacksA->IsCollidingWith(f, entryB->Ref, out entryActiveIdxA) == false;
        if (addToListA && (callbacksA->Flags & CallbackFlags.OnDynamicTriggerEnter) == CallbackFlags.OnDynamicTriggerEnter) {
          callbacks.OnTriggerEnter3D(f, info);
          callbacksCalled = true;
        }
      }

      if ((callbacksA->Flags & CallbackFlags.OnDynamicTrigger) == CallbackFlags.OnDynamicTrigger) {
        callbacks.OnTrigger3D(f, info);
        callbacksCalled = true;
      }
    }

    PhysicsCallbacks3D* callbacksB = entryB->Callbacks;
    if (callbacksB != default && callbacksB->Flags != default) {
      // Same info as A's except the last argument, which differs between A's view and B's view.
      var info = new TriggerInfo3D(manifold, entryA, entryB, default, false, true);

      checkingForEnterB = (callbacksB->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != default;
      if (checkingForEnterB) {
        addToListB = callbacksB->IsCollidingWith(f, entryA->Ref, out entryActiveIdxB) == false;
        if (addToListB && (callbacksB->Flags & CallbackFlags.OnDynamicTriggerEnter) == CallbackFlags.OnDynamicTriggerEnter) {
          callbacks.OnTriggerEnter3D(f, info);
          callbacksCalled = true;
        }
      }

      if ((callbacksB->Flags & CallbackFlags.OnDynamicTrigger) == CallbackFlags.OnDynamicTrigger) {
        callbacks.OnTrigger3D(f, info);
        callbacksCalled = true;
      }
    }

    // Both Ignore and the flags are read again after the callbacks. A callback can ignore the
    // manifold or change flags, and then the list must not be updated.
    if (manifold->Ignore == false) {
      if (checkingForEnterA && (callbacksA->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != default) {
        // Update
        if (addToListA == false) {
          callbacksA->SetEntryIsActive(f, entryActiveIdxA, true);
        } else {
          callbacksA->AddCollision(f, entryB->Ref);
        }
      }

      if (checkingForEnterB && (callbacksB->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != default) {
        // update B props
        if (addToListB == false) {
          callbacksB->SetEntryIsActive(f, entryActiveIdxB, true);
        } else {
          callbacksB->AddCollision(f, entryA->Ref);
        }
      }
    }
  }
  
  /// <summary>
  /// Finds which side is dynamic and sends static trigger callbacks only to it. The static side has
  /// no entity and is recorded by the map's Guid plus its static collider index. Enter, per-step
  /// and list update follow the same order as HandleDynamicTrigger.
  /// </summary>
  private static void HandleStaticTrigger(FrameBase f, ICollisionCallbacks3D callbacks, Map map, ManifoldData3D* manifold, Entry3D* entryA, Entry3D* entryB, ref bool callbacksCalled) {
    Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
    Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
    Assert.Check(manifold->IsDynamic == false);
    Assert.Check(manifold->IsTrigger);

    // CallbackFlags = OnStaticTrigger
    // Keeps sending event while triggered.

    // CallbackFlags = OnStaticTriggerEnter
    // Sends events once per start of collision (first time collider triggers).

    // CallbackFlags = OnStaticTriggerExit
    // Sends events once per end of collision (first time collider stops triggering).

    // Callbacks when colliding with a static
    PhysicsCallbacks3D* callbacksDynamic;
    Entry3D* static_;
    bool dynamicIsEntryB;
    if (entryA->IsDynamic) {
      callbacksDynamic = entryA->Callbacks;
      static_          = entryB;
      dynamicIsEntryB  = false;
    } else {
      callbacksDynamic = entryB->Callbacks;
      static_          = entryA;
      dynamicIsEntryB  = true;
    }

    // The static side must have no valid entity and a non-negative static collider index.
    Assert.Check(static_->Ref.IsValid == false && static_->StaticColliderIndex >= 0, static_->Ref, static_->StaticColliderIndex);

    if (callbacksDynamic == default || callbacksDynamic->Flags == default)
      return;

    var info = new TriggerInfo3D(manifold, entryA, entryB, map, true, dynamicIsEntryB);

    bool checkingForEnter = (callbacksDynamic->Flags & (CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit)) != default;
    bool isCollidingWith = false;
    int entryActiveIdx = 0;
    if (checkingForEnter) {
      // Lookup is by map Guid and collider index, so records from a different map never match.
      isCollidingWith = callbacksDynamic->IsCollidingWith(f, map.Guid, static_->StaticColliderIndex, out entryActiveIdx);
      if (isCollidingWith == false && (callbacksDynamic->Flags & CallbackFlags.OnStaticTriggerEnter) == CallbackFlags.OnStaticTriggerEnter) {
        callbacks.OnTriggerEnter3D(f, info);
        callbacksCalled = true;
      }
    }

    if ((callbacksDynamic->Flags & CallbackFlags.OnStaticTrigger) == CallbackFlags.OnStaticTrigger) {
      callbacks.OnTrigger3D(f, info);
      callbacksCalled = true;
    }

    // Checked after the callbacks for the same reason as in the dynamic handlers. New records
    // store the static collider's trigger flag.
    if (manifold->Ignore == false && checkingForEnter && (callbacksDynamic->Flags & (CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit)) != default) {
      //update A props
      if (isCollidingWith) {
        callbacksDynamic->SetEntryIsActive(f, entryActiveIdx, true);
      } else {
        callbacksDynamic->AddCollision(f, map.Guid, static_->StaticColliderIndex, static_->Collider3D->IsTrigger);
      }
    }
  }

  /// <summary>
  /// Same enter / per-step / list-update sequence as HandleDynamicTrigger, using the collision
  /// flags and events. isMesh stays false and no triangle data is passed.
  /// </summary>
  private static void HandleDynamicCollision(FrameBase f, ICollisionCallbacks3D callbacks, CollisionManifold3D* manifold, Entry3D* entryA, Entry3D* entryB, ref bool callbacksCalled) {
    Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
    Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
    Assert.Check(manifold->IsDynamic);

    bool checkingForEnterA = false, checkingForEnterB = false;
    bool addToListA = false, addToListB = false;
    int entryActiveIdxA = 0, entryActiveIdxB = 0;

    // OnDynamicCollision, OnDynamicCollisionEnter and OnDynamicCollisionExit are similar trigger mechanics
    // meaning that when a dynamic collider collides with another dynamic collider:

    // CallbackFlags = OnDynamicCollision
    // Keeps sending event while triggered.

    // CallbackFlags = OnDynamicCollisionEnter
    // Sends events once per start of collision.

    // CallbackFlags = OnDynamicCollisionExit
    // Sends events once per end of collision.

    bool isMesh = false;
    
    PhysicsCallbacks3D* callbacksA = entryA->Callbacks;
    if (callbacksA != default && callbacksA->Flags != default) {
      var info = new CollisionInfo3D(manifold, entryA, entryB, default, default, false, false, isMesh, default);

      checkingForEnterA = (callbacksA->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != default;
      if (checkingForEnterA) {
        addToListA   = callbacksA->IsCollidingWith(f, entryB->Ref, out entryActiveIdxA) == false;
        if (addToListA && (callbacksA->Flags & CallbackFlags.OnDynamicCollisionEnter) == CallbackFlags.OnDynamicCollisionEnter) {
          callbacks.OnCollisionEnter3D(f, info);
          callbacksCalled = true;
        }
      }

      if ((callbacksA->Flags & CallbackFlags.OnDynamicCollision) == CallbackFlags.OnDynamicCollision) {
        callbacks.OnCollision3D(f, info);
        callbacksCalled = true;
      }
    }

    PhysicsCallbacks3D* callbacksB = entryB->Callbacks;
    if (callbacksB != default && callbacksB->Flags != default) {
      var info = new CollisionInfo3D(manifold, entryA, entryB, default, default, false, true, isMesh, default);

      checkingForEnterB = (callbacksB->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != default;
      if (checkingForEnterB) {
        addToListB = callbacksB->IsCollidingWith(f, entryA->Ref, out entryActiveIdxB) == false;
        if (addToListB && (callbacksB->Flags & CallbackFlags.OnDynamicCollisionEnter) == CallbackFlags.OnDynamicCollisionEnter) {
          callbacks.OnCollisionEnter3D(f, info);
          callbacksCalled = true;
        }
      }

      if ((callbacksB->Flags & CallbackFlags.OnDynamicCollision) == CallbackFlags.OnDynamicCollision) {
        callbacks.OnCollision3D(f, info);
        callbacksCalled = true;
      }
    }

    // A callback may have ignored the manifold. The list is then left unchanged, so the contact
    // can end later.
    if (manifold->Ignore == false) {
      if (checkingForEnterA && (callbacksA->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != default) {
        // update A props
        if (addToListA == false) {
          callbacksA->SetEntryIsActive(f, entryActiveIdxA, true);
        } else {
          callbacksA->AddCollision(f, entryB->Ref);
        }
      }

      if (checkingForEnterB && (callbacksB->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != default) {
        // update B props
        if (addToListB == false) {
          callbacksB->SetEntryIsActive(f, entryActiveIdxB, true);
        } else {
          callbacksB->AddCollision(f, entryA->Ref);
        }
      }
    }
  }

  /// <summary>
  /// Collision counterpart of HandleStaticTrigger: only the dynamic side gets callbacks, and the
  /// static collider is identified by map Guid and index.
  /// </summary>
  private static void HandleStaticCollision(FrameBase f, ICollisionCallbacks3D callbacks, Map map, CollisionManifold3D* manifold, Entry3D* entryA, Entry3D* entryB, ref bool callbacksCalled) {
    Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
    Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
    Assert.Check(manifold->IsDynamic == false);

    // OnStaticCollision and OnStaticCollisionEnter are the static collider versions
    // of the dynamic version, meaning that when a dynamic collider 
    // collides with a static collider it takes account of the current map:

    // CallbackFlags = OnStaticCollision
    // Keeps sending event while triggered.

    // CallbackFlags = OnStaticCollisionEnter
    // Sends events once per start of collision.

    // CallbackFlags = OnStaticCollisionExit
    // Sends events once per end of collision.

    bool isMesh = false;

    // Callbacks when colliding with a static
    PhysicsCallbacks3D* callbacksDynamic;
    Entry3D* static_;
    bool dynamicIsEntryB;
    if (entryA->IsDynamic) {
      callbacksDynamic = entryA->Callbacks;
      static_          = entryB;
      dynamicIsEntryB  = false;
    } else {
      callbacksDynamic = entryB->Callbacks;
      static_          = entryA;
      dynamicIsEntryB  = true;
    }

    Assert.Check(static_->Ref.IsValid == false && static_->StaticColliderIndex >= 0, static_->Ref, static_->StaticColliderIndex);
    
    if (callbacksDynamic == default || callbacksDynamic->Flags == default)
      return;

    var info = new CollisionInfo3D(manifold, entryA, entryB, default, map, true, dynamicIsEntryB, isMesh, default);

    bool checkingForEnter = (callbacksDynamic->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != default;
    bool isCollidingWith = false;
    int entryActiveIdx = 0;
    if (checkingForEnter) {
      isCollidingWith = callbacksDynamic->IsCollidingWith(f, map.Guid, static_->StaticColliderIndex, out entryActiveIdx);
      if (isCollidingWith == false && (callbacksDynamic->Flags & CallbackFlags.OnStaticCollisionEnter) == CallbackFlags.OnStaticCollisionEnter) {
        callbacks.OnCollisionEnter3D(f, info);
        callbacksCalled = true;
      }
    }

    if ((callbacksDynamic->Flags & CallbackFlags.OnStaticCollision) == CallbackFlags.OnStaticCollision) {
      callbacks.OnCollision3D(f, info);
      callbacksCalled = true;
    }

    if (manifold->Ignore == false && checkingForEnter && (callbacksDynamic->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != default) {
      //update A props
      if (isCollidingWith) {
        callbacksDynamic->SetEntryIsActive(f, entryActiveIdx, true);
      } else {
        Assert.Check(static_->Collider3D->IsTrigger == false);
        // New records are always stored as non-trigger, which the assert backs up.
        callbacksDynamic->AddCollision(f, map.Guid, static_->StaticColliderIndex, false);
      }
    }
  }

  /// <summary>
  /// Static collision callbacks for a dynamic entry A touching mesh entry B. Checking and recording
  /// use B's static collider index, so one mesh collider counts as a single contact however many
  /// triangles touch.
  /// </summary>
  private static void HandleMeshCollision(FrameBase f, ICollisionCallbacks3D callbacks, Map map, TriangleMesh sceneMesh, CollisionManifold3D* manifold, Entry3D* entryA, Entry3D* entryB, CollisionManifold3D* triManifolds, ref bool callbacksCalled) {
    Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
    Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
    Assert.Check(manifold->IsDynamic == false);
    Assert.Check(entryA->IsDynamic);
    Assert.Check(!entryB->IsDynamic);
    Assert.Check(entryB->Shape->Type == Shape3DType.Mesh);

    bool checkForExit = false;
    bool isMesh = true;

    PhysicsCallbacks3D* callbacksA = entryA->Callbacks;
    Assert.Check(entryB->Ref.IsValid == false && entryB->StaticColliderIndex >= 0, entryB->Ref, entryB->StaticColliderIndex);

    // OnStaticCollision and OnStaticCollisionEnter also works when used on Mesh Static Colliders as on any 3D Collider.

    if (callbacksA == default || callbacksA->Flags == default)
      return;

    // Passing the triangle manifold array lets the callback data reach the per-triangle manifolds
    // chained from this head.
    var info = new CollisionInfo3D(manifold, entryA, entryB, sceneMesh, map, true, false, isMesh, triManifolds);

    checkForExit = (callbacksA->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != default;
    bool isCollidingWith = false;
    int entryActiveIdx = 0;
    if (checkForExit) {
      isCollidingWith = callbacksA->IsCollidingWith(f, map.Guid, entryB->StaticColliderIndex, out entryActiveIdx);
      if (isCollidingWith == false && (callbacksA->Flags & CallbackFlags.OnStaticCollisionEnter) == CallbackFlags.OnStaticCollisionEnter) {
        callbacks.OnCollisionEnter3D(f, info);
        callbacksCalled = true;
      }
    }

    if ((callbacksA->Flags & CallbackFlags.OnStaticCollision) == CallbackFlags.OnStaticCollision) {
      callbacks.OnCollision3D(f, info);
      callbacksCalled = true;
    }

    if (manifold->Ignore == false && checkForExit && (callbacksA->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != default) {
      //update A props
      if (isCollidingWith) {
        callbacksA->SetEntryIsActive(f, entryActiveIdx, true);
      } else {
        callbacksA->AddCollision(f, map.Guid, entryB->StaticColliderIndex, entryB->Collider3D->IsTrigger);
      }
    }
  }

  /// <summary>
  /// Runs after user callbacks and fills each bucket's solver list, with buckets claimed one at a
  /// time through an atomic indexer. Surviving collision manifolds are appended directly. For mesh
  /// heads, the triangle chain is rebuilt as in Task_NarrowPhaseMeshes while each kept triangle is
  /// appended, and a head left with no triangle is ignored.
  /// </summary>
  private static void Task_PostCallbacksUpdateManifolds(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Bucket3D* buckets = scene->_buckets;

    while (true) {
      // Thread safe indexer
      int bckIdx = scene->_taskData.IndexerPostCallbacksUpdateManifolds.IncrementPost();
      if (bckIdx >= scene->_bucketsCount)
        break;

      Bucket3D* bucket = buckets + bckIdx;

      int collisionManifoldsCount = bucket->CollisionManifoldsCount - 1;
      int meshCollisionManifoldsCount = bucket->TriangleCollisionManifoldsCount - 1;
      // The list is freed and reallocated rather than expanded, since it is rebuilt from empty
      // below. The capacity bounds every possible append. Example: capacity 32 and need 40 give
      // max(64, 64) = 64; need 100 gives max(64, 128) = 128.
      if (collisionManifoldsCount + meshCollisionManifoldsCount > bucket->SolverManifoldsCapacity) {
        frame.Context.Allocator.Free(bucket->SolverManifolds);
        bucket->SolverManifoldsCapacity = Math.Max(bucket->SolverManifoldsCapacity * 2, Utils.GetNextPowerOfTwo(collisionManifoldsCount + meshCollisionManifoldsCount));
        Assert.Check(bucket->SolverManifoldsCapacity >= collisionManifoldsCount + meshCollisionManifoldsCount);
        bucket->SolverManifolds = (CollisionManifold3D**)frame.Context.Allocator.AllocAndClear(sizeof(CollisionManifold3D*) * bucket->SolverManifoldsCapacity);
      }

      CollisionManifold3D* collision3D = bucket->CollisionManifolds + 1;
      for (int c = 0; c < collisionManifoldsCount; ++c, ++collision3D) {
        if (collision3D->Ignore) {
          continue;
        }

        if (scene->_callbacksWereCalled) {
          var entryA = collision3D->GetEntryA(scene);
          var entryB = collision3D->GetEntryB(scene);

          // After callbacks, a pair is also dropped when neither side still has a dynamic body.
          if (entryA->Ignore || entryB->Ignore || (entryA->HasDynamicBody == false && entryB->HasDynamicBody == false)) {
            collision3D->Ignore = true;
            continue;
          }
        }

        bucket->SolverManifolds[bucket->SolverManifoldsCount++] = collision3D;
      }

      collision3D = bucket->MeshCollisionManifolds + 1;
      meshCollisionManifoldsCount = bucket->MeshCollisionManifoldsCount - 1;
      for (int c = 0; c < meshCollisionManifoldsCount; ++c, ++collision3D) {
        if (collision3D->Ignore) {
          continue;
        }

        if (scene->_callbacksWereCalled) {
          var entryA = collision3D->GetEntryA(scene);
          var entryB = collision3D->GetEntryB(scene);
          Assert.Check(entryB->Ignore == false);
          Assert.Check(entryB->HasDynamicBody == false);

          if (entryA->Ignore || entryA->HasDynamicBody == false) {
            collision3D->Ignore = true;
            continue;
          }
        }

        // Reset before the walk so the minimum below reflects only triangles that survived
        // callbacks.
        collision3D->TimeOfImpact = FP.UseableMax;
        CollisionManifold3D* prevMeshTriangleManifold = collision3D;
        int meshTriManifoldIdx = collision3D->NextInMesh;
        while (meshTriManifoldIdx != 0) {
          var meshTriManifold = bucket->TriangleCollisionManifolds + meshTriManifoldIdx;
          if (meshTriManifold->Ignore == false) {
            bucket->SolverManifolds[bucket->SolverManifoldsCount++] = meshTriManifold;
            if (meshTriManifold->TimeOfImpact < collision3D->TimeOfImpact) {
              collision3D->TimeOfImpact = meshTriManifold->TimeOfImpact;
            }

            prevMeshTriangleManifold->NextInMesh = meshTriManifoldIdx;
            prevMeshTriangleManifold = meshTriManifold;
            meshTriManifoldIdx = meshTriManifold->NextInMesh;
          } else {
            prevMeshTriangleManifold->NextInMesh = default;
            meshTriManifoldIdx = meshTriManifold->NextInMesh;
          }
        }

        // Tested against default, which here is 0, the end-of-chain value.
        if (collision3D->NextInMesh == default) {
          // All the triangles were disabled (ignored) by the callbacks.
          collision3D->Ignore = true;
        }
      }
    }
  }

  /// <summary>
  /// For manifolds with several contacts, averages the per-contact impulses and writes the result
  /// into the first contact's constraint. Work is split into slices through the shared indexer
  /// passed in as the argument. Manifolds already solved, or with a single contact, are left alone.
  /// </summary>
  private static void Task_CollisionSolverAggregateContacts(FrameThreadSafe frame, int start, int count, void* slicesIndexer) {
    Scene3D* scene = (Scene3D*)frame.Context.Physics3D._scene3D;
    if (scene->_collisionSolverManifolds.Count == 0)
      return;

    TaskSlice* slices = stackalloc TaskSlice[frame.Context.TaskContext.SlicePerThreadMaxCount];
    var slicer = frame.Context.TaskContext.SlicePerThread((AtomicInt*)slicesIndexer, scene->_collisionSolverManifolds.Count, slices);

    bool useAngularVelocity = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) == PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity;
    ConstraintData* constraintBuffer = scene->_collisionSolverData.GetBuffer<ConstraintData>();
    CollisionManifold3D** manifoldBuffers = (CollisionManifold3D**)scene->_collisionSolverManifolds.GetBuffer<nint>();
    while (slicer.Next(out TaskSlice slice)) {
      for (int i = slice.StartInclusive; i < slice.EndExclusive; ++i) {
        CollisionManifold3D* manifold = *(manifoldBuffers + i);
        Assert.Check(manifold->ContactPointsCount > 0);

        if (manifold->Solved || manifold->ContactPointsCount == 1)
          continue;

        ConstraintData* constraint = constraintBuffer + manifold->ConstraintDataIndex;

        var impulse = new FPVector3();
        var impulseAngA = new FPVector3();
        var impulseAngB = new FPVector3();

        bool isSameDir = true;

        bool checkAngularA = useAngularVelocity && constraint->HasDynamicBodyA;
        bool checkAngularB = useAngularVelocity && constraint->HasDynamicBodyB;

        // A manifold's constraints sit one per contact starting at ConstraintDataIndex. Points
        // already solved are not summed. If every point was solved, isSameDir stays true and the
        // manifold is skipped.
        for (int p = 0; p < manifold->ContactPointsCount; p++, constraint++) {
          if (constraint->WasSolved)
            continue;

          isSameDir = false;
          impulse.X += constraint->ImpulsesB.Linear.X;
          impulse.Y += constraint->ImpulsesB.Linear.Y;
          impulse.Z += constraint->ImpulsesB.Linear.Z;

          if (checkAngularA) {
            impulseAngA.X += constraint->ImpulsesA.Angular.X;
            impulseAngA.Y += constraint->ImpulsesA.Angular.Y;
            impulseAngA.Z += constraint->ImpulsesA.Angular.Z;
          }

          if (checkAngularB) {
            impulseAngB.X += constraint->ImpulsesB.Angular.X;
            impulseAngB.Y += constraint->ImpulsesB.Angular.Y;
            impulseAngB.Z += constraint->ImpulsesB.Angular.Z;
          }
        }

        if (isSameDir)
          continue;

        // Only the first constraint receives the average. Its linear impulse on A is the negation
        // of B's.
        constraint = constraintBuffer + manifold->ConstraintDataIndex;
        constraint->WasSolved = false;
        // Divides by multiplying with the raw reciprocal. Example: 3 contacts give 65536 / 3 =
        // 21845, and a summed impulse of 1.5 (98304) becomes 98304 * 21845 >> 16 = 32767, about
        // 0.5.
        long cpInvRaw = FP.RAW_ONE / manifold->ContactPointsCount;
        impulse.X.RawValue = impulse.X.RawValue * cpInvRaw >> 16;
        impulse.Y.RawValue = impulse.Y.RawValue * cpInvRaw >> 16;
        impulse.Z.RawValue = impulse.Z.RawValue * cpInvRaw >> 16;
        constraint->ImpulsesB.Linear = impulse;
        constraint->ImpulsesA.Linear = -impulse;

        if (checkAngularA) {
          constraint->ImpulsesA.Angular.X.RawValue = impulseAngA.X.RawValue * cpInvRaw >> 16;
          constraint->ImpulsesA.Angular.Y.RawValue = impulseAngA.Y.RawValue * cpInvRaw >> 16;
          constraint->ImpulsesA.Angular.Z.RawValue = impulseAngA.Z.RawValue * cpInvRaw >> 16;
        }

        if (checkAngularB) {
          constraint->ImpulsesB.Angular.X.RawValue = impulseAngB.X.RawValue * cpInvRaw >> 16;
          constraint->ImpulsesB.Angular.Y.RawValue = impulseAngB.Y.RawValue * cpInvRaw >> 16;
          constraint->ImpulsesB.Angular.Z.RawValue = impulseAngB.Z.RawValue * cpInvRaw >> 16;
        }
      }
    }
  }
  /// <summary>
  /// Merges the impulses of all triangle manifolds under each mesh head into one result and stores
  /// it in the last triangle's constraint. The head's ConstraintDataIndex is then pointed there.
  /// Buckets are claimed through the atomic indexer passed in as the argument.
  /// </summary>
  private static void Task_CollisionSolverAggregateMesh(FrameThreadSafe frame, int start, int count, void* slicesIndexer) {
    Scene3D* scene = (Scene3D*)frame.Context.Physics3D._scene3D;
    if (scene->_collisionSolverManifolds.Count == 0)
      return;

    AtomicInt* indexer = (AtomicInt*)slicesIndexer;

    bool useAngularVelocity = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) == PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity;
    ConstraintData* constraintBuffer = scene->_collisionSolverData.GetBuffer<ConstraintData>();
    CollisionManifold3D** manifoldBuffers = (CollisionManifold3D**)scene->_collisionSolverManifolds.GetBuffer<nint>();
    while (true) {
      var bckIdx = indexer->IncrementPost();
      if (bckIdx >= scene->_bucketsCount)
        break;

      Bucket3D* bucket = scene->_buckets + bckIdx;
      CollisionManifold3D* collision = bucket->MeshCollisionManifolds + 1;
      int manifoldCount = bucket->MeshCollisionManifoldsCount - 1;

      for (int m = 0; m < manifoldCount; ++m, ++collision) {
        if (collision->Ignore || collision->Solved) {
          continue;
        }

        // Seeds the result with the first triangle's linear and angular impulse and its solved
        // flag. The walk below starts from the second triangle.
        var meshTriManifoldIdx = collision->NextInMesh;
        var meshTriManifold = bucket->TriangleCollisionManifolds + meshTriManifoldIdx;
        ConstraintData* constraint = constraintBuffer + meshTriManifold->ConstraintDataIndex;
        bool wasPreviouslySolved = constraint->WasSolved;
        FPVector3 impulseLin = constraint->ImpulsesB.Linear;
        FPVector3 impulseAng = constraint->ImpulsesA.Angular;

        meshTriManifoldIdx = meshTriManifold->NextInMesh;
        while (meshTriManifoldIdx != 0) {
          meshTriManifold = bucket->TriangleCollisionManifolds + meshTriManifoldIdx;
          constraint = constraintBuffer + meshTriManifold->ConstraintDataIndex;
          if (constraint->WasSolved == false) {
            wasPreviouslySolved = false;
            FPVector3 other = constraint->ImpulsesB.Linear;
            var dot = FPVector3.Dot(other, impulseLin);
            // Opposing or perpendicular impulses (dot <= 0) are added whole. For one pointing the
            // same way, only the part not already covered is added, scaled by (|o|² - dot) / |o|².
            if (dot <= 0) {
              impulseLin.X += other.X;
              impulseLin.Y += other.Y;
              impulseLin.Z += other.Z;
            } else {
              var dot2 = FPVector3.Dot(other, other);
              // Example: current (1,0,0) and other (2,0,0) give dot 2, |o|² 4 and scale 0.5, so
              // (1,0,0) is added, giving (2,0,0). An identical other (1,0,0) gives dot = |o|², so
              // nothing is added.
              if (dot < dot2) {
                var sdot = (dot2 - dot) / dot2;
                impulseLin.X += other.X * sdot;
                impulseLin.Y += other.Y * sdot;
                impulseLin.Z += other.Z * sdot;
              }
            }

            if (useAngularVelocity) {
              FPVector3 otherAng = constraint->ImpulsesA.Angular;
              dot = FPVector3.Dot(otherAng, impulseAng);
              if (dot <= 0) {
                impulseAng.X += otherAng.X;
                impulseAng.Y += otherAng.Y;
                impulseAng.Z += otherAng.Z;
              } else {
                var dot2 = FPVector3.Dot(otherAng, otherAng);
                if (dot < dot2) {
                  var sdot = (dot2 - dot) / dot2;
                  impulseAng.X += otherAng.X * sdot;
                  impulseAng.Y += otherAng.Y * sdot;
                  impulseAng.Z += otherAng.Z * sdot;
                }
              }
            }
          }

          meshTriManifoldIdx = meshTriManifold->NextInMesh;
        }

        // After the walk, constraint and meshTriManifold refer to the last triangle in the chain.
        // With a single triangle, that is the first one.
        collision->ConstraintDataIndex = meshTriManifold->ConstraintDataIndex;


        Assert.Check(constraint->HasDynamicBodyB == false);
        // Solved stays true only if every triangle in the chain was already solved. The static
        // mesh side B gets the opposite linear impulse on A, and only A's angular impulse is
        // written.
        constraint->WasSolved = wasPreviouslySolved;
        constraint->ImpulsesA.Linear.X = -impulseLin.X;
        constraint->ImpulsesA.Linear.Y = -impulseLin.Y;
        constraint->ImpulsesA.Linear.Z = -impulseLin.Z;
        constraint->ImpulsesB.Linear = impulseLin;
        constraint->ImpulsesA.Angular.X = impulseAng.X;
        constraint->ImpulsesA.Angular.Y = impulseAng.Y;
        constraint->ImpulsesA.Angular.Z = impulseAng.Z;
      }
    }
  }

  /// <summary>
  /// Returns the angular part of the inverse mass along dir at offset r, as a raw value: dir ·
  /// ((I⁻¹ (r × dir)) × r). By the triple-product identity this equals (r × dir) · I⁻¹ (r × dir).
  /// The linear inverse mass is not included.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal static long ComputePerceivedMassRaw(Entry3D* entry, ref FPVector3 r, ref FPVector3 dir) {
    // H = M^-1 * J^T where J = (-dir, -cross(r0, dir), dir, cross(r1, dir))
    var rN = default(FPVector3);
    rN.X.RawValue = (r.Y.RawValue * dir.Z.RawValue >> 16) - (r.Z.RawValue * dir.Y.RawValue >> 16);
    rN.Y.RawValue = (r.Z.RawValue * dir.X.RawValue >> 16) - (r.X.RawValue * dir.Z.RawValue >> 16);
    rN.Z.RawValue = (r.X.RawValue * dir.Y.RawValue >> 16) - (r.Y.RawValue * dir.X.RawValue >> 16);
    var inertiaTensorInverse = entry->WorldInertiaTensorInverse;
    var temp = default(FPVector3);
    temp.X.RawValue = (inertiaTensorInverse.M00.RawValue * rN.X.RawValue >> 16) + (inertiaTensorInverse.M01.RawValue * rN.Y.RawValue >> 16) + (inertiaTensorInverse.M02.RawValue * rN.Z.RawValue >> 16);
    temp.Y.RawValue = (inertiaTensorInverse.M10.RawValue * rN.X.RawValue >> 16) + (inertiaTensorInverse.M11.RawValue * rN.Y.RawValue >> 16) + (inertiaTensorInverse.M12.RawValue * rN.Z.RawValue >> 16);
    temp.Z.RawValue = (inertiaTensorInverse.M20.RawValue * rN.X.RawValue >> 16) + (inertiaTensorInverse.M21.RawValue * rN.Y.RawValue >> 16) + (inertiaTensorInverse.M22.RawValue * rN.Z.RawValue >> 16);
    rN.X.RawValue = (temp.Y.RawValue * r.Z.RawValue >> 16) - (temp.Z.RawValue * r.Y.RawValue >> 16);
    rN.Y.RawValue = (temp.Z.RawValue * r.X.RawValue >> 16) - (temp.X.RawValue * r.Z.RawValue >> 16);
    rN.Z.RawValue = (temp.X.RawValue * r.Y.RawValue >> 16) - (temp.Y.RawValue * r.X.RawValue >> 16);
    return (rN.X.RawValue * dir.X.RawValue >> 16) + (rN.Y.RawValue * dir.Y.RawValue >> 16) + (rN.Z.RawValue * dir.Z.RawValue >> 16);
  }

  /// <summary>
  /// Applies an impulse straight to the body's velocities. It wakes the body and flags the entry
  /// for velocity integration. The linear change is impulse × inverse mass. The optional angular
  /// impulse is turned by the world inverse inertia tensor, and frozen rotation axes receive
  /// nothing.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void ApplyImpulse(Entry3D* entry, FPVector3 linImpulse, FPVector3? angImpulse) {
    var body = entry->Body3D;
    body->WakeUpInternal();
    entry->ShouldIntegrateVelocity = true;

    long massRaw = body->_massInverseRawInt;
    body->Velocity.X.RawValue += (linImpulse.X.RawValue * massRaw) >> 16;
    body->Velocity.Y.RawValue += (linImpulse.Y.RawValue * massRaw) >> 16;
    body->Velocity.Z.RawValue += (linImpulse.Z.RawValue * massRaw) >> 16;

    if (angImpulse.HasValue) {
      var impulse = angImpulse.Value;
      var inertiaTensorInverseW = entry->WorldInertiaTensorInverse;
      var rotatedImpulse = default(FPVector3);
      rotatedImpulse.X.RawValue = (inertiaTensorInverseW.M00.RawValue * impulse.X.RawValue >> 16) + (inertiaTensorInverseW.M01.RawValue * impulse.Y.RawValue >> 16) + (inertiaTensorInverseW.M02.RawValue * impulse.Z.RawValue >> 16);
      rotatedImpulse.Y.RawValue = (inertiaTensorInverseW.M10.RawValue * impulse.X.RawValue >> 16) + (inertiaTensorInverseW.M11.RawValue * impulse.Y.RawValue >> 16) + (inertiaTensorInverseW.M12.RawValue * impulse.Z.RawValue >> 16);
      rotatedImpulse.Z.RawValue = (inertiaTensorInverseW.M20.RawValue * impulse.X.RawValue >> 16) + (inertiaTensorInverseW.M21.RawValue * impulse.Y.RawValue >> 16) + (inertiaTensorInverseW.M22.RawValue * impulse.Z.RawValue >> 16);

      // The fast path applies all three axes when no freeze bit in FreezeAll is set; otherwise
      // each axis is checked on its own.
      if ((body->RotationFreeze & RotationFreezeFlags.FreezeAll) == 0) {
        body->AngularVelocity.X.RawValue += rotatedImpulse.X.RawValue;
        body->AngularVelocity.Y.RawValue += rotatedImpulse.Y.RawValue;
        body->AngularVelocity.Z.RawValue += rotatedImpulse.Z.RawValue;
      } else {
        if ((body->RotationFreeze & RotationFreezeFlags.FreezeX) == 0) body->AngularVelocity.X.RawValue += rotatedImpulse.X.RawValue;
        if ((body->RotationFreeze & RotationFreezeFlags.FreezeY) == 0) body->AngularVelocity.Y.RawValue += rotatedImpulse.Y.RawValue;
        if ((body->RotationFreeze & RotationFreezeFlags.FreezeZ) == 0) body->AngularVelocity.Z.RawValue += rotatedImpulse.Z.RawValue;
      }
    }
  }

  /// <summary>
  /// Linear and Angular pick which parts to merge. Add and Accumulate pick how, and exactly one of
  /// the two must be set.
  /// </summary>
  [Flags]
  private enum AccumulatedImpulseFlags {
    Linear      = 1 << 0,
    Angular     = 1 << 1,
    Add         = 1 << 2, // Just add the impulse to the accumulator
    Accumulate  = 1 << 3, // Only set the impulse of the accumulator's axes that are closer to the new velocity direction
    All         = Linear | Angular,
  }

  /// <summary>
  /// A velocity delta for one body, with linear and angular parts, built up over several contacts
  /// before being applied.
  /// </summary>
  private struct AccumulatedImpulse {
    public FPVector3 Velocity;
    public FPVector3 AngularVelocity;

    /// <summary>
    /// Add sums the incoming part. Accumulate uses the same projection as the mesh aggregation:
    /// opposing parts are summed whole, and a same-direction part only adds what exceeds the
    /// current value along it.
    /// </summary>
    public void Accumulate(AccumulatedImpulse impulse, AccumulatedImpulseFlags flags) {
      var add = (flags & AccumulatedImpulseFlags.Add) == AccumulatedImpulseFlags.Add;
      Assert.Check(add != ((flags & AccumulatedImpulseFlags.Accumulate) == AccumulatedImpulseFlags.Accumulate));
      if ((flags & AccumulatedImpulseFlags.Linear) == AccumulatedImpulseFlags.Linear) {
        if (add) {
          Velocity.X.RawValue += impulse.Velocity.X.RawValue;
          Velocity.Y.RawValue += impulse.Velocity.Y.RawValue;
          Velocity.Z.RawValue += impulse.Velocity.Z.RawValue;
        } else {
          var dot = (Velocity.X.RawValue * impulse.Velocity.X.RawValue >> 16) +
            (Velocity.Y.RawValue * impulse.Velocity.Y.RawValue >> 16) +
            (Velocity.Z.RawValue * impulse.Velocity.Z.RawValue >> 16);
          if (dot <= 0) {
            Velocity.X.RawValue += impulse.Velocity.X.RawValue;
            Velocity.Y.RawValue += impulse.Velocity.Y.RawValue;
            Velocity.Z.RawValue += impulse.Velocity.Z.RawValue;
          } else {
            var dot2 = (impulse.Velocity.X.RawValue * impulse.Velocity.X.RawValue >> 16) +
              (impulse.Velocity.Y.RawValue * impulse.Velocity.Y.RawValue >> 16) +
              (impulse.Velocity.Z.RawValue * impulse.Velocity.Z.RawValue >> 16);
            if (dot < dot2) {
              // Raw example: current (1,0,0) = 65536 and incoming (2,0,0) = 131072 give dot 131072
              // and dot2 262144. The fraction is (131072 << 16) / 262144 = 32768 (0.5), and 131072
              // * 32768 >> 16 = 65536 is added, giving (2,0,0).
              dot = ((dot2 - dot) << 16) / dot2;

              Velocity.X.RawValue += (impulse.Velocity.X.RawValue * dot) >> 16;
              Velocity.Y.RawValue += (impulse.Velocity.Y.RawValue * dot) >> 16;
              Velocity.Z.RawValue += (impulse.Velocity.Z.RawValue * dot) >> 16;
            }
          }
        }
      }

      if ((flags & AccumulatedImpulseFlags.Angular) == AccumulatedImpulseFlags.Angular) {
        if (add) {
          AngularVelocity.X.RawValue += impulse.AngularVelocity.X.RawValue;
          AngularVelocity.Y.RawValue += impulse.AngularVelocity.Y.RawValue;
          AngularVelocity.Z.RawValue += impulse.AngularVelocity.Z.RawValue;
        } else {
          var dot = (AngularVelocity.X.RawValue * impulse.AngularVelocity.X.RawValue >> 16) +
                    (AngularVelocity.Y.RawValue * impulse.AngularVelocity.Y.RawValue >> 16) +
                    (AngularVelocity.Z.RawValue * impulse.AngularVelocity.Z.RawValue >> 16);
          if (dot <= 0) {
            AngularVelocity.X.RawValue += impulse.AngularVelocity.X.RawValue;
            AngularVelocity.Y.RawValue += impulse.AngularVelocity.Y.RawValue;
            AngularVelocity.Z.RawValue += impulse.AngularVelocity.Z.RawValue;
          } else {
            var dot2 = (impulse.AngularVelocity.X.RawValue * impulse.AngularVelocity.X.RawValue >> 16) +
              (impulse.AngularVelocity.Y.RawValue * impulse.AngularVelocity.Y.RawValue >> 16) +
              (impulse.AngularVelocity.Z.RawValue * impulse.AngularVelocity.Z.RawValue >> 16);
            if (dot < dot2) {
              dot = ((dot2 - dot) << 16) / dot2;

              AngularVelocity.X.RawValue += (impulse.AngularVelocity.X.RawValue * dot) >> 16;
              AngularVelocity.Y.RawValue += (impulse.AngularVelocity.Y.RawValue * dot) >> 16;
              AngularVelocity.Z.RawValue += (impulse.AngularVelocity.Z.RawValue * dot) >> 16;
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds im × inverse mass to the linear velocity. With useRotation, it also adds cv × im scaled
    /// by the X component of the inverse inertia, which is applied to all three angular axes.
    /// </summary>
    public unsafe void Integrate(PhysicsBody3D* body, ref FPVector3 im, ref FPVector3 cv, bool useRotation) {
      var massInverse = body->_massInverseRawInt;
      Velocity.X.RawValue += (im.X.RawValue * massInverse) >> 16;
      Velocity.Y.RawValue += (im.Y.RawValue * massInverse) >> 16;
      Velocity.Z.RawValue += (im.Z.RawValue * massInverse) >> 16;
      if (useRotation) {
        var rn = default(FPVector3);
        rn.X.RawValue = (cv.Y.RawValue * im.Z.RawValue >> 16) - (cv.Z.RawValue * im.Y.RawValue >> 16);
        rn.Y.RawValue = (cv.Z.RawValue * im.X.RawValue >> 16) - (cv.X.RawValue * im.Z.RawValue >> 16);
        rn.Z.RawValue = (cv.X.RawValue * im.Y.RawValue >> 16) - (cv.Y.RawValue * im.X.RawValue >> 16);
        AngularVelocity.X.RawValue += (body->_inertiaTensorInverse.RawIntX * rn.X.RawValue >> 16);
        AngularVelocity.Y.RawValue += (body->_inertiaTensorInverse.RawIntX * rn.Y.RawValue >> 16);
        AngularVelocity.Z.RawValue += (body->_inertiaTensorInverse.RawIntX * rn.Z.RawValue >> 16);
      }
    }
  }

  /// <summary>
  /// Deltas for both bodies of a pair, merged with the same flags.
  /// </summary>
  private struct AccumulatedImpulseCollection {
    public AccumulatedImpulse A;
    public AccumulatedImpulse B;

    public void Accumulate(AccumulatedImpulseCollection impulses, AccumulatedImpulseFlags flags) {
      A.Accumulate(impulses.A, flags);
      B.Accumulate(impulses.B, flags);
    }
  }

  /// <summary>
  /// Computes a manifold's impulses and merges them into the running totals with the caller's mode.
  /// One contact uses one impulse for everything. Several contacts average the per-point angular
  /// impulses and compute the linear impulse once, at the average contact point. Its constraint
  /// sits in the slot after the per-point ones (cst + ContactPointsCount).
  /// </summary>
  private static void AccumulateImpulses(Scene3D* scene, ConstraintData* cst, CollisionManifold3D* m, Entry3D* entryA, Entry3D* entryB, bool useRotation, ref AccumulatedImpulseCollection accumulatedImpulses, ref bool solved, AccumulatedImpulseFlags flags) {
    Assert.Check(entryA->Index == m->EntryIndexA);
    Assert.Check(entryB->Index == m->EntryIndexB);
    Assert.Check(m->ContactPointsCount > 0);
    Assert.Check(entryA->HasDynamicBody || entryB->HasDynamicBody);

    if (m->ContactPointsCount == 1) {
      var cp = CollisionManifold3D.GetContactPoint(m, 0);
      accumulatedImpulses.Accumulate(ComputeImpulse(scene, cst, m, entryA, entryB, ref cp, useRotation, ref solved), flags | AccumulatedImpulseFlags.All);
      return;
    }

    // Per-point angular impulses are first summed in a local collection, then divided by the
    // contact count for each dynamic side before being merged.
    if (useRotation) {
      AccumulatedImpulseCollection angularImpulses = default;
      for (int p = 0; p < m->ContactPointsCount; p++) {
        var pointCst = cst + p;
        var cp = CollisionManifold3D.GetContactPoint(m, p);
        angularImpulses.Accumulate(ComputeImpulse(scene, pointCst, m, entryA, entryB, ref cp, useRotation, ref solved), AccumulatedImpulseFlags.Angular | AccumulatedImpulseFlags.Add);
      }

      if (entryA->HasDynamicBody) {
        angularImpulses.A.AngularVelocity.X.RawValue /= m->ContactPointsCount;
        angularImpulses.A.AngularVelocity.Y.RawValue /= m->ContactPointsCount;
        angularImpulses.A.AngularVelocity.Z.RawValue /= m->ContactPointsCount;
      }
      if (entryB->HasDynamicBody) {
        angularImpulses.B.AngularVelocity.X.RawValue /= m->ContactPointsCount;
        angularImpulses.B.AngularVelocity.Y.RawValue /= m->ContactPointsCount;
        angularImpulses.B.AngularVelocity.Z.RawValue /= m->ContactPointsCount;
      }

      accumulatedImpulses.Accumulate(angularImpulses, flags | AccumulatedImpulseFlags.Angular);
    }

    var linearCst = cst + m->ContactPointsCount;
    FPVector3 _cp = CollisionManifold3D.GetAverageContactPoint(m);
    accumulatedImpulses.Accumulate(ComputeImpulse(scene, linearCst, m, entryA, entryB, ref _cp, useRotation, ref solved), flags | AccumulatedImpulseFlags.Linear);
  }

  /// <summary>
  /// DEBUG-only warning, not an assert, raised when a perceived inverse mass falls outside the
  /// 32-bit range. The message names each side as an entity or a static collider index.
  /// </summary>
  [Conditional("DEBUG")]
  private static void AssertPerceivedMassInverseRawIsWithinUseableRange(Entry3D* entryA, Entry3D* entryB, long perceivedMassInverseRaw, bool isNormalMass) {
    if (perceivedMassInverseRaw is >= int.MinValue and <= int.MaxValue)
      return;

    FP perceivedMassInverse = FP.FromRaw(perceivedMassInverseRaw);
    string massInverseType = isNormalMass ? "normal-direction mass" : "tangent-direction mass";

    string message = $"The perceived inverse {massInverseType} during the collision resolution between ";
    if (entryA->Ref.IsValid) {
      message += $"entity {entryA->Ref} ";
    } else {
      message += $"static collider '{entryA->StaticColliderIndex}' ";
    }
    message += "and ";
    if (entryB->Ref.IsValid) {
      message += $"entity {entryB->Ref} ";
    } else {
      message += $"static collider '{entryB->StaticColliderIndex}' ";
    }
    message += $"is out of the FP Useable range: {perceivedMassInverse}, Raw: {perceivedMassInverseRaw}";
    Log.Warn(message);
  }

  /// <summary>
  /// Just a safe gard to prevent overflow when some entity goes too far beyond the
  /// integer area.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static bool ClampPositionUsableSpace(FPVector3* pos) {
    // Int32 raw limits are ±32768 in the 16-bit fraction format, so any coordinate beyond that is
    // pinned to the edge, one axis at a time.
    bool wasClamped = false;
    if (pos->X.RawValue < Int32.MinValue) {
      pos->X.RawValue = Int32.MinValue;
      wasClamped = true;
    }
    if (pos->X.RawValue > Int32.MaxValue) {
      pos->X.RawValue = Int32.MaxValue;
      wasClamped = true;
    }

    if (pos->Y.RawValue < Int32.MinValue) {
      pos->Y.RawValue = Int32.MinValue;
      wasClamped = true;
    }
    if (pos->Y.RawValue > Int32.MaxValue) {
      pos->Y.RawValue = Int32.MaxValue;
      wasClamped = true;
    }

    if (pos->Z.RawValue < Int32.MinValue) {
      pos->Z.RawValue = Int32.MinValue;
      wasClamped = true;
    }
    if (pos->Z.RawValue > Int32.MaxValue) {
      pos->Z.RawValue = Int32.MaxValue;
      wasClamped = true;
    }

    return wasClamped;
  }

  /// <summary>
  /// Puts an island to sleep when every body in it has been still long enough. Islands are claimed
  /// one at a time with an interlocked counter. The island's smallest sleep timer must reach the
  /// configured threshold, and even then only bodies allowed to sleep are put to sleep and have
  /// their velocities zeroed.
  /// </summary>
  private static void Task_SleepDetectionIslands(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;

    // The threshold's raw value is used as is and compared with the raw body timers.
    int sleepTimeSec = (int)scene->CachedSettings.SleepTimeSec.RawValue;

    Assert.Check(scene->CachedSettings.AllowSleeping);
    Assert.Check(scene->CachedSettings.SleepTimeSec.RawValue > 0);

    while (true) {
      var idx = Interlocked.Increment(ref scene->_islandsProcessedSleepDetection) - 1;
      if (idx >= scene->_islandsCount)
        break;

      Island3D* island = scene->_islands + idx;
      if (island->Ignore) {
        continue;
      }

      // The minimum over the island decides, so one active body keeps the whole island awake. An
      // empty island keeps int.MaxValue and passes, but then has nothing to change.
      int minSleepTimeRawInt = int.MaxValue;
      var enumerator = island->Entries.GetIterator<nint>();
      while (enumerator.MoveNext()) {
        var entry = (Entry3D*)enumerator.Current;
        if (entry->Body3D->_sleepTimeRawInt < minSleepTimeRawInt) {
          minSleepTimeRawInt = entry->Body3D->_sleepTimeRawInt;
        }
      }

      if (minSleepTimeRawInt < sleepTimeSec) {
        continue;
      }

      enumerator.Reset();
      while (enumerator.MoveNext()) {
        var entry = (Entry3D*)enumerator.Current;
        var body = entry->Body3D;

        // A body not allowed to sleep stays awake and keeps its timer, even when the rest of its
        // island sleeps.
        if ((body->Config & PhysicsBody3D.ConfigFlags.IsAllowedToSleep) == PhysicsBody3D.ConfigFlags.IsAllowedToSleep) {
          body->Status = PhysicsCommon.PhysicsBodyStatus.Asleep;
          body->_sleepTimeRawInt = 0;
          body->Velocity = new FPVector3();
          body->AngularVelocity = new FPVector3();
        }
      }
    }
  }

  #endregion

  private unsafe partial struct TaskManagementData {
    /// <summary>
    /// Tasks per solver iteration. Allocate multiplies these by the configured iteration counts to
    /// size the indexer arrays. Example: HybridJacobiGaussSeidel with 4 iterations needs 5 × 4 = 20
    /// counters.
    /// </summary>
    private const int CollisionSolverHjgsTasksCount = 5;
    private const int CollisionSolverGsTasksCount = 1;
    private const int JointsVelSolverIterationTasksCount = 1;
    private const int JointPosSolverIterationTasksCount = 3;

    private TaskDelegateHandle _taskCreateEntries;
    private TaskDelegateHandle _taskCreateEntriesMapping;
    private TaskDelegateHandle _taskIntegrateForcesFirstHalf;
    private TaskDelegateHandle _taskBroadPhaseEntryPreStep;
    private TaskDelegateHandle _taskBroadPhaseQueryPreStep;
    private TaskDelegateHandle _taskBroadPhase;
    private TaskDelegateHandle _taskNarrowPhase;
    private TaskDelegateHandle _taskNarrowPhaseMeshes;
    private TaskDelegateHandle _taskSortCcdManifolds;
    private TaskDelegateHandle _taskCcdCallbacks;
    private TaskDelegateHandle _taskCallbacks;
    private TaskDelegateHandle _taskCallbacksUpdateEntries;
    private TaskDelegateHandle _taskCallbacksUpdateManifolds;
    private TaskDelegateHandle _taskBuildIslands;
    private TaskDelegateHandle _taskBuildJointIslands;
    private TaskDelegateHandle _taskIntegrateFirstToi;
    private TaskDelegateHandle _taskCollisionSolverInitLegacyGS;
    private TaskDelegateHandle _taskVelocitySolverLegacyGS;
    private TaskDelegateHandle _taskCollisionSolverCacheManifolds;
    private TaskDelegateHandle _taskCollisionSolverInit;
    private TaskDelegateHandle _taskCollisionSolverCompute;
    private TaskDelegateHandle _taskCollisionSolverAggregateMesh;
    private TaskDelegateHandle _taskCollisionSolverAggregate;
    private TaskDelegateHandle _taskJointsCacheEntries;
    private TaskDelegateHandle _taskJointVelocitySolverInit;
    private TaskDelegateHandle _taskJointVelocitySolverCompute;
    private TaskDelegateHandle _taskVelocitySolverAggregate;
    private TaskDelegateHandle _taskVelocitySolverApply;
    private TaskDelegateHandle _taskIntegrateVelocity;
    private TaskDelegateHandle _taskPenetrationCorrection;
    private TaskDelegateHandle _taskPosSolverCompute;
    private TaskDelegateHandle _taskPosSolverAggregate;
    private TaskDelegateHandle _taskPosSolverApply;
    private TaskDelegateHandle _taskSleepDetectionEntries;
    private TaskDelegateHandle _taskSleepDetectionIslands;
    private TaskDelegateHandle _taskQueryResolve;
    private TaskDelegateHandle _taskEmptyBarrier;

    /// <summary>
    /// One claim counter per stage. Tasks bump them to take the next bucket, island or slice; Reset
    /// zeroes them all.
    /// </summary>
    internal AtomicInt  IndexerForcesFirstHalf;
    internal AtomicInt  IndexerEntryPreBuckets;
    internal AtomicInt  IndexerQueryPreBuckets;
    internal AtomicInt  IndexerPostCallbacksUpdateEntries;
    internal AtomicInt  IndexerPostCallbacksUpdateManifolds;
    internal AtomicInt  IndexerJointVelocitySolverInit;
    internal AtomicInt  IndexerIntegrateFirstToi;
    internal AtomicInt  IndexerInitCollisionSolver;
    internal AtomicInt  IndexerIntegrateVelocity;
    internal AtomicInt  IndexerSleepDetection;
    private AtomicInt* _indexerVelocitySolverTasks;
    private int _indexerVelocitySolverTasksCapacity;
    private AtomicInt* _indexerPositionSolverTasks;
    private int _indexerPositionSolverTasksCapacity;

    /// <summary>
    /// Dispose runs first, so a second Allocate frees the previous arrays before sizing new ones.
    /// The velocity array needs one zeroed counter per solver task per iteration, and the position
    /// array three per position iteration.
    /// </summary>
    internal void Allocate(Native.Allocator allocator, PhysicsCommon.Config config) {
      Dispose(allocator);
      _indexerVelocitySolverTasksCapacity = GetSolverTypeTaskCount(config.SolverType) * config.SolverIterations;
      _indexerVelocitySolverTasks = (AtomicInt*)allocator.AllocAndClear(sizeof(AtomicInt) * _indexerVelocitySolverTasksCapacity);

      _indexerPositionSolverTasksCapacity = JointPosSolverIterationTasksCount * config.PositionSolverIterations;
      _indexerPositionSolverTasks = (AtomicInt*)allocator.AllocAndClear(sizeof(AtomicInt) * _indexerPositionSolverTasksCapacity);
    }

    /// <summary>
    /// Safe to call when nothing is allocated; pointers are cleared after freeing so a later
    /// Dispose does not free twice.
    /// </summary>
    internal void Dispose(Native.Allocator allocator) {
      if (_indexerVelocitySolverTasks != default) {
        allocator.Free(_indexerVelocitySolverTasks);
        _indexerVelocitySolverTasks = default;
      }
      _indexerVelocitySolverTasksCapacity = 0;

      if (_indexerPositionSolverTasks != default) {
        allocator.Free(_indexerPositionSolverTasks);
        _indexerPositionSolverTasks = default;
      }
      _indexerPositionSolverTasksCapacity = 0;
    }

    /// <summary>
    /// Only the two known solver types are accepted; any other value throws.
    /// </summary>
    private int GetSolverTypeTaskCount(PhysicsCommon.ConstraintsSolverType solverType) {
      switch (solverType) {
        case PhysicsCommon.ConstraintsSolverType.LegacyGaussSeidel:
          return CollisionSolverGsTasksCount;
        case PhysicsCommon.ConstraintsSolverType.HybridJacobiGaussSeidel:
          return CollisionSolverHjgsTasksCount;
        default:
          throw new ArgumentOutOfRangeException(nameof(solverType), solverType, null);
      }
    }

    /// <summary>
    /// Binds each task method to its handle under the given name. The handles are what the
    /// scheduler later runs.
    /// </summary>
    internal void RegisterCallbacks(TaskContext context) {
      context.RegisterDelegate(Task_CreateEntries                 , "Physics3D.CreateEntries"                , ref _taskCreateEntries);
      context.RegisterDelegate(Task_CreateEntriesMapping          , "Physics3D.CreateEntriesMapping"         , ref _taskCreateEntriesMapping);
      context.RegisterDelegate(Task_IntegrateForcesFirstHalf      , "Physics3D.IntegrateForces"              , ref _taskIntegrateForcesFirstHalf);
      context.RegisterDelegate(Task_BroadPhaseEntryPreStep        , "Physics3D.EntryPreStep"                 , ref _taskBroadPhaseEntryPreStep);
      context.RegisterDelegate(Task_BroadPhaseQueryPreStep        , "Physics3D.QueryPreStep"                 , ref _taskBroadPhaseQueryPreStep);
      context.RegisterDelegate(Task_BroadPhase                    , "Physics3D.BroadPhase"                   , ref _taskBroadPhase);
      context.RegisterDelegate(Task_NarrowPhase                   , "Physics3D.NarrowPhase"                  , ref _taskNarrowPhase);
      context.RegisterDelegate(Task_NarrowPhaseMeshes             , "Physics3D.NarrowPhase.Meshes"           , ref _taskNarrowPhaseMeshes);
      context.RegisterDelegate(Task_SortCcdManifolds              , "Physics3D.SortCcdManifolds"             , ref _taskSortCcdManifolds);
      context.RegisterDelegate(Task_CcdCallbacks                  , "Physics3D.Callbacks.CCD"                , ref _taskCcdCallbacks);
      context.RegisterDelegate(Task_Callbacks                     , "Physics3D.Callbacks"                    , ref _taskCallbacks);
      context.RegisterDelegate(Task_PostCallbacksUpdateEntries    , "Physics3D.Callbacks.UpdateEntries"      , ref _taskCallbacksUpdateEntries);
      context.RegisterDelegate(Task_PostCallbacksUpdateManifolds  , "Physics3D.Callbacks.UpdateManifolds"    , ref _taskCallbacksUpdateManifolds);
      context.RegisterDelegate(Task_JointsCacheEntries            , "Physics3D.Joints.CacheEntries"          , ref _taskJointsCacheEntries);
      context.RegisterDelegate(Task_BuildIslands                  , "Physics3D.IslandGeneration"             , ref _taskBuildIslands);
      context.RegisterDelegate(Task_BuildJointIslands             , "Physics3D.Islands.Joints"               , ref _taskBuildJointIslands);
      context.RegisterDelegate(Task_IntegrateFirstTOI             , "Physics3D.CCD.IntegrateFirstTOI"        , ref _taskIntegrateFirstToi);
      context.RegisterDelegate(Task_VelocitySolverLegacyGS        , "Physics3D.VelocitySolver.LGS"           , ref _taskVelocitySolverLegacyGS);
      context.RegisterDelegate(Task_CollisionSolverInitLegacyGS   , "Physics3D.CollisionSolver.InitLGS"      , ref _taskCollisionSolverInitLegacyGS);
      context.RegisterDelegate(Task_CollisionSolverCacheManifolds , "Physics3D.CollisionSolver.CacheManifolds", ref _taskCollisionSolverCacheManifolds);
      context.RegisterDelegate(Task_CollisionSolverInit           , "Physics3D.CollisionSolver.Init"         , ref _taskCollisionSolverInit);
      context.RegisterDelegate(Task_CollisionSolverCompute        , "Physics3D.CollisionSolver.Compute"      , ref _taskCollisionSolverCompute);
      context.RegisterDelegate(Task_CollisionSolverAggregateContacts, "Physics3D.CollisionSolver.Aggregate"  , ref _taskCollisionSolverAggregate);
      context.RegisterDelegate(Task_CollisionSolverAggregateMesh  , "Physics3D.CollisionSolver.AggregateMesh", ref _taskCollisionSolverAggregateMesh);
      context.RegisterDelegate(Task_JointVelocitySolverInit       , "Physics3D.JointsVelocity.Init"          , ref _taskJointVelocitySolverInit);
      context.RegisterDelegate(Task_JointVelocitySolverCompute    , "Physics3D.JointsVelocity.Compute"       , ref _taskJointVelocitySolverCompute);
      context.RegisterDelegate(Task_VelocitySolverAggregate       , "Physics3D.VelocitySolver.Aggregate"     , ref _taskVelocitySolverAggregate);
      context.RegisterDelegate(Task_VelocitySolverApply           , "Physics3D.VelocitySolver.Apply"         , ref _taskVelocitySolverApply);
      context.RegisterDelegate(Task_PenetrationCorrection         , "Physics3D.PenetrationCorrection"        , ref _taskPenetrationCorrection);
      context.RegisterDelegate(Task_IntegrateVelocity             , "Physics3D.VelocityIntegration"          , ref _taskIntegrateVelocity);
      context.RegisterDelegate(Task_PositionSolverCompute         , "Physics3D.PositionSolver.Compute"       , ref _taskPosSolverCompute);
      context.RegisterDelegate(Task_PositionSolverAggregate       , "Physics3D.PositionSolver.Aggregate"     , ref _taskPosSolverAggregate);
      context.RegisterDelegate(Task_PositionSolverApply           , "Physics3D.PositionSolver.Apply"         , ref _taskPosSolverApply);
      context.RegisterDelegate(Task_SleepDetectionEntries         , "Physics3D.SleepDetection.Entries"       , ref _taskSleepDetectionEntries);
      context.RegisterDelegate(Task_SleepDetectionIslands         , "Physics3D.SleepDetection.Islands"       , ref _taskSleepDetectionIslands);
      context.RegisterDelegate(Task_QueryResolve                  , "Physics3D.QueryResolve"                 , ref _taskQueryResolve);
      context.RegisterDelegate(Task_EmptyBarrier                  , "Physics3D.Barrier"                      , ref _taskEmptyBarrier);
    }

    /// <summary>
    /// Must run before tasks are scheduled, since every stage claims work starting from 0.
    /// ResetScene calls it at the end of its reset.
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
    /// Grows to the next power of two when too small, freeing the old array instead of copying it.
    /// Counter values are lost, which is harmless because Reset zeroes them anyway.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void EnsureVelocitySolverIndexerCapacity(Native.Allocator allocator, int capacity) {
      if (_indexerVelocitySolverTasksCapacity >= capacity) {
        return;
      }

      if (_indexerVelocitySolverTasks != default) {
        allocator.Free(_indexerVelocitySolverTasks);
        _indexerVelocitySolverTasksCapacity = 0;
      }

      _indexerVelocitySolverTasksCapacity = Utils.GetNextPowerOfTwo(capacity);
      _indexerVelocitySolverTasks = (AtomicInt*)allocator.AllocAndClear(sizeof(AtomicInt) * _indexerVelocitySolverTasksCapacity);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void EnsurePositionSolverIndexerCapacity(Native.Allocator allocator, int capacity) {
      if (_indexerPositionSolverTasksCapacity >= capacity) {
        return;
      }

      if (_indexerPositionSolverTasks != default) {
        allocator.Free(_indexerPositionSolverTasks);
        _indexerPositionSolverTasksCapacity = 0;
      }

      _indexerPositionSolverTasksCapacity = Utils.GetNextPowerOfTwo(capacity);
      _indexerPositionSolverTasks = (AtomicInt*)allocator.AllocAndClear(sizeof(AtomicInt) * _indexerPositionSolverTasksCapacity);
    }

    /// <summary>
    /// Its body is empty, so any effect comes only from where its handle is placed among the other
    /// tasks.
    /// </summary>
    private static void Task_EmptyBarrier(FrameThreadSafe frame, int start, int count, void* arg) { }
  }
}
