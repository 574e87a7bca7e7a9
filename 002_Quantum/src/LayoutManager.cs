/*
 * Component that keeps a frame-heap list of stage entities. On init, it copies each entry's Id and
 * entity index into the Values dictionary of the same entity's state machine. The component stores
 * only a pointer to the list, and OnRemoved resets that pointer when the component is removed.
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
  public unsafe struct LayoutManager : Quantum.IComponent {
    /// <summary>
    /// Only the raw pointer is stored; StageEntities wraps it, and frame.ResolveList turns it into
    /// a usable list.
    /// </summary>
    [FieldOffset(0)]
    [PtrQList(typeof(StageEntity))]
    private Ptr StageEntitiesPtr;
    public QListPtr<StageEntity> StageEntities { 
      get {
        return new QListPtr<StageEntity>(StageEntitiesPtr);
      }
      set {
        this.StageEntitiesPtr = value.Ptr;
      }
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 827;
        hashCode = hashCode * 31 + StageEntitiesPtr.GetHashCode();
        return hashCode;
      }
    }
    public void ClearPointers(Frame f, EntityRef entity) {
      StageEntitiesPtr = default;
    }
    public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var component = (LayoutManager*) ptr;
      component->ClearPointers((Frame) frame, entity);
    }
    public void OnInit(Frame frame, EntityRef entity) {
      // Nothing is registered when the entity has no state machine, the list is empty, or the
      // Values dictionary cannot be resolved.
      if (EntityUtils.TryGetStateMachine(frame, entity, out var stateMachineData)) {
        var stageEntities = frame.ResolveList(StageEntities);
        if (stageEntities.Count == 0) {
          return;
        }
        foreach (StageEntity stageEntity in stageEntities) {
          if (frame.TryResolveDictionary(stateMachineData->Values, out var values)) {
            // Stores the entity's Index, not the full EntityRef, under the stage entity's Id.
            values.Add(stageEntity.Id, stageEntity.Entity.Index);
          }
        }
      }
    }
  }
}
