/*
 * Builds a CombatArmor component from inspector data. AddToEntity creates an empty component,
 * Materialize copies Armor and SuperArmor and resolves the map entity id, and the frame's Set
 * attaches the result.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatArmor))]
    public sealed class CombatArmor_Prototype : ComponentPrototype<CombatArmor> {
      public MapEntityId Entity;
      [HideInInspectorAttribute()]
      public FP Armor;
      [HideInInspectorAttribute()]
      public QBoolean SuperArmor;
      /// <summary>
      /// Returns true only when Set reports ComponentAdded; any other SetResult gives false.
      /// </summary>
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatArmor component = new CombatArmor();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref CombatArmor result, in PrototypeMaterializationContext context) {
        result.Armor = this.Armor;
        // FindMapEntity turns the map-level id into a runtime EntityRef through the
        // materialization context and writes it straight into the component field.
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        result.SuperArmor = this.SuperArmor;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
