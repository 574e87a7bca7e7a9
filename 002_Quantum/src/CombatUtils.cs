/*
 * Computes combat values and hit eligibility for the deterministic simulation. Damage and
 * knockback start from attack data or victim state and may be replaced by per-victim overrides.
 * They are then adjusted by the victim's StatusEffectsModifiers: a nonzero fixed value wins,
 * otherwise a multiplier (zero read as one) and an additive term apply. CanEntitiesInteract
 * decides whether one combat entity may hit another from intangibility, partner pairs, per-type
 * policies, ownership and teams. ExecuteSimpleAttack uses it before building a HitResult and
 * delivering it. The other helpers rank types, derive hitstun and clank hitlag, and shape launch
 * direction.
 */
using Photon.Deterministic;
namespace Quantum {
  public class CombatUtils {
    public static unsafe void CalculateAttackDamage(Frame frame, Combat* instigator, Combat* victim, AttackData attackData, bool checkForDamageOverride, bool hitFromOwner, bool sameTeam, out FP damage, out FP blockDamage) {
      damage = attackData.AttackDataValues.Damage.Value;
      blockDamage = attackData.AttackDataValues.BlockDamage.Value;
      // Owner hits with UseSetDamageFromOwner are checked first. A same-team hit uses the team
      // override only when it is enabled and never falls through to the enemy override. Any other
      // hit uses the enemy override. Each override sets block damage equal to damage.
      if (checkForDamageOverride) {
        if (hitFromOwner && victim->HitFilter.DamageOverrideInfo.UseSetDamageFromOwner) {
          damage = victim->HitFilter.DamageOverrideInfo.OwnerSetDamage;
          blockDamage = damage;
        } else if (sameTeam) {
          if (victim->HitFilter.DamageOverrideInfo.UseSetDamageFromTeam) {
            damage = victim->HitFilter.DamageOverrideInfo.TeamSetDamage;
            blockDamage = damage;
          }
        } else if (victim->HitFilter.DamageOverrideInfo.UseSetDamageFromEnemy) {
          damage = victim->HitFilter.DamageOverrideInfo.EnemySetDamage;
          blockDamage = damage;
        }
      }
      // Status modifiers apply after the overrides. A nonzero FixedValue replaces both outputs and
      // returns at once, skipping the multiplier and add.
      if (EntityUtils.TryGetStatusEffectsModifiers(frame, victim->Entity, out StatusEffectsModifiers* statusEffectsModifiers)) {
        var damageAttribute = statusEffectsModifiers->DamageAttribute;
        if (damageAttribute.FixedValue != 0) {
          damage = damageAttribute.FixedValue;
          blockDamage = damage;
          return;
        }
        FP multiplier = damageAttribute.MultiplierBaseValue;
        if (multiplier == 0) {
          multiplier = 1;
        }
        // Example: damage 10, multiplier 1.5, add 2 gives 17. A multiplier of 0 counts as 1, so an
        // unset multiplier with add 2 gives 12. Block damage is overwritten with the same result.
        damage = damage * multiplier + damageAttribute.AddBaseValue;
        blockDamage = damage;
      }
    }
    public static unsafe FP CalculateAttackKnockback(Frame frame, CombatSettingsData combatSettingsData, Combat* instigator, Combat* victim, FP baseKnockback, FP knockbackGain, FP ratio) {
      FP victimDamage = 0;
      // CombatDamage is preferred. Stamina-based entities use the settings base plus their own
      // extra value. With neither, victim damage stays 0 and only base knockback counts.
      if (EntityUtils.TryGetCombatDamage(frame, victim->Entity, out CombatDamage* combatDamage)) {
        victimDamage = combatDamage->Damage;
      } else if (EntityUtils.TryGetCombatStamina(frame, victim->Entity, out CombatStamina* combatStamina)) {
        victimDamage = combatSettingsData.BaseDamageForKnockback + combatStamina->ExtraDamageForKnockback;
      }
      // Weight is floored at 1, so a zero or negative weight cannot divide by zero or flip the
      // sign.
      FP weight = FPMath.Max(1, victim->WeightForKnockback);
      // Example: victim damage 50, gain 0.2, weight 2, base 10, ratio 1 gives (50*0.2/2 + 10)*1 =
      // 15.
      FP knockback = ((victimDamage * knockbackGain / weight + baseKnockback) * ratio);
      if (EntityUtils.TryGetStatusEffectsModifiers(frame, victim->Entity, out StatusEffectsModifiers* statusEffectsModifiers)) {
        var knockbackAttribute = statusEffectsModifiers->KnockbackAttribute;
        // Same modifier rule as damage: a nonzero FixedValue replaces the result, otherwise
        // multiply (0 read as 1) and add.
        if (knockbackAttribute.FixedValue != 0) {
          knockback = knockbackAttribute.FixedValue;
        } else {
          FP multiplier = knockbackAttribute.MultiplierBaseValue;
          if (multiplier == 0) {
            multiplier = 1;
          }
          knockback = knockback * multiplier + knockbackAttribute.AddBaseValue;
        }
      }
      return knockback;
    }
    public static FP CalculateHitStun(FP knockback, FP hitStunMultiplier, FP hitStunMinimum, FP globalhitStunMultiplier, FP hitStunFramesAdd) {
      // Example: knockback 15, multiplier 0.4, global 1, add 0.5 gives ceiling(6.5) = 7 frames.
      // The next line keeps the result at or above hitStunMinimum.
      FP hitStunFrames = FPMath.Ceiling(knockback * hitStunMultiplier * globalhitStunMultiplier + hitStunFramesAdd);
      return FPMath.Max(hitStunMinimum, hitStunFrames);
    }
    /// <summary>
    /// When two attacks clank, these pick the longer or shorter of the two hitlag frame counts each
    /// AttackData reports.
    /// </summary>
    public static FP CalculateMaxClankHitlagFrames(CombatSettingsData combatSettingsData, AttackData attackData1, AttackData attackData2) {
      return FPMath.Max(attackData1.GetHitLagFrames(combatSettingsData), attackData2.GetHitLagFrames(combatSettingsData));
    }
    public static FP CalculateMinClankHitlagFrames(CombatSettingsData combatSettingsData, AttackData attackData1, AttackData attackData2) {
      return FPMath.Min(attackData1.GetHitLagFrames(combatSettingsData), attackData2.GetHitLagFrames(combatSettingsData));
    }
    public static unsafe void ExecuteSimpleAttack(Frame frame, int attackDataHash, EntityRef instigatorEntity, EntityRef victimEntity) {
      CombatEntity instigator = CombatEntity.Create(frame, instigatorEntity);
      CombatEntity victim = CombatEntity.Create(frame, victimEntity);
      // Nothing happens unless the instigator has CombatData that contains the hashed attack.
      if (instigator.CombatData is CombatData combatData
      && combatData.TryGetAttackData(frame, attackDataHash, out AttackData attackData)) {
        CombatSettingsData combatSettingsData = frame.SimulationConfig.GetCombatSettingsData(frame);
        // The instigator type stays None when no GameEntity is found for it.
        GameEntityType instigatorType = GameEntityType.None;
        if (EntityUtils.TryGetGameEntity(frame, instigator.Entity, out GameEntity* gameEntity)) {
          instigatorType = gameEntity->EntityType;
        }
        if (CanEntitiesInteract(frame, instigator, victim, out bool hittingOwner, out bool hitFromOwner, out bool sameTeam, out int facingDirection)) {
          HitResult hitResult = new HitResult(instigatorType, instigator, victim, null, null, attackDataHash, hittingOwner, hitFromOwner,
                                              sameTeam, facingDirection, FP._0);
          HitInfo hitInfo = attackData.GenerateHitInfo(frame, combatSettingsData, hitResult);
          // OnHit runs on the instigator before OnHurt runs on the victim, and both receive the
          // same HitInfo.
          instigator.Combat->OnHit(frame, combatSettingsData, instigator.CombatData, hitInfo);
          victim.Combat->OnHurt(frame, combatSettingsData, victim.CombatData, hitInfo);
        }
      }
    }
    public static unsafe bool CanEntitiesInteract(Frame frame, CombatEntity check, CombatEntity target, out bool hittingOwner, out bool hitFromOwner, out bool sameTeam, out int facingDirection) {
      // Outputs get their defaults first so every early false return still leaves them set. Facing
      // defaults to 1.
      hittingOwner = false;
      hitFromOwner = false;
      sameTeam = false;
      facingDirection = 1;
      // Intangible targets can never be hit, whatever their filters say.
      if (target.Combat == null || target.Combat->HasIntangibility()) { return false; }
      if (check.GameEntity == null || target.GameEntity == null) { return false; }
      EntityRef target_OwnerEntity;
      // A non-character target is resolved to its owner, so the partner check below also covers
      // things a character owns.
      if (target.GameEntity->EntityType != GameEntityType.Character) {
        target_OwnerEntity = target.GameEntity->Owner;
      } else {
        target_OwnerEntity = target.GameEntity->Entity;
      }
      if (PartnersManager.TryFind(frame, target_OwnerEntity, out PartnersManager* partnersManager, out EntityRef partnersManagerEntity)
      && frame.TryResolveList(partnersManager->CharacterEntities, out var characterEntities)) {
        if (characterEntities.Count > 1) {
          // With two or more characters, the partner is index 1 when the current index is 0,
          // otherwise index 0. A hitter that is that partner, or is owned by it, is refused.
          int partnerCharacterIndex = partnersManager->CurrentCharacterIndex == 0 ? 1 : 0;
          if (check.GameEntity->EntityType != GameEntityType.Character) {
            if (characterEntities[partnerCharacterIndex] == check.GameEntity->Owner) { return false; }
          } else {
            if (characterEntities[partnerCharacterIndex] == check.Entity) { return false; }
          }
        }
      }
      // Each side's policy is looked up by the other side's entity type. For example, a
      // character's policy toward projectiles is paired with a projectile's policy toward
      // characters.
      CombatInteractionPolicy checkPolicy = GetInteractionPolicy(frame, check.Combat, target.GameEntity->EntityType);
      CombatInteractionPolicy targetPolicy = GetInteractionPolicy(frame, target.Combat, check.GameEntity->EntityType);
      if (!CanInteractBasedOnPolicy(checkPolicy, targetPolicy)) { return false; }
      facingDirection = check.GameEntity->FacingDirection;
      bool check_hasOwner = check.GameEntity->Owner != EntityRef.None;
      bool target_hasOwner = target.GameEntity->Owner != EntityRef.None;
      hitFromOwner = check.Entity == target.GameEntity->Owner;
      hittingOwner = target.Entity == check.GameEntity->Owner;
      bool friendlyFireFriend = false;
      bool sameEntityType = false;
      sameTeam = false;
      // Team checks run only when teams are active. With friendly fire on, any hit not coming from
      // the target's owner is marked allowed.
      if (frame.RuntimeConfig.MatchRules.TeamsActive) {
        if (frame.RuntimeConfig.MatchRules.FriendlyFire && !hitFromOwner) {
          friendlyFireFriend = true;
        }
        EntityUtils.TryGetTeams(frame, check.Entity, out Teams* checkTeams);
        EntityUtils.TryGetTeams(frame, target.Entity, out Teams* targetTeams);
        if (checkTeams->TeamIndex == targetTeams->TeamIndex) {
          sameTeam = true;
        }
      }
      // sameEntityType is true when both combats report owner entities with the same index.
      if (check.Combat != null && target.Combat != null) {
        int check_OwnerEntityIndex = check.Combat->GetOwnerEntity(frame).Index;
        int target_OwnerEntityIndex = target.Combat->GetOwnerEntity(frame).Index;
        sameEntityType = check_OwnerEntityIndex == target_OwnerEntityIndex;
      }
      // Order matters here. Hitting one's owner needs DamageOwner and then continues to the checks
      // below. Friendly fire or AlwaysIfTeam returns true before the owner and team filters run.
      if (hittingOwner) {
        if (!check.Combat->HitFilter.DamageOwner) { return false; }
      } else if (friendlyFireFriend || check.Combat->HitFilter.AlwaysIfTeam) {
        return true;
      }
      if (hitFromOwner && !target.Combat->HitFilter.DamagedByOwner) { return false; }
      // Same team or same owner index is allowed only when both sides have owners and their
      // SameOwnerInteractionPolicy values pass; otherwise it is refused. Enemies are refused when
      // IgnoreEnemy is set.
      if (sameTeam || sameEntityType) {
        if (check_hasOwner && target_hasOwner) {
          if (!CanInteractBasedOnPolicy(check.Combat->HitFilter.SameOwnerInteractionPolicy, target.Combat->HitFilter.SameOwnerInteractionPolicy)) { return false; }
        } else {
          return false;
        }
      } else if (check.Combat->HitFilter.IgnoreEnemy) {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Seek on either side wins over Ignore. Otherwise both sides must be Neutral.
    /// </summary>
    static bool CanInteractBasedOnPolicy(CombatInteractionPolicy checkInteractionPolicy, CombatInteractionPolicy targetInteractionPolicy) {
      if (checkInteractionPolicy == CombatInteractionPolicy.Seek || targetInteractionPolicy == CombatInteractionPolicy.Seek) { return true; }
      if (checkInteractionPolicy == CombatInteractionPolicy.Ignore || targetInteractionPolicy == CombatInteractionPolicy.Ignore) { return false; }
      if (checkInteractionPolicy == CombatInteractionPolicy.Neutral && targetInteractionPolicy == CombatInteractionPolicy.Neutral) { return true; }
      // A pair with no Seek, no Ignore and not both Neutral is refused.
      return false;
    }
    /// <summary>
    /// None and unknown types map to Ignore, which refuses interaction unless the other side uses
    /// Seek.
    /// </summary>
    static unsafe CombatInteractionPolicy GetInteractionPolicy(Frame frame, Combat* combat, GameEntityType entityType) {
      switch (entityType) {
        case GameEntityType.Character:
          return combat->HitFilter.CharacterInteractionPolicy;
        case GameEntityType.Projectile:
          return combat->HitFilter.ProjectileInteractionPolicy;
        case GameEntityType.Item:
          return combat->HitFilter.ItemInteractionPolicy;
        case GameEntityType.Hazard:
          return combat->HitFilter.HazardInteractionPolicy;
        case GameEntityType.Stage:
          return combat->HitFilter.StageInteractionPolicy;
        case GameEntityType.None:
        default:
          return CombatInteractionPolicy.Ignore;
      }
    }
    /// <summary>
    /// Higher numbers mean higher priority: characters rank above items, projectiles, hazards and
    /// stage. None and unknown values give -1.
    /// </summary>
    public static int GetHitPriorityForEntityType(GameEntityType entityType) {
      switch (entityType) {
        case GameEntityType.Character:
          return 4;
        case GameEntityType.Item:
          return 3;
        case GameEntityType.Projectile:
          return 2;
        case GameEntityType.Hazard:
          return 1;
        case GameEntityType.Stage:
          return 0;
        case GameEntityType.None:
        default:
          return -1;
      }
    }
    /// <summary>
    /// Reflect ranks highest and HitGrab lowest. Any unlisted value falls through to -1.
    /// </summary>
    public static int GetHitBoxTypePriority(HitBoxType hitBoxType) {
      switch (hitBoxType) {
        case HitBoxType.Reflect:
          return 4;
        case HitBoxType.Redirect:
          return 3;
        case HitBoxType.Default:
          return 2;
        case HitBoxType.Grab:
          return 1;
        case HitBoxType.HitGrab:
          return 0;
      }
      return -1;
    }
    public static unsafe FP CalculateHorizontalHitDirection(Frame frame, HitBoxSpecialBehaviour hitBoxHorizontalBehaviour, FPVector2 hitBoxPosition, EntityRef victim) {
      FPVector2 victimPos = FPVector2.Zero;
      // A victim without a transform is treated as standing at the origin.
      if (EntityUtils.TryGetTransform(frame, victim, out Transform2D* victimTransform)) {
        victimPos = victimTransform->Position;
      }
      FPVector2 diff = hitBoxPosition - victimPos;
      // Example: hitbox at x 3, victim at x 1 gives Attract +1 (toward the hitbox) and Repel -1.
      // Any other behaviour returns 0.
      if (hitBoxHorizontalBehaviour == HitBoxSpecialBehaviour.Attract) {
        return FPMath.Sign(diff.X);
      } else if (hitBoxHorizontalBehaviour == HitBoxSpecialBehaviour.Repel) {
        return -FPMath.Sign(diff.X);
      }
      return FP._0;
    }
    public static FP CalculateDIAngle(FPVector2 launchVector, FPVector2 inputVector, FP maxDIAngle) {
      // (m, n) is the launch vector turned 90 degrees, so m2 is the input's signed component
      // across the launch direction.
      FP m = -launchVector.Y;
      FP n = launchVector.X;
      FP m1 = m * launchVector.X + n * launchVector.Y;
      FP m2 = (m * inputVector.X + n * inputVector.Y + m1) / FPMath.Sqrt(m * m + n * n);
      // Example: launch (1,0) and input (0,1) give m2 = 1, so the result is maxDIAngle. Input
      // (0,0.25) gives sqrt(0.25) = 0.5 of it, and (0,-1) gives -maxDIAngle.
      return FPMath.Sign(m2) * (FPMath.Sqrt(FPMath.Abs(m2)) * maxDIAngle);
    }
  }
}
