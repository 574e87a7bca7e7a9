/*
 * Attaches a CombatPoints component that carries one Int32 Points value copied from the prototype.
 * AddToEntity returns true only when Set reports ComponentAdded.
 */
using Photon.Deterministic;
using Quantum.Core;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatPoints))]
    public sealed class CombatPoints_Prototype : ComponentPrototype<CombatPoints> {
      public Int32 Points;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatPoints component = new CombatPoints();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Frame and context are unused here because Points needs no entity lookup or list
      /// allocation.
      /// </summary>
      public void Materialize(Frame frame, ref CombatPoints result, in PrototypeMaterializationContext context) {
        result.Points = this.Points;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
