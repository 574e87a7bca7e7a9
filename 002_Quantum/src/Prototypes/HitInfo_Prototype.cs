/*
 * Editor-side form of the HitInfo struct. Materialize copies the attack data id, the flags and all
 * fixed-point values and vectors unchanged, casts the victim direction and horizontal behaviour
 * prototypes to their runtime enums, and resolves the four MapEntityId fields, instigator and
 * victim plus their character entities, to runtime entity references through the context.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(HitInfo))]
  [Serializable]
  public unsafe sealed class HitInfo_Prototype : StructPrototype
{
    public Int32 AttackDataID;
    public MapEntityId InstigatorCharacterEntity;
    public MapEntityId VictimCharacterEntity;
    public MapEntityId Instigator;
    public MapEntityId Victim;
    public AttackVictimDirection_Prototype VictimDirection;
    public HitBoxSpecialBehaviour_Prototype HitBoxHorizontalBehaviour;
    public QBoolean Flinchless;
    public QBoolean JabLock;
    public QBoolean IsVictimInvincible;
    public QBoolean Blocked;
    public QBoolean PerfectBlock;
    public QBoolean Trade;
    public QBoolean Untechable;
    public FP Knockback;
    public FP BlockPushDistance;
    public FP BlockStun;
    public FP HitStun;
    public FP DIMultiplier;
    public FP SDIMultiplier;
    public FP HitLag;
    public FP BlockHitLag;
    public FP Damage;
    public FP BlockDamage;
    public FP Angle;
    public FP InstigatorAdvantageOnHit;
    public FP InstigatorAdvantageOnBlock;
    public FP InstigatorPushBack;
    public FPVector2 Direction;
    public FPVector2 HitBoxPosition;
    /// <summary>
    /// Fields are assigned in alphabetical order; no assignment reads another result field, so
    /// their order can change freely.
    /// </summary>
    public void Materialize(Frame frame, ref HitInfo result, in PrototypeMaterializationContext context) {
      result.Angle = this.Angle;
      result.AttackDataID = this.AttackDataID;
      result.BlockDamage = this.BlockDamage;
      result.BlockHitLag = this.BlockHitLag;
      result.BlockPushDistance = this.BlockPushDistance;
      result.BlockStun = this.BlockStun;
      result.Blocked = this.Blocked;
      result.DIMultiplier = this.DIMultiplier;
      result.Damage = this.Damage;
      result.Direction = this.Direction;
      result.Flinchless = this.Flinchless;
      // HitBoxHorizontalBehaviour is converted to the HitBoxSpecialBehaviour runtime type, whose
      // name differs from the field's.
      result.HitBoxHorizontalBehaviour = (HitBoxSpecialBehaviour)this.HitBoxHorizontalBehaviour;
      result.HitBoxPosition = this.HitBoxPosition;
      result.HitLag = this.HitLag;
      result.HitStun = this.HitStun;
      // Instigator and InstigatorCharacterEntity are separate ids, each resolved on its own by
      // FindMapEntity; Victim and VictimCharacterEntity below follow the same pattern.
      PrototypeValidator.FindMapEntity(Instigator, context, out result.Instigator);
      result.InstigatorAdvantageOnBlock = this.InstigatorAdvantageOnBlock;
      result.InstigatorAdvantageOnHit = this.InstigatorAdvantageOnHit;
      PrototypeValidator.FindMapEntity(InstigatorCharacterEntity, context, out result.InstigatorCharacterEntity);
      result.InstigatorPushBack = this.InstigatorPushBack;
      result.IsVictimInvincible = this.IsVictimInvincible;
      result.JabLock = this.JabLock;
      result.Knockback = this.Knockback;
      result.PerfectBlock = this.PerfectBlock;
      result.SDIMultiplier = this.SDIMultiplier;
      result.Trade = this.Trade;
      result.Untechable = this.Untechable;
      PrototypeValidator.FindMapEntity(Victim, context, out result.Victim);
      PrototypeValidator.FindMapEntity(VictimCharacterEntity, context, out result.VictimCharacterEntity);
      result.VictimDirection = (AttackVictimDirection)this.VictimDirection;
    }
  }
}
#pragma warning restore 1591
