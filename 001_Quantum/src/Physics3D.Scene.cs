/*
 * Runs the per-tick physics passes that follow collision detection: callback dispatch, manifold
 * cleanup, sleep detection and the impulse solver. Task_Callbacks walks every bucket's trigger,
 * collision and mesh manifolds and sends enter and stay events through the three OnX helpers. It
 * then walks the entries' callback lists to send exit events for contacts that were not marked
 * active again. The shared _callbacksWereCalled flag is cleared at the start of that pass and set
 * by any user callback. Later manifolds use it to decide whether to revalidate, and
 * Task_Callbacks_UpdateManifolds uses it to decide whether to run. The sleep and solver tasks
 * claim islands from shared atomic counters, so concurrent calls split the islands between them.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Core;
  using System;
  using System.Threading;
  using Quantum.Collections;
  using Quantum.Task;
  using Math = System.Math;

  public partial class Physics3D {
    private unsafe partial struct Scene3D {
      
      // --  Task Methods

      static void Task_Callbacks(FrameThreadSafe frame, Int32 start, Int32 count, void* arg) {
        // arg carries the scene pointer that the task system passes in, and all scene state below
        // is read and written through it.
        var scene3D = (Scene3D*)arg;

        var buckets = scene3D->_buckets;

        // Receiver of every enter, stay and exit event raised by this pass.
        var callbacks = frame.Context.Physics3D._callbacks;
        // The same frame seen as FrameBase, which exposes _componentMasks and matches the helper
        // signatures.
        FrameBase f = frame;

        // Cached id so the presence of PhysicsCallbacks3D can be read from a component mask bit
        // without a component lookup.
        int physicsCallbacksId = ComponentTypeId<PhysicsCallbacks3D>.Id;
        {
          // Resolved once and handed to every info struct. The exit pass below also compares
          // _currentMap against each record's MapGuid.
          var map = frame.FindAsset<Map>(scene3D->_currentMap);
          // Revalidation below only starts after the first user callback in this pass. Until then,
          // entity state is exactly as collision detection left it.
          scene3D->_callbacksWereCalled = false;


          // Buckets are walked in order, each one fully: triggers, then collisions, then mesh
          // collisions.
          for (int i = 0; i < scene3D->_bucketsCount; ++i) {
            var bucket = buckets + i;

            // Slot 0 is never visited. A count of 1 therefore means the bucket has no trigger
            // manifolds.
            for (int m = 1; m < bucket->TriggerManifoldsCount; ++m) {
              var manifold = bucket->TriggerManifolds + m;

              // Ignore disabled elements & triggers that only have non-callback colliders
              if (!manifold->Ignore) {
                // A callback that already ran may have destroyed entities or changed their
                // components, so every later pair is checked again before dispatch.
                if (scene3D->_callbacksWereCalled) {
                  // Validate collider setup
                  var aEntry = manifold->A;
                  var bEntry = manifold->B;

                  var aEntity = aEntry->Ref;
                  var bEntity = bEntry->Ref;

                  // An entry with a default EntityRef is never ignored here. An entity entry is
                  // ignored once it no longer exists or lacks any component of _minComponentSet.
                  // The |= keeps an ignore set earlier.
                  aEntry->Ignore |= aEntity != default(EntityRef) && (!frame.Exists(aEntity) || !f._componentMasks[(int)aEntity.Index].IsSupersetOf(scene3D->_minComponentSet));
                  bEntry->Ignore |= bEntity != default(EntityRef) && (!frame.Exists(bEntity) || !f._componentMasks[(int)bEntity.Index].IsSupersetOf(scene3D->_minComponentSet));

                  // A trigger pair needs exactly one trigger side. If both sides are triggers, or
                  // neither is, the pair is dropped for the rest of the pass.
                  if (aEntry->Ignore || bEntry->Ignore || aEntry->Collider3D->IsTrigger == bEntry->Collider3D->IsTrigger) {
                    manifold->Ignore = true;
                    continue;
                  }

                  // Cache callbacks if required
                  if ((aEntry->Callbacks != null) != (f._componentMasks[(int)aEntity.Index].IsSet(physicsCallbacksId))) {
                    frame.TryGetPointer<PhysicsCallbacks3D>(aEntity, out aEntry->Callbacks);
                  }

                  if ((bEntry->Callbacks != null) != (f._componentMasks[(int)bEntity.Index].IsSet(physicsCallbacksId))) {
                    frame.TryGetPointer<PhysicsCallbacks3D>(bEntity, out bEntry->Callbacks);
                  }
                }

                // The flag is passed by ref so that any callback fired inside switches on
                // revalidation for all later manifolds.
                Task_Callbacks_OnTrigger(f, map, callbacks, manifold, ref scene3D->_callbacksWereCalled);
              }
            }

            // Collision manifolds go through the same checks. Here a trigger collider on either
            // side also disqualifies the pair.
            for (int m = 1; m < bucket->CollisionManifoldsCount; ++m) {
              var manifold = bucket->CollisionManifolds + m;

              // Ignore disabled pairs and enforce Dyanmic-Dynamic | Dynamic-Static | Static-Dynamic collisions
              if (!manifold->Ignore) {
                if (scene3D->_callbacksWereCalled) {
                  // Validate collider setup
                  var aEntry = manifold->A;
                  var bEntry = manifold->B;

                  var aEntity = aEntry->Ref;
                  var bEntity = bEntry->Ref;

                  aEntry->Ignore |= aEntity != default(EntityRef) && (!frame.Exists(aEntity) || !f._componentMasks[(int)aEntity.Index].IsSupersetOf(scene3D->_minComponentSet) || aEntry->Collider3D->IsTrigger);
                  bEntry->Ignore |= bEntity != default(EntityRef) && (!frame.Exists(bEntity) || !f._componentMasks[(int)bEntity.Index].IsSupersetOf(scene3D->_minComponentSet) || bEntry->Collider3D->IsTrigger);

                  PhysicsBody3D* body;

                  // The pair is dropped if either side is ignored or if both sides are
                  // non-simulating. A side is non-simulating when it has no entity, no
                  // PhysicsBody3D, an inactive body or a kinematic body. Example: an entity-less
                  // collider against a kinematic body gives two non-simulating sides, so the pair
                  // is ignored.
                  if (aEntry->Ignore || bEntry->Ignore ||
                      (aEntity == default(EntityRef) || !frame.TryGetPointer(aEntity, out body) || body->Status == PhysicsBody3D.PublicStatus.Inactive || (body->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == PhysicsBody3D.ConfigFlags.IsKinematic) &&
                      (bEntity == default(EntityRef) || !frame.TryGetPointer(bEntity, out body) || body->Status == PhysicsBody3D.PublicStatus.Inactive || (body->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == PhysicsBody3D.ConfigFlags.IsKinematic)) {
                    manifold->Ignore = true;
                    continue;
                  }

                  // Cache callbacks if required
                  if ((aEntry->Callbacks != null) != (f._componentMasks[(int)aEntity.Index].IsSet(physicsCallbacksId))) {
                    frame.TryGetPointer<PhysicsCallbacks3D>(aEntity, out aEntry->Callbacks);
                  }

                  if ((bEntry->Callbacks != null) != (f._componentMasks[(int)bEntity.Index].IsSet(physicsCallbacksId))) {
                    frame.TryGetPointer<PhysicsCallbacks3D>(bEntity, out bEntry->Callbacks);
                  }
                }

                Task_Callbacks_OnCollision(f, map, callbacks, manifold, ref scene3D->_callbacksWereCalled);
              }
            }

            // In mesh manifolds only A is an entity entry. B is the static mesh, identified in the
            // helper by its StaticColliderIndex.
            for (int m = 1; m < bucket->MeshCollisionManifoldsCount; ++m) {
              var manifold = bucket->MeshCollisionManifolds + m;

              if (!manifold->Ignore) {
                if (scene3D->_callbacksWereCalled) {
                  // Validate collider setup
                  var aEntry = manifold->A;

                  var aEntity = aEntry->Ref;

                  // There is no default-EntityRef check here: A must be a live entity with the
                  // minimum components and a non-trigger collider.
                  aEntry->Ignore |= !frame.Exists(aEntity) || !f._componentMasks[(int)aEntity.Index].IsSupersetOf(scene3D->_minComponentSet) || aEntry->Collider3D->IsTrigger;

                  PhysicsBody3D* body;

                  // A must also own an active, non-kinematic body, because the mesh side never
                  // moves.
                  if (aEntry->Ignore ||
                      !frame.TryGetPointer(aEntity, out body) || body->Status == PhysicsBody3D.PublicStatus.Inactive || (body->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == PhysicsBody3D.ConfigFlags.IsKinematic) {
                    manifold->Ignore = true;
                    continue;
                  }

                  // Cache callbacks if required
                  if ((aEntry->Callbacks != null) != (f._componentMasks[(int)aEntity.Index].IsSet(physicsCallbacksId))) {
                    frame.TryGetPointer<PhysicsCallbacks3D>(aEntity, out aEntry->Callbacks);
                  }
                }
                
                // The bucket's triangle manifolds go along so the collision info can reach the
                // individual triangle contacts.
                Task_Callbacks_OnCollisionMesh(f, map, callbacks, manifold, bucket->TriangleCollisionManifolds, ref scene3D->_callbacksWereCalled);
              }
            }
          }

          // Process Static-ExitInfo information

          var staticEntriesCount = scene3D->_entriesCount - scene3D->_staticComponentsCount;
          // Covers the entries in the range from _staticComponentsCount up to _entriesCount. For
          // example, 10 entries with a _staticComponentsCount of 4 gives 6 entries starting at
          // index 4.
          var staticEntries = scene3D->_entries + scene3D->_staticComponentsCount;

          for (int i = 0; i < staticEntriesCount; ++i, ++staticEntries) {
            // Skips entries with no callbacks component or an empty list. Compound children are
            // skipped too, since their contacts are tracked under the root entry (see the
            // CompoundRoot substitution in the helpers).
            if (staticEntries->Callbacks == null || staticEntries->Callbacks->ListCount == 0 || staticEntries->CompoundRoot != null)
              continue;

            var callbacksComponent = staticEntries->Callbacks;
            // The list buffer lives in frame memory, and frame.Void turns its pointer into a raw
            // array of CollisionCallbackInfo records.
            var callback = (PhysicsCommon.CollisionCallbackInfo*)frame.Void(callbacksComponent->ListBufferPtr);

            // j advances only when a record is kept. A removed record is replaced by the last one
            // and the same j is examined again.
            for (int j = 0; j < callbacksComponent->ListCount;) {
              // Once a callback has run, the owning entity may have lost required components. In
              // that case its whole list is discarded and the entry ignored, ending exit
              // processing for it.
              if (scene3D->_callbacksWereCalled) {
                Assert.Check(f._componentMasks[(int)staticEntries->Ref.Index].IsSupersetOf(scene3D->_minComponentSet));

                if (!f._componentMasks[(int)staticEntries->Ref.Index].IsSupersetOf(scene3D->_minComponentSet)) {
                  // undefined behavior, we should abort
                  staticEntries->Callbacks->ListCount = 0;
                  staticEntries->Ignore               = true;
                  break;
                }
              }

              // Records are removed below even when none of these exit flags is set. The flags
              // only decide whether an exit event is sent.
              var hasCollideWithStaticCallback = (callbacksComponent->Flags & (CallbackFlags.OnDynamicCollisionExit | CallbackFlags.OnStaticCollisionExit | CallbackFlags.OnDynamicTriggerExit | CallbackFlags.OnStaticTriggerExit)) != 0;

              var info = callback + j;

              // A record marked active this tick is kept and its mark cleared. It survives the
              // next pass only if contact tracking marks it again; otherwise it is treated as an
              // exit.
              if (info->IsActive == 1) {
                info->IsActive = 0;
                ++j;
                continue;
              }

              if (hasCollideWithStaticCallback) {
                // A static record sends an exit only if it belongs to the current map. A record
                // from another map is still removed, just silently.
                if (info->IsStatic == 1) {
                  if ((callbacksComponent->Flags & (CallbackFlags.OnStaticCollisionExit | CallbackFlags.OnStaticTriggerExit)) != 0 && scene3D->_currentMap == info->MapGuid) {
                    // Nothing is sent when both this entry and the static collider are triggers.
                    if (!staticEntries->Collider3D->IsTrigger || info->IsStaticTrigger != 1) {
                      // Because == binds tighter than ^, this tests whether exactly one side is a
                      // trigger, which makes it a trigger exit. Two solid sides make it a
                      // collision exit.
                      if (staticEntries->Collider3D->IsTrigger ^ info->IsStaticTrigger == 1) {
                        if ((callbacksComponent->Flags & CallbackFlags.OnStaticTriggerExit) == CallbackFlags.OnStaticTriggerExit) {
                          callbacks.OnTriggerExit3D(f, new ExitInfo3D(map, staticEntries->Ref, info->StaticColliderIndex));
                          scene3D->_callbacksWereCalled = true;
                        }
                      } else {
                        // A collision exit against static geometry needs this entry's own body to
                        // be active and non-kinematic.
                        PhysicsBody3D* hitBody;
                        // only callback if it's not about to be cleared
                        if ((callbacksComponent->Flags & CallbackFlags.OnStaticCollisionExit) == CallbackFlags.OnStaticCollisionExit &&
                            frame.TryGetPointer(staticEntries->Ref, out hitBody) &&
                            hitBody->Status != PhysicsBody3D.PublicStatus.Inactive && (hitBody->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0) {
                          callbacks.OnCollisionExit3D(f, new ExitInfo3D(map, staticEntries->Ref, info->StaticColliderIndex));
                          scene3D->_callbacksWereCalled = true;
                        }
                      }
                    }
                  }
                }
                else {
                  // The other entity must still exist; a destroyed partner gives no exit event,
                  // but its record is still removed below.
                  if ((callbacksComponent->Flags & (CallbackFlags.OnDynamicCollisionExit | CallbackFlags.OnDynamicTriggerExit)) != 0 &&
                      frame.Exists(info->Entity)) {
                    Assert.Check(f._componentMasks[(int)info->Entity.Index].IsSupersetOf(scene3D->_minComponentSet));

                    if (f._componentMasks[(int)info->Entity.Index].IsSupersetOf(scene3D->_minComponentSet)) {
                      // The trigger state of the other side is read from its current collider
                      // component, not from the stored record.
                      var collider = f.GetPointer<PhysicsCollider3D>(info->Entity);

                      if (!staticEntries->Collider3D->IsTrigger || !collider->IsTrigger) {
                        if (staticEntries->Collider3D->IsTrigger ^ collider->IsTrigger) {
                          if ((callbacksComponent->Flags & CallbackFlags.OnDynamicTriggerExit) == CallbackFlags.OnDynamicTriggerExit) {
                            callbacks.OnTriggerExit3D(f, new ExitInfo3D(map, staticEntries->Ref, info->Entity));
                            scene3D->_callbacksWereCalled = true;
                          }
                        } else {
                          // Either side owning an active, non-kinematic body is enough for a
                          // dynamic collision exit. The second check does not need the
                          // OnDynamicCollisionExit flag.
                          PhysicsBody3D* hitBody;
                          // only callback if it's not about to be cleared
                          if (((callbacksComponent->Flags & CallbackFlags.OnDynamicCollisionExit) == CallbackFlags.OnDynamicCollisionExit &&
                               frame.TryGetPointer(staticEntries->Ref, out hitBody) &&
                               hitBody->Status != PhysicsBody3D.PublicStatus.Inactive && (hitBody->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0) ||
                              (frame.TryGetPointer(info->Entity, out hitBody) &&
                               hitBody->Status != PhysicsBody3D.PublicStatus.Inactive && (hitBody->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0)) {
                            callbacks.OnCollisionExit3D(f, new ExitInfo3D(map, staticEntries->Ref, info->Entity));
                            scene3D->_callbacksWereCalled = true;
                          }
                        }
                      }
                    }
                  }
                }
              }

              // Swap-remove. Example: with ListCount 5 and j 1, the count becomes 4 and record 4
              // moves into slot 1. With j 4, the count becomes 4, nothing is copied and the loop
              // ends.
              if (callbacksComponent->ListCount > 0) {
                --callbacksComponent->ListCount;
                if (j < callbacksComponent->ListCount) {
                  callback[j] = callback[callbacksComponent->ListCount];
                }
              }
            }
          }
        }

      }

      /// <summary>
      /// Sends trigger enter and stay events for one manifold. It returns early when neither side
      /// has a callbacks component with any flag set.
      /// </summary>
      static void Task_Callbacks_OnTrigger(FrameBase f, Map map, ICollisionCallbacks3D callbacks, TriggerManifold3D* manifold, ref Boolean callbacksCalled) {
        var aCallbacks = manifold->A->Callbacks;
        var bCallbacks = manifold->B->Callbacks;

        if ((aCallbacks == null || aCallbacks->Flags == CallbackFlags.None) &&
            (bCallbacks == null || bCallbacks->Flags == CallbackFlags.None)) {
          return;
        }
        // Compound children are replaced by their root, so tracking and the partner reference
        // always use the root's entity.
        var aEntry = manifold->A->CompoundRoot == null ? manifold->A : manifold->A->CompoundRoot;
        var bEntry = manifold->B->CompoundRoot == null ? manifold->B : manifold->B->CompoundRoot;

        // The dynamic branch handles both sides. The third constructor argument is false here and
        // true in the static branch, and the fourth is false for A's view and true for B's.
        if (manifold->IsDynamic) {
          // Dynamic-Dynamic

          if (aCallbacks != null) {
            var info = new TriggerInfo3D(manifold, map, false, false);

            // Tracking runs only if an enter or exit flag is set. Enter fires only when
            // TrackDynamicCollision returns true and the enter flag is also set, so an exit-only
            // component still gets tracked.
            if ((aCallbacks->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != 0 &&
                aCallbacks->TrackDynamicCollision(f, bEntry->Ref) &&
                (aCallbacks->Flags & CallbackFlags.OnDynamicTriggerEnter) == CallbackFlags.OnDynamicTriggerEnter) {
              callbacksCalled = true;
              callbacks.OnTriggerEnter3D(f, info);
            }

            // The stay event fires on every pass with this manifold and does not depend on
            // tracking.
            if ((aCallbacks->Flags & CallbackFlags.OnDynamicTrigger) == CallbackFlags.OnDynamicTrigger) {
              callbacksCalled = true;
              callbacks.OnTrigger3D(f, info);
            }
          }

          if (bCallbacks != null) {
            var info = new TriggerInfo3D(manifold, map, false, true);

            if ((bCallbacks->Flags & (CallbackFlags.OnDynamicTriggerEnter | CallbackFlags.OnDynamicTriggerExit)) != 0 &&
                bCallbacks->TrackDynamicCollision(f, aEntry->Ref) &&
                (bCallbacks->Flags & CallbackFlags.OnDynamicTriggerEnter) == CallbackFlags.OnDynamicTriggerEnter) {
              callbacksCalled = true;
              callbacks.OnTriggerEnter3D(f, info);
            }

            if ((bCallbacks->Flags & CallbackFlags.OnDynamicTrigger) == CallbackFlags.OnDynamicTrigger) {
              callbacksCalled = true;
              callbacks.OnTrigger3D(f, info);
            }
          }
        }
        else {
          // In the static branch, only the dynamic side's callbacks are used. callbackFlip is true
          // when A is the static side, so the info is built from B's view.
          var callbacksComponent = aEntry->IsDynamic ? aCallbacks : bCallbacks;
          var staticEntry = aEntry->IsDynamic ? bEntry : aEntry;
          var callbackFlip = ! aEntry->IsDynamic;

          // Dynamic-Static
          var info = new TriggerInfo3D(manifold, map, true, callbackFlip);

          // Passes 1 where the collision helpers pass 0, together with the map guid. The exit pass
          // compares that guid with _currentMap.
          if ((callbacksComponent->Flags & (CallbackFlags.OnStaticTriggerEnter | CallbackFlags.OnStaticTriggerExit)) != 0 &&
              callbacksComponent->TrackStaticCollision(f, staticEntry->StaticColliderIndex, 1, map.Guid) &&
              (callbacksComponent->Flags & CallbackFlags.OnStaticTriggerEnter) == CallbackFlags.OnStaticTriggerEnter) {
            callbacksCalled = true;
            callbacks.OnTriggerEnter3D(f, info);
          }

          if ((callbacksComponent->Flags & CallbackFlags.OnStaticTrigger) == CallbackFlags.OnStaticTrigger) {
            callbacksCalled = true;
            callbacks.OnTrigger3D(f, info);
          }
        }
      }

      /// <summary>
      /// Same structure as the trigger helper, but with the collision flags and CollisionInfo3D.
      /// </summary>
      static void Task_Callbacks_OnCollision(FrameBase f, Map map, ICollisionCallbacks3D callbacks, CollisionManifold3D* manifold, ref Boolean callbacksCalled) {
        var aCallbacks = manifold->A->Callbacks;
        var bCallbacks = manifold->B->Callbacks;

        if ((aCallbacks == null || aCallbacks->Flags == CallbackFlags.None) &&
            (bCallbacks == null || bCallbacks->Flags == CallbackFlags.None)) {
          return;
        }

        var aEntry = manifold->A->CompoundRoot == null ? manifold->A : manifold->A->CompoundRoot;
        var bEntry = manifold->B->CompoundRoot == null ? manifold->B : manifold->B->CompoundRoot;
        
        if (manifold->IsDynamic) {
          // Dynamic-Dynamic

          if (aCallbacks != null) {
            var info = new CollisionInfo3D(manifold, map, false, false);

            if ((aCallbacks->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != 0 &&
                aCallbacks->TrackDynamicCollision(f, bEntry->Ref) &&
                (aCallbacks->Flags & CallbackFlags.OnDynamicCollisionEnter) == CallbackFlags.OnDynamicCollisionEnter) {
              callbacksCalled = true;
              callbacks.OnCollisionEnter3D(f, info);
            }

            if ((aCallbacks->Flags & CallbackFlags.OnDynamicCollision) == CallbackFlags.OnDynamicCollision) {
              callbacksCalled = true;
              callbacks.OnCollision3D(f, info);
            }
          }

          if (bCallbacks != null) {
            var info = new CollisionInfo3D(manifold, map, false, true);

            if ((bCallbacks->Flags & (CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit)) != 0 &&
                bCallbacks->TrackDynamicCollision(f, aEntry->Ref) &&
                (bCallbacks->Flags & CallbackFlags.OnDynamicCollisionEnter) == CallbackFlags.OnDynamicCollisionEnter) {
              callbacksCalled = true;
              callbacks.OnCollisionEnter3D(f, info);
            }

            if ((bCallbacks->Flags & CallbackFlags.OnDynamicCollision) == CallbackFlags.OnDynamicCollision) {
              callbacksCalled = true;
              callbacks.OnCollision3D(f, info);
            }
          }
        }
        else {
          // Dynamic-Static

          var callbacksComponent = aEntry->IsDynamic ? aCallbacks : bCallbacks;
          // staticEntry supplies the StaticColliderIndex that TrackStaticCollision records for the
          // exit pass.
          var staticEntry = aEntry->IsDynamic ? bEntry : aEntry;
          var callbackFlip = ! aEntry->IsDynamic;

          var info = new CollisionInfo3D(manifold, map, true, callbackFlip);

          if ((callbacksComponent->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != 0 &&
              callbacksComponent->TrackStaticCollision(f, staticEntry->StaticColliderIndex, 0, map.Guid) &&
              (callbacksComponent->Flags & CallbackFlags.OnStaticCollisionEnter) == CallbackFlags.OnStaticCollisionEnter) {

            callbacksCalled = true;
            callbacks.OnCollisionEnter3D(f, info);
          }

          if ((callbacksComponent->Flags & CallbackFlags.OnStaticCollision) == CallbackFlags.OnStaticCollision) {
            callbacksCalled = true;
            callbacks.OnCollision3D(f, info);
          }
        }
      }

      /// <summary>
      /// Only A can receive events, since B is static mesh geometry. A's exit events come from the
      /// static-record branch of the exit pass.
      /// </summary>
      static void Task_Callbacks_OnCollisionMesh(FrameBase f, Map map, ICollisionCallbacks3D callbacks, CollisionManifold3D* manifold, CollisionManifold3D* triManifolds, ref Boolean calledCallbacks) {
        var aCallbacks = manifold->A->Callbacks;
        if (aCallbacks == null || aCallbacks->Flags == CallbackFlags.None) {
          return;
        }

        // Unlike the other helpers, this info also carries the triangle manifold array.
        var info = new CollisionInfo3D(manifold, map, true, false, true, triManifolds);

        if ((aCallbacks->Flags & (CallbackFlags.OnStaticCollisionEnter | CallbackFlags.OnStaticCollisionExit)) != 0 &&
            aCallbacks->TrackStaticCollision(f, manifold->B->StaticColliderIndex, 0, map.Guid) &&
            (aCallbacks->Flags & CallbackFlags.OnStaticCollisionEnter) == CallbackFlags.OnStaticCollisionEnter) {

          calledCallbacks = true;
          callbacks.OnCollisionEnter3D(f, info);
        }

        if ((aCallbacks->Flags & CallbackFlags.OnStaticCollision) == CallbackFlags.OnStaticCollision) {
          calledCallbacks = true;
          callbacks.OnCollision3D(f, info);
        }
      }

      /// <summary>
      /// Runs after callbacks so that ignores set on entries during revalidation also reach their
      /// manifolds before they are solved.
      /// </summary>
      static void Task_Callbacks_UpdateManifolds(FrameThreadSafe frame, Int32 start, Int32 count, void* arg) {
        try {
          var scene3D = (Scene3D*)arg;

          // With no callback fired, revalidation never ran and no entry ignore was set during it,
          // so there is nothing to propagate.
          if (! scene3D->_callbacksWereCalled) {
            return;
          }

          var buckets = scene3D->_buckets;

          for (; ; ) {
            // IncrementPost on the shared counter hands each caller a distinct bucket index until
            // all buckets are claimed.
            var index = scene3D->_postCallbacksUpdateManifolds.IncrementPost();
            if (index >= scene3D->_bucketsCount) {
              return;
            }

            var bucket = buckets + index;

            var manifold = bucket->CollisionManifolds + 1;
            var iterCount = bucket->CollisionManifoldsCount;
            for (int i = 1; i < iterCount; ++i, ++manifold) {
              // Also drops pairs where neither side has a dynamic body, which the solver would
              // have nothing to push.
              manifold->Ignore |= manifold->A->Ignore || manifold->B->Ignore || (!manifold->A->HasDynamicBody && !manifold->B->HasDynamicBody);
            }

            manifold = bucket->MeshCollisionManifolds + 1;
            iterCount = bucket->MeshCollisionManifoldsCount;
            for (int i = 1; i < iterCount; ++i, ++manifold) {
              // Only A is checked, because the mesh side is static.
              manifold->Ignore |= manifold->A->Ignore || !manifold->A->HasDynamicBody; // mesh collider should be static
            }
          }
        }
        catch (Exception e) {
          // The exception is logged and then rethrown with its original stack, so the failure
          // still reaches the task system.
          Console.WriteLine(e);
          throw;
        }
      }

      static void Task_SleepDetectionIslands(FrameThreadSafe frame, Int32 start, Int32 count, void* arg) {
        var scene3D = (Scene3D*)arg;

        var settings = scene3D->_settings;

        for (; ; ) {
          // Interlocked.Increment returns the new value, so subtracting 1 gives the slot this
          // caller claimed. No two callers get the same island.
          var islandIndex = Interlocked.Increment(ref scene3D->_islandsProcessedSleepDetection) - 1;
          if (islandIndex >= scene3D->_islandsCount) {
            break;
          }

          var island = scene3D->_islands + islandIndex;
          if (!island->Ignore) {
            // The island sleeps only if even its least-idle body has passed the threshold.
            // Example: raw sleep times 3 and 5 with a threshold of 4 give a minimum of 3, which is
            // not greater than 4, so the island stays awake.
            Int64 smallestSleepTime = Int64.MaxValue;

            for (var entry = island->EntryHead; entry != null; entry = entry->NextInIsland) {
              if (entry->Body3D->SleepTime.RawValue < smallestSleepTime) {
                smallestSleepTime = entry->Body3D->SleepTime.RawValue;
              }
            }

            if (smallestSleepTime > settings->SleepTimeSec.RawValue) {
              for (var entry = island->EntryHead; entry != null; entry = entry->NextInIsland) {
                var body = entry->Body3D;
                // Only bodies allowed to sleep are put to sleep; the others in the same island
                // keep their state.
                if ((body->Config & PhysicsBody3D.ConfigFlags.IsAllowedToSleep) == PhysicsBody3D.ConfigFlags.IsAllowedToSleep) {
                  body->Status = PhysicsCommon.PhysicsBodyStatus.Asleep;
                  // The sleep timer and both velocities are zeroed so the body wakes later from
                  // rest.
                  body->SleepTime.RawValue = 0;
                  body->Velocity = default;
                  body->AngularVelocity = default;
                }
              }
            }
          }
        }
      }
      
      static void Task_Solver(FrameThreadSafe frame, Int32 start, Int32 count, void* arg) {
        var scene3D = (Scene3D*)arg;

        var settings = scene3D->_settings;

        var iterCount = settings->SolverIterations;
        // With zero iterations, islands are still marked Solved but no impulse is applied.
        var solve = iterCount > 0;

        var useRotation = (settings->_flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) == PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity;

        for (; ; ) {
          var islandIndex = Interlocked.Increment(ref scene3D->_islandsProcessedSolver) - 1;
          if (islandIndex >= scene3D->_islandsCount) {
            break;
          }

          var island = scene3D->_islands + islandIndex;
          if (!island->Ignore) {
            island->Solved = true;

            if (solve) {
              var wasSolvedLastPass = false;

              // Each pass starts with wasSolvedLastPass set to true, and ApplyImpulse can clear it
              // by ref. A pass in which nothing clears it ends the loop. Example: with 8
              // iterations and a quiet second pass, the third pass never runs.
              for (var iter = 0; iter < iterCount; ++iter) {
                if (wasSolvedLastPass) {
                  // early out, we didn't have any impulse to apply
                  break;
                }
                wasSolvedLastPass = true;
                for (var manifold = island->ManifoldHead; manifold != null; manifold = manifold->NextInIsland) {
                  SolverInternalMethods.ApplyImpulse(frame, manifold, scene3D, useRotation, ref wasSolvedLastPass);

                  manifold->Solved = true;
                }
              }
            }
          }
        }
      }

      static partial class SolverInternalMethods {
        /// <summary>
        /// A manifold with NextInMesh 0 is solved alone, and its impulses go to each side that has
        /// a dynamic body. Otherwise it heads a chain of triangle manifolds whose impulses are
        /// summed and applied to A only.
        /// </summary>
        public static void ApplyImpulse(FrameThreadSafe f, CollisionManifold3D* m, Scene3D* scene3D, Boolean useRotation, ref Boolean solved) {
          AccumulatedImpulseCollection accumulatedImpulses = default;
          // Contact count may span accross multiple manifolds
          if (m->NextInMesh == 0) {
            AccumulateImpulses(f, m, scene3D, useRotation, ref accumulatedImpulses, ref solved, AccumulatedImpulseFlags.Add);

            if (m->A->HasDynamicBody) {
              accumulatedImpulses.A.Apply(m->A);
            }

            if (m->B->HasDynamicBody) {
              accumulatedImpulses.B.Apply(m->B);
            }
          }
          else {
            // NextInMesh indexes this bucket's triangle manifold array. The value 0 ends the
            // chain, so slot 0 is never a chain member.
            var manifoldsHead = (*scene3D)._buckets[m->BucketIndex].TriangleCollisionManifolds;
            var manifold = manifoldsHead + m->NextInMesh;
            // The first triangle uses Add and the rest use Accumulate, so the first write starts
            // the totals and later ones add to them.
            AccumulateImpulses(f, manifold, scene3D, useRotation, ref accumulatedImpulses, ref solved, AccumulatedImpulseFlags.Add);

            while (manifold->NextInMesh != 0) {
              manifold = manifoldsHead + manifold->NextInMesh;
              AccumulateImpulses(f, manifold, scene3D, useRotation, ref accumulatedImpulses, ref solved, AccumulatedImpulseFlags.Accumulate);
            }

            // Only A is pushed, because the mesh side is static.
            accumulatedImpulses.A.Apply(m->A);
          }
        }

        static void AccumulateImpulses(FrameThreadSafe f, CollisionManifold3D* m, Scene3D* scene3D, Boolean useRotation, ref AccumulatedImpulseCollection accumulatedImpulses, ref Boolean solved, AccumulatedImpulseFlags flags) {
          // A single contact contributes its full impulse, linear and angular, through the All
          // flag.
          if (m->ContactPointsCount == 1) {
            var contactPoint = CollisionManifold3D.GetContactPoint(m, 0);
            accumulatedImpulses.Accumulate(ComputeImpulse(f, m, ref contactPoint, scene3D, useRotation, ref solved), flags | AccumulatedImpulseFlags.All);
          }
          else {
            // With several contacts and rotation enabled, each contact's angular impulse is summed
            // and the total divided by the contact count. Example: a summed raw X of 400 over 4
            // contacts becomes 100; the integer division truncates toward zero.
            if (useRotation) {
              AccumulatedImpulseCollection impulseCollectionRotations = default;

              // Multi-pass contact point calculation
              for (int i = 0; i < m->ContactPointsCount; ++i) {
                var contactPoint = CollisionManifold3D.GetContactPoint(m, i);
                impulseCollectionRotations.Accumulate(ComputeImpulse(f, m, ref contactPoint, scene3D, useRotation, ref solved), AccumulatedImpulseFlags.Angular | AccumulatedImpulseFlags.Add);
              }

              if (m->A->HasDynamicBody) {
                impulseCollectionRotations.A.AngularVelocity.X.RawValue = impulseCollectionRotations.A.AngularVelocity.X.RawValue / m->ContactPointsCount;
                impulseCollectionRotations.A.AngularVelocity.Y.RawValue = impulseCollectionRotations.A.AngularVelocity.Y.RawValue / m->ContactPointsCount;
                impulseCollectionRotations.A.AngularVelocity.Z.RawValue = impulseCollectionRotations.A.AngularVelocity.Z.RawValue / m->ContactPointsCount;
              }

              if (m->B->HasDynamicBody) {
                impulseCollectionRotations.B.AngularVelocity.X.RawValue = impulseCollectionRotations.B.AngularVelocity.X.RawValue / m->ContactPointsCount;
                impulseCollectionRotations.B.AngularVelocity.Y.RawValue = impulseCollectionRotations.B.AngularVelocity.Y.RawValue / m->ContactPointsCount;
                impulseCollectionRotations.B.AngularVelocity.Z.RawValue = impulseCollectionRotations.B.AngularVelocity.Z.RawValue / m->ContactPointsCount;
              }
              
              accumulatedImpulses.Accumulate(impulseCollectionRotations, flags | AccumulatedImpulseFlags.Angular);
            }

            // The linear part comes from one impulse at the average contact point rather than from
            // one impulse per contact.
            var averageContactPoint = CollisionManifold3D.GetAverageContactPoint(m);
            accumulatedImpulses.Accumulate(ComputeImpulse(f, m, ref averageContactPoint, scene3D, useRotation, ref solved), flags | AccumulatedImpulseFlags.Linear);
          }
        }
      }

    }
  }
}
