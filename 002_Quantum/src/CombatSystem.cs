/*
 * Runs the combat step for each frame. It first collects every active combat entity, skipping
 * those whose visibility target is hidden and alters combat, and updates each one. It then tests
 * every ordered pair of those entities in three passes: redirect and reflect (when enabled in the
 * config), hitbox against hitbox clanks (when enabled), and hitbox against hurtbox. The last pass
 * applies nothing directly. It fills a hit list and a grab list, kept in order by RegisterHit and
 * RegisterGrab, and EvaluateRegisteredHitsAndGrabs applies both lists once every pair has been
 * tested.
 */
using System.Collections.Generic;
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum {
  public unsafe class CombatSystem : SystemMainThread {
    public override void Update(Frame frame) {
      if (Utils.SystemsEnabled(frame) == false) {
        return;
      }

      var combatSettingsData = frame.SimulationConfig.GetCombatSettingsData(frame);
      FP deltaTime = GameTimeManager.DeltaTime(frame);
      // Only entities that pass the filters below are added here, and every later pass walks this
      // list, so a skipped entity can neither hit nor be hit this frame.
      var combatEntities = new List<CombatEntity>();

      var combatFilter = frame.Filter<Combat, Transform2D>();
      while (combatFilter.NextUnsafe(out EntityRef combatEntityRef, out Combat* combat, 
               out Transform2D* transform2D)) {
        // A hidden visibility target removes the entity from combat only when AlterCombat is set;
        // a hidden entity without that flag still takes part.
        if (EntityUtils.TryGetVisibilityTarget(frame, combatEntityRef, out VisibilityTarget* visibilityTarget)) {
          bool alterCombat = visibilityTarget->AlterCombat;
          if (visibilityTarget->Visible == false && alterCombat) {
            continue;
          }
        }
        
        if (combat->Active == false) {
          continue;
        }
        
        // Each combat component is updated before any pair is tested, because the passes below
        // read its rectangles and boxes through the component pointer.
        combat->Update(frame, combatSettingsData, transform2D);
        combatEntities.Add(CombatEntity.Create(frame, combatEntityRef));
      }

      var registeredHits = new List<HitResult>();
      var registeredGrabs = new List<GrabResult>();

      // CanEntitiesInteract overwrites these out values for every pair it accepts; the redirect
      // pass ignores them, while the clank and hurtbox passes pass them on.
      bool hittingOwner = false;
      bool hitFromOwner = false;
      bool sameTeam = false;
      var facingDirection = 1;
      
      if (frame.SimulationConfig.ComputeRedirectsAndReflects) {
        // Pairs are ordered, so A against B and B against A are both tested; with 4 entities this
        // is 4 * 3 = 12 checks per pass.
        for (var checkIndex = 0; checkIndex < combatEntities.Count; checkIndex++) {
          for (int targetIndex = 0; targetIndex < combatEntities.Count; targetIndex++) {
            if (checkIndex != targetIndex) {
              CombatEntity checkEntity = combatEntities[checkIndex];
              CombatEntity targetEntity = combatEntities[targetIndex];

              // A target with none of the three redirect or reflect flags set is dropped before
              // any geometry test.
              if (!targetEntity.Combat->RedirectedByAnything && !targetEntity.Combat->CanBeRedirected &&
                  !targetEntity.Combat->CanBeReflected) {
                continue;
              }

              // Whole-entity rectangle overlap serves as a cheap broad phase before the per-box
              // tests.
              if (!combatEntities[checkIndex].Combat->RedirectAndReflectRect.Intersects(
                    combatEntities[targetIndex].Combat->HurtBoxesRect)) {
                continue;
              }
              
              if (!CombatUtils.CanEntitiesInteract(frame, checkEntity, targetEntity, 
                    out hittingOwner, out hitFromOwner, out sameTeam, out facingDirection)) {
                continue;
              }
              
              EvaluateRedirectsAndReflects(frame, combatSettingsData, checkEntity, targetEntity);
            }
          }
        }
      }

      if (frame.SimulationConfig.ComputeHitBoxAgainstHitBox) {
        for (var checkIndex = 0; checkIndex < combatEntities.Count; checkIndex++) {
          for (int targetIndex = 0; targetIndex < combatEntities.Count; targetIndex++) {
            if (checkIndex != targetIndex) {
              CombatEntity checkEntity = combatEntities[checkIndex];
              CombatEntity targetEntity = combatEntities[targetIndex];

              if (!combatEntities[checkIndex].Combat->HitBoxesRect.Intersects(
                    combatEntities[targetIndex].Combat->HitBoxesRect)) {
                continue;
              }

              if (!CombatUtils.CanEntitiesInteract(frame, checkEntity, targetEntity, 
                    out hittingOwner, out hitFromOwner, out sameTeam, out facingDirection)) {
                continue;
              }
              
              // A target this checker has already hit is left out of both the clank and the
              // hurtbox evaluation.
              if (checkEntity.Combat->IsEntityAlreadyHit(frame, targetEntity.Entity))
                continue;
              
              EvaluateHitBoxes(frame, combatSettingsData, checkEntity, targetEntity, hittingOwner, hitFromOwner, sameTeam, facingDirection);
            }
          }
        }
      }
      
      // Unlike the two passes above, this pass is not switched by config and always runs.
      for (var checkIndex = 0; checkIndex < combatEntities.Count; checkIndex++) {
        for (int targetIndex = 0; targetIndex < combatEntities.Count; targetIndex++) {
          if (checkIndex != targetIndex) {
            CombatEntity checkEntity = combatEntities[checkIndex];
            CombatEntity targetEntity = combatEntities[targetIndex];

            if (!combatEntities[checkIndex].Combat->HitBoxesRect.Intersects(
                  combatEntities[targetIndex].Combat->HurtBoxesRect)) {
              continue;
            }

            if (!CombatUtils.CanEntitiesInteract(frame, checkEntity, targetEntity, 
                  out hittingOwner, out hitFromOwner, out sameTeam, out facingDirection)) {
              continue;
            }
            
            if (checkEntity.Combat->IsEntityAlreadyHit(frame, targetEntity.Entity))
              continue;

            EvaluateHurtBoxes(frame, checkEntity, targetEntity, hittingOwner, hitFromOwner, 
              sameTeam, facingDirection, ref registeredHits, ref registeredGrabs);
          }
        }
      }

      // Applying results only after every pair is tested lets simultaneous hits be applied in
      // sorted order and recognised as trades.
      EvaluateRegisteredHitsAndGrabs(frame, combatSettingsData, ref registeredHits, ref registeredGrabs);
    }

    private void EvaluateRedirectsAndReflects(Frame frame, CombatSettingsData combatSettingsData, CombatEntity check, CombatEntity target) {
      // If either box list fails to resolve or is empty, nothing is evaluated for this pair.
      if (!frame.TryResolveList(check.Combat->HitBoxes, out QList<HitBox> checkHitBoxes) || 
          !frame.TryResolveList(target.Combat->HurtBoxes, out QList<HurtBox> targetHurtBoxes)) {
        return;
      }

      if (checkHitBoxes.Count == 0 || targetHurtBoxes.Count == 0) {
        return;
      }

      for (int i = 0; i < checkHitBoxes.Count; i++) {
        HitBox* checkHitBox = checkHitBoxes.GetPointer(i);

        if (!checkHitBox->Active || !checkHitBox->IsReflectOrRedirect()) {
          continue;
        }
       
        for (int j = 0; j < targetHurtBoxes.Count; j++) {
          HurtBox* targetHurtBox = targetHurtBoxes.GetPointer(j);

          if (!checkHitBox->RectArea.Intersects(targetHurtBox->RectArea)) {
            continue;
          }

          // The hitbox is treated as a capsule swept from its previous to its current position, so
          // a box that moved through the hurtbox during the frame still counts as touching it.
          if (!MathUtils.CapsulesIntersect(checkHitBox->CurrentPosition, checkHitBox->PreviousPosition, 
                checkHitBox->Radius, targetHurtBox->PointA, targetHurtBox->PointB,
                targetHurtBox->Radius)) {
            continue;
          }
          
          // The first pair of boxes that qualifies decides the outcome and returns, so at most one
          // reflect or redirect is applied per ordered pair per frame. A redirect without attack
          // data breaks out of the switch and keeps scanning the remaining hurtboxes.
          switch (checkHitBox->HitBoxType) {
            case HitBoxType.Reflect:
              target.Combat->OnReflected(frame, check.Combat);
              return;
            case HitBoxType.Redirect:
              if (checkHitBox->TryGetAttackData(frame, check, target, out AttackData attackData)) {
                // The facing direction defaults to 1 when the checker has no game entity.
                var facingDirection = 1;
                if (check.GameEntity != null) {
                  facingDirection = check.GameEntity->FacingDirection;
                }

                FP angle = attackData.GetAngle(frame, combatSettingsData, check.Combat, target.Combat, 
                  checkHitBox->CurrentPosition, facingDirection);
                target.Combat->OnRedirected(frame, check.Combat, angle);
                return;
              }

              break;
          }
        }
      }
    }

    private void EvaluateHitBoxes(Frame frame, CombatSettingsData combatSettingsData, CombatEntity check, CombatEntity target, 
      bool hittingOwner, bool hitFromOwner, bool sameTeam, int facingDirection) {
      if (!frame.TryResolveList(check.Combat->HitBoxes, out QList<HitBox> checkHitBoxes) || 
          !frame.TryResolveList(target.Combat->HitBoxes, out QList<HitBox> targetHitBoxes)) {
        return;
      }

      if (checkHitBoxes.Count == 0 || targetHitBoxes.Count == 0) {
        return;
      }

      for (int i = 0; i < checkHitBoxes.Count; i++) {
        HitBox* checkHitBox = checkHitBoxes.GetPointer(i);

        if (!checkHitBox->Active) {
          continue;
        }
        
        // Only hitboxes that pass IsDefault start a clank, and the target box must have the same
        // HitBoxType as the checker's box.
        if (!checkHitBox->IsDefault()) {
          continue;
        }
        
        for (int j = 0; j < targetHitBoxes.Count; j++) {
          HitBox* targetHitBox  = targetHitBoxes.GetPointer(j);
          
          if (!targetHitBox->Active) {
           continue;
          }

          if (targetHitBox->HitBoxType != checkHitBox->HitBoxType) {
            continue;
          }
          
          // A clank needs only the rectangles to overlap; there is no capsule test here.
          if (!checkHitBox->RectArea.Intersects(targetHitBox->RectArea)) {
            continue;
          }

          // Each side's attack data is resolved with itself as the attacker and the other entity
          // as the target.
          if (!checkHitBox->TryGetAttackData(frame, check, target, out AttackData checkAttackData) ||
              !targetHitBox->TryGetAttackData(frame, target, check, out AttackData targetAttackData)) {
            continue;
          }

          if (!CanEntityClank(frame, checkAttackData, check)) {
            continue;
          }

          if (!CanEntityClank(frame, targetAttackData, target)) {
            continue;
          }

          // Damage is computed for both sides with the same three false flags, and the second out
          // value is discarded.
          CombatUtils.CalculateAttackDamage(frame, check.Combat, target.Combat, checkAttackData,
            false, false, false, out FP checkAttackDamage, out _);
          CombatUtils.CalculateAttackDamage(frame, target.Combat, check.Combat, targetAttackData,
            false, false, false, out FP targetAttackDamage, out _);

          FP attackHitLag = FP._0;

          // Near-equal damage makes both sides rebound with the maximum clank hitlag. With a
          // threshold of 3, damages of 12 and 10 differ by 2, so both rebound; 12 against 8 differ
          // by 4, so only the weaker side rebounds, with the minimum hitlag.
          if ((FPMath.Abs(checkAttackDamage - targetAttackDamage)) <= combatSettingsData.PercentageDifferenceToClank) {
            attackHitLag = CombatUtils.CalculateMaxClankHitlagFrames(combatSettingsData,
              checkAttackData, targetAttackData);
            check.Combat->OnRebound(frame, check.CombatData, attackHitLag, checkAttackData.Trample);
            target.Combat->OnRebound(frame, target.CombatData, attackHitLag, targetAttackData.Trample);

            return;
          }

          attackHitLag = CombatUtils.CalculateMinClankHitlagFrames(combatSettingsData,
            checkAttackData, targetAttackData);
          
          if (checkAttackDamage > targetAttackDamage) {
            target.Combat->OnRebound(frame, target.CombatData, attackHitLag, targetAttackData.Trample);
            return;
          }

          // With equal damage and a negative threshold, neither branch returns and the scan moves
          // on to the next box pair.
          if (targetAttackDamage > checkAttackDamage) {
            check.Combat->OnRebound(frame, check.CombatData, attackHitLag, checkAttackData.Trample);
            return;
          }
        }
      }
    }

    private void EvaluateHurtBoxes(Frame frame, CombatEntity check, CombatEntity target, 
      bool hittingOwner, bool hitFromOwner, bool sameTeam, int facingDirection,
      ref List<HitResult> registeredHits, ref List<GrabResult> registeredGrabs) {
      
      if (!frame.TryResolveList(check.Combat->HitBoxes, out QList<HitBox> checkHitBoxes) || 
          !frame.TryResolveList(target.Combat->HurtBoxes, out QList<HurtBox> targetHurtBoxes)) {
        return;
      }

      if (checkHitBoxes.Count == 0 || targetHurtBoxes.Count == 0) {
        return;
      }

      for (int i = 0; i < checkHitBoxes.Count; i++) {
        HitBox* checkHitBox = checkHitBoxes.GetPointer(i);
        if (checkHitBox->Active == false) {
          continue;
        }

        // Only Default, Grab and HitGrab hitboxes can register anything against hurtboxes.
        if (checkHitBox->HitBoxType != HitBoxType.Default && 
            checkHitBox->HitBoxType != HitBoxType.Grab &&
            checkHitBox->HitBoxType != HitBoxType.HitGrab) {
          continue;
        }
        
        for (int j = 0; j < targetHurtBoxes.Count; j++) {
          HurtBox* targetHurtBox  = targetHurtBoxes.GetPointer(j);
          // Intangible hurtboxes never take hits or grabs.
          if (targetHurtBox->IsIntangible) {
            continue;
          }

          if (checkHitBox->RectArea.Intersects(targetHurtBox->RectArea)) {
            FP sqrDistance = FP._0;
            switch (checkHitBox->HitBoxType) {
              case HitBoxType.Default:
                if (!checkHitBox->TryGetAttackData(frame, check, target, out AttackData attackData)) {
                  // A continue inside this switch moves on to the next hurtbox.
                  continue;
                }

                if (!MathUtils.CapsulesIntersect(checkHitBox->CurrentPosition, 
                      checkHitBox->PreviousPosition, checkHitBox->Radius, targetHurtBox->PointA,
                      targetHurtBox->PointB, targetHurtBox->Radius)) {
                  continue;
                }

                // The distance used for ordering is measured between entity positions, not box
                // positions, and it stays squared.
                sqrDistance = FPVector2.DistanceSquared(check.Transform->Position, target.Transform->Position);

                // Registering one hit returns at once, so each ordered pair yields at most one hit
                // or grab per frame.
                RegisterHit(ref registeredHits, new HitResult(check.GameEntity->EntityType,
                  check, target, checkHitBox, targetHurtBox, attackData.ID.Hash,
                  hittingOwner, hitFromOwner, sameTeam, facingDirection, sqrDistance));
                return;
              case HitBoxType.Grab:
              case HitBoxType.HitGrab:
                // A grab needs a Grab component on the checker and needs CanGrabEntity to accept
                // the target.
                if (check.Grab == null) {
                  continue;
                }

                if (!check.Grab->CanGrabEntity(frame, target)) {
                  continue;
                }

                if (!MathUtils.CapsulesIntersect(checkHitBox->CurrentPosition, 
                      checkHitBox->PreviousPosition, checkHitBox->Radius, targetHurtBox->PointA,
                      targetHurtBox->PointB, targetHurtBox->Radius)) {
                  continue;
                }

                bool hitGrab = checkHitBox->HitBoxType == HitBoxType.HitGrab;
                sqrDistance = FPVector2.DistanceSquared(check.Transform->Position, target.Transform->Position);

                RegisterGrab(ref registeredGrabs, new GrabResult(
                  check, target, sqrDistance, hitGrab));
                return;
            }
          }
        }
      }
    }

    private void EvaluateRegisteredHitsAndGrabs(Frame frame, CombatSettingsData combatSettingsData, 
      ref List<HitResult> registeredHits, ref List<GrabResult> registeredGrabs) {
      int hitsCount = registeredHits.Count;
      int grabsCount = registeredGrabs.Count;
      int combinedTeardropGrabsCount = 0;

      var grabReboundResults = new List<GrabResult>();
      var proccessedTeardropGrabResult = new List<GrabResult>();

      // Hit info is generated for every hit before any hit is applied, so each one is built from
      // the state before OnHit and OnHurt run.
      for (int i = 0; i < hitsCount; i++) {
        HitResult hitResult = registeredHits[i];
        hitResult.GenerateHitInfo(frame, combatSettingsData);
        registeredHits[i] = hitResult;
      }

      for (int i = 0; i < hitsCount; i++) {
        HitResult hitResult = registeredHits[i];

        // Hits whose instigator is queued for destruction are skipped, both for trade marking and
        // for application.
        if (EntityUtils.IsEntityInDestroyQueue(frame, hitResult.Instigator.Entity)) {
          continue;
        }

        for (int j = 0; j < hitsCount; j++) {
          if (i != j) {
            HitResult nextHitResult = registeredHits[j];

            // A hit counts as a trade when another hit goes between the same two entities, in
            // the opposite direction.
            if (nextHitResult.Instigator.Entity.Index == hitResult.Victim.Entity.Index &&
                nextHitResult.Victim.Entity.Index == hitResult.Instigator.Entity.Index) {
              hitResult.HitInfo.Trade = true;
              break;
            }
          }
        }
        
        // Hits are applied in list order, which RegisterHit sets by distance and priority.
        hitResult.Instigator.Combat->OnHit(frame, combatSettingsData, hitResult.Instigator.CombatData,
          hitResult.HitInfo);
        hitResult.Victim.Combat->OnHurt(frame, combatSettingsData, hitResult.Victim.CombatData, 
          hitResult.HitInfo);

        // A grab is cancelled when its victim is either side of an applied hit; for example, if A
        // hits B, grabs of A and grabs of B are both dropped. The loop runs backwards so that
        // RemoveAt does not skip entries.
        for (int j = registeredGrabs.Count - 1; j >= 0; j--) {
          GrabResult grabResult = registeredGrabs[j];
        
          if (grabResult.Victim.Entity.Index == hitResult.Instigator.Entity.Index || 
              grabResult.Victim.Entity.Index == hitResult.Victim.Entity.Index) {
            registeredGrabs.RemoveAt(j);
          }
        }
      }

      grabsCount = registeredGrabs.Count;

      // Grabs are taken in distance order, and a grab is accepted only if neither of its entities
      // appears in an already accepted grab. When an accepted grab is the exact reverse of this
      // one (A grabs B, then B grabs A), the accepted grab is removed and this one goes to the
      // rebound list instead, so neither grab starts.
      for (int i = 0; i < grabsCount; i++) {
        GrabResult grabResult = registeredGrabs[i];

        bool hasOtherGrabResultWithSameInstigator = false;
        bool hasOtherGrabResultWithSameVictim = false;
        bool isCombinedTeardrop = false;
        combinedTeardropGrabsCount = proccessedTeardropGrabResult.Count;
        
        for (int j = 0; j < combinedTeardropGrabsCount; j++) {
          GrabResult checkGrabResult = proccessedTeardropGrabResult[j];
          
          if (grabResult.Instigator.Entity.Index == checkGrabResult.Victim.Entity.Index 
              && grabResult.Victim.Entity.Index == checkGrabResult.Instigator.Entity.Index) {
            grabReboundResults.Add(grabResult);
            proccessedTeardropGrabResult.RemoveAt(j);
            isCombinedTeardrop = true;
            break;
          }

          if (grabResult.Instigator.Entity.Index == checkGrabResult.Instigator.Entity.Index ||
              grabResult.Instigator.Entity.Index == checkGrabResult.Victim.Entity.Index) {
            hasOtherGrabResultWithSameInstigator = true;
          }
          
          if (grabResult.Victim.Entity.Index == checkGrabResult.Instigator.Entity.Index ||
              grabResult.Victim.Entity.Index == checkGrabResult.Victim.Entity.Index) {
            hasOtherGrabResultWithSameVictim = true;
          }
        }
        
        if (!isCombinedTeardrop && !hasOtherGrabResultWithSameInstigator && !hasOtherGrabResultWithSameVictim) {
          proccessedTeardropGrabResult.Add(grabResult);
        }
      }

      int reboundGrabsCount = grabReboundResults.Count;
      
      // Both sides of a mutual grab rebound with GrabReboundHitLagFrames and no trample.
      for (int i = 0; i < reboundGrabsCount; i++) {
        GrabResult grabResult = grabReboundResults[i];
        
        grabResult.Instigator.Combat->OnRebound(frame, grabResult.Instigator.CombatData,
          combatSettingsData.GrabReboundHitLagFrames, false);
        grabResult.Victim.Combat->OnRebound(frame, grabResult.Victim.CombatData, 
          combatSettingsData.GrabReboundHitLagFrames, false);
      }

      combinedTeardropGrabsCount = proccessedTeardropGrabResult.Count;
      
      // Each accepted grab starts unless its instigator is queued for destruction; StartGrab
      // receives the victim's Grab pointer.
      for (int i = 0; i < combinedTeardropGrabsCount; i++) {
        GrabResult grabResult = proccessedTeardropGrabResult[i];
        
        if (EntityUtils.IsEntityInDestroyQueue(frame, grabResult.Instigator.Entity)) {
          continue;
        }
        
        grabResult.Instigator.Grab->StartGrab(frame, combatSettingsData, grabResult.Victim.Grab);
      }
      
      registeredHits.Clear();
      registeredGrabs.Clear();
      grabReboundResults.Clear();
      proccessedTeardropGrabResult.Clear();
    }

    /// <summary>
    /// The new hit is inserted before the first entry whose distance is at least its own and whose
    /// priority is at most its own, and otherwise appended. For example, entries at distances [4,
    /// 9] with equal priority plus a new hit at 6 give [4, 6, 9]. On ties the newer hit goes first.
    /// When priorities differ the list is not fully sorted: a closer hit with lower priority than
    /// every entry is appended last.
    /// </summary>
    private void RegisterHit(ref List<HitResult> registeredHits, HitResult newHitResult) {
      bool isNewEntityHitLag = false;
      var instigatorPrio = CombatUtils.GetHitPriorityForEntityType(newHitResult.InstigatorType);
      
      for (int i = 0; i < registeredHits.Count; i++) {
        HitResult checkHitResult = registeredHits[i];

        if (newHitResult.Distance <= checkHitResult.Distance && 
            instigatorPrio >= CombatUtils.GetHitPriorityForEntityType(checkHitResult.InstigatorType)) {
          registeredHits.Insert(i, newHitResult);
          isNewEntityHitLag = true;
          break;
        }
      }
      
      if (!isNewEntityHitLag) {
        registeredHits.Add(newHitResult);
      }
    }

    /// <summary>
    /// Grabs are ordered by distance alone, and on equal distance the newer grab goes first.
    /// </summary>
    private void RegisterGrab(ref List<GrabResult> registeredGrabs, GrabResult newGrabResult) {
      bool isNewEntityGrab = false;

      for (int i = 0; i < registeredGrabs.Count; i++) {
        GrabResult checkGrabResult = registeredGrabs[i];
        if (newGrabResult.Distance <= checkGrabResult.Distance) {
          registeredGrabs.Insert(i, newGrabResult);
          isNewEntityGrab = true;
          break;
        }
      }

      if (!isNewEntityGrab) {
        registeredGrabs.Add(newGrabResult);
      }
    }

    /// <summary>
    /// A hit with Trascendence never clanks. An airborne entity with a physics body clanks only if
    /// it is a projectile or an item. CannotRebound is checked only for grounded entities with a
    /// physics body. Entities without a physics body clank whenever Trascendence is off.
    /// </summary>
    private bool CanEntityClank(Frame frame, AttackData attackData, CombatEntity entity) {
      if (attackData.Trascendence) {
        return false;
      }

      if (entity.PhysicsBody != null) {
        if (entity.PhysicsBody->Grounded == false) {
          if (EntityUtils.TryGetGameEntity(frame, entity.Entity, out GameEntity* gameEntity)) {
            if (gameEntity->EntityType == GameEntityType.Projectile || 
                gameEntity->EntityType == GameEntityType.Item) {
              return true;  
            }
          }
          
          return false;
        }
        
        if (attackData.CannotRebound) {
          return false;
        }
      }

      return true;
    }
  }
}
