/*
 * Builds a CombatTech component from tech settings. Materialize copies the detection flag and both
 * frame counts and resolves the map entity, and AddToEntity sets the component on the entity.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatTech))]
    public sealed class CombatTech_Prototype : ComponentPrototype<CombatTech> {
      public MapEntityId    Entity;
      [HideInInspectorAttribute()]
      public QBoolean DetectTechLock;
      [HideInInspectorAttribute()]
      public FP       TechLockFrames;
      [HideInInspectorAttribute()]
      public FP       TechBufferFrames;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatTech component = new CombatTech();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref CombatTech result, in PrototypeMaterializationContext context) {
        result.DetectTechLock = this.DetectTechLock;
        // The map id is turned into an EntityRef through the context and written directly into
        // result.Entity.
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        result.TechBufferFrames = this.TechBufferFrames;
        result.TechLockFrames = this.TechLockFrames;
      }
      /// <summary>
      /// The cast selects the CombatTech_Prototype overload of Visit and throws if the visitor has
      /// another type.
      /// </summary>
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
