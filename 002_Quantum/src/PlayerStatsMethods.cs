/*
 * Tracks accolades for one player's stats. Update runs the per-frame checks (survival near the
 * blastzone edge, time in the air, time alive) and then ticks the super-speed and big-air
 * cooldowns; the event methods are called from outside when a dodge, hit, block and so on happens.
 * Most events follow one pattern: find the named entry in ExperienceEventDataList through
 * GetExperienceEventIndex, increment its Count, then play the matching VFX from the SpeedRunners
 * settings on Entity. HitEvent also links two players' stats, recording the hit in the victim's
 * HitHistory so that a later hit back can count as Revenge.
 */
using Photon.Deterministic;
using Quantum.Collections;
using System;
using System.Linq;

namespace Quantum {
  public unsafe partial struct PlayerStats {
    /// <summary>
    /// Order matters: CheckAirAccolades reads BigAirCooldownFrames before it is ticked below, so a
    /// cooldown it sets this frame has already been ticked once when Update returns.
    /// </summary>
    public void Update(Frame frame) {
      StayAliveEvent(frame);
      CheckAirAccolades(frame);
      AliveCounter(frame);
      if (!FrameCountUtils.IsFrameCountDownComplete(SuperSpeedCooldownFrames)) {
        SuperSpeedCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, SuperSpeedCooldownFrames);
      }
      
      if (!FrameCountUtils.IsFrameCountDownComplete(BigAirCooldownFrames)) {
        BigAirCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, BigAirCooldownFrames);
      }
    }
    
    public void NotifyAcoladeVFX(Frame frame, Int32 vfxID) {
      frame.Events.PlayVFX(vfxID, Entity, new VFXPlayAttributes());
    }
    
    /// <summary>
    /// AliveTimer only counts up while a SpeedRunnersCharacter exists on Entity and is Alive.
    /// Nothing here ever resets it.
    /// </summary>
    public void AliveCounter(Frame frame) {
      SpeedRunnersCharacter* src;
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, Entity, out src)) {
        if (src->Alive) {
          AliveTimer = FrameCountUtils.UpdateFrameCounter(frame, AliveTimer);
        }
      }
    }
    
    public void DodgeEvent(Frame frame) {
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Dodged"));
      
      QList<ExperienceEventData> experienceEventDataList;
      // Nothing is counted and no VFX plays when the list pointer does not resolve. Otherwise the
      // element is copied into a local, incremented and written back to the same index so the
      // change reaches the list.
      if (frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var experienceEventData = experienceEventDataList[index];
        experienceEventData.Count++;
        experienceEventDataList[index] = experienceEventData;
        
        SpeedRunnersSettingsData settingData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        NotifyAcoladeVFX(frame, settingData.DodgedVFX_ID.Hash);
      }
    }
    
    public void SuperSpeedEvent(Frame frame) {
      // The event is ignored entirely during cooldown. A counted super speed reloads
      // SuperSpeedCooldownFrames from the settings, and Update then ticks it down.
      if (!FrameCountUtils.IsFrameCountDownComplete(SuperSpeedCooldownFrames)) {
        return;
      }
      
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("SuperSpeed"));
      
      QList<ExperienceEventData> experienceEventDataList;
      if (frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var experienceEventData = experienceEventDataList[index];
        experienceEventData.Count++;
        experienceEventDataList[index] = experienceEventData;
        
        SpeedRunnersSettingsData settingData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        SuperSpeedCooldownFrames = (FP) settingData.SuperSpeedAccoladeCooldownFrames;
        
        NotifyAcoladeVFX(frame, settingData.SuperSpeedVFX_ID.Hash);
      }
    }
    
    /// <summary>
    /// Runs on the damaged player's stats with the attacker's entity. The hit is credited to the
    /// GameEntity's OriginalOwner when that is valid, otherwise to attackOwner itself. An attacker
    /// with no GameEntity records nothing.
    /// </summary>
    public void AddHurtEvent(Frame frame, HitType hitType, EntityRef attackOwner) {
      GameEntity* gameEntity;
      if(EntityUtils.TryGetGameEntity(frame, attackOwner, out gameEntity)) {
        HitEvent hitEvent = default;
        hitEvent.HitType = hitType;
        
        if (gameEntity->OriginalOwner.IsValid) {
          hitEvent.PlayerOwner = gameEntity->OriginalOwner;
        } else {
          hitEvent.PlayerOwner = attackOwner;
        }
        
        // A hit whose original owner is this same player counts as Backfired and is never stored
        // in HitHistory, so it can never later trigger Revenge.
        if (gameEntity->OriginalOwner == Entity) {
          QList<ExperienceEventData> experienceEventDataList;
          if (frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
            var index = GetExperienceEventIndex(frame, HashString.StringToHash("Backfired"));
            var element = experienceEventDataList[index];
            element.Count ++;
            experienceEventDataList[index] = element;
            
            SpeedRunnersSettingsData settingData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            NotifyAcoladeVFX(frame, settingData.BackfiredVFX_ID.Hash);
          }
        } else {
          QList<HitEvent> hitHistory;
          if(frame.TryResolveList(HitHistory, out hitHistory)) {
            hitHistory.Add(hitEvent);
          }
        }
      }
    }
    
    /// <summary>
    /// Runs on the attacker's stats, where damagedEntity is the player just hit. A Revenge needs an
    /// earlier entry in this player's own HitHistory in which that player hit this one with the
    /// same HitType.
    /// </summary>
    public void RevengeEvent(Frame frame, HitType hitType, EntityRef damagedEntity) {
      QList<HitEvent> hitHistory;
      if(frame.TryResolveList(HitHistory, out hitHistory)) {
        if (hitHistory.Count > 0) {
          // FirstOrDefault yields a default HitEvent when nothing matches, and its PlayerOwner is
          // not valid; that is how the next check tells a miss apart. Removing the matched entry
          // consumes it, so one earlier hit pays out at most one Revenge.
          HitEvent hitEvent = hitHistory.FirstOrDefault(x => x.PlayerOwner == damagedEntity && x.HitType == hitType);
          if (hitEvent.PlayerOwner.IsValid && hitHistory.Remove(hitEvent)) {
            var experienceEventIndex = GetExperienceEventIndex(frame, HashString.StringToHash("Revenge"));
            QList<ExperienceEventData> experienceEventDatas;
            if (frame.TryResolveList(ExperienceEventDataList, out experienceEventDatas)) {
              var element = experienceEventDatas[experienceEventIndex];
              element.Count++;
              experienceEventDatas[experienceEventIndex] = element;
              
              SpeedRunnersSettingsData settingData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
              NotifyAcoladeVFX(frame, settingData.RevengeVFX_ID.Hash);
            }
            
            // Raised whenever the entry was removed, even if the experience list failed to
            // resolve.
            GeneralCharacterEvents.OnRevenge(frame);
          }
        }
      }
    }
    
    public void HitEvent(Frame frame, HitType hitType, EntityRef damagedEntity) {
      int index = -1;
      PlayerStats* playerStats;
      // The victim records the hurt before this player's own history is checked. A victim without
      // PlayerStats gets neither step, but the hit type can still be counted below.
      if (EntityUtils.TryGetPlayerStats(frame, damagedEntity, out playerStats)) {
        playerStats->AddHurtEvent(frame, hitType, Entity);
        RevengeEvent(frame, hitType, damagedEntity);
      }
      
      var settingData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
      switch (hitType) {
        case HitType.Hook:
          Transform2D* tDef;
          Transform2D* tAtt;
          if (EntityUtils.TryGetTransform(frame, damagedEntity, out tDef) && EntityUtils.TryGetTransform(frame, Entity, out tAtt)) {
            // Example: an attacker at (0,0) and a victim at (12,0) are 12 apart, which is over 10,
            // so TheDistance is counted and break leaves the switch. At exactly 10 apart it counts
            // as Gotcha. If either transform is missing, index stays -1.
            if (FPVector2.Distance(tDef->Position, tAtt->Position) > 10) {
              index = GetExperienceEventIndex(frame, HashString.StringToHash("TheDistance"));
              NotifyAcoladeVFX(frame, settingData.TheDistanceVFX_ID.Hash);
              break;
            }
            index = GetExperienceEventIndex(frame, HashString.StringToHash("Gotcha"));
            NotifyAcoladeVFX(frame, settingData.GotchaVFX_ID.Hash);
          }
          break;
        case HitType.Tackle:
          index = GetExperienceEventIndex(frame, HashString.StringToHash("Tackle"));
          NotifyAcoladeVFX(frame, settingData.TackleVFX_ID.Hash);
          break;
        case HitType.Freeze:
          index = GetExperienceEventIndex(frame, HashString.StringToHash("Freeze"));
          NotifyAcoladeVFX(frame, settingData.FreezeVFX_ID.Hash);
          // Any other hit type leaves index at -1, so the index check below skips counting. Only
          // hook, tackle and freeze hits earn an entry here.
          break;
      }
      
      QList<ExperienceEventData> experienceEventDataList;
      if(index >= 0 && frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count++;
        experienceEventDataList[index] = element;
      }
    }
    
    public void DoubleCombo(Frame frame) {
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Double"));
      
      QList<ExperienceEventData> experienceEventDataList;
      if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count ++;
        experienceEventDataList[index] = element;
        
        SpeedRunnersSettingsData setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        NotifyAcoladeVFX(frame, setting.DoubleHitVFX_ID.Hash);
      }
    }
    
    /// <summary>
    /// A triple also counts as a double: both entries are incremented, but only the triple VFX
    /// plays.
    /// </summary>
    public void TripleCombo(Frame frame) {
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Double"));
      
      QList<ExperienceEventData> experienceEventDataList;
      if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count ++;
        experienceEventDataList[index] = element;
        
        index = GetExperienceEventIndex(frame, HashString.StringToHash("Triple"));
        element = experienceEventDataList[index];
        element.Count ++;
        experienceEventDataList[index] = element;
        
        SpeedRunnersSettingsData setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        NotifyAcoladeVFX(frame, setting.TripleHitVFX_ID.Hash);
      }
    }
    
    public void DeflectedEvent(Frame frame) {
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Deflected"));
      
      QList<ExperienceEventData> experienceEventDataList;
      if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count++;
        experienceEventDataList[index] = element;
        
        SpeedRunnersSettingsData setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        NotifyAcoladeVFX(frame, setting.DeflectedVFX_ID.Hash);
      }
      // Raised even when the experience list does not resolve.
      GeneralCharacterEvents.OnDeflected(frame);
    }
    
    public void BlockEvent(Frame frame) {
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Blocked"));
      
      QList<ExperienceEventData> experienceEventDataList;
      if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count++;
        experienceEventDataList[index] = element;
        
        SpeedRunnersSettingsData setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        NotifyAcoladeVFX(frame, setting.BlockedVFX_ID.Hash);
      }
    }
    
    public void TauntEvent(Frame frame) {
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Taunt"));
      
      QList<ExperienceEventData> experienceEventDataList;
      // Taunts are counted without any VFX.
      if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count++;
        experienceEventDataList[index] = element;
      }
    }
    
    public void TreasureEvent(Frame frame) {
      PlayerManager* playerManager;
      EntityRef stellarEntityRef;
      // The owning PlayerManager is found through the character's PlayerID. Its PlayerRef is sent
      // with the TreasurePickedUp event, which is raised before the count changes.
      PlayerManager.TryFind(frame, Entity, out playerManager, out stellarEntityRef);
      frame.Events.TreasurePickedUp(playerManager->PlayerRef);
      
      var index = GetExperienceEventIndex(frame, HashString.StringToHash("Treasure"));
      
      QList<ExperienceEventData> experienceEventDataList;
      if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        var element = experienceEventDataList[index];
        element.Count++;
        experienceEventDataList[index] = element;
        
        SpeedRunnersSettingsData setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        NotifyAcoladeVFX(frame, setting.TreasureVFX_ID.Hash);
      }
    }
    
    public void CheckAirAccolades(Frame frame) {
      // While the cooldown runs, the method returns before touching BigAirFrames, so the air
      // counter neither grows nor resets during cooldown.
      if (!FrameCountUtils.IsFrameCountDownComplete(BigAirCooldownFrames)) {
        return;
      }
      
      PhysicsBody* physicsBody;
      SpeedRunnersCharacter* src;
      if (!EntityUtils.TryGetPhysicsBody(frame, Entity, out physicsBody) || !EntityUtils.TryGetSpeedRunnersCharacter(frame, Entity, out src)) {
        return;
      }
      
      if (!src->Alive) {
        return;
      }
      
      // Track if the player is in the air gor the Big Air accolade
      if (!physicsBody->Grounded && !src->IsInWallSlide) {
        var setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
        
        BigAirFrames = FrameCountUtils.UpdateFrameCounter(frame, BigAirFrames);
        
        // Big Air needs the counter to reach FramesToGetBigAir with fewer grapple swings than the
        // setting allows. RegisteredGrappleSwingsInAir is only read here.
        if (!TriggeredBigAir && RegisteredGrappleSwingsInAir < setting.AllowedGrappleSwingForBigAir && FrameCountUtils.IsFrameCounterComplete(BigAirFrames, setting.FramesToGetBigAir)) {
          // This method only ever sets the flag and never clears it, so within this logic Big Air
          // is awarded at most once, even across later flights.
          TriggeredBigAir = true;
          
          var indexBigAir = GetExperienceEventIndex(frame, HashString.StringToHash("BigAir"));
          QList<ExperienceEventData> experienceEventDataList;
          if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
            var element = experienceEventDataList[indexBigAir];
            element.Count++;
            experienceEventDataList[indexBigAir] = element;
          }
          
          BigAirCooldownFrames = setting.BigAirAccoladeCooldownFrames;
          NotifyAcoladeVFX(frame, setting.BigAirVFX_ID.Hash);
          GeneralCharacterEvents.OnGetBigAir(frame);
        }
        
        // Stay in the air
        if (!TriggeredFloorIsLava && FrameCountUtils.IsFrameCounterComplete(BigAirFrames, setting.FloorIsLavaAccoladeRequiredFrames)) {
          TriggeredFloorIsLava = true;
          
          PlayerManager* playerManager;
          EntityRef stellarEntityRef;
          PlayerManager.TryFind(frame, Entity, out playerManager, out stellarEntityRef);
          frame.Events.StayInTheAir(playerManager->PlayerRef);
        }
      } else {
        BigAirFrames = FP._0;
      }
    }
    
    /// <summary>
    /// Linear scan that hashes each entry's ID string and compares it with the given hash; IndexOf
    /// then finds the position of the first equal element. Returns -1 if the list does not resolve
    /// or no ID matches.
    /// </summary>
    public int GetExperienceEventIndex(Frame frame, Int32 ID) {
      QList<ExperienceEventData> experienceEventDataList;
      if (frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
        foreach (var element in experienceEventDataList) {
          if (HashString.StringToHash(element.ID) == ID) {
            return experienceEventDataList.IndexOf(element);
          }
        }
      }
      return -1;
    }
    
    public void StayAliveEvent(Frame frame) {
      PlayerManager* playerManager;
      EntityRef stellarEntityRef;
      // Only NPCs whose manager is found are skipped. If no manager is found, the check continues.
      if(PlayerManager.TryFind(frame, Entity, out playerManager, out stellarEntityRef)){
        if (playerManager->IsNPC) {
          return;
        }
      }
      
      SpeedRunnersCharacter* speedRunnersCharacter;
      // A character ranked 1 never earns Still Alive.
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, Entity, out speedRunnersCharacter) && speedRunnersCharacter->Rank == 1) {
        return;
      }
      
      Blastzone* blastzone;
      PhysicsBody* physicsBody;
      Transform2D* transform2D;
      
      if (Blastzone.TryFind(frame, out blastzone) && EntityUtils.TryGetPhysicsBody(frame, Entity, out physicsBody) && EntityUtils.TryGetTransform(frame, Entity, out transform2D)) {
        FPVector2 entityPosition = physicsBody->ECB.GlobalCenter(transform2D);
        // br takes BottomRight's X with TopLeft's Y, and bl takes TopLeft's X with BottomRight's
        // Y. With the two given corners, the four segments below are the rectangle's four edges,
        // and distance is the gap to the nearest one.
        FPVector2 br = new FPVector2(blastzone->BottomRight.X, blastzone->TopLeft.Y);
        FPVector2 bl = new FPVector2(blastzone->TopLeft.X, blastzone->BottomRight.Y);
        var distance = FPMath.Min(DistanceToLine(entityPosition, blastzone->BottomRight, bl), DistanceToLine(entityPosition, blastzone->TopLeft, bl), DistanceToLine(entityPosition, br, blastzone->BottomRight), DistanceToLine(entityPosition, blastzone->TopLeft, br));
        
        // While the player is within the margin, PlayerNearDeath is raised every frame and the
        // countdown ticks toward completion.
        if (distance <= StillAliveMargin) {
          frame.Events.PlayerNearDeath(Entity);
          if (!FrameCountUtils.IsFrameCountDownComplete(StillAliveCurrentTimer)) {
            StillAliveCurrentTimer = FrameCountUtils.UpdateFrameCountdown(frame, StillAliveCurrentTimer);
          }
        } else {
          // Still Alive needs the countdown to have finished while near the edge, and the player
          // to be beyond the margin and alive now. Every other way out of the margin reloads the
          // countdown from StillAliveTimer. A zeroed timer fails the nonzero test, so it is just
          // loaded, not rewarded.
          if (FrameCountUtils.IsFrameCountDownComplete(StillAliveCurrentTimer) && StillAliveCurrentTimer != 0) {
            if (distance > StillAliveMargin) {
              if (speedRunnersCharacter->Alive) {
                int index = GetExperienceEventIndex(frame, HashString.StringToHash("StillAlive"));
                
                QList<ExperienceEventData> experienceEventDataList;
                if(frame.TryResolveList(ExperienceEventDataList, out experienceEventDataList)) {
                  var element = experienceEventDataList[index];
                  element.Count++;
                  experienceEventDataList[index] = element;
                }
                
                SpeedRunnersSettingsData setting = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
                NotifyAcoladeVFX(frame, setting.StillAliveVFX_ID.Hash);
                GeneralCharacterEvents.OnStillAlive(frame);
                
                // Reloading after the reward means another Still Alive needs a new full countdown
                // near the edge.
                StillAliveCurrentTimer = StillAliveTimer;
              }else {
                StillAliveCurrentTimer = StillAliveTimer;
              }
            }
          } else {
            StillAliveCurrentTimer = StillAliveTimer;
          }
        }
      }
    }
    
    // Method to calculate the distance from a point to a line
    private FP DistanceToLine(FPVector2 point, FPVector2 lineStart, FPVector2 lineEnd) {
      // Calculate the vector components
      FPVector2 line = lineEnd - lineStart;
      // Example: point (5,5) against segment (0,0)-(10,0) gives a dot product of 50 over a squared
      // length of 100, so scale 0.5, projection (5,0) and distance 5. Point (-3,4) gives scale
      // -0.3, clamped to 0, so its distance is measured to (0,0), also 5. Clamping makes this a
      // distance to the segment, not to the infinite line.
      FPVector2 pointToStart = point - lineStart;

      // Calculate the projection scale
      FP projectionScale = FPMath.Clamp01(FPVector2.Dot(pointToStart, line) / FPVector2.Dot(line, line));

      // Calculate the projection point
      FPVector2 projection = lineStart + projectionScale * line;

      // Return the distance
      return FPVector2.Distance(point, projection);
    }
  }
}
