/*
 * Makes child entities follow a parent. OnInit records each child's position in the parent's local
 * space, and Update places each child back at that local point under the parent's current
 * transform. A child takes its rotation from its own StaticRotation when it has one, otherwise
 * from the parent. Update also calls Update on children that are themselves parents, so one call
 * on the top parent moves a whole nested hierarchy. Update relies on the InitialPosition values
 * that OnInit fills in.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.FramePrinter;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct ParentObject : Quantum.IComponent {
    [FieldOffset(0)]
    [PtrQList(typeof(ChildEntity))]
    private Ptr ChildEntitiesPtr;
    [FieldOffset(8)]
    public EntityRef ParentEntity;
    public QListPtr<ChildEntity> ChildEntities { 
      get {
        return new QListPtr<ChildEntity>(ChildEntitiesPtr);
      }
      set {
        this.ChildEntitiesPtr = value.Ptr;
      }
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 877;
        hashCode = hashCode * 31 + ChildEntitiesPtr.GetHashCode();
        hashCode = hashCode * 31 + ParentEntity.GetHashCode();
        return hashCode;
      }
    }
    public void ClearPointers(Frame f, EntityRef entity) {
      ChildEntitiesPtr = default;
    }
    public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var component = (ParentObject*) ptr;
      component->ClearPointers((Frame) frame, entity);
    }
    public void OnInit(Frame frame, EntityRef entity) {
      var childEntities = frame.ResolveList(ChildEntities);
      if (EntityUtils.TryGetTransform(frame, entity, out var parentTransformData)) {
        for (int i = 0; i < childEntities.Count; i++) {
          var childEntity = childEntities.GetPointer(i);
          // A child without a transform keeps its stored InitialPosition; the whole loop is
          // skipped when the parent has no transform.
          if (EntityUtils.TryGetTransform(frame, childEntity->Entity, out var childTransformData)) {
            childEntity->InitialPosition = parentTransformData->InverseTransformPoint(childTransformData->Position);
          }
        }
      }
    }
    public void Update(Frame frame, EntityRef entity) {
      if (EntityUtils.TryGetTransform(frame, entity, out var transformData)) {
        var childEntities = frame.ResolveList(ChildEntities);
        // A StaticRotation on the parent overwrites its rotation before any child is placed, so
        // the children follow that fixed angle.
        if (EntityUtils.TryGetStaticRotation(frame, entity, out var staticRotationParent)) {
          transformData->Rotation = staticRotationParent->Rotation;
        }
        for (int i = 0; i < childEntities.Count; i++) {
          var childEntity = childEntities.GetPointer(i);
          if (EntityUtils.TryGetTransform(frame, childEntity->Entity, out var childTransformData)) {
            if (EntityUtils.TryGetStaticRotation(frame, childEntity->Entity, out var staticRotationChild)) {
              childTransformData->Rotation = staticRotationChild->Rotation;
            } else {
              childTransformData->Rotation = transformData->Rotation;
            }
            // Maps the stored local offset back to world space. For example, offset (1, 0) under
            // an unrotated parent at (5, 5) lands at (6, 5).
            PhysicsSystem.TeleportEntity(frame, childEntity->Entity, transformData->TransformPoint(childEntity->InitialPosition), false);
          }
          // The nested Update runs after this child has been moved, so its own children are placed
          // relative to its new position; it runs even when this child has no transform.
          if (EntityUtils.TryGetParentObject(frame, childEntity->Entity, out var childParentObject)) {
            childParentObject->Update(frame, childEntity->Entity);
          }
        }
      }
    }
  }
}
