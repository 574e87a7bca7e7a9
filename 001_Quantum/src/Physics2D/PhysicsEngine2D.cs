/*
 * Owns one native 2D physics scene per frame context and exposes it through the nested Api, which
 * pairs the engine with per-thread frame views. The constructor allocates the scene and
 * OnFrameSimulationBegin resets it. Api.Init loads a map into it, and Api.Update stores the
 * collision callbacks in _callbacks before stepping the scene. Dispose frees the scene. Linecasts
 * build a Query2D on the stack and let the scene fill a temporary hit collection.
 * RegisterInternalTypes reports fixed byte sizes for the internal structs.
 */
using System;
using System.Runtime.CompilerServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Task;

namespace Quantum.Physics2D {
  public class PhysicsEngine2D {
    /// <summary>
    /// Native scene pointer owned by this engine and set to null by Dispose; Init, Update and
    /// OnFrameSimulationBegin dereference it without a null check, so they must not run after
    /// Dispose.
    /// </summary>
    internal unsafe Scene2D* _scene;
    private FrameContext _context;
    /// <summary>
    /// Replaced on every Update call and kept until the next one; nothing in this class clears it.
    /// </summary>
    internal ICollisionCallbacks2D _callbacks;

    internal unsafe PhysicsEngine2D(FrameContext context) {
      // Asserts that a pointer takes at most 8 bytes.
      Assert.Check(sizeof(QueryManifold*) <= 8);
      _context = context;
      _scene = Scene2D.Allocate(context);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private unsafe void SetCallbacks(FrameBase frame, EntityRef entity, CallbackFlags flags) {
      if (!frame.Has<PhysicsCallbacks2D>(entity)) {
        if (flags == CallbackFlags.None) {
          return;
        }
        // Adds a default component so the pointer fetch below finds one on the entity.
        frame.Set(entity, default(PhysicsCallbacks2D));
      }
      if (flags == CallbackFlags.None) {
        frame.Remove<PhysicsCallbacks2D>(entity);
      } else {
        PhysicsCallbacks2D* callbacks = frame.GetPointer<PhysicsCallbacks2D>(entity);
        if (callbacks->Flags != flags) {
          callbacks->Flags = flags;
          callbacks->ListCount = 0;
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private unsafe void Init(FrameBase frame, AssetRefMap mapRef) {
      _scene->InitScene(frame, mapRef);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private unsafe TaskHandle Update(FrameBase frame, ICollisionCallbacks2D callbacks, FP dt, TaskHandle taskHandle) {
      _callbacks = callbacks;
      return _scene->Update(frame, dt, taskHandle);
    }

    /// <summary>
    /// An immediate linecast: the map's static colliders and every entity collider, in their
    /// current state, sorted by distance along the line.
    /// </summary>
    internal unsafe HitCollection Linecast(FrameThreadSafe frame, FPVector2 start, FPVector2 end, int layerMask, QueryOptions options) {
      // Math.Max keeps the starting capacity at 1 or more; a configured capacity of 0 becomes 1.
      var hits  = new HitCollection(Math.Max(1, _context._physicsConfig.DefaultHitCollectionItemsCapacity), HitCollection.Modes.Temp, _context);
      // The default value zeroes every query field not assigned below. The query lives on this
      // stack frame and its address is passed to ResolveQuery.
      var query = default(Query2D);
      query.Type                       = PhysicsCommon.QueryType.Linecast;
      query.Parameters.Linecast.Start  = start;
      query.Parameters.Linecast.End    = end;
      query.Options                    = options;
      query.LayerMask                  = layerMask;
      Scene2D.ResolveQuery(frame, _scene, &query, &hits);
      return hits;
    }

    internal unsafe void Dispose() {
      // The null check and the reset to null make a second Dispose call do nothing.
      if (_scene != null) {
        Scene2D.Free(_scene, _context.Allocator);
        _scene = null;
      }
    }

    internal unsafe void OnFrameSimulationBegin(FrameBase f) {
      _scene->ResetScene(f);
    }

    internal void OnFrameSimulationEnd() {
    }

    /// <summary>
    /// Passes each internal struct type with its byte size to the callback, after checking that
    /// both manifold flag enums are backed by int. Example: ConstraintData at 288 is 80 header
    /// bytes plus the 208-byte HingeJointConstraint union member.
    /// </summary>
    public static void RegisterInternalTypes(Action<Type, int> register) {
      PhysicsCommon.Utils.AssertEnumUnderlyingType(typeof(CollisionManifold2D.Flags), typeof(int));
      PhysicsCommon.Utils.AssertEnumUnderlyingType(typeof(ManifoldData2D.Flags), typeof(int));
      register(typeof(PhysicsJoints2D), 8);
      register(typeof(PhysicsCallbacks2D), 16);
      register(typeof(FPVector2RawInt), 8);
      register(typeof(NarrowData2D), 32);
      register(typeof(ManifoldData2D), 24);
      register(typeof(CollisionManifold2D), 120);
      register(typeof(Gjk2D.SimplexVertex2D), 48);
      register(typeof(Gjk2D.SimplexData2D), 168);
      register(typeof(QueryParameters2D), 112);
      register(typeof(QueryParameters2D.ShapeOverlapParameters2D), 112);
      register(typeof(QueryParameters2D.ShapeCastParameters2D), 112);
      register(typeof(QueryParameters2D.LinecastParameters2D), 48);
      register(typeof(Hit), 64);
      register(typeof(EntrySolverImpulses), 32);
      register(typeof(ConstraintData), 288);
      register(typeof(CollisionConstraintData), 56);
      register(typeof(JointConstraint), 128);
      register(typeof(DistanceJointConstraint), 168);
      register(typeof(SpringJointConstraint), 176);
      register(typeof(HingeJointConstraint), 208);
    }

    public class Api {
      private ThreadSafeApi _mainThread;
      internal ThreadSafeApi[] ThreadSafe;

      /// <summary>
      /// Builds one FrameThreadSafe view per thread index from 0 to threadCount - 1, all sharing
      /// the context's single engine. Entry 0 serves as the main thread for every call below, so
      /// threadCount must be at least 1, or reading index 0 throws.
      /// </summary>
      public Api(FrameBase frame, int threadCount) {
        PhysicsEngine2D physics = frame.Context.Physics2D;
        ThreadSafe = new ThreadSafeApi[threadCount];
        for (int i = 0; i < threadCount; i++) {
          ThreadSafe[i] = new ThreadSafeApi { Frame = new FrameThreadSafe(frame, i), Physics2D = physics };
        }
        _mainThread = ThreadSafe[0];
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void SetCallbacks(EntityRef entity, CallbackFlags flags) {
        // Casts the thread-safe view back to FrameBase, because the private engine methods take
        // the full frame.
        _mainThread.Physics2D.SetCallbacks((FrameBase)_mainThread.Frame, entity, flags);
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Init(AssetRefMap mapRef) {
        // The null-conditional skips Init when the context has no 2D physics engine.
        _mainThread.Physics2D?.Init((FrameBase)_mainThread.Frame, mapRef);
      }

      /// <summary>
      /// Initializes the scene on the frame's current map.
      /// </summary>
      public void Init() {
        Init((AssetRefMap)((FrameBase)_mainThread.Frame).Map);
      }

      /// <summary>
      /// The closest hit along the line from start to end, or null when nothing is hit.
      /// </summary>
      public Hit? Linecast(FPVector2 start, FPVector2 end, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
        // Only the first entry is returned; the rest of the collection is dropped.
        var hits = _mainThread.Physics2D.Linecast(_mainThread.Frame, start, end, layerMask, options);
        if (hits.Count == 0) {
          return null;
        }
        return hits[0];
      }

      /// <summary>
      /// Every hit along the line from start to end, closest first. The collection lives in the
      /// frame's temporary memory.
      /// </summary>
      public HitCollection LinecastAll(FPVector2 start, FPVector2 end, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
        return _mainThread.Physics2D.Linecast(_mainThread.Frame, start, end, layerMask, options);
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public TaskHandle Update(ICollisionCallbacks2D callbacks, FP dt, TaskHandle taskHandle) {
        return _mainThread.Physics2D.Update((FrameBase)_mainThread.Frame, callbacks, dt, taskHandle);
      }

      /// <summary>
      /// Pairs one per-thread frame view with the shared engine.
      /// </summary>
      public struct ThreadSafeApi {
        internal FrameThreadSafe Frame;
        internal PhysicsEngine2D Physics2D;
      }
    }
  }
}
