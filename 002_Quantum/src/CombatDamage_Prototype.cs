/*
 * Attaches a CombatDamage component holding a single fixed-point Damage value. AddToEntity
 * materializes it and returns whether Set reports ComponentAdded.
 */
using Photon.Deterministic;
using Quantum.Core;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatDamage))]
    public sealed class CombatDamage_Prototype : ComponentPrototype<CombatDamage> {
      public FP Damage;
      /// <summary>
      /// The component starts at its default, gets Damage copied in, and is then set. Any SetResult
      /// other than ComponentAdded returns false.
      /// </summary>
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatDamage component = new CombatDamage();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref CombatDamage result, in PrototypeMaterializationContext context) {
        result.Damage = this.Damage;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
