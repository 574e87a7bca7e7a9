/*
 * Turns an attack's configured modifiers into a complete HitInfo for one hit. GenerateHitInfo
 * starts from the combat settings' default values and applies this struct's operations. It then
 * computes damage, blends in charge modifiers, and derives knockback, launch direction, stun, hit
 * lag, invincibility and block state. CalculateAngle repeats only the knockback and direction
 * steps, to preview the launch angle without building a HitInfo. Both go through
 * CalculateLaunchDirection, which also writes the victim's CapKnockbackVelocity flag, so even an
 * angle preview changes frame state.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public partial struct AttackDataValues
  {
    public AttackDataValue Damage;
    public AttackDataValue BlockDamage;
    public AttackDataValue BaseKnockback;
    public AttackDataValue BlockPush;
    public AttackDataValue BlockStun;
    public AttackDataValue DIMultiplier;
    public AttackDataValue FixedKnockback;
    public AttackDataValue HitStunMinimum;
    public AttackDataValue HitStunMultiplier;
    public AttackDataValue HitLagBaseOnBlock;
    public AttackDataValue HitLagBaseOnHit;
    public AttackDataValue InstigatorAdvantageOnBlock;
    public AttackDataValue InstigatorAdvantageOnHit;
    public AttackDataValue KnockbackGain;
    public AttackDataValue SDIMultiplier;

    /// <summary>
    /// Besides returning the HitInfo, this may zero the victim's perfect-block buffer and set the
    /// victim's knockback cap flag.
    /// </summary>
    public unsafe HitInfo GenerateHitInfo(
      Frame frame,
      AttackData attackData,
      CombatSettingsData combatSettingsData,
      HitResult hitResult)
    {
      var hitInfo = new HitInfo();
      hitInfo.AttackDataID = attackData.ID.Hash;
      
      // Combine all attack modifiers with default values
      AttackDataValuesResult values = AttackDataValuesResult.FromAttackDataValues(combatSettingsData.DefaultAttackValues);
      // The operations stored here are layered on top of the defaults, e.g. default BaseKnockback
      // 10 with Multiply 1.5 gives 15, and with Set 8 gives 8.
      values.Combine(this);
      
      // Calculate damages that need the hitinfo instance
      CombatUtils.CalculateAttackDamage(
        frame, 
        hitResult.Instigator.Combat, 
        hitResult.Victim.Combat, 
        attackData,
        true,
        hitResult.HitFromOwner,
        hitResult.SameTeam,
        out values.Damage, 
        out values.BlockDamage);
      
      // Apply Lerp if charge attack
      CombatCharge* charge;
      // Damage and BlockDamage now hold the out values of the damage call, replacing the combined
      // ones; the charge blend below starts from them.
      if (EntityUtils.TryGetCombatCharge(frame, hitResult.Instigator.Entity, out charge))
      {
        // Only a charge flagged to use the multiplier, whose multiplier ID resolves in the
        // settings, changes the values; ChargeAttackPower is the blend weight, so 0 keeps them and
        // 1 applies the charge operations fully.
        if (charge->UseChargeMultiplier && combatSettingsData.TryGetAttackMultiplier(charge->ChargeAttackMultiplierID, out AttackDataValues chargeValues))
        {
          values.CombineWithLerp(chargeValues, charge->ChargeAttackPower);
        }
      }
      
      FP knockback;
      // A non-zero FixedKnockback, after combining and charge blending, bypasses the formula; zero
      // means knockback is computed from base knockback and gain.
      if (values.FixedKnockback == FP._0)
      {
        knockback = CombatUtils.CalculateAttackKnockback(
          frame,
          combatSettingsData,
          hitResult.Instigator.Combat,
          hitResult.Victim.Combat,
          values.BaseKnockback,
          values.KnockbackGain,
          FP._1);
      }
      else
      {
        knockback = values.FixedKnockback;
      }

      // Untechable starts false in the new HitInfo and becomes true only for attacks flagged
      // UntechableIfGrounded when the victim is grabbed or grounded.
      if (attackData.UntechableIfGrounded)
      {
        if (hitResult.Victim.Grab != null && hitResult.Victim.Grab->GrabState == GrabState.Grabbed)
        {
          hitInfo.Untechable = true;
        }
        if (hitResult.Victim.PhysicsBody != null && hitResult.Victim.PhysicsBody->Grounded)
        {
          hitInfo.Untechable = true;
        }
      }
      else
      {
        hitInfo.Untechable = false;
      }
      
      FPVector2 hitBoxPosition = FPVector2.Zero;
      // Direction math uses the hitbox's current position, or the instigator's position when the
      // hit has no hitbox.
      if (hitResult.HitBox != null)
      {
        hitBoxPosition = hitResult.HitBox->CurrentPosition;
      }
      else
      {
        hitBoxPosition = hitResult.Instigator.Transform->Position;
      }

      var directionFromLaunch = CalculateLaunchDirection(
        frame,
        combatSettingsData,
        hitResult.Instigator.Combat, 
        hitResult.Victim.Combat, 
        hitBoxPosition,
        attackData.SpecialAngle,
        attackData.Angle, 
        knockback, 
        hitResult.FacingDirection, 
        attackData.Reversible);
      
      // Converts the launch vector to degrees, e.g. (1,1) gives 45 and (-1,0) gives 180.
      FP angle = FPMath.Atan2(directionFromLaunch.Y, directionFromLaunch.X) * FP.Rad2Deg;
      
      hitInfo.InstigatorCharacterEntity = hitResult.Instigator.Combat->GetCharacterOwnerEntity(frame);
      hitInfo.VictimCharacterEntity = hitResult.Victim.Combat->GetCharacterOwnerEntity(frame);
      hitInfo.Instigator = hitResult.Instigator.Entity;
      hitInfo.Victim = hitResult.Victim.Entity;
      hitInfo.VictimDirection = attackData.VictimDirection;
      hitInfo.HitBoxHorizontalBehaviour = attackData.HitBoxHorizontalBehaviour;
      hitInfo.Flinchless = attackData.Flinchless;
      // Jab lock applies at or below the configured maximum, e.g. with a maximum of 20, knockback
      // 20 locks and 20.5 does not.
      hitInfo.JabLock = knockback <= combatSettingsData.MaxKnockbackForJabLock;
      hitInfo.Knockback = knockback;
      hitInfo.BlockPushDistance = values.BlockPush;
      hitInfo.BlockStun = values.BlockStun;
      hitInfo.HitStun = CombatUtils.CalculateHitStun(
        knockback, 
        values.HitStunMultiplier, 
        values.HitStunMinimum, 
        combatSettingsData.HitStunFramesMultiplier, 
        combatSettingsData.HitStunFramesAdd);
      hitInfo.DIMultiplier = values.DI_Multiplier;
      hitInfo.SDIMultiplier = values.SDI_Multiplier;
      
      // Without a victim Combat component, HitLag keeps the HitInfo default; with one, any
      // override other than -1 wins over the on-hit base value.
      if (EntityUtils.TryGetCombat(frame, hitResult.Victim.Entity, out Combat* combat))
      {
        if(combat->HitlagFramesOverride != -1)
        {
          hitInfo.HitLag = combat->HitlagFramesOverride;
        }
        else
        {
          hitInfo.HitLag = values.HitLagBaseOnHit;
        }
      }
      hitInfo.BlockHitLag = values.HitLagBaseOnBlock;
      
      hitInfo.Damage = values.Damage;
      hitInfo.BlockDamage = values.BlockDamage;
      hitInfo.Angle = angle;
      hitInfo.Direction = directionFromLaunch;
      hitInfo.HitBoxPosition = hitBoxPosition;
      hitInfo.InstigatorPushBack = attackData.InstigatorPushBack;
      hitInfo.InstigatorAdvantageOnHit = values.InstigatorAdvantageOnHit;
      hitInfo.InstigatorAdvantageOnBlock = values.InstigatorAdvantageOnBlock;

      bool isVictimInvincibleFromHurtBox = false;
      if (hitResult.HurtBox != null)
      {
        isVictimInvincibleFromHurtBox = hitResult.HurtBox->IsInvincible;
      }
      // Either entity-wide invincibility or an invincible hurtbox marks the victim invincible; a
      // missing hurtbox counts as not invincible.
      hitInfo.IsVictimInvincible = hitResult.Victim.Combat->HasInvincibility() || isVictimInvincibleFromHurtBox;
      
      // Check block
      if (!attackData.Unblockable && EntityUtils.TryGetCombatBlock(frame, hitResult.Victim.Entity, out CombatBlock* combatBlock) && combatBlock->Blocking)
      {
        // Only blockable attacks against a victim whose CombatBlock is currently blocking count as
        // blocked.
        hitInfo.Blocked = true;
        // A still-running perfect-block buffer upgrades the block, and the buffer is zeroed by
        // this hit.
        if (!FrameCountUtils.IsFrameCountDownComplete(combatBlock->PerfectBlockBufferFrames))
        {
          hitInfo.PerfectBlock = true;
          combatBlock->PerfectBlockBufferFrames = 0;
        }
      }

      return hitInfo;
    }

    /// <summary>
    /// Previews the launch angle in degrees from this struct's operations applied to the default
    /// values' raw numbers, with no damage or charge step, using the same fixed-or-computed
    /// knockback choice as GenerateHitInfo.
    /// </summary>
    internal unsafe FP CalculateAngle(
      Frame frame,
      AttackData attackData, 
      CombatSettingsData combatSettingsData,
      Combat* instigator,
      Combat* victim,
      FPVector2 hitBoxPosition,
      int facingDirection)
    {
      FP baseKnockback =
        BaseKnockback.Combine(combatSettingsData.DefaultAttackValues.BaseKnockback.Value);
      FP knockbackGain =
        KnockbackGain.Combine(combatSettingsData.DefaultAttackValues.KnockbackGain.Value);
      FP fixedKnockback =
        FixedKnockback.Combine(combatSettingsData.DefaultAttackValues.FixedKnockback.Value);
      
      FP knockback;
      if (fixedKnockback == FP._0)
      {
        knockback = CombatUtils.CalculateAttackKnockback(
          frame,
          combatSettingsData,
          instigator,
          victim,
          baseKnockback,
          knockbackGain,
          FP._1);
      }
      else
      {
        knockback = fixedKnockback;
      }

      var directionFromLaunch = CalculateLaunchDirection(
        frame,
        combatSettingsData,
        instigator, 
        victim,
        hitBoxPosition,
        attackData.SpecialAngle, 
        attackData.Angle, 
        knockback, 
        facingDirection,
        attackData.Reversible);
      
      FP angle = FPMath.Atan2(directionFromLaunch.Y, directionFromLaunch.X) * FP.Rad2Deg;

      return angle;
    }

    /// <summary>
    /// The special angle preset picks how the vector is built; only the Sakurai and default presets
    /// are afterwards flipped by facing.
    /// </summary>
    private unsafe FPVector2 CalculateLaunchDirection(
      Frame frame,
      CombatSettingsData combatSettingsData,
      Combat* instigator,
      Combat* victim,
      FPVector2 hitBoxPosition,
      SpecialAnglePreset specialAngle,
      FP angle,
      FP knockback,
      int facingDirection,
      bool reversible)
    {
      // Instigator
      EntityUtils.TryGetPhysicsBody(frame, instigator->Entity, out PhysicsBody* instigatorPhysicsBody);
      EntityUtils.TryGetTransform(frame, instigator->Entity, out Transform2D* instigatorTransform);

      // Victim
      EntityUtils.TryGetPhysicsBody(frame, victim->Entity, out PhysicsBody* victimPhysicsBody);
      EntityUtils.TryGetTransform(frame, victim->Entity, out Transform2D* victimTransform);
      // The victim point is its ECB centre when it has a physics body, else its transform
      // position; the cap flag is cleared here, and only the 367 autolink sets it again.
      FPVector2 victimPosition = victimTransform->Position;
      if (victimPhysicsBody != null)
      {
        victimPosition = victimPhysicsBody->ECB.GlobalCenter(victimTransform);
        victimPhysicsBody->CapKnockbackVelocity = false;
      }
      
      var knockAngle = angle;
      FPVector2 launchDirection = FPVector2.Zero;

      bool multiplyByFacingDirection = false;
      
      switch (specialAngle)
      {
        case SpecialAnglePreset.Sakurai_361:
        {
          // Only a grounded victim gets a flattened angle: knockback is mapped between the min and
          // max thresholds and the angle is lerped up from 0, e.g. min 80, max 120, knockback 100
          // and angle 40 give range 0.5 and angle 20. Airborne victims keep the given angle.
          if (victimPhysicsBody != null && victimPhysicsBody->Grounded)
          {
            // KNOCK DOWN
            FP knockbackMax = combatSettingsData.SakuraiMaxKnockbackThreshold;
            FP knockbackMin = combatSettingsData.SakuraiMinKnockbackThreshold;
            FP knockbackRange = (knockback - knockbackMin) / (knockbackMax - knockbackMin);
            knockAngle = FPMath.Lerp(0, angle, knockbackRange);
          }

          launchDirection = MathUtils.GetDirectionFromAngle(knockAngle) * knockback;
          multiplyByFacingDirection = true; 
          break;
        }

        case SpecialAnglePreset.Autolink_366:
        case SpecialAnglePreset.Autolink_367:
        {
          // The launch pulls toward the hitbox: it adds the instigator's total velocity to a fifth
          // of the offset from victim to hitbox, e.g. velocity (2,1) and offset (5,0) give (3,1).
          // Knockback is not used here.
          var distance = hitBoxPosition - victimPosition;
          var launchVelocityNormalized = FPVector2.Zero;
          if (instigatorPhysicsBody != null)
          {
            launchVelocityNormalized = instigatorPhysicsBody->GetTotalVelocity(frame);
          }
          
          launchDirection = launchVelocityNormalized + (distance * FP._0_20); //fuerza de la diferencia de posición
          if (specialAngle == SpecialAnglePreset.Autolink_367)
          {
            // For 367, a grounded victim instead gets the grounded angle scaled by knockback, with
            // X signed toward the hitbox side of the victim.
            if (victimPhysicsBody != null && victimPhysicsBody->Grounded)
            {
              launchDirection = MathUtils.GetDirectionFromAngle(combatSettingsData.AutoLinkGroundedAngle) * knockback;
              launchDirection.X *= FPMath.Sign(distance.X);
            }
            // Every 367 hit on a victim with a physics body caps its knockback velocity, grounded
            // or not.
            if (victimPhysicsBody != null)
            {
              victimPhysicsBody->CapKnockbackVelocity = true;
            }
          }
          break;
        }

        case SpecialAnglePreset.Bumper:
        {
          // Bumper pushes the victim straight away from the hitbox and InverseBumper pulls it
          // toward it, ignoring the configured angle.
          launchDirection = (victimPosition - hitBoxPosition).Normalized * knockback;
          break;
        }

        case SpecialAnglePreset.InverseBumper:
        {
          launchDirection = (hitBoxPosition - victimPosition).Normalized * knockback;
          break;
        }

        default:
        {
          launchDirection = MathUtils.GetDirectionFromAngle(knockAngle) * knockback;
          multiplyByFacingDirection = true; 
          break;
        }
      }

      if (multiplyByFacingDirection)
      {
        FP facingDirectionChange = facingDirection;
        // When both transforms exist, reversible attacks ignore facing and send the victim away
        // from the instigator along X, e.g. instigator at X 2 and victim at 5 give +1; equal X
        // gives -1.
        if (reversible && instigatorTransform != null && victimTransform != null)
        {
          if (instigatorTransform->Position.X < victimTransform->Position.X)
          {
            facingDirectionChange = FP._1;
          }
          else
          {
            facingDirectionChange = -FP._1;
          }
        }
        launchDirection.X *= facingDirectionChange;
      }
      return launchDirection;
    }

  }

}
