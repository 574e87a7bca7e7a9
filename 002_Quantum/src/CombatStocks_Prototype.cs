/*
 * Attaches a CombatStocks component with one Int32 Stocks value. AddToEntity materializes the
 * component and returns whether Set reports ComponentAdded.
 */
using Photon.Deterministic;
using Quantum.Core;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatStocks))]
    public sealed class CombatStocks_Prototype : ComponentPrototype<CombatStocks> {
      public Int32 Stocks;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatStocks component = new CombatStocks();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// A plain copy with no range check, so zero or negative Stocks pass through unchanged.
      /// </summary>
      public void Materialize(Frame frame, ref CombatStocks result, in PrototypeMaterializationContext context) {
        result.Stocks = this.Stocks;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
