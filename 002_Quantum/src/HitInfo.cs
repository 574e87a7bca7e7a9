/*
 * Holds the outcome of one hit between an instigator and a victim: damage, knockback, stun, hit
 * lag, block values, direction and angle. It also carries flags such as Blocked, Trade and
 * PerfectBlock. GetValue exposes most of these as FP numbers keyed by HitInfoVariable, so other
 * code can read a chosen value without naming the field.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct HitInfo {
    /// <summary>
    /// Memory order follows the explicit offsets rather than the declaration order: the enums and
    /// flags come first, the entity references sit at 40 to 64, the FP values start at 72, and the
    /// two vectors sit at 184 and 200.
    /// </summary>
    [FieldOffset(72)]
    public FP Angle;
    [FieldOffset(8)]
    public int AttackDataID;
    [FieldOffset(80)]
    public FP BlockDamage;
    [FieldOffset(88)]
    public FP BlockHitLag;
    [FieldOffset(96)]
    public FP BlockPushDistance;
    [FieldOffset(104)]
    public FP BlockStun;
    [FieldOffset(12)]
    public QBoolean Blocked;
    [FieldOffset(112)]
    public FP DIMultiplier;
    [FieldOffset(120)]
    public FP Damage;
    [FieldOffset(184)]
    public FPVector2 Direction;
    [FieldOffset(16)]
    public QBoolean Flinchless;
    [FieldOffset(4)]
    public HitBoxSpecialBehaviour HitBoxHorizontalBehaviour;
    [FieldOffset(200)]
    public FPVector2 HitBoxPosition;
    [FieldOffset(128)]
    public FP HitLag;
    [FieldOffset(136)]
    public FP HitStun;
    [FieldOffset(40)]
    public EntityRef Instigator;
    [FieldOffset(144)]
    public FP InstigatorAdvantageOnBlock;
    [FieldOffset(152)]
    public FP InstigatorAdvantageOnHit;
    [FieldOffset(48)]
    public EntityRef InstigatorCharacterEntity;
    [FieldOffset(160)]
    public FP InstigatorPushBack;
    [FieldOffset(20)]
    public QBoolean IsVictimInvincible;
    [FieldOffset(24)]
    public QBoolean JabLock;
    [FieldOffset(168)]
    public FP Knockback;
    [FieldOffset(28)]
    public QBoolean PerfectBlock;
    [FieldOffset(176)]
    public FP SDIMultiplier;
    [FieldOffset(32)]
    public QBoolean Trade;
    [FieldOffset(36)]
    public QBoolean Untechable;
    [FieldOffset(56)]
    public EntityRef Victim;
    [FieldOffset(64)]
    public EntityRef VictimCharacterEntity;
    [FieldOffset(0)]
    public AttackVictimDirection VictimDirection;

    /// <summary>
    /// Folds all thirty fields from seed 331, with enums cast to int; a field left out here would
    /// not affect the hash.
    /// </summary>
    public override int GetHashCode() {
      var hash = 331;
      hash = hash * 31 + Angle.GetHashCode();
      hash = hash * 31 + AttackDataID.GetHashCode();
      hash = hash * 31 + BlockDamage.GetHashCode();
      hash = hash * 31 + BlockHitLag.GetHashCode();
      hash = hash * 31 + BlockPushDistance.GetHashCode();
      hash = hash * 31 + BlockStun.GetHashCode();
      hash = hash * 31 + Blocked.GetHashCode();
      hash = hash * 31 + DIMultiplier.GetHashCode();
      hash = hash * 31 + Damage.GetHashCode();
      hash = hash * 31 + Direction.GetHashCode();
      hash = hash * 31 + Flinchless.GetHashCode();
      hash = hash * 31 + (int)HitBoxHorizontalBehaviour;
      hash = hash * 31 + HitBoxPosition.GetHashCode();
      hash = hash * 31 + HitLag.GetHashCode();
      hash = hash * 31 + HitStun.GetHashCode();
      hash = hash * 31 + Instigator.GetHashCode();
      hash = hash * 31 + InstigatorAdvantageOnBlock.GetHashCode();
      hash = hash * 31 + InstigatorAdvantageOnHit.GetHashCode();
      hash = hash * 31 + InstigatorCharacterEntity.GetHashCode();
      hash = hash * 31 + InstigatorPushBack.GetHashCode();
      hash = hash * 31 + IsVictimInvincible.GetHashCode();
      hash = hash * 31 + JabLock.GetHashCode();
      hash = hash * 31 + Knockback.GetHashCode();
      hash = hash * 31 + PerfectBlock.GetHashCode();
      hash = hash * 31 + SDIMultiplier.GetHashCode();
      hash = hash * 31 + Trade.GetHashCode();
      hash = hash * 31 + Untechable.GetHashCode();
      hash = hash * 31 + Victim.GetHashCode();
      hash = hash * 31 + VictimCharacterEntity.GetHashCode();
      hash = hash * 31 + (int)VictimDirection;
      return hash;
    }
    
    // Gets the value from the HitInfo
    public FP GetValue(HitInfoVariable variable) {
      // Booleans come back as 1 or 0, AttackDataID as its integer converted to FP, and each vector
      // one axis per variable. Push reads BlockPushDistance, and IsVictimInvisible reads
      // IsVictimInvincible. Untechable, the entity references and the two enum fields have no
      // case, and any variable without a case returns 0, so a 0 result cannot tell an unmapped
      // variable from a real zero.
      switch (variable) {
        case HitInfoVariable.AttackData: return AttackDataID;
        case HitInfoVariable.Flinchless: return this.Flinchless ? 1 : 0;
        case HitInfoVariable.JabLock: return this.JabLock ? 1 : 0;
        case HitInfoVariable.IsVictimInvisible: return this.IsVictimInvincible ? 1 : 0;
        case HitInfoVariable.Blocked: return this.Blocked ? 1 : 0;
        case HitInfoVariable.Knockback: return Knockback;
        case HitInfoVariable.Push: return BlockPushDistance;
        case HitInfoVariable.HitStun: return HitStun;
        case HitInfoVariable.DIMultiplier: return DIMultiplier;
        case HitInfoVariable.SDIMultiplier: return SDIMultiplier;
        case HitInfoVariable.HitLag: return HitLag;
        case HitInfoVariable.BlockHitLag: return BlockHitLag;
        case HitInfoVariable.Damage: return Damage;
        case HitInfoVariable.BlockDamage: return BlockDamage;
        case HitInfoVariable.Angle: return Angle;
        case HitInfoVariable.InstigatorAdvantageOnHit: return InstigatorAdvantageOnHit;
        case HitInfoVariable.InstigatorAdvantageOnBlock: return InstigatorAdvantageOnBlock;
        case HitInfoVariable.DirectionX: return Direction.X;
        case HitInfoVariable.DirectionY: return Direction.Y;
        case HitInfoVariable.HitBoxPositionX: return HitBoxPosition.X;
        case HitInfoVariable.HitBoxPositionY: return HitBoxPosition.Y;
        case HitInfoVariable.InstigatorPushBack: return InstigatorPushBack;
        case HitInfoVariable.Trade: return Trade ? 1 : 0;
        case HitInfoVariable.PerfectBlock: return PerfectBlock ? 1 : 0;
        case HitInfoVariable.BlockStun: return BlockStun;
      default: return 0;
      }
    }
  }
}
