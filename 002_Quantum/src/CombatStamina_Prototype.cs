/*
 * Creates a CombatStamina component from three fixed-point values: stamina and two
 * knockback-related extras. Materialize copies them unchanged, and AddToEntity sets the result on
 * the entity.
 */
using Photon.Deterministic;
using Quantum.Core;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatStamina))]
    public sealed class CombatStamina_Prototype : ComponentPrototype<CombatStamina> {
      public FP Stamina;
      public FP ExtraDamageForKnockback;
      public FP ExtraDamageForKnockbackFrames;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatStamina component = new CombatStamina();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// No map entity is involved, so Materialize never reads the context. All three FP fields are
      /// copied one to one.
      /// </summary>
      public void Materialize(Frame frame, ref CombatStamina result, in PrototypeMaterializationContext context) {
        result.ExtraDamageForKnockback = this.ExtraDamageForKnockback;
        result.ExtraDamageForKnockbackFrames = this.ExtraDamageForKnockbackFrames;
        result.Stamina = this.Stamina;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
