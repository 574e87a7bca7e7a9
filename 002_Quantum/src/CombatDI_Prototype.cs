/*
 * Materializes a CombatDI component from inspector fields. AddToEntity fills a new component with
 * the flag, angle, SDI vector and counter, resolves the map entity, and sets it on the entity.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatDI))]
    public sealed class CombatDI_Prototype : ComponentPrototype<CombatDI> {
      public MapEntityId    Entity;
      [HideInInspectorAttribute()]
      public QBoolean CalculateDI;
      [HideInInspectorAttribute()]
      public FP       DIAngle;
      [HideInInspectorAttribute()]
      public FPVector2 SDI;
      [HideInInspectorAttribute()]
      public Int32 TriggeredSDIs;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatDI component = new CombatDI();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Every value field is copied directly. Only Entity needs the context, to map its id to a
      /// runtime EntityRef.
      /// </summary>
      public void Materialize(Frame frame, ref CombatDI result, in PrototypeMaterializationContext context) {
        result.CalculateDI = this.CalculateDI;
        result.DIAngle = this.DIAngle;
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        // FPVector2 is a struct, so both fixed-point components are copied by value.
        result.SDI = this.SDI;
        result.TriggeredSDIs = this.TriggeredSDIs;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
