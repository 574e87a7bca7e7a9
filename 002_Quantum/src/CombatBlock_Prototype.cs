/*
 * Turns block settings into a CombatBlock component on an entity. AddToEntity fills a new
 * component through Materialize and then calls Set. Fields marked HideInInspector are hidden from
 * the editor but are still public and are still copied.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatBlock))]
    public sealed class CombatBlock_Prototype : ComponentPrototype<CombatBlock> {
      public MapEntityId    Entity;
      [HideInInspectorAttribute()]
      public QBoolean Blocking;
      [HideInInspectorAttribute()]
      public FP       BlockFrames;
      [HideInInspectorAttribute()]
      public FP       BlockStamina;
      [HideInInspectorAttribute()]
      public FP PerfectBlockLockFrames;
      [HideInInspectorAttribute()]
      public FP PerfectBlockBufferFrames;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatBlock component = new CombatBlock();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Copies all five block values one to one and resolves Entity. No assignment reads another
      /// field, so their order does not matter.
      /// </summary>
      public void Materialize(Frame frame, ref CombatBlock result, in PrototypeMaterializationContext context) {
        result.BlockFrames = this.BlockFrames;
        result.BlockStamina = this.BlockStamina;
        result.Blocking = this.Blocking;
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        result.PerfectBlockBufferFrames = this.PerfectBlockBufferFrames;
        result.PerfectBlockLockFrames = this.PerfectBlockLockFrames;
      }
      /// <summary>
      /// The cast picks the Visit overload for this prototype type. A visitor that is not a
      /// ComponentPrototypeVisitor throws InvalidCastException.
      /// </summary>
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
