/*
 * Holds the state of the 3D physics scene and the code that manages its memory, its per-step
 * reset, its task schedule and part of its broad phase. The space is cut into buckets along X or
 * Z, and each bucket owns endpoint arrays, radix-sort scratch and manifold arrays, all taken from
 * the frame allocator and released by Free. Each step, ResetScene and ResetBucketsAndTls clear the
 * per-step counts, and Update then queues a chain of tasks that runs from entry creation through
 * the broad phase, narrow phase, callbacks, islands and solver to query resolution. OverlapShape
 * and Linecast build one query on the stack and resolve it at once into a hit collection.
 */
using System;
using System.Runtime.CompilerServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum {
	/// <summary>
	/// Provides access to the deterministic simulation of dynamic rigid bodies and both
	/// static collider components and transient static colliders.
	/// </summary>
	/// <remarks>
	/// The public API is separated into functions that return bool, meaning "has hit", and an out parameter
	/// for the actual hit object and functions for a HitCollection that can contain multiple hits of the same query.
	/// </remarks>
	public unsafe partial class Physics3D {
		private unsafe partial struct Scene3D {
			/// <summary>
			/// Smallest starting sizes for the scene's growable arrays.
			/// </summary>
			private const int MIN_STATIC_CAPACITY = 64;
			private const int MIN_ENTRY_CAPACITY = 32;
			private const int MIN_QUERY_CAPACITY = 32;
			private const int MIN_QUERY_ITEM_CAPACITY = 128;
			private const int MIN_ISLAND_CAPACITY = 16;
			private const int MIN_MANIFOLD_CAPACITY = 32;
			private const int MIN_BUCKETS_CAPACITY = 4;

			/// <summary>
			/// Bucket array; only the first _bucketsCount slots are in use each step, but Free
			/// walks all _bucketsCapacity slots.
			/// </summary>
			internal Bucket3D* _buckets;
			internal int _bucketsSizeRaw;
			internal int _bucketsSubdivisions;
			internal int _bucketsCount;
			internal int _bucketsCapacity;
			internal int _bucketsProcessedBroadPhase;
			/// <summary>
			/// Axis used to choose buckets in InsertEndPoints: X when true, otherwise Z.
			/// </summary>
			internal bool _bucketOnX;
			/// <summary>
			/// Axis whose endpoints are sorted: X when true, otherwise Z. QueryCheckEntryList tests
			/// overlap on the other of these two axes.
			/// </summary>
			internal bool _sortOnX;
			internal bool _callbacksWereCalled;

			private Tls* _tls;
			private int _tlsCount;

			internal AssetGuid _currentMap;
			internal int _worldSizeRaw;
			internal int _worldOffsetRaw;

			public Island3D* _islands;
			public int _islandsCount;
			public int _islandsCapacity;
			public int _islandsProcessedSolver;
			public int _islandsProcessedCorrection;
			public int _islandsProcessedSleepDetection;

			/// <summary>
			/// The first _staticComponentsCount entries come from static components and survive
			/// ResetScene. Entries after them are rebuilt every step.
			/// </summary>
			public Entry3D* _entries;
			public int _entriesCount;
			public int _entriesCapacity;

			public Query3D* _queries;
			public int _queriesCount;
			public int _queriesCapacity;
			public int _queriesProcessed;

			/// <summary>
			/// Per query and bucket, the index of the first query manifold in a linked list, found
			/// at query * _bucketsCount + bucket.
			/// </summary>
			public int* _queriesPerBucketManifolds;
			public int* _meshPerBucketManifolds;

			public int _meshEntriesCount;
			public int _meshEntriesCapacity;

			public HitCollection3D* _hitCollections;
			public int _hitCollectionsCount;
			public int _hitCollectionsCapacity;

			public StaticComponents3D* _staticComponents;
			public int _staticComponentsCount;
			public int _staticComponentsCapacity;

			public FP _deltaTime;
			public PhysicsSceneSettings* _settings;

			public ComponentSet _minComponentSet;

			Task.TaskDelegateHandle _taskCreateEntries;
			Task.TaskDelegateHandle _taskBroadPhaseQueryPreStep;
			Task.TaskDelegateHandle _taskBroadPhaseEntryPreStep;
			Task.TaskDelegateHandle _taskJointConstraints;
			Task.TaskDelegateHandle _taskBroadPhase;
			Task.TaskDelegateHandle _taskNarrowPhase;
			Task.TaskDelegateHandle _taskNarrowPhaseMeshes;
			Task.TaskDelegateHandle _taskCallbacks;
			Task.TaskDelegateHandle _taskCallbacksUpdateEntries;
			Task.TaskDelegateHandle _taskCallbacksUpdateManifolds;
			Task.TaskDelegateHandle _taskBuildIslands;
			Task.TaskDelegateHandle _taskSolver;
			Task.TaskDelegateHandle _taskIntegrateVelocity;
			Task.TaskDelegateHandle _taskPositionCorrection;
			Task.TaskDelegateHandle _taskQueryResolve;
			Task.TaskDelegateHandle _taskSleepDetectionEntries;
			Task.TaskDelegateHandle _taskSleepDetectionIslands;

			/// <summary>
			/// Atomic counters that Update sets back to zero each step, before it queues the tasks.
			/// </summary>
			Task.AtomicInt _entryPreBuckets;
			Task.AtomicInt _queryPreBuckets;
			Task.AtomicInt _postCallbacksUpdateEntries;
			Task.AtomicInt _postCallbacksUpdateManifolds;
			Task.AtomicInt _integrateVelocityBuckets;
			Task.AtomicInt _sleepDetectionSlices;

			/// <summary>
			/// Flag sets that cover the plain, enter and exit forms of the static and dynamic
			/// trigger callbacks.
			/// </summary>
			const CallbackFlags StaticTriggerCallbacks = CallbackFlags.OnStaticTrigger | CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit;
			const CallbackFlags DynamicTriggerCallbacks = CallbackFlags.OnDynamicTrigger | CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit;

			/// <summary>
			/// Fills a linecast query. Its AABB is the box spanned by the two points, so a line
			/// from (0,5,0) to (3,-2,1) gets min (0,-2,0) and max (3,5,1), stored as raw
			/// fixed-point values cast to int.
			/// </summary>
			private void InitLinecastQuery(Query3D* query, ref FPVector3 start, ref FPVector3 end, bool firstHitOnly, int layerMask, QueryOptions options) {
				query->Type = PhysicsCommon.QueryType.Linecast;
				query->Options = options;
				query->LayerMask = layerMask;

				//AABB
				FPMath.MinMax(start.X, end.X, out var minX, out var maxX);
				FPMath.MinMax(start.Y, end.Y, out var minY, out var maxY);
				FPMath.MinMax(start.Z, end.Z, out var minZ, out var maxZ);

				query->AABB.MinX = (int)minX.RawValue;
				query->AABB.MinY = (int)minY.RawValue;
				query->AABB.MinZ = (int)minZ.RawValue;
				query->AABB.MaxX = (int)maxX.RawValue;
				query->AABB.MaxY = (int)maxY.RawValue;
				query->AABB.MaxZ = (int)maxZ.RawValue;

				query->Parameters.Linecast.FirstHitOnly = firstHitOnly;
				query->Parameters.Linecast.Start       = start;
				query->Parameters.Linecast.End         = end;
			}




			/// <summary>
			/// Compute all collisions with the specified shape.
			/// </summary>
			/// <param name="frame"></param>
			/// <param name="hits">HitCollection that is filled with the results.</param>
			/// <param name="pos">Position of the shape.</param>
			/// <param name="rot">Rotation of the shape.</param>
			/// <param name="shape">Shape that is used to overlap with the current scene.</param>
			/// <param name="layerMask">Layermask</param>
			/// <param name="options">Query options that will be processed.</param>
			public void OverlapShape(FrameThreadSafe frame, HitCollection3D* hits, ref FPVector3 pos, ref FPQuaternion rot, Shape3D* shape, int layerMask, QueryOptions options) {
				// The collection is reset once here. All sub-shapes of a compound then add to the
				// same collection, so a compound returns the union of their hits.
				hits->Reset();

				// A compound with no children runs no query and leaves the hits empty.
				if (shape->_type == Shape3DType.Compound) {
					if (shape->Compound._count > 0) {
						OverlapCompoundShape(frame, hits, ref pos, ref rot, shape, layerMask, options);
					}
				} else {
					Query3D query;
					InitShapeQuery(&query, ref pos, ref rot, shape, layerMask, options);
					ResolveQuery(frame, hits, &query);
				}
			}

			/// <summary>
			/// Walks a compound's children and recurses into nested compounds. Each child is
			/// queried with the pos and rot passed in, unchanged. If GetShapes returns false,
			/// nothing is added.
			/// </summary>
			private void OverlapCompoundShape(FrameThreadSafe f, HitCollection3D* hits, ref FPVector3 pos, ref FPQuaternion rot, Shape3D* shape, int layerMask, QueryOptions options) {
				if (shape->Compound.GetShapes((FrameBase)f, out var shapes, out var count)) {
					for (var i = 0; i < count; i++) {
						var subshape = shapes + i;
						if (subshape->_type == Shape3DType.Compound) {
							if (subshape->Compound._count > 0) {
								OverlapCompoundShape(f, hits, ref pos, ref rot, subshape, layerMask, options);
							}
						} else {
							Query3D query;
							InitShapeQuery(&query, ref pos, ref rot, subshape, layerMask, options);
							ResolveQuery(f, hits, &query);
						}
					}
				}
			}


			/// <summary>
			/// Compute the collisions along the specified line.
			/// </summary>
			/// <param name="frame"></param>
			/// <param name="hits">HitCollection that is filled with the results.</param>
			/// <param name="start">Point of where the raycast starts.</param>
			/// <param name="end">Point of where the raycast ends.</param>
			/// <param name="firstHitOnly">If only the first hit should be computed or all.</param>
			/// <param name="layerMask">Layermask</param>
			/// <param name="options">Query options that will be processed.</param>
			public void Linecast(FrameThreadSafe frame, HitCollection3D* hits, ref FPVector3 start, ref FPVector3 end, bool firstHitOnly, int layerMask, QueryOptions options) {
				// Clears earlier results. The query is built on the stack and resolved at once, so
				// it never enters the scene's query array.
				hits->Reset();

				Query3D query;
				InitLinecastQuery(&query, ref start, ref end, firstHitOnly, layerMask, options);
				ResolveQuery(frame, hits, &query);
			}

			/// <summary>
			/// Grows the bucket array to exactly the requested capacity, with no doubling, and
			/// never shrinks it. The first allocation is zero-filled.
			/// </summary>
			private void EnsureBucketCapacity(FrameContext context, int capacity) {
				if (_bucketsCapacity < capacity) {
					if (_buckets != null) {
						_buckets = context.Allocator.ExpandArray(_buckets, _bucketsCapacity, capacity);
					} else {
						_buckets = (Bucket3D*)context.Allocator.AllocAndClear(sizeof(Bucket3D) * capacity);
					}

					_bucketsCapacity = capacity;
				}
			}

			/// <summary>
			/// Sets up one bucket's buffers. The two 256-int arrays are the count and prefix tables
			/// of a radix sort that uses byte-sized digits. The endpoint space is twice the entry
			/// and query capacity, because each AABB adds a min and a max endpoint. The same
			/// manifoldCapacity is used for all five manifold arrays.
			/// </summary>
			private static void AllocateBroadphaseBucket(Bucket3D* b, FrameContext context, int index, int entryCapacity, int queryCapacity, int queryItemCapacity, int manifoldCapacity) {
				b->Index = index;

				b->RadixPref = (int*)context.Allocator.AllocAndClear(sizeof(int) * 256);
				b->RadixCount = (int*)context.Allocator.AllocAndClear(sizeof(int) * 256);
				b->EnsureEndPointsCapacity(context.Allocator, entryCapacity * 2, queryCapacity * 2);

				b->QueryManifolds = (QueryManifold3D*)context.Allocator.AllocAndClear(sizeof(QueryManifold3D) * queryItemCapacity);
				b->QueryManifoldsCapacity = queryItemCapacity;

				b->TriggerManifoldsCapacity = manifoldCapacity;
				b->TriggerManifolds = (TriggerManifold3D*)context.Allocator.AllocAndClear(sizeof(TriggerManifold3D) * manifoldCapacity);

				b->TriangleTriggerManifoldsCapacity = manifoldCapacity;
				b->TriangleTriggerManifolds = (TriggerManifold3D*)context.Allocator.AllocAndClear(sizeof(TriggerManifold3D) * manifoldCapacity);

				b->CollisionManifoldsCapacity = manifoldCapacity;
				b->CollisionManifolds = (CollisionManifold3D*)context.Allocator.AllocAndClear(sizeof(CollisionManifold3D) * manifoldCapacity);

				b->MeshCollisionManifoldsCapacity = manifoldCapacity;
				b->MeshCollisionManifolds = (CollisionManifold3D*)context.Allocator.AllocAndClear(sizeof(CollisionManifold3D) * manifoldCapacity);

				b->TriangleCollisionManifoldsCapacity = manifoldCapacity;
				b->TriangleCollisionManifolds = (CollisionManifold3D*)context.Allocator.AllocAndClear(sizeof(CollisionManifold3D) * manifoldCapacity);
			}

			/// <summary>
			/// Releases every buffer the scene owns, setting each pointer to null, and frees the
			/// scene struct last. The scene pointer must not be used after this call.
			/// </summary>
			public static void Free(Scene3D* scene3D, FrameContext context) {
				if (scene3D->_staticComponents != null) {
					context.Allocator.Free(scene3D->_staticComponents);
					scene3D->_staticComponents = null;
				}

				if (scene3D->_islands != null) {
					context.Allocator.Free(scene3D->_islands);
					scene3D->_islands = null;
				}

				if (scene3D->_hitCollections != null) {
					// Walks the full capacity, not _hitCollectionsCount, so collections beyond
					// this step's count are freed too.
					for (var j = scene3D->_hitCollectionsCapacity - 1; j >= 0; --j) {
						scene3D->_hitCollections[j].Free(context.Allocator);
					}

					context.Allocator.Free(scene3D->_hitCollections);
					scene3D->_hitCollections = null;
				}

				if (scene3D->_queriesPerBucketManifolds != null) {
					context.Allocator.Free(scene3D->_queriesPerBucketManifolds);
					scene3D->_queriesPerBucketManifolds = null;
				}

				if (scene3D->_queries != null) {
					context.Allocator.Free(scene3D->_queries);
					scene3D->_queries = null;
				}

				if (scene3D->_meshPerBucketManifolds != null) {
					context.Allocator.Free(scene3D->_meshPerBucketManifolds);
					scene3D->_meshPerBucketManifolds = null;
				}

				if (scene3D->_entries != null) {
					context.Allocator.Free(scene3D->_entries);
					scene3D->_entries = null;
				}

				if (scene3D->_tls != null) {
					// Each thread-local block owns its own query and entry lists plus an optional
					// triangle mailbox buffer, and each is released separately before the block
					// array itself.
					for (var j = scene3D->_tlsCount - 1; j >= 0; --j) {
						Tls* tls = scene3D->_tls + j;
						tls->QueryStaticTrigger.Free(context.Allocator);
						tls->QueryStatic.Free(context.Allocator);
						tls->QueryKinematicTrigger.Free(context.Allocator);
						tls->QueryKinematic.Free(context.Allocator);
						tls->QueryDynamic.Free(context.Allocator);
						tls->QueryAll.Free(context.Allocator);

						tls->StaticTrigger.Free(context.Allocator);
						tls->Static.Free(context.Allocator);
						tls->KinematicTrigger.Free(context.Allocator);
						tls->Kinematic.Free(context.Allocator);
						tls->Dynamic.Free(context.Allocator);

						if (tls->TrianglesMailboxes != null) {
							context.Allocator.Free(tls->TrianglesMailboxes);
							tls->TrianglesMailboxes = null;
						}
					}

					context.Allocator.Free(scene3D->_tls);
					scene3D->_tls = null;
				}

				if (scene3D->_buckets != null) {
					// Visits every slot up to capacity, including slots that
					// AllocateBroadphaseBucket never set up. FreeBucket checks each array pointer
					// for null before freeing it.
					for (var j = scene3D->_bucketsCapacity - 1; j >= 0; --j) {
						Bucket3D* b = scene3D->_buckets + j;
						FreeBucket(context, b);
					}

					context.Allocator.Free(scene3D->_buckets);
					scene3D->_buckets = null;
				}

				context.Allocator.Free(scene3D);
			}

			/// <summary>
			/// Frees one bucket's stabbing lists and arrays and nulls each pointer. It does not
			/// free the Bucket3D itself, which lives inside the scene's bucket array.
			/// </summary>
			private static void FreeBucket(FrameContext context, Bucket3D* b) {
				b->StaticsStabbingList.Free(context.Allocator);
				b->DynamicsStabbingList.Free(context.Allocator);

				if (b->TriangleCollisionManifolds != null) {
					context.Allocator.Free(b->TriangleCollisionManifolds);
					b->TriangleCollisionManifolds = null;
				}

				if (b->MeshCollisionManifolds != null) {
					context.Allocator.Free(b->MeshCollisionManifolds);
					b->MeshCollisionManifolds = null;
				}

				if (b->CollisionManifolds != null) {
					context.Allocator.Free(b->CollisionManifolds);
					b->CollisionManifolds = null;
				}

				if (b->TriangleTriggerManifolds != null) {
					context.Allocator.Free(b->TriangleTriggerManifolds);
					b->TriangleTriggerManifolds = null;
				}

				if (b->TriggerManifolds != null) {
					context.Allocator.Free(b->TriggerManifolds);
					b->TriggerManifolds = null;
				}

				if (b->QueryManifolds != null) {
					context.Allocator.Free(b->QueryManifolds);
					b->QueryManifolds = null;
				}

				if (b->EndPointsStatic != null) {
					context.Allocator.Free(b->EndPointsStatic);
					b->EndPointsStatic = null;
				}

				if (b->EndPointsSortTemp != null) {
					context.Allocator.Free(b->EndPointsSortTemp);
					b->EndPointsSortTemp = null;
				}

				if (b->EndPoints != null) {
					context.Allocator.Free(b->EndPoints);
					b->EndPoints = null;
				}

				if (b->RadixPref != null) {
					context.Allocator.Free(b->RadixPref);
					b->RadixPref = null;
				}

				if (b->RadixCount != null) {
					context.Allocator.Free(b->RadixCount);
					b->RadixCount = null;
				}
			}

			/// <summary>
			/// Adds an AABB's min and max endpoints, along the sort axis, to every bucket the AABB
			/// covers along the bucket axis, and returns that bucket range.
			/// </summary>
			public void InsertEndPoints(IntAABB aabb, int index, out int minBucket, out int maxBucket) {
				var ep0 = new Radix.EndPoint();
				var ep1 = new Radix.EndPoint();

				// The high bit marks the min endpoint, while the max endpoint carries the plain
				// index.
				ep0.Index = index | unchecked((int)0x80000000);
				ep1.Index = index;

				if (_sortOnX) {
					ep0.Value = aabb.MinX;
					ep1.Value = aabb.MaxX;
				} else {
					ep0.Value = aabb.MinZ;
					ep1.Value = aabb.MaxZ;
				}

				const int add = (1 << 30) - 1;

				// Shifts values up by (1 << 30) - 1, so a raw value of -5 becomes 1073741818.
				// Negative coordinates down to that size then become non-negative.
				ep0.Value += add;
				ep1.Value += add;

				// A value that comes out negative after the shift is clamped. If both are
				// negative, the pair moves to the top of the range as int.MaxValue - 1 and
				// int.MaxValue. A negative min alone becomes 0, and a negative max alone becomes
				// int.MaxValue.
				if (ep0.Value < 0) {
					if (ep1.Value < 0) {
						ep1.Value = int.MaxValue;
						ep0.Value = ep1.Value - 1;
					} else {
						ep0.Value = 0;
					}
				} else if (ep1.Value < 0) {
					ep1.Value = int.MaxValue;
				}

				// Keeps the interval non-empty. An AABB with no extent on the sort axis gets max =
				// min + 1.
				if (ep1.Value == ep0.Value) {
					ep1.Value = ep0.Value + 1;
				}

				// Finds the bucket by integer division after the world offset. With offset 100 and
				// bucket size 50, MinX = -20 gives 80 / 50 = 1. Results are then clamped to 0
				// through _bucketsCount - 1, so a shape outside the world goes into an edge
				// bucket.
				minBucket = (_worldOffsetRaw + (_bucketOnX ? aabb.MinX : aabb.MinZ)) / _bucketsSizeRaw;
				maxBucket = (_worldOffsetRaw + (_bucketOnX ? aabb.MaxX : aabb.MaxZ)) / _bucketsSizeRaw;

				if (minBucket < 0) minBucket = 0;
				else if (minBucket >= _bucketsCount) minBucket = _bucketsCount - 1;

				if (maxBucket < 0) maxBucket = 0;
				else if (maxBucket >= _bucketsCount) maxBucket = _bucketsCount - 1;

				// Bit 30 of the index chooses the destination: when it is clear, the endpoints go
				// to the regular endpoint array; when it is set, they go to the static endpoint
				// array.
				if ((index & unchecked((int)0x40000000)) == 0) {
					for (var i = minBucket; i <= maxBucket; i++) {
						_buckets[i].InsertEndPoints(ep0, ep1);
					}
				} else {
					for (var i = minBucket; i <= maxBucket; i++) {
						_buckets[i].InsertEndPointsStatic(ep0, ep1);
					}
				}
			}

			/// <summary>
			/// Stores dt, refreshes the map state, and queues the step's tasks. Most stages depend
			/// on the one before them, so they run in the order written. The returned handle
			/// completes once queries are resolved.
			/// </summary>
			public Task.TaskHandle Update(FrameBase frame, FP dt, Task.TaskHandle taskHandle) {
				_deltaTime = dt;

				UpdateMap(frame, frame.Map?.Guid ?? default(AssetGuid));

				_entryPreBuckets.Exchange(0);
				_queryPreBuckets.Exchange(0);
				_postCallbacksUpdateEntries.Exchange(0);
				_postCallbacksUpdateManifolds.Exchange(0);
				_integrateVelocityBuckets.Exchange(0);
				_sleepDetectionSlices.Exchange(0);

				Scene3D* scene3D = frame.Context.Physics3D._scene3D;
				Task.TaskContext tasks = frame.Context.TaskContext;

				// Entry creation runs on the main thread. Both pre-step tasks depend only on it,
				// so they can run side by side.
				taskHandle = tasks.AddMainThreadTask(_taskCreateEntries, scene3D, taskHandle);

				Task.TaskHandle preEntries = tasks.AddThreadedTask(_taskBroadPhaseEntryPreStep, scene3D, taskHandle);
				Task.TaskHandle preQueries = tasks.AddThreadedTask(_taskBroadPhaseQueryPreStep, scene3D, taskHandle);


				// The broad phase is queued with no handle passed in and is then made to wait for
				// both pre-steps, which makes it the join point of the parallel pair.
				taskHandle = tasks.AddThreadedTask(_taskBroadPhase, scene3D);
				taskHandle.AddDependency(preEntries);
				taskHandle.AddDependency(preQueries);

				// From here the chain is strictly sequential. Joint constraints, callbacks and
				// island building run on the main thread between threaded stages.
				taskHandle = tasks.AddMainThreadTask(_taskJointConstraints, scene3D, taskHandle);

				taskHandle = tasks.AddThreadedTask(_taskNarrowPhase, scene3D, taskHandle);
				taskHandle = tasks.AddThreadedTask(_taskNarrowPhaseMeshes, scene3D, taskHandle);

				taskHandle = tasks.AddMainThreadTask(_taskCallbacks, scene3D, taskHandle);
				taskHandle = tasks.AddThreadedTask(_taskCallbacksUpdateEntries, scene3D, taskHandle);
				taskHandle = tasks.AddThreadedTask(_taskCallbacksUpdateManifolds, scene3D, taskHandle);

				taskHandle = tasks.AddMainThreadTask(_taskBuildIslands, scene3D, taskHandle);
				taskHandle = tasks.AddThreadedTask(_taskSolver, scene3D, taskHandle);
				taskHandle = tasks.AddThreadedTask(_taskPositionCorrection, scene3D, taskHandle);
				taskHandle = tasks.AddThreadedTask(_taskIntegrateVelocity, scene3D, taskHandle);

				// Sleep detection is queued only when sleeping is allowed and SleepTimeSec is
				// above zero. Otherwise the query resolve task follows velocity integration
				// directly.
				if (_settings->AllowSleeping && _settings->SleepTimeSec.RawValue > 0) {
					taskHandle = tasks.AddThreadedTask(_taskSleepDetectionEntries, scene3D, taskHandle);
					taskHandle = tasks.AddThreadedTask(_taskSleepDetectionIslands, scene3D, taskHandle);
				}

				return tasks.AddThreadedTask(_taskQueryResolve, scene3D, taskHandle);
			}

			/// <summary>
			/// Prepares the scene for a new step. This resets counts and clears per-step data, but
			/// it does not free memory, so capacities grown in earlier steps are kept.
			/// </summary>
			internal void ResetScene(FrameBase frame) {
				_settings = frame.PhysicsSceneSettings;

				// Entries, islands and queries are cleared at each step (entries from static components are kept)
				Utils.Clear(_entries + _staticComponentsCount, sizeof(Entry3D) * (_entriesCount - _staticComponentsCount));
				// Only the used slots are zeroed. Clearing the query heads sets every per-query,
				// per-bucket list back to empty.
				Utils.Clear(_islands, sizeof(Island3D) * _islandsCount);
				Utils.Clear(_queries, sizeof(Query3D) * _queriesCount);
				Utils.Clear(_queriesPerBucketManifolds, sizeof(int) * _queriesCount * _bucketsCount);
				// The mesh table holds two ints per mesh entry per bucket, so its cleared size is
				// _meshEntriesCount * 2 * _bucketsCount.
				Utils.Clear(_meshPerBucketManifolds, sizeof(int) * _meshEntriesCount * 2 * _bucketsCount);

				// These indeces need to be clear at each step
				_entriesCount = _staticComponentsCount;
				_islandsCount = 0;
				_queriesCount = 1;
				_hitCollectionsCount = 0;

				_bucketsProcessedBroadPhase = 0;
				_islandsProcessedSolver = 0;
				_islandsProcessedCorrection = 0;
				_islandsProcessedSleepDetection = 0;

				_queriesProcessed = 1; // query using the entry will use the zero as null
			}

			/// <summary>
			/// Prepares every thread-local block and every active bucket for a step. Each thread's
			/// entry and query lists are sized to the current totals, so one thread can hold all of
			/// them.
			/// </summary>
			private static void ResetBucketsAndTls(FrameThreadSafe frame, Scene3D* scene) {
				Allocator allocator = frame.Context.Allocator;

				for (var i = 0; i < scene->_tlsCount; ++i) {
					Tls* tls = scene->_tls + i;

					tls->Dynamic.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
					tls->Kinematic.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
					tls->KinematicTrigger.ResetAndEnsureCapacity(allocator, scene->_entriesCount);
					// Static lists only have their counts reset; their capacity is left as it is.
					tls->Static.ResetCount();
					tls->StaticTrigger.ResetCount();
					tls->QueryAll.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
					tls->QueryDynamic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
					tls->QueryKinematic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
					tls->QueryKinematicTrigger.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
					tls->QueryStatic.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
					tls->QueryStaticTrigger.ResetAndEnsureCapacity(allocator, scene->_queriesCount);
				}

				for (var i = 0; i < scene->_bucketsCount; ++i) {
					Bucket3D* b = scene->_buckets + i;
					// Endpoint space is ensured at twice the current entry and query counts, which
					// matches one min and one max endpoint per AABB in InsertEndPoints.
					b->DynamicsStabbingList.ResetAndEnsureCapacity(allocator, scene->_bucketsSubdivisions, scene->_entriesCount);
					b->EnsureEndPointsCapacity(allocator, scene->_entriesCount * 2, scene->_queriesCount * 2);
					b->EndPointsCount = 0;
					// Manifold counts restart at 1, not 0, so index 0 is never handed out during
					// the step, and a zero can therefore mark the end of a list.
					b->QueryManifoldsCount = 1;
					b->CollisionManifoldsCount = 1;
					b->CollisionManifoldsProcessCount = 1;
					b->MeshCollisionManifoldsCount = 1;
					b->MeshCollisionManifoldsProcessCount = 1;
					b->TriangleCollisionManifoldsCount = 1;
					b->TriangleCollisionManifoldsProcessCount = 1;
					b->TriggerManifoldsCount = 1;
					b->TriggerManifoldsProcessCount = 1;
					b->TriangleTriggerManifoldsCount = 1;
				}
			}

			// Static components are stored per map, in Scene3D, and are immutable.
			private void ResetAndEnsureStaticComponentsCapacity(FrameBase frame, int capacity) {
				// Grows to the next power of two at or above capacity. For 100, v-- gives 99, the
				// shifts spread its top bit into 127, and v++ gives 128. An exact power such as 64
				// stays 64.
				if (_staticComponentsCapacity < capacity) {
					// round to power of two
					int v = capacity; // compute the next highest power of 2 of 32-bit v
					v--;
					v |= v >> 1;
					v |= v >> 2;
					v |= v >> 4;
					v |= v >> 8;
					v |= v >> 16;
					v++;

					// The old array is freed without copying, and the count goes back to 0 in
					// every case, so callers must refill all static components after this call.
					if (_staticComponents != null) {
						frame.Context.Allocator.Free(_staticComponents);
					}

					_staticComponents = (StaticComponents3D*)frame.Context.Allocator.AllocAndClear(sizeof(StaticComponents3D) * v);
					_staticComponentsCapacity = v;
				}

				_staticComponentsCount = 0;
			}

			/// <summary>
			/// Appends an entry. When the array is full its capacity doubles, and the entry records
			/// its own slot index.
			/// </summary>
			private Entry3D* GetNextEntry(FrameBase frame) {
				if (_entriesCount == _entriesCapacity) {
					int newCapacity = _entriesCapacity * 2;
					_entries = frame.Context.Allocator.ExpandArray(_entries, _entriesCapacity, newCapacity);
					_entriesCapacity = newCapacity;
				}

				int entryIndex = _entriesCount++;
				Entry3D* entry = _entries + entryIndex;
				entry->Index = entryIndex;
				return entry;
			}

			/// <summary>
			/// Appends an island. When the array is full its capacity doubles. The returned slot is
			/// not cleared here; ResetScene zeroes the used islands each step.
			/// </summary>
			private Island3D* GetNextIsland(Allocator allocator) {
				if (_islandsCount == _islandsCapacity) {
					int newCapacity = _islandsCapacity * 2;
					_islands = allocator.ExpandArray(_islands, _islandsCapacity, newCapacity);
					_islandsCapacity = newCapacity;
				}
				return _islands + (_islandsCount++);
			}

			/// <summary>
			/// Pushes a new manifold onto the front of the query's list for this bucket. Its Next
			/// takes the old head and the table then points to it, so items are read back newest
			/// first. With 4 buckets, query 3 in bucket 2 uses slot 3 * 4 + 2 = 14.
			/// </summary>
			private void AddQueryItem(Allocator allocator, int bucketIndex, int queryIndex, int entryIndex, int triIndex = -1) {
				int manifoldIndex;
				QueryManifold3D* manifold = _buckets[bucketIndex].GetNextQueryManifold(allocator, out manifoldIndex);

				int perBucketIndex = queryIndex * _bucketsCount + bucketIndex;

				manifold->Entry = entryIndex;
				manifold->Next = _queriesPerBucketManifolds[perBucketIndex];
				manifold->TriIndex = triIndex;

				_queriesPerBucketManifolds[perBucketIndex] = manifoldIndex;
			}

			/// <summary>
			/// Tests one query, found by epIdx, against each active entry in a list. A pair is
			/// added only if it passes, in order, the layer mask, the first-shared-bucket rule,
			/// overlap on the second horizontal axis, and overlap on Y.
			/// </summary>
			private void QueryCheckEntryList(Allocator allocator, PhysicsCommon.ActiveEntryList* list, int bucket, int epIdx) {
				Query3D* query = _queries + epIdx;

				// The query spans the buckets from its MinBucket onward, so the first bucket it
				// shares with an entry is the later of the two MinBuckets. In the query's own
				// first bucket every entry qualifies. In later buckets an entry qualifies only if
				// it starts there. For a query in buckets 2 to 4 and an entry in 3 to 5, the pair
				// is reported in bucket 3 and skipped in bucket 4.
				bool ignoreBucketIndex = query->MinBucket == bucket;

				// Reads the query's extent on the horizontal axis that is not sorted, to compare
				// it with the active entry's stored Min and Max.
				var min = _sortOnX ? query->AABB.MinZ : query->AABB.MinX;
				var max = _sortOnX ? query->AABB.MaxZ : query->AABB.MaxX;

				var count = list->Count;

				PhysicsCommon.ActiveEntry* items = list->Items;

				for (var i = 0; i < count; i++) {
					PhysicsCommon.ActiveEntry ac = items[i];

					Entry3D* entry = _entries + ac.Index;

					// first layermask check.
					if ((query->LayerMask & (1 << entry->Collider3D->Layer)) == 0)
						continue;

					// each pair is only reported in the first bucket both of them share
					if (!ignoreBucketIndex && entry->MinBucket != bucket)
						continue;

					// range overlap
					if (!(min < ac.Max && max > ac.Min))
						continue;

					// then aabb
					if (query->AABB.MinY >= entry->AABB.MaxY ||
						entry->AABB.MinY >= query->AABB.MaxY)
						continue;

					// All four tests use strict comparisons, so boxes that only touch are not
					// added.
					AddQueryItem(allocator, bucket, epIdx, ac.Index);
				}
			}
		}
	}

}
