/*
 * Wraps a natively allocated 3D physics scene and a triangle scene mesh for one frame context, and
 * exposes them through a nested Api object. Api builds one ThreadSafeApi per task thread, each
 * pairing a thread-indexed frame view with the same engine, and uses entry 0 as the main thread
 * for setup, stepping and callback registration. Raycast and OverlapShape create temporary hit
 * collections and pass them to static Scene3D routines along with pointers to the caller's
 * arguments. The owner calls OnFrameSimulationBegin before stepping each frame, which resets the
 * scene and tells the mesh whether the frame is predicted. Dispose releases both native resources.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;

namespace Quantum.Physics3D  {

  public class PhysicsEngine3D {

    internal unsafe Scene3D* _scene3D;
    internal TriangleMesh    _sceneMesh;
    FrameContext             _context;
    internal ICollisionCallbacks3D _callbacks;

    /// <summary>
    /// The Physics scene mesh used for scene queries such as GjkInScene.
    /// </summary>
    public TriangleMesh SceneMesh => _sceneMesh;

    /// <summary>
    /// Mark an entity to run controller collision callbacks.
    /// </summary>
    /// <param name="entity">The Entity</param>
    /// <param name="flags">Flags to set</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
    private unsafe void SetCallbacks(FrameBase frame, EntityRef entity, CallbackFlags flags) {
      // Without the component, a None request does nothing; any other request first attaches a
      // fresh component so the pointer fetched below is valid.
      if (frame.Has<PhysicsCallbacks3D>(entity) == false) {
        if (flags == CallbackFlags.None)
          return;

        frame.Set<PhysicsCallbacks3D>(entity, new PhysicsCallbacks3D());
      }

      // Clearing to None removes the component entirely rather than storing empty flags.
      if (flags == CallbackFlags.None) {
        frame.Remove<PhysicsCallbacks3D>(entity);
        return;
      }

      PhysicsCallbacks3D* gameLogicBodyCallbacks = frame.Unsafe.GetPointer<PhysicsCallbacks3D>(entity);

      // The stored list count is zeroed only when the flags actually change, so setting the same
      // flags again keeps the existing callback state.
      if (gameLogicBodyCallbacks->Flags != flags) {
        gameLogicBodyCallbacks->Flags      = flags;
        gameLogicBodyCallbacks->ListCount  = 0;
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private unsafe void Init(FrameBase frame, AssetRefMap mapRef) {
      _scene3D->InitScene(frame, mapRef);
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
    private unsafe Task.TaskHandle Update(FrameBase frame, ICollisionCallbacks3D callbacks, FP dt, Task.TaskHandle taskHandle) {
      // The callbacks are stored before stepping so they are in place for the whole update, and
      // each call replaces the previous set.
      _callbacks = callbacks;
      return _scene3D->Update(frame, dt, taskHandle);
    }

    private unsafe bool TryGetQueryHits(int index, out HitCollection3D queryHits) {
      // An index outside 0 to HitCollectionsCount minus one yields false and a default collection
      // instead of reading past the scene's array.
      if (index < 0 || index >= _scene3D->HitCollectionsCount) {
        queryHits = default;
        return false;
      }

      queryHits = _scene3D->HitCollections[index];
      return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private unsafe HitCollection3D Linecast(FrameThreadSafe frame, FPVector3* start, FPVector3* end, bool firstHitOnly, int layerMask, QueryOptions options) {
      // Results go into a Temp-mode collection sized by the physics config's default capacity. The
      // scene routine fills it through a pointer to this local, which is then returned by value.
      var hits = new HitCollection3D(frame.Context._physicsConfig.DefaultHitCollectionItemsCapacity, HitCollection3D.Modes.Temp, _context);

      Scene3D.Linecast(frame, _scene3D, &hits, start, end, firstHitOnly, layerMask, options);
      
      return hits;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private unsafe HitCollection3D OverlapShape(FrameThreadSafe frame, FPVector3* pos, FPQuaternion* rot, Shape3D* shape, int layerMask, QueryOptions options) {
      var hits = new HitCollection3D(frame.Context._physicsConfig.DefaultHitCollectionItemsCapacity, HitCollection3D.Modes.Temp, _context);

      Scene3D.OverlapShape(frame, _scene3D, &hits, pos, rot, shape, layerMask, options);
      
      return hits;
    }

    
    public class Api {
      
      public struct ThreadSafeApi {
        internal FrameThreadSafe Frame;
        internal PhysicsEngine3D Physics3D;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
        public bool TryGetQueryHits(int index, out HitCollection3D queryHits) {
          return Physics3D.TryGetQueryHits(index, out queryHits);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public unsafe Hit3D? Raycast(FPVector3 origin, FPVector3 direction, FP distance, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
          // Turns the direction into the linecast end point in place: each raw component is
          // multiplied by the distance's raw value, shifted right 16 bits to rescale the product,
          // and offset by the origin. For example, origin X 2 and direction X 1 with distance 10
          // give raw 131072 + ((65536 * 655360) >> 16) = 786432, which is X 12.
          direction.X.RawValue = origin.X.RawValue + ((direction.X.RawValue * distance.RawValue) >> 16);
          direction.Y.RawValue = origin.Y.RawValue + ((direction.Y.RawValue * distance.RawValue) >> 16);
          direction.Z.RawValue = origin.Z.RawValue + ((direction.Z.RawValue * distance.RawValue) >> 16);

          // First-hit-only is requested, yet the result is still sorted by distance from the
          // origin and its first entry returned; with no hits the result is null.
          var hits = Physics3D.Linecast(Frame, &origin, &direction, true, layerMask, options);
          
          if (hits.Count <= 0) {
            return default;
          } else {
            hits.Sort(origin);
            return hits[0];
          }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public unsafe HitCollection3D OverlapShape(FPVector3 position, FPQuaternion rotation, Shape3D shape, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
          // Takes the arguments by value so their addresses can be passed as pointers for the
          // duration of the call.
          return Physics3D.OverlapShape(Frame, &position, &rotation, &shape, layerMask, options);
        }
      }

      /// <summary>
      /// Entry 0 of ThreadSafe, used for every main-thread operation.
      /// </summary>
      private ThreadSafeApi _mainThread;
      internal ThreadSafeApi[] ThreadSafe;

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
      public void SetCallbacks(EntityRef entity, CallbackFlags flags) {
        _mainThread.Physics3D.SetCallbacks(_mainThread.Frame, entity, flags);
      }

      /// <summary>
      /// threadCount must be at least 1 because entry 0 becomes the main-thread API. Each entry
      /// gets a FrameThreadSafe bound to its own thread index but shares the frame context's single
      /// engine.
      /// </summary>
      public Api(FrameBase frame, int threadCount) {
        var physics3D = frame.Context.Physics3D;

        ThreadSafe = new ThreadSafeApi[threadCount];
        for (int i = 0; i < threadCount; ++i) {
          ThreadSafe[i] = new ThreadSafeApi() {
            Frame = new FrameThreadSafe(frame, i),
            Physics3D = physics3D
          };
        }

        _mainThread = ThreadSafe[0];
      }
      
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
      public void Init() {
        // The null-conditional makes Init do nothing when the frame context has no 3D engine.
        _mainThread.Physics3D?.Init(_mainThread.Frame, _mainThread.Frame.Map);
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
      public void Init(AssetRefMap mapRef) {
        _mainThread.Physics3D?.Init(_mainThread.Frame, mapRef);
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
      public Task.TaskHandle Update(ICollisionCallbacks3D callbacks, FP dt, Task.TaskHandle taskHandle) {
        // Without an engine the incoming task handle is returned unchanged, so callers can chain
        // dependencies either way.
        return _mainThread.Physics3D?.Update(_mainThread.Frame, callbacks, dt, taskHandle) ?? taskHandle;
      }
    }

    internal unsafe PhysicsEngine3D(FrameContext context) {
      // Guards the assumption that a manifold pointer fits in 8 bytes.
      Assert.Check(sizeof(QueryManifold3D*) <= 8);
      _context = context;
      _scene3D = Scene3D.Allocate(context);
      _sceneMesh = new TriangleMesh(context);
    }

    internal unsafe void Dispose() {
      _sceneMesh.Dispose();

      // The null check and reset make a second Dispose skip freeing the scene again.
      if (_scene3D != null) {
        Scene3D.Free(_scene3D, _context.Allocator);
        _scene3D = null;
      }
    }

    internal unsafe void OnFrameSimulationBegin(FrameBase f) {
      // The mesh follows the frame's predicted state during simulation and is set back to
      // predicted once simulation ends.
      _sceneMesh.Predicted = f.IsPredicted;

      _scene3D->ResetScene(f);
    }

    internal void OnFrameSimulationEnd() {
      _sceneMesh.Predicted = true;
    }

    public static void RegisterInternalTypes(System.Action<System.Type, int> register) {
      // Checks that both manifold flag enums are int-backed and that int is 4 bytes, then pairs
      // each internal type with the fixed size passed to register.
      Quantum.PhysicsCommon.Utils.AssertEnumUnderlyingType(typeof(CollisionManifold3D.Flags), typeof(int));
      Quantum.PhysicsCommon.Utils.AssertEnumUnderlyingType(typeof(ManifoldData3D.Flags), typeof(int));
      Assert.Always(sizeof(int) == 4, 0);

      register(typeof(PhysicsJoints3D), 8);
      register(typeof(PhysicsCallbacks3D), 16);
      register(typeof(FPVector3RawInt), 12);
      register(typeof(FPQuaternionRawInt), 16);
      register(typeof(FPMatrix3x3RawInt), 40);
      register(typeof(ManifoldData3D), 32);
      register(typeof(CollisionManifold3D), 200);
      register(typeof(EntrySolverImpulses), 56);
      register(typeof(ConstraintData), 552);
      register(typeof(CollisionConstraintData), 64);
      register(typeof(JointConstraint), 176);
      register(typeof(DistanceJointConstraint), 224);
      register(typeof(SpringJointConstraint), 232);
      register(typeof(HingeJointConstraint), 424);
      register(typeof(Gjk3D.SimplexVertex3D), 72);
      register(typeof(Gjk3D.SimplexData3D), 320);
      register(typeof(Hit3D), 80);
      register(typeof(QueryParameters3D), 184);
      register(typeof(QueryParameters3D.ShapeOverlapParameters3D), 184);
      register(typeof(QueryParameters3D.ShapeCastParameters3D), 184);
      register(typeof(QueryParameters3D.LinecastParameters3D), 88);
    }
  }
}
