/*
 * Holds plain resolved numbers for each attack modifier so GenerateHitInfo can layer them.
 * FromAttackDataValues seeds them from the defaults, Combine applies a set of operations on top,
 * and CombineWithLerp applies another set only partly. Each step overwrites the fields in place,
 * so the order of calls decides the result.
 */
namespace Quantum 
{
  using Photon.Deterministic;

  /// <summary>
  /// Fields mirror AttackDataValues but store only results, with DI_Multiplier and SDI_Multiplier
  /// filled from DIMultiplier and SDIMultiplier.
  /// </summary>
  public struct AttackDataValuesResult
  {
    public FP Damage;
    public FP BlockDamage;
    public FP BaseKnockback;
    public FP BlockPush;
    public FP BlockStun;
    public FP DI_Multiplier;
    public FP FixedKnockback;
    public FP HitStunMinimum;
    public FP HitStunMultiplier;
    public FP HitLagBaseOnBlock;
    public FP HitLagBaseOnHit;
    public FP InstigatorAdvantageOnBlock;
    public FP InstigatorAdvantageOnHit;
    public FP KnockbackGain;
    public FP SDI_Multiplier;
    
    /// <summary>
    /// Only each entry's Value is taken and its Operation is ignored, so the defaults act as raw
    /// base numbers.
    /// </summary>
    public static AttackDataValuesResult FromAttackDataValues(AttackDataValues values)
    {
      return new AttackDataValuesResult
      {
        Damage = values.Damage.Value,
        BlockDamage = values.BlockDamage.Value,
        BaseKnockback = values.BaseKnockback.Value,
        BlockPush = values.BlockPush.Value,
        BlockStun = values.BlockStun.Value,
        DI_Multiplier = values.DIMultiplier.Value,
        FixedKnockback = values.FixedKnockback.Value,
        HitStunMinimum = values.HitStunMinimum.Value,
        HitStunMultiplier = values.HitStunMultiplier.Value,
        HitLagBaseOnBlock = values.HitLagBaseOnBlock.Value,
        HitLagBaseOnHit = values.HitLagBaseOnHit.Value,
        InstigatorAdvantageOnBlock = values.InstigatorAdvantageOnBlock.Value,
        InstigatorAdvantageOnHit = values.InstigatorAdvantageOnHit.Value,
        KnockbackGain = values.KnockbackGain.Value,
        SDI_Multiplier = values.SDIMultiplier.Value
      };
    }

    /// <summary>
    /// Applies the given operations to the current fields: Set discards the current value, Multiply
    /// scales it, and any other operation zeroes the field.
    /// </summary>
    public void Combine(AttackDataValues values)
    {
      Damage = values.Damage.Combine(Damage);
      BlockDamage = values.Damage.Combine(BlockDamage);
      BaseKnockback = values.BaseKnockback.Combine(BaseKnockback);
      BlockPush = values.BlockPush.Combine(BlockPush);
      BlockStun = values.BlockStun.Combine(BlockStun);
      DI_Multiplier = values.DIMultiplier.Combine(DI_Multiplier);
      FixedKnockback = values.FixedKnockback.Combine(FixedKnockback);
      HitStunMinimum = values.HitStunMinimum.Combine(HitStunMinimum);
      HitStunMultiplier = values.HitStunMultiplier.Combine(HitStunMultiplier);
      HitLagBaseOnBlock = values.HitLagBaseOnBlock.Combine(HitLagBaseOnBlock);
      HitLagBaseOnHit = values.HitLagBaseOnHit.Combine(HitLagBaseOnHit);
      InstigatorAdvantageOnBlock = values.InstigatorAdvantageOnBlock.Combine(InstigatorAdvantageOnBlock);
      InstigatorAdvantageOnHit = values.InstigatorAdvantageOnHit.Combine(InstigatorAdvantageOnHit);
      KnockbackGain = values.KnockbackGain.Combine(KnockbackGain);
      SDI_Multiplier = values.SDIMultiplier.Combine(SDI_Multiplier);
    }
    
    /// <summary>
    /// Moves each field from its current value toward its fully combined value by lerpValue, e.g.
    /// Damage 10 with Multiply 2 at 0.5 gives 15, and with Set 30 at 0.25 gives 15.
    /// </summary>
    public void CombineWithLerp(AttackDataValues values, FP lerpValue)
    {
      // A lerpValue of 0 leaves the field unchanged and 1 gives the fully combined value; an
      // operation other than Set or Multiply lerps toward zero.
      Damage = FPMath.Lerp(Damage, values.Damage.Combine(Damage), lerpValue);
      BlockDamage = FPMath.Lerp(BlockDamage, values.BlockDamage.Combine(BlockDamage), lerpValue);
      BaseKnockback = FPMath.Lerp(BaseKnockback, values.BaseKnockback.Combine(BaseKnockback), lerpValue);
      BlockPush = FPMath.Lerp(BlockPush, values.BlockPush.Combine(BlockPush), lerpValue);
      BlockStun = FPMath.Lerp(BlockStun, values.BlockStun.Combine(BlockStun), lerpValue);
      DI_Multiplier = FPMath.Lerp(DI_Multiplier, values.DIMultiplier.Combine(DI_Multiplier), lerpValue);
      FixedKnockback = FPMath.Lerp(FixedKnockback, values.FixedKnockback.Combine(FixedKnockback), lerpValue);
      HitStunMinimum = FPMath.Lerp(HitStunMinimum, values.HitStunMinimum.Combine(HitStunMinimum), lerpValue);
      HitStunMultiplier = FPMath.Lerp(HitStunMultiplier, values.HitStunMultiplier.Combine(HitStunMultiplier), lerpValue);
      HitLagBaseOnBlock = FPMath.Lerp(HitLagBaseOnBlock, values.HitLagBaseOnBlock.Combine(HitLagBaseOnBlock), lerpValue);
      HitLagBaseOnHit = FPMath.Lerp(HitLagBaseOnHit, values.HitLagBaseOnHit.Combine(HitLagBaseOnHit), lerpValue);
      InstigatorAdvantageOnBlock = FPMath.Lerp(InstigatorAdvantageOnBlock, values.InstigatorAdvantageOnBlock.Combine(InstigatorAdvantageOnBlock), lerpValue);
      InstigatorAdvantageOnHit = FPMath.Lerp(InstigatorAdvantageOnHit, values.InstigatorAdvantageOnHit.Combine(InstigatorAdvantageOnHit), lerpValue);
      KnockbackGain = FPMath.Lerp(KnockbackGain, values.KnockbackGain.Combine(KnockbackGain), lerpValue);
      SDI_Multiplier = FPMath.Lerp(SDI_Multiplier, values.SDIMultiplier.Combine(SDI_Multiplier), lerpValue);
    }
  }
}
