/*
 * Reacts to the last hit an entity's Combat component received, choosing a reaction from that
 * hit's attack data ID. The checks run in a fixed order. Invincibility and the early window of a
 * lethal stun drop the hit, and a frozen runner reacts only to trip attacks. Then the trip, tumble
 * and freeze lists are scanned, and finally shockwave, remote-bomb and pushback hits are handled.
 * Branches set velocity, hit stun, the on-fire variable or freeze frames, update victim and
 * instigator PlayerStats, raise character events and run the matching ExecuteGroupEvent. Most
 * branches return once matched, so an ID listed in several arrays gets the earliest reaction.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;

  [Serializable]
  public unsafe class Hurt_Behaviour : Quantum.StateBehaviour
  {
    /// <summary>
    /// These arrays are matched against LastReceivedHit.AttackDataID by hash; only membership
    /// matters, not position.
    /// </summary>
    public HashString[] TripAttackDatas = { };

    public HashString[] TumbleAttackDatas = { };

    public HashString[] FreezeAttackDatas = { };

    [Header("Pushback")]
    public HashString[] PushbackAttackDatas = { };

    // TRIP
    public ExecuteGroupEvent TripGroup;

    [Space(10)]
    // TUMBLE
    public ExecuteGroupEvent TumbleGroup;

    [Space(10)]
    // FREEZE
    public ExecuteGroupEvent FreezeGroup;

    /// <summary>
    /// Read when a freeze attack lands and copied into the runner's FreezeFrames.
    /// </summary>
    [DrawWithLabel]
    public EntityVariable FreezeFrames;

    /// <summary>
    /// Set to 1 when a fireball or rocket starts a tumble.
    /// </summary>
    [DrawWithLabel]
    public EntityVariable OutIsOnFire;

    [Header("Attack data specific identifiers")]
    public HashString TackleAttackData;
    public HashString LethalObstacleAttackData;
    public HashString RocketAttackData;
    public HashString RocketSelfExplosionAttackData;
    public HashString FireballAttackData;
    public HashString ShockwaveAttackData;
    public HashString RemoteBombAttackData;
    public HashString CrateAttackData;
    public HashString InvinciDrillAttackData;
    public HashString PlasmaBlasterAttackData;


    /// <summary>
    /// Hit stun amounts for lethal obstacles, fireballs and rockets. The lethal value also sets the
    /// ignore cut-off in OnExecute: with 120 the cut-off is 105, so hits are dropped while more
    /// than 105 hit-stun frames remain.
    /// </summary>
    private FP STUN_TIME_LETHALS = 120;
    private FP STUN_TIME_FIREBALL = 90;
    private FP STUN_TIME_ROCKET = 60;


    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (targetEntityData.Combat == null)
      {
        return;
      }

      if (targetEntityData.Combat->HasInvincibility())
      {
        return;
      }

      // Dont get hit during last part of lethal stun
      if (targetEntityData.Combat->IsHitStunned() && targetEntityData.Combat->HitStunFrames > STUN_TIME_LETHALS - 15)
        return;

      // Speedrunner hurt processing
      SpeedRunnersCharacter* speedRunnersCharacterData;
      // The result is not checked here; later code tests the pointer against null instead.
      EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out speedRunnersCharacterData);

      SpeedRunnersCharacter* hitByCharacter;
      // The instigator may be a spike, shockwave or other non-runner. This pointer is used only to
      // check for a powerful tackle.
      EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out hitByCharacter);

      var speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

      int aId = targetEntityData.Combat->LastReceivedHit.AttackDataID;
      if (speedRunnersCharacterData != null)
      {
        // Release Hook
        speedRunnersCharacterData->ReleaseGoldenHook(frame);

        // Frozen
        if (speedRunnersCharacterData->IsFrozen(frame))
        {
          // A frozen runner ignores every hit except trip attacks. Those call OnTrip and return
          // without TripGroup, stats or the game-mode notification.
          for (int i = 0; i < TripAttackDatas.Length; i++)
          {
            if (aId == TripAttackDatas[i].Hash)
            {
              speedRunnersCharacterData->OnTrip(frame, targetEntityData);
              return;
            }
          }
          return;
        }
      }

      // A tackle from a character with HasPowerfulTackle becomes a tumble. The trip loop breaks
      // out before tripping, and the tumble loop matches on its first entry whatever the IDs, as
      // long as TumbleAttackDatas is not empty.
      bool hitByStrongTackle = hitByCharacter != null && hitByCharacter->HasPowerfulTackle;
      bool isTackle = aId == TackleAttackData;
      bool tackleHitOverride = hitByStrongTackle && isTackle;

      {
        // Notify gameMode so players can update statistics
        if (frame.SimulationConfig.TryGetGameMode(frame, out var baseGameMode) && baseGameMode is SpeedRunnersBaseGameMode speedrunnerGameMode)
        {
          // Every hit that gets past the invincibility, stun and frozen checks is reported here,
          // before any reaction is chosen.
          speedrunnerGameMode?.OnCharacterHurt(frame, targetEntityData.Entity, aId); 
        }
      }

      // Execute custom entry action once we get tripped
      for (int i = 0; i < TripAttackDatas.Length; i++)
      {
        if (aId == TripAttackDatas[i].Hash)
        {
          // A sliding runner is immune to tackles. The return skips every later reaction,
          // including stats and tumble.
          if (isTackle)
          {
            // Only a runner can be sliding.
            if (speedRunnersCharacterData != null && speedRunnersCharacterData->IsSliding)
            {
              return;
            }
            GeneralCharacterEvents.OnCharacterTackled(frame, targetEntityData.Entity);

            // Breaking here skips the trip handling and statistics so the tumble override below
            // can take the hit.
            if (hitByStrongTackle)
              break;
          }

          // Update attacker statistics
          PlayerStats* attacker;
          // Any matched trip attack is credited to the instigator as a Tackle hit, whatever the
          // actual attack.
          if (EntityUtils.TryGetPlayerStats(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out attacker))
          {
            attacker->HitEvent(frame, HitType.Tackle, targetEntityData.Entity);
          }

          // Update revenge event victim statistics
          GameEntity* characterEntity = null;
          PlayerStats* characterPlayerStats = null;
          if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out characterEntity))
          {
            if (EntityUtils.TryGetPlayerStats(frame, characterEntity->OriginalOwner, out characterPlayerStats))
            {
              // Crate and InvinciDrill counters go to the OriginalOwner of the instigating entity,
              // not to the entity itself.
              if (aId == CrateAttackData)
                characterPlayerStats->CratesHit++;

              else if (aId == InvinciDrillAttackData)
                characterPlayerStats->InvinciDrillsHit++;
            }
          }

          // OnTrip runs before the speed check, so the runner is tripped even when TripGroup is
          // not executed.
          if (speedRunnersCharacterData != null)
            speedRunnersCharacterData->OnTrip(frame, targetEntityData);

          // Example: with MinVelocityForTrip 5 and horizontal speed 3 (not a plasma blaster),
          // there is no return. The loop continues, and the tumble, freeze and custom checks still
          // run for this ID.
          if (FPMath.Abs(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X) > speedRunnersSettingsData.MinVelocityForTrip || aId == PlasmaBlasterAttackData)
          {
            ExecuteGroup(frame, targetEntityData, TripGroup);
            return;
          }
        }
      }

      // Execute custom entry action once we get tumbled
      for (int i = 0; i < TumbleAttackDatas.Length; i++)
      {
        if (tackleHitOverride || aId == TumbleAttackDatas[i].Hash)
        {
          // Only a target not already hit-stunned gets the full tumble reaction; otherwise the
          // else branch just extends the stun.
          if (!targetEntityData.Combat->IsHitStunned())
          {
            // Horizontal speed is kept at 0.75 and vertical speed set to DefaultAttackKnockback.
            // Example: X of 20 becomes 15.
            targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2 
              (targetEntityData.PhysicsBody->GetTotalVelocity(frame).X * (FP._0_50 + FP._0_25), speedRunnersSettingsData.DefaultAttackKnockback));

            if (aId == LethalObstacleAttackData)
            {
              Spike* spikeData;
              if (EntityUtils.TryGetSpike(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out spikeData))
              {
                FPVector2 totalVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);

                // Example: moving left at -20 into a right-facing spike gives a bounce speed of
                // max(6.25, 10) = 10, and X is set to +10. The 6.25 is 200/32. A downward spike
                // instead sets Y to -6.25.
                if ((spikeData->Direction == SpikeDirection.Right && totalVelocity.X < 0)
                    || (spikeData->Direction == SpikeDirection.Left && totalVelocity.X > 0))
                {
                  FP bounceSpeed = FPMath.Max(200 * FP._1 / 32, FP._0_50 * FPMath.Abs(totalVelocity.X));
                  targetEntityData.PhysicsBody->SetVelocityX(frame, totalVelocity.X > 0 ? -bounceSpeed : bounceSpeed);
                }
                else if (spikeData->Direction == SpikeDirection.Down)
                {
                  targetEntityData.PhysicsBody->SetVelocityY(frame, -200 * FP._1 / 32);
                }
              }

              // The lethal stun is added even when the instigator has no Spike component.
              targetEntityData.Combat->AddHitStun(STUN_TIME_LETHALS);

            }
            else if (aId == FireballAttackData)
            {
              OutIsOnFire.SetValue(frame, targetEntityData, 1);
              GeneralCharacterEvents.OnBurn(frame, targetEntityData.Entity);

              // Update victim statistics
              var playerCharacter = targetEntityData.Entity;
              PlayerStats* characterPlayerStats;
              if (EntityUtils.TryGetPlayerStats(frame, playerCharacter, out characterPlayerStats))
              {
                // Update hit event for burn
                characterPlayerStats->AddHurtEvent(frame, HitType.Fireball, targetEntityData.Combat->LastReceivedHit.Instigator);
              }

              // Update hitter event for burn

              GameEntity* characterEntity = null;
              PlayerStats* hitterPlayerStats = null;
              if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out characterEntity))
              {
                if (EntityUtils.TryGetPlayerStats(frame, characterEntity->OriginalOwner, out hitterPlayerStats))
                {
                  // The revenge event needs the victim's PlayerStats found above.
                  if (characterPlayerStats != null)
                    hitterPlayerStats->RevengeEvent(frame, HitType.Fireball, characterPlayerStats->Entity);
                  // FireBallsHit is credited even if the victim has no PlayerStats; only the
                  // revenge event needs them.
                  hitterPlayerStats->FireBallsHit++;
                }
              }

              // Fireball hits keep the 0.75 horizontal and default vertical knockback set above;
              // only stun and burn are added.
              targetEntityData.Combat->AddHitStun(STUN_TIME_FIREBALL);
            }
            else if (aId == RocketAttackData)
            {
              OutIsOnFire.SetValue(frame, targetEntityData, 1);

              // Rocket knockback from missile
              FPVector2 d = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform) -
                targetEntityData.Combat->LastReceivedHit.HitBoxPosition;
              FP dLen = d.Magnitude;
              if (dLen > 0)
              {
                d = d.Normalized;
              }
              else
              {
                d = FPVector2.Up;
              }

              // Update victim statistics
              var playerCharacter = targetEntityData.Entity;
              PlayerStats* characterPlayerStats;
              if (EntityUtils.TryGetPlayerStats(frame, playerCharacter, out characterPlayerStats))
              {
                // Update hit event for missile
                characterPlayerStats->AddHurtEvent(frame, HitType.Missile, targetEntityData.Combat->LastReceivedHit.Instigator);
              }

              // Update hitter event for missile

              GameEntity* characterEntity = null;
              PlayerStats* hitterPlayerStats = null;
              if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out characterEntity))
              {
                if (EntityUtils.TryGetPlayerStats(frame, characterEntity->OriginalOwner, out hitterPlayerStats))
                {
                  if (characterPlayerStats != null)
                    hitterPlayerStats->RevengeEvent(frame, HitType.Missile, characterPlayerStats->Entity);
                  hitterPlayerStats->RocketsHit++;
                }
              }

              FPVector2 rocketKnockback = new FPVector2();

              // Example: RocketKnockback 30, distance 10 and d.X 0.6 give X = 12; at 30 or more
              // units X is zero. Y always has full magnitude: up when d points upward or the body
              // is grounded, down otherwise.
              rocketKnockback.X = FPMath.Max(0, speedRunnersSettingsData.RocketKnockback - dLen) * d.X;
              rocketKnockback.Y = d.Y > 0 || targetEntityData.PhysicsBody->Grounded
                ? speedRunnersSettingsData.RocketKnockback
                : -speedRunnersSettingsData.RocketKnockback;


              // Velocity setter
              targetEntityData.PhysicsBody->SetVelocity(frame, rocketKnockback);

              targetEntityData.Combat->AddHitStun(STUN_TIME_ROCKET);

              GeneralCharacterEvents.OnHitByRocket(frame, targetEntityData.Entity);
            }
            else
            {
              // Knockback from explosions (without X component) and generic hits (with X component)
              FPVector2 rocketKnockback = targetEntityData.Combat->LastReceivedHit.Knockback *
                                          targetEntityData.Combat->LastReceivedHit.Direction.Normalized;

              targetEntityData.Combat->AddHitStun(targetEntityData.Combat->LastReceivedHit.HitStun);
              var velocity = new FPVector2();
              velocity.X = rocketKnockback.X;

              // On the ground, vertical knockback is made non-negative, so a downward hit pushes
              // the body up instead.
              if (targetEntityData.PhysicsBody->Grounded)
              {
                velocity.Y = FPMath.Abs(rocketKnockback.Y);
              }
              else
              {
                velocity.Y = rocketKnockback.Y;
              }

              targetEntityData.PhysicsBody->SetVelocity(frame, velocity);
            }
          }
          else
          {
            bool lethalOverrideHandled = false;
            // The stun passed is the larger of 30 and the remaining HitStunFrames.
            targetEntityData.Combat->AddHitStun(FPMath.Max(30, targetEntityData.Combat->HitStunFrames));

            Spike* spikeData;
            if (aId == LethalObstacleAttackData && EntityUtils.TryGetSpike(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out spikeData))
            {
              if (spikeData->Direction == SpikeDirection.Down)
              {
                targetEntityData.PhysicsBody->SetVelocityY(frame, -200 * FP._1 / 32);
                lethalOverrideHandled = true;
              }
            }

            // Unless a downward spike already set Y, horizontal speed is kept and Y reset to
            // DefaultAttackKnockback.
            if (!lethalOverrideHandled)
              targetEntityData.PhysicsBody->SetVelocity(frame,
                new FPVector2(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X, speedRunnersSettingsData.DefaultAttackKnockback));
          }

          // TumbleGroup runs whether or not the target was already stunned.
          ExecuteGroup(frame, targetEntityData, TumbleGroup);
          return;
        }
      }

      // Execute custom entry action once we get frozen
      for (int i = 0; i < FreezeAttackDatas.Length; i++)
      {
        if (aId == FreezeAttackDatas[i].Hash)
        {
          if (speedRunnersCharacterData != null)
          {
            // Only runners receive freeze frames; other entities still run FreezeGroup and give
            // the hitter credit.
            speedRunnersCharacterData->FreezeFrames = FreezeFrames.GetValue(frame, targetEntityData);
          }

          // Update hitter statistics
          GameEntity* characterEntity = null;
          PlayerStats* characterPlayerStats = null;
          if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out characterEntity))
          {
            if (EntityUtils.TryGetPlayerStats(frame, characterEntity->OriginalOwner, out characterPlayerStats))
            {
              // The freeze is credited to the instigator's OriginalOwner as both a hit event and a
              // FreezeRaysHit count.
              characterPlayerStats->HitEvent(frame, HitType.Freeze, targetEntityData.Entity);
              characterPlayerStats->FreezeRaysHit++;
            }
          }

          GeneralCharacterEvents.OnFreeze(frame, targetEntityData.Entity);

          ExecuteGroup(frame, targetEntityData, FreezeGroup);
          return;
        }
      }

      // Custom actions
      if (aId == ShockwaveAttackData)
      {
        Shockwave* shockwave;
        // This reaction needs a Shockwave component on the instigator; without one the hit does
        // nothing further.
        if (EntityUtils.TryGetShockwave(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out shockwave))
        {
          FPVector2 d = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform) -
            targetEntityData.Combat->LastReceivedHit.HitBoxPosition;
          FP dLen = d.Magnitude;
          if (dLen > 0)
          {
            d = d.Normalized;
          }
          else
          {
            // At zero distance the push follows the victim's facing direction instead.
            d = FPVector2.Right * targetEntityData.GameEntity->FacingDirection;
          }

          // Example: velocity (10,0), d (0,1) and Power 8 give (5,8). No hit stun or group is
          // applied.
          FPVector2 newSpeed = targetEntityData.PhysicsBody->GetTotalVelocity(frame) * FP._0_50 +
                               d * shockwave->Power;

          targetEntityData.PhysicsBody->SetVelocity(frame, newSpeed);

          // Update hitter statistics
          GameEntity* characterEntity = null;
          PlayerStats* characterPlayerStats = null;
          if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out characterEntity))
          {
            if (EntityUtils.TryGetPlayerStats(frame, characterEntity->OriginalOwner, out characterPlayerStats))
            {
              characterPlayerStats->ShockWavesHit++;
            }
          }
        }
      }
      else if (aId == RemoteBombAttackData)
      {
        // Remote bombs need no component on the instigator. The push strength is MaxRunVelocity,
        // added to half the current velocity.
        FPVector2 d = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform) -
          targetEntityData.Combat->LastReceivedHit.HitBoxPosition;
        FP dLen = d.Magnitude;
        if (dLen > 0)
        {
          d = d.Normalized;
        }
        else
        {
          d = FPVector2.Right * targetEntityData.GameEntity->FacingDirection;
        }

        // Update victim statistics
        var playerCharacter = targetEntityData.Entity;
        PlayerStats* characterPlayerStats;
        if (EntityUtils.TryGetPlayerStats(frame, playerCharacter, out characterPlayerStats))
        {
          // Update hit event for remote bomb
          characterPlayerStats->AddHurtEvent(frame, HitType.RemoteBomb, targetEntityData.Combat->LastReceivedHit.Instigator);
        }

        // Update hitter event for remote bomb

        GameEntity* characterEntity = null;
        PlayerStats* hitterPlayerStats = null;
        if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out characterEntity))
        {
          if (EntityUtils.TryGetPlayerStats(frame, characterEntity->OriginalOwner, out hitterPlayerStats))
          {
            if (characterPlayerStats != null)
              hitterPlayerStats->RevengeEvent(frame, HitType.RemoteBomb, characterPlayerStats->Entity);
            hitterPlayerStats->BombsHit++;
          }
        }

        FPVector2 newSpeed = targetEntityData.PhysicsBody->GetTotalVelocity(frame) * FP._0_50 +
                             d * speedRunnersSettingsData.MaxRunVelocity;

        targetEntityData.PhysicsBody->SetVelocity(frame, newSpeed);
      }
      else
      {
        // Pushback is checked only when the hit is neither a shockwave nor a remote bomb.
        for (int i = 0; i < PushbackAttackDatas.Length; i++)
        {
          if (aId == PushbackAttackDatas[i])
          {
            FPVector2 d = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform) -
                  targetEntityData.Combat->LastReceivedHit.HitBoxPosition;
            FP dLen = d.Magnitude;
            if (dLen > 0)
            {
              d = d.Normalized;
            }
            else
            {
              d = FPVector2.Right * targetEntityData.GameEntity->FacingDirection;
            }
            // Velocity is replaced outright by d × Knockback; no stun, group or statistics are
            // applied.
            targetEntityData.PhysicsBody->SetVelocity(frame, d * targetEntityData.Combat->LastReceivedHit.Knockback);
            return;
          }
        }
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData,
      int currentFrame)
    {
    }
  }
}
