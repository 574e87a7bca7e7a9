/*
 * Creates a CombatCharge component from charge settings. AddToEntity materializes a fresh
 * component, copies the multiplier flag, id and power, resolves the owning map entity, and sets it
 * on the entity.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CombatCharge))]
    public sealed class CombatCharge_Prototype : ComponentPrototype<CombatCharge> {
      public MapEntityId    Entity;
      [HideInInspectorAttribute()]
      public QBoolean UseChargeMultiplier;
      [HideInInspectorAttribute()]
      public Int32    ChargeAttackMultiplierID;
      [HideInInspectorAttribute()]
      public FP       ChargeAttackPower;
      /// <summary>
      /// The explicit cast to Frame throws InvalidCastException if f is another FrameBase type.
      /// Returns false unless Set reports ComponentAdded.
      /// </summary>
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CombatCharge component = new CombatCharge();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref CombatCharge result, in PrototypeMaterializationContext context) {
        // ChargeAttackMultiplierID is an Int32 copied as is; nothing here checks that it refers to
        // anything.
        result.ChargeAttackMultiplierID = this.ChargeAttackMultiplierID;
        result.ChargeAttackPower = this.ChargeAttackPower;
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        result.UseChargeMultiplier = this.UseChargeMultiplier;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
