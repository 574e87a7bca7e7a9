/*
 * Holds the 3D physics state for one frame context: an unmanaged scene, allocated in the
 * constructor and freed in Dispose, plus a triangle mesh. The frame lifecycle calls Init, then
 * OnFrameSimulationBegin, Update and OnFrameSimulationEnd around each simulated frame. Queries
 * such as OverlapShape and Linecast fill a temporary hit collection through the scene pointer.
 * SetCallbacks keeps a per-entity callback component in line with the requested flags.
 * NarrowChecks picks a shape-pair routine for each manifold, and BoxBox runs a separating-axis
 * test on two oriented boxes, then builds contact points from plane and edge clipping.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Quantum.Collections;
  using Quantum.Core;
  using Quantum.Task;

  public unsafe partial class Physics3D {
    /// <summary>
    /// Unmanaged scene owned by this instance; it comes from Scene3D.Allocate and goes back to
    /// Scene3D.Free with the same context, so it must not be freed anywhere else.
    /// </summary>
    private Scene3D* _scene3D;
    private TriangleMesh _sceneMesh;
    private FrameContext _context;
    /// <summary>
    /// Set on every Update call, so it reflects the callbacks of the latest simulated frame only.
    /// </summary>
    private ICollisionCallbacks3D _callbacks;

    // ===============================================================
    // PUBLIC
    // ===============================================================

    public TriangleMesh SceneMesh => _sceneMesh;

    // ===============================================================
    // INTERNAL
    // ===============================================================

    internal Physics3D(FrameContext context) {
      // The context is kept because Dispose and the query methods need the same context that
      // allocated the scene.
      _context = context;
      _scene3D = Scene3D.Allocate(context);
      _sceneMesh = new TriangleMesh(context);
    }

    /// <summary>
    /// Resets the scene, then tells it which map is active; when the frame has no map, the default
    /// AssetGuid is passed instead of dereferencing null.
    /// </summary>
    internal void Init(FrameBase frame) {
      _scene3D->ResetScene(frame);
      _scene3D->UpdateMap(frame, frame.Map?.Guid ?? default(AssetGuid));
    }

    /// <summary>
    /// Stores the callbacks before the scene update runs, so anything reading _callbacks during
    /// that update sees this frame's set; the returned handle lets later work be scheduled after
    /// the scene update.
    /// </summary>
    internal TaskHandle Update(FrameBase frame, ICollisionCallbacks3D callbacks, FP dt, TaskHandle taskHandle) {
      _callbacks = callbacks;
      return _scene3D->Update(frame, dt, taskHandle);
    }

    /// <summary>
    /// The mesh is disposed unconditionally, while the scene pointer is freed only when non-null
    /// and then nulled, so a second Dispose does not free the scene twice.
    /// </summary>
    internal void Dispose() {
      _sceneMesh.Dispose();
      if (_scene3D != null) {
        Scene3D.Free(_scene3D, _context);
        _scene3D = null;
      }
    }

    /// <summary>
    /// Marks the mesh as predicted or verified to match the frame about to run, then clears the
    /// scene for that frame.
    /// </summary>
    internal void OnFrameSimulationBegin(FrameBase f) {
      _sceneMesh.Predicted = f.IsPredicted;
      _scene3D->ResetScene(f);
    }

    /// <summary>
    /// Once simulation ends the mesh falls back to the predicted state until the next frame sets it
    /// again.
    /// </summary>
    internal void OnFrameSimulationEnd() {
      _sceneMesh.Predicted = true;
    }

    /// <summary>
    /// Clears the map the scene has stored as current, without touching anything else in the scene.
    /// </summary>
    internal void ResetMap() {
      _scene3D->_currentMap = default;
    }

    /// <summary>
    /// Collects every overlap of the shape at the given pose, filtered by layer mask and query
    /// options; a layerMask of -1 has all bits set.
    /// </summary>
    internal HitCollection3D OverlapShape(FrameThreadSafe frame, ref FPVector3 position, ref FPQuaternion rotation, 
      Shape3D* shape, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
      
      // The collection is created in Temp mode, sized from the physics config, and handed to the
      // scene by address so the scene can append hits in place.
      var hits = new HitCollection3D(frame.Context._physicsConfig.DefaultHitCollectionItemsCapacity, HitCollection3D.Modes.Temp, _context);
      _scene3D->OverlapShape(frame, &hits, ref position, ref rotation, shape, layerMask, options);
      return hits;
    }

    /// <summary>
    /// Turns a ray into a segment and reuses Linecast. Because direction is passed by ref, the
    /// caller's direction vector is overwritten with the computed end point.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Hit3D? Raycast(FrameThreadSafe frame, ref FPVector3 origin, ref FPVector3 direction, FP distance, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
      // Fixed-point multiply with 16 fractional bits: the raw product is shifted right by 16 to
      // drop the doubled scale. Example: direction.X = 1 (raw 65536) and distance = 10 (raw
      // 655360) give 42949672960 >> 16 = 655360, i.e. 10, which is then added to origin.X.
      direction.X.RawValue = origin.X.RawValue + ((direction.X.RawValue * distance.RawValue) >> 16);
      direction.Y.RawValue = origin.Y.RawValue + ((direction.Y.RawValue * distance.RawValue) >> 16);
      direction.Z.RawValue = origin.Z.RawValue + ((direction.Z.RawValue * distance.RawValue) >> 16);
      return Linecast(frame, ref origin, ref direction, layerMask, options);
    }

    /// <summary>
    /// Returns only the single hit that comes first after sorting, or null when the segment hits
    /// nothing.
    /// </summary>
    internal Hit3D? Linecast(FrameThreadSafe frame, ref FPVector3 start, ref FPVector3 end, int layerMask = -1, QueryOptions options = QueryOptions.HitAll) {
      var hits = new HitCollection3D(frame.Context._physicsConfig.DefaultHitCollectionItemsCapacity, HitCollection3D.Modes.Temp, _context);
      // The true argument is forwarded to the scene's linecast together with the mask and options.
      _scene3D->Linecast(frame, &hits, ref start, ref end, true, layerMask, options);
      
      if (hits.Count <= 0) {
        return null;
      }
      else {
        // Hits are sorted with the start point as the reference before index 0 is read, so the
        // returned hit depends on that ordering and not on insertion order.
        hits.Sort(start);
        return hits[0];
      }
    }

    /// <summary>
    /// There are three outcomes: no component and None does nothing; a missing component with
    /// non-None flags is created; an existing component with None is removed.
    /// </summary>
    internal void SetCallbacks(FrameBase frame, EntityRef entity, CallbackFlags flags) {
      if (frame.Has<PhysicsCallbacks3D>(entity) == false) {
        if (flags == CallbackFlags.None) {
          return;
        }
        else {
          // The new component is created before the flag update below, so the pointer lookup after
          // it always finds a component.
          frame.Set(entity, new PhysicsCallbacks3D());
        }
      }
      
      // This removal is only reachable when the component already existed, because the
      // missing-and-None case returned earlier.
      if (flags == CallbackFlags.None) {
        frame.Remove<PhysicsCallbacks3D>(entity);
      } else {
        var ptr = frame.Unsafe.GetPointer<PhysicsCallbacks3D>(entity);

        // ListCount is reset only when the flags actually change; setting the same flags again
        // keeps the existing count.
        if (ptr->Flags != flags) {
          ptr->Flags = flags;
          ptr->ListCount = 0;
        }
      }
    }

    /// <summary>
    /// Plane given by a normal and a point on it. The constructor always sets distance to zero, so
    /// code needing a real offset must set it separately.
    /// </summary>
    internal struct CustomPlane {
      public FPVector3 normal;
      public FP distance;
      public FPVector3 pointOnPlane;

      public CustomPlane(ref FPVector3 normal, ref FPVector3 pointOnPlane) {
        this.normal = normal;
        this.pointOnPlane = pointOnPlane;
        this.distance = FP._0;
      }
    }

    internal struct CustomLine {
      public FPVector3 start;
      public FPVector3 end;

      public CustomLine(ref FPVector3 start, ref FPVector3 end) {
        this.start = start;
        this.end = end;
      }
    }

    private partial class NarrowChecks {
      /// <summary>
      /// Packs A's shape type into the low bits and B's type shifted left by 16 into one key, then
      /// dispatches on the pair. Pairs not listed, including any mixed with other shape types,
      /// return false.
      /// </summary>
      public static bool Check(FrameThreadSafe frame, Map map, CollisionManifold3D* manifold, bool detailedManifold) {
        // These constants are the shape type codes matched below; they make each case label read
        // as a pair.
        const int Sphere = 1;
        const int Box = 2;
        const int TriangleMesh = 4;

        switch ((byte)(*(*manifold).A).Shape->_type | ((byte)(*(*manifold).B).Shape->_type) << 16) {
          case Sphere | (Sphere << 16): return SphereSphere.Check(manifold, detailedManifold);
          case Sphere | (Box << 16): return SphereBox.Check(manifold, detailedManifold);
          // Each pair routine expects the simpler shape in A. Here the entries are swapped and
          // NormalInverted is set, so the resulting normal can be flipped back. Example: Box A (2)
          // with Sphere B (1) gives key 2 | 65536 = 65538, which swaps the entries and calls
          // SphereBox.
          case Box | (Sphere << 16): { var a = (*manifold).A; (*manifold).A = (*manifold).B; (*manifold).B = a; (*manifold).NormalInverted = true; return SphereBox.Check(manifold, detailedManifold); }
          // The mesh is entry B here, so its static collider index selects that map collider's
          // setting for smooth sphere-mesh contacts.
          case Sphere | (TriangleMesh << 16): return SphereTriangle.Check(manifold, detailedManifold, map.StaticColliders3D[(*(*manifold).B).StaticColliderIndex].SmoothSphereMeshCollisions);
          // After the swap the mesh is in B, so indexing B reads the mesh's static collider, as in
          // the unswapped case.
          case TriangleMesh | (Sphere << 16): { var a = (*manifold).A; (*manifold).A = (*manifold).B; (*manifold).B = a; (*manifold).NormalInverted = true; return SphereTriangle.Check(manifold, detailedManifold, map.StaticColliders3D[(*(*manifold).B).StaticColliderIndex].SmoothSphereMeshCollisions); }
          case Box | (Box << 16): return BoxBox.Check(manifold, detailedManifold);
          case Box | (TriangleMesh << 16): return BoxTriangle.Check(manifold, detailedManifold);
          case TriangleMesh | (Box << 16): { var a = (*manifold).A; (*manifold).A = (*manifold).B; (*manifold).B = a; (*manifold).NormalInverted = true; return BoxTriangle.Check(manifold, detailedManifold); }
        default: return false;
        }
      }

      public static partial class BoxBox {
        /// <summary>
        /// Separating-axis test on two oriented boxes. It tests A's three face axes, B's three face
        /// axes and up to nine edge cross products, and any axis with non-positive overlap ends the
        /// check with false. When detailedManifold is set, the axis with the least overlap becomes
        /// the contact normal.
        /// </summary>
        public static unsafe bool Check(CollisionManifold3D* m, bool detailedManifold) {
          var boxEntryA = (*m).A;
          var boxEntryB = (*m).B;
          
          var aLenghts = (*boxEntryA).Shape->Box.Extents;
          var bLenghts = (*boxEntryB).Shape->Box.Extents;

          var bestAxis = FPVector3.Zero;

          RotationMatrix RAB;
          RAB = default(RotationMatrix);
          RotationMatrix AbsRAB;
          AbsRAB = default(RotationMatrix);

          var narrowDataA = (*boxEntryA).Narrow;
          var narrowDataB = (*boxEntryB).Narrow;

          // RAB[i][j] is the dot of A's axis i with B's axis j, which expresses B's orientation in
          // A's local frame. The tests below use it instead of rotating vectors again.
          RAB.e_0_0 = FPVector3.Dot(narrowDataA.RotatedRight, narrowDataB.RotatedRight);
          RAB.e_0_1 = FPVector3.Dot(narrowDataA.RotatedRight, narrowDataB.RotatedUp);
          RAB.e_0_2 = FPVector3.Dot(narrowDataA.RotatedRight, narrowDataB.RotatedForward);
          RAB.e_1_0 = FPVector3.Dot(narrowDataA.RotatedUp, narrowDataB.RotatedRight);
          RAB.e_1_1 = FPVector3.Dot(narrowDataA.RotatedUp, narrowDataB.RotatedUp);
          RAB.e_1_2 = FPVector3.Dot(narrowDataA.RotatedUp, narrowDataB.RotatedForward);
          RAB.e_2_0 = FPVector3.Dot(narrowDataA.RotatedForward, narrowDataB.RotatedRight);
          RAB.e_2_1 = FPVector3.Dot(narrowDataA.RotatedForward, narrowDataB.RotatedUp);
          RAB.e_2_2 = FPVector3.Dot(narrowDataA.RotatedForward, narrowDataB.RotatedForward);

          // Absolute values feed the projected-radius sums. Epsilon is added so that nearly
          // parallel edges, whose cross product is close to zero, still give a small positive
          // radius instead of a false separation from rounding.
          AbsRAB.e_0_0 = FPMath.Abs(RAB.e_0_0) + FP.Epsilon;
          AbsRAB.e_0_1 = FPMath.Abs(RAB.e_0_1) + FP.Epsilon;
          AbsRAB.e_0_2 = FPMath.Abs(RAB.e_0_2) + FP.Epsilon;
          AbsRAB.e_1_0 = FPMath.Abs(RAB.e_1_0) + FP.Epsilon;
          AbsRAB.e_1_1 = FPMath.Abs(RAB.e_1_1) + FP.Epsilon;
          AbsRAB.e_1_2 = FPMath.Abs(RAB.e_1_2) + FP.Epsilon;
          AbsRAB.e_2_0 = FPMath.Abs(RAB.e_2_0) + FP.Epsilon;
          AbsRAB.e_2_1 = FPMath.Abs(RAB.e_2_1) + FP.Epsilon;
          AbsRAB.e_2_2 = FPMath.Abs(RAB.e_2_2) + FP.Epsilon;

          var penetration = FP.MaxValue;
          var currentPenetration = FP._0;

          // Center offset from A to B, projected onto A's axes so the face tests can compare
          // against A's local coordinates directly.
          var translation = narrowDataB.Position - narrowDataA.Position;
          var translatedTranslation = new FPVector3(FPVector3.Dot(translation, narrowDataA.RotatedRight), FPVector3.Dot(translation, narrowDataA.RotatedUp), FPVector3.Dot(translation, narrowDataA.RotatedForward));

          // Face axis A.right: overlap = A's extent + B's projected extent - |offset along the
          // axis|. Example: identical axis-aligned boxes with extents 1 and B 1.5 to the right
          // give about 1 + 1 - 1.5 = 0.5, so the test continues.
          FP aExtent = aLenghts.X;
          FP bExtent = bLenghts.X * AbsRAB.e_0_0 + bLenghts.Y * AbsRAB.e_0_1 + bLenghts.Z * AbsRAB.e_0_2;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            penetration = currentPenetration;
            bestAxis = narrowDataA.RotatedRight;
          }

          aExtent = aLenghts.Y;
          bExtent = bLenghts.X * AbsRAB.e_1_0 + bLenghts.Y * AbsRAB.e_1_1 + bLenghts.Z * AbsRAB.e_1_2;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            penetration = currentPenetration;
            bestAxis = narrowDataA.RotatedUp;
          }

          aExtent = aLenghts.Z;
          bExtent = bLenghts.X * AbsRAB.e_2_0 + bLenghts.Y * AbsRAB.e_2_1 + bLenghts.Z * AbsRAB.e_2_2;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            penetration = currentPenetration;
            bestAxis = narrowDataA.RotatedForward;
          }

          // For B's own face axes, A's extent is projected with column terms of AbsRAB, and the
          // offset is projected with the matching RAB column, i.e. onto B's axis in A's frame.
          aExtent = aLenghts.X * AbsRAB.e_0_0 + aLenghts.Y * AbsRAB.e_1_0 + aLenghts.Z * AbsRAB.e_2_0;
          bExtent = bLenghts.X;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_0_0 + translatedTranslation.Y * RAB.e_1_0 + translatedTranslation.Z * RAB.e_2_0);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            penetration = currentPenetration;
            bestAxis = narrowDataB.RotatedRight;
          }

          aExtent = aLenghts.X * AbsRAB.e_0_1 + aLenghts.Y * AbsRAB.e_1_1 + aLenghts.Z * AbsRAB.e_2_1;
          bExtent = bLenghts.Y;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_0_1 + translatedTranslation.Y * RAB.e_1_1 + translatedTranslation.Z * RAB.e_2_1);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            penetration = currentPenetration;
            bestAxis = narrowDataB.RotatedUp;
          }

          aExtent = aLenghts.X * AbsRAB.e_0_2 + aLenghts.Y * AbsRAB.e_1_2 + aLenghts.Z * AbsRAB.e_2_2;
          bExtent = bLenghts.Z;
          currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_0_2 + translatedTranslation.Y * RAB.e_1_2 + translatedTranslation.Z * RAB.e_2_2);
          if (currentPenetration <= FP._0) {
            return false;
          }
          else if (detailedManifold && currentPenetration < penetration) {
            penetration = currentPenetration;
            bestAxis = narrowDataB.RotatedForward;
          }

          // Edge-edge axis A.right x B.right. It is tested only when the two edges are not close
          // to parallel per allowedDotDiff, because the cross product then carries no usable
          // direction.
          if (AbsRAB.e_0_0 < allowedDotDiff) {
            aExtent = aLenghts.Y * AbsRAB.e_2_0 + aLenghts.Z * AbsRAB.e_1_0;
            bExtent = bLenghts.Y * AbsRAB.e_0_2 + bLenghts.Z * AbsRAB.e_0_1;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z * RAB.e_1_0 - translatedTranslation.Y * RAB.e_2_0);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              // The cross product is not normalized here; it is accepted as the best axis only if
              // its squared length exceeds FP.EN3. Otherwise a near-degenerate axis could win
              // through the penetration comparison.
              var axisA = FPVector3.Cross(narrowDataA.RotatedRight, narrowDataB.RotatedRight);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          // The remaining edge pairs follow the same pattern, and each radius uses the two RAB
          // entries that are not on the tested edge's own row or column.
          if (AbsRAB.e_0_1 < allowedDotDiff) {
            aExtent = aLenghts.Y * AbsRAB.e_2_1 + aLenghts.Z * AbsRAB.e_1_1;
            bExtent = bLenghts.X * AbsRAB.e_0_2 + bLenghts.Z * AbsRAB.e_0_0;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z * RAB.e_1_1 - translatedTranslation.Y * RAB.e_2_1);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedRight, narrowDataB.RotatedUp);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_0_2 < allowedDotDiff) {
            aExtent = aLenghts.Y * AbsRAB.e_2_2 + aLenghts.Z * AbsRAB.e_1_2;
            bExtent = bLenghts.X * AbsRAB.e_0_1 + bLenghts.Y * AbsRAB.e_0_0;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Z * RAB.e_1_2 - translatedTranslation.Y * RAB.e_2_2);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedRight, narrowDataB.RotatedForward);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_1_0 < allowedDotDiff) {
            aExtent = aLenghts.X * AbsRAB.e_2_0 + aLenghts.Z * AbsRAB.e_0_0;
            bExtent = bLenghts.Y * AbsRAB.e_1_2 + bLenghts.Z * AbsRAB.e_1_1;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_2_0 - translatedTranslation.Z * RAB.e_0_0);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedUp, narrowDataB.RotatedRight);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_1_1 < allowedDotDiff) {
            aExtent = aLenghts.X * AbsRAB.e_2_1 + aLenghts.Z * AbsRAB.e_0_1;
            bExtent = bLenghts.X * AbsRAB.e_1_2 + bLenghts.Z * AbsRAB.e_1_0;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_2_1 - translatedTranslation.Z * RAB.e_0_1);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedUp, narrowDataB.RotatedUp);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_1_2 < allowedDotDiff) {
            aExtent = aLenghts.X * AbsRAB.e_2_2 + aLenghts.Z * AbsRAB.e_0_2;
            bExtent = bLenghts.X * AbsRAB.e_1_1 + bLenghts.Y * AbsRAB.e_1_0;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.X * RAB.e_2_2 - translatedTranslation.Z * RAB.e_0_2);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedUp, narrowDataB.RotatedForward);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_2_0 < allowedDotDiff) {
            aExtent = aLenghts.X * AbsRAB.e_1_0 + aLenghts.Y * AbsRAB.e_0_0;
            bExtent = bLenghts.Y * AbsRAB.e_2_2 + bLenghts.Z * AbsRAB.e_2_1;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y * RAB.e_0_0 - translatedTranslation.X * RAB.e_1_0);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedForward, narrowDataB.RotatedRight);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_2_1 < allowedDotDiff) {
            aExtent = aLenghts.X * AbsRAB.e_1_1 + aLenghts.Y * AbsRAB.e_0_1;
            bExtent = bLenghts.X * AbsRAB.e_2_2 + bLenghts.Z * AbsRAB.e_2_0;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y * RAB.e_0_1 - translatedTranslation.X * RAB.e_1_1);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedForward, narrowDataB.RotatedUp);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          if (AbsRAB.e_2_2 < allowedDotDiff) {
            aExtent = aLenghts.X * AbsRAB.e_1_2 + aLenghts.Y * AbsRAB.e_0_2;
            bExtent = bLenghts.X * AbsRAB.e_2_1 + bLenghts.Y * AbsRAB.e_2_0;
            currentPenetration = aExtent + bExtent - FPMath.Abs(translatedTranslation.Y * RAB.e_0_2 - translatedTranslation.X * RAB.e_1_2);
            if (currentPenetration <= FP._0) {
              return false;
            }
            else if (detailedManifold && currentPenetration < penetration) {
              var axisA = FPVector3.Cross(narrowDataA.RotatedForward, narrowDataB.RotatedForward);
              if (axisA.SqrMagnitude > FP.EN3) {
                bestAxis = axisA;
                penetration = currentPenetration;
              }
            }
          }

          // B's rotated planes and edges are shifted by the A-to-B offset so that both boxes share
          // one frame for the clipping below. Both are passed by value, so B's stored narrow data
          // stays unchanged.
          var TranslatedNarrowDataBPlanes = GetPlanesBox(narrowDataB.BoxPlanesRotated, ref translation);
          var TranslatedNarrowDataBEdges = GetEdgesBox(narrowDataB.BoxEdgesRotated, ref translation);
          GetContactPoints(ref narrowDataA.BoxPlanesRotated, ref TranslatedNarrowDataBPlanes, ref narrowDataA.BoxEdgesRotated, ref TranslatedNarrowDataBEdges,
                           (*m).A, (*m).B, ref translation, m, detailedManifold);

          // A box pair can pass every separating-axis test and still produce no clipped contact
          // points; such pairs are reported as not colliding.
          if ((*m).ContactPointsCount == 0) {
            return false;
          }

          if (detailedManifold) {
            // Flips the normal so it points from A toward B, because an axis found by the test
            // above can face either way.
            if (FPVector3.Dot(translation, bestAxis) < FP._0) {
              bestAxis = -bestAxis;
            }

            (*m).Penetration = penetration;
            (*m).Normal = bestAxis.Normalized;
          }

          return true;
        }

        /// <summary>
        /// Returns a copy of all twelve edges with both endpoints moved by the translation; the
        /// original argument is not modified.
        /// </summary>
        private static CustomEdgesBox GetEdgesBox(CustomEdgesBox edges, ref FPVector3 translation) {
          edges.e_00.start += translation;
          edges.e_00.end += translation;
          edges.e_01.start += translation;
          edges.e_01.end += translation;
          edges.e_02.start += translation;
          edges.e_02.end += translation;
          edges.e_03.start += translation;
          edges.e_03.end += translation;
          edges.e_04.start += translation;
          edges.e_04.end += translation;
          edges.e_05.start += translation;
          edges.e_05.end += translation;
          edges.e_06.start += translation;
          edges.e_06.end += translation;
          edges.e_07.start += translation;
          edges.e_07.end += translation;
          edges.e_08.start += translation;
          edges.e_08.end += translation;
          edges.e_09.start += translation;
          edges.e_09.end += translation;
          edges.e_10.start += translation;
          edges.e_10.end += translation;
          edges.e_11.start += translation;
          edges.e_11.end += translation;
          return edges;
        }

        /// <summary>
        /// Moves only each plane's reference point; normals and the distance field are unchanged
        /// because a translation does not rotate a plane.
        /// </summary>
        private static CustomPlanesBox GetPlanesBox(CustomPlanesBox planes, ref FPVector3 translation) {
          planes.p_0.pointOnPlane += translation;
          planes.p_1.pointOnPlane += translation;
          planes.p_2.pointOnPlane += translation;
          planes.p_3.pointOnPlane += translation;
          planes.p_4.pointOnPlane += translation;
          planes.p_5.pointOnPlane += translation;
          return planes;
        }

        /// <summary>
        /// Gathers contacts in stages: A's faces clipped against B's edges, then B's faces against
        /// A's edges, and finally a containment test when neither clipping pass found a point.
        /// </summary>
        private static void GetContactPoints(ref CustomPlanesBox planesA, ref CustomPlanesBox planesB, ref CustomEdgesBox edgesA, ref CustomEdgesBox edgesB,
                                             Entry3D* boxEntryA, Entry3D* boxEntryB, ref FPVector3 boxAToBoxBOffset, CollisionManifold3D* manifold, bool detailedManifold) {
          // A's geometry already sits in A's frame, so the first pass uses a zero offset, while
          // the second pass uses the A-to-B offset.
          var translation = FPVector3.Zero;
          GetContactPointPlaneEdge(ref planesA, ref edgesB, boxEntryA, ref translation, ref (*boxEntryA).Narrow.Position, manifold, detailedManifold);

          // The second pass runs whenever the first produced fewer than four points, so it also
          // covers the empty case named first in the condition.
          if ((!detailedManifold && (*manifold).ContactPointsCount == 0) || (*manifold).ContactPointsCount < 4) {
            GetContactPointPlaneEdge(ref planesB, ref edgesA, boxEntryB, ref boxAToBoxBOffset, ref (*boxEntryA).Narrow.Position, manifold, detailedManifold);
          }

          // Any clipped point skips the containment fallback below.
          if ((*manifold).ContactPointsCount > 0) {
            return;
          }

          // When neither pass finds an intersection, one box may lie fully inside the other. If
          // B's edges are inside A's bounds, B's center in world terms, offset plus A's position,
          // becomes the contact point.
          if (BoxInAABB(ref edgesB, boxEntryA, ref translation)) {
            var point = boxAToBoxBOffset + (*boxEntryA).Narrow.Position;
            CollisionManifold3D.AddContactPoint(manifold, ref point);
          }
          else if (BoxInAABB(ref edgesA, boxEntryB, ref boxAToBoxBOffset)) {
            CollisionManifold3D.AddContactPoint(manifold, ref (*boxEntryA).Narrow.Position);
          }
        }
      }
    }
  }
}
