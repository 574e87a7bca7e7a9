/*
 * Holds three optional fixed-damage settings, for enemy, owner and team, each pairing a QBoolean
 * switch with an Int32 amount. As a StructPrototype it is filled by its owner through Materialize.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.DamageOverride))]
    public sealed class DamageOverride_Prototype : StructPrototype {
      public QBoolean UseSetDamageFromEnemy;
      public Int32    EnemySetDamage;
      public QBoolean UseSetDamageFromOwner;
      public Int32    OwnerSetDamage;
      public QBoolean UseSetDamageFromTeam;
      public Int32    TeamSetDamage;
      /// <summary>
      /// Copies all six fields independently. Each amount is kept even when its Use flag is false.
      /// </summary>
      public void Materialize(Frame frame, ref DamageOverride result, in PrototypeMaterializationContext context) {
        result.EnemySetDamage = this.EnemySetDamage;
        result.OwnerSetDamage = this.OwnerSetDamage;
        result.TeamSetDamage = this.TeamSetDamage;
        result.UseSetDamageFromEnemy = this.UseSetDamageFromEnemy;
        result.UseSetDamageFromOwner = this.UseSetDamageFromOwner;
        result.UseSetDamageFromTeam = this.UseSetDamageFromTeam;
      }
    }
  }
}
