using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum {
  /// <summary>
  /// Fighting state of an entity: its hit and hurt boxes, the entities hit by the current attack,
  /// hit-lag, hit-stun, intangibility and invincibility, and the last hits dealt and taken.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Combat : IComponent {
    public const Int32 SIZE = 736;
    [FieldOffset(0)]
    public QBoolean Active;
    [FieldOffset(4)]
    public QBoolean AffectedByFlinchlessHits;
    [FieldOffset(8)]
    public QBoolean CanBeRedirected;
    [FieldOffset(12)]
    public QBoolean CanBeReflected;
    [FieldOffset(16)]
    public Int32 HitlagFramesOverride;
    [FieldOffset(20)]
    public QBoolean IsDown;
    [FieldOffset(24)]
    public QBoolean IsIntangible;
    [FieldOffset(28)]
    public QBoolean IsInvincible;
    [FieldOffset(32)]
    public QBoolean KnockedOut;
    [FieldOffset(36)]
    public QBoolean RedirectedByAnything;
    [FieldOffset(40)]
    [FramePrinter.PtrQList(typeof(EntityRef))]
    private Ptr EntitiesHitPtr;
    [FieldOffset(44)]
    [FramePrinter.PtrQList(typeof(HitBox))]
    private Ptr HitBoxesPtr;
    [FieldOffset(48)]
    [FramePrinter.PtrQList(typeof(HurtBox))]
    private Ptr HurtBoxesPtr;
    [FieldOffset(52)]
    public EntityHitFilter HitFilter;
    [FieldOffset(120)]
    public AssetRefCombatData CombatData;
    [FieldOffset(128)]
    public EntityRef Entity;
    [FieldOffset(136)]
    public EntityRef LastRedirector;
    [FieldOffset(144)]
    public EntityRef LastReflector;
    [FieldOffset(152)]
    public EntityRef OwnerOverride;
    [FieldOffset(160)]
    public FP HitLagFrames;
    [FieldOffset(168)]
    public FP HitStunFrames;
    [FieldOffset(176)]
    public FP IntangibilityFrames;
    [FieldOffset(184)]
    public FP InvincibilityFrames;
    [FieldOffset(192)]
    public FP RedirectAngle;
    [FieldOffset(200)]
    public FP WeightForKnockback;
    [FieldOffset(208)]
    public SimpleAABB HitBoxesRect;
    [FieldOffset(240)]
    public SimpleAABB HurtBoxesRect;
    [FieldOffset(272)]
    public SimpleAABB RedirectAndReflectRect;
    [FieldOffset(304)]
    public HitInfo LastInflictedHit;
    [FieldOffset(520)]
    public HitInfo LastReceivedHit;

    public QListPtr<EntityRef> EntitiesHit {
      get => new QListPtr<EntityRef>(EntitiesHitPtr);
      set => EntitiesHitPtr = value.Ptr;
    }
    public QListPtr<HitBox> HitBoxes {
      get => new QListPtr<HitBox>(HitBoxesPtr);
      set => HitBoxesPtr = value.Ptr;
    }
    public QListPtr<HurtBox> HurtBoxes {
      get => new QListPtr<HurtBox>(HurtBoxesPtr);
      set => HurtBoxesPtr = value.Ptr;
    }

    public override Int32 GetHashCode() {
      unchecked {
        var hash = 353;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + AffectedByFlinchlessHits.GetHashCode();
        hash = hash * 31 + CanBeRedirected.GetHashCode();
        hash = hash * 31 + CanBeReflected.GetHashCode();
        hash = hash * 31 + CombatData.GetHashCode();
        hash = hash * 31 + EntitiesHitPtr.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + HitBoxesPtr.GetHashCode();
        hash = hash * 31 + HitBoxesRect.GetHashCode();
        hash = hash * 31 + HitFilter.GetHashCode();
        hash = hash * 31 + HitLagFrames.GetHashCode();
        hash = hash * 31 + HitStunFrames.GetHashCode();
        hash = hash * 31 + HitlagFramesOverride.GetHashCode();
        hash = hash * 31 + HurtBoxesPtr.GetHashCode();
        hash = hash * 31 + HurtBoxesRect.GetHashCode();
        hash = hash * 31 + IntangibilityFrames.GetHashCode();
        hash = hash * 31 + InvincibilityFrames.GetHashCode();
        hash = hash * 31 + IsDown.GetHashCode();
        hash = hash * 31 + IsIntangible.GetHashCode();
        hash = hash * 31 + IsInvincible.GetHashCode();
        hash = hash * 31 + KnockedOut.GetHashCode();
        hash = hash * 31 + LastInflictedHit.GetHashCode();
        hash = hash * 31 + LastReceivedHit.GetHashCode();
        hash = hash * 31 + LastRedirector.GetHashCode();
        hash = hash * 31 + LastReflector.GetHashCode();
        hash = hash * 31 + OwnerOverride.GetHashCode();
        hash = hash * 31 + RedirectAndReflectRect.GetHashCode();
        hash = hash * 31 + RedirectAngle.GetHashCode();
        hash = hash * 31 + RedirectedByAnything.GetHashCode();
        hash = hash * 31 + WeightForKnockback.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// Full intangibility (IsIntangible) or a running intangibility timer.
    /// </summary>
    public Boolean HasIntangibility() {
      return IsIntangible || IntangibilityFrames > 0;
    }

    public Boolean HasInvincibility() {
      return IsInvincible || InvincibilityFrames > 0;
    }

    public Boolean IsHitStunned() {
      return HitStunFrames > 0;
    }

    public FP GetHitStunnedFrames() {
      return HitStunFrames;
    }

    public Boolean IsInHitLag() {
      return HitLagFrames > 0;
    }

    public Boolean IsEntityAlreadyHit(Frame frame, EntityRef entity) {
      return frame.TryResolveList(EntitiesHit, out QList<EntityRef> entitiesHit) && entitiesHit.IndexOf(entity) != -1;
    }

    /// <summary>
    /// Forgets the entities hit so far, so the current attack can hit them again.
    /// </summary>
    public void ClearEntitiesHit(Frame frame) {
      if (frame.TryResolveList(EntitiesHit, out QList<EntityRef> entitiesHit)) {
        entitiesHit.Clear();
      }
    }

    /// <summary>
    /// Frees each hit box's attack-data list before emptying the list of boxes.
    /// </summary>
    public void ClearHitBoxes(Frame frame) {
      if (frame.TryResolveList(HitBoxes, out QList<HitBox> hitBoxes)) {
        for (Int32 i = 0; i < hitBoxes.Count; i++) {
          var hitBox = hitBoxes.GetPointer(i);
          if (hitBox->AttackDatas != default) {
            frame.FreeList(hitBox->AttackDatas);
            hitBox->AttackDatas = default;
          }
        }
        hitBoxes.Clear();
      }
      HitBoxesRect = default;
    }

    public void ClearHurtBoxes(Frame frame) {
      if (frame.TryResolveList(HurtBoxes, out QList<HurtBox> hurtBoxes)) {
        hurtBoxes.Clear();
      }
      HurtBoxesRect = default;
    }

    /// <summary>
    /// Takes the asset reference and copies the per-entity defaults from the CombatData asset.
    /// HitlagFramesOverride starts at -1, which means no override.
    /// </summary>
    public void Initialize(Frame frame, EntityRef entity, AssetRefCombatData combatData) {
      Active = true;
      Entity = entity;
      CombatData = combatData;
      HitlagFramesOverride = -1;
      AffectedByFlinchlessHits = true;
      if (frame.TryFindAsset(CombatData, out CombatData data)) {
        HitFilter = data.HitFilter;
        WeightForKnockback = data.Weight;
        RedirectedByAnything = data.RedirectedByAnything;
        CanBeRedirected = data.CanBeRedirected;
        CanBeReflected = data.CanBeReflected;
      }
    }

    /// <summary>
    /// Runs once a frame before any pair test: counts the timers down (hit-stun waits while hit-lag
    /// lasts) and moves every box to this frame's world position.
    /// </summary>
    public void Update(Frame frame, CombatSettingsData combatSettingsData, Transform2D* transform) {
      if (HitLagFrames > 0) {
        HitLagFrames = FPMath.Max(FP._0, FrameCountUtils.UpdateFrameCountdown(frame, HitLagFrames));
      } else if (HitStunFrames > 0) {
        HitStunFrames = FPMath.Max(FP._0, FrameCountUtils.UpdateFrameCountdown(frame, HitStunFrames));
      }
      if (IntangibilityFrames > 0) {
        IntangibilityFrames = FPMath.Max(FP._0, FrameCountUtils.UpdateFrameCountdown(frame, IntangibilityFrames));
      }
      if (InvincibilityFrames > 0) {
        InvincibilityFrames = FPMath.Max(FP._0, FrameCountUtils.UpdateFrameCountdown(frame, InvincibilityFrames));
      }

      JointKeyFrame jointsKeyFrame = default;
      Boolean hasJoints = EntityUtils.TryGetCustomAnimator(frame, Entity, out CustomAnimator* customAnimator) &&
                          customAnimator->TryGetCurrentJointsKeyFrame(frame, out jointsKeyFrame);

      HitBoxesRect = default;
      RedirectAndReflectRect = default;
      Boolean hasHitRect = false;
      Boolean hasRedirectRect = false;
      if (frame.TryResolveList(HitBoxes, out QList<HitBox> hitBoxes)) {
        for (Int32 i = 0; i < hitBoxes.Count; i++) {
          HitBox* hitBox = hitBoxes.GetPointer(i);
          FPVector2 position = BoxPointToWorld(frame, transform, hasJoints, jointsKeyFrame, hitBox->JointID,
            hitBox->CachePoint, hitBox->CacheLocalOffset, hitBox->CacheGlobalOffset);
          // A box that was just set up or just turned active has no previous position to sweep
          // from, so it starts from where it is.
          hitBox->PreviousPosition = hitBox->Interpolate ? hitBox->CurrentPosition : position;
          hitBox->CurrentPosition = position;
          hitBox->Interpolate = true;
          hitBox->RectArea = CapsuleRect(hitBox->PreviousPosition, hitBox->CurrentPosition, hitBox->Radius);
          if (!hitBox->Active) {
            continue;
          }
          if (hitBox->IsReflectOrRedirect()) {
            RedirectAndReflectRect = hasRedirectRect ? MergeRects(RedirectAndReflectRect, hitBox->RectArea) : hitBox->RectArea;
            hasRedirectRect = true;
          } else {
            HitBoxesRect = hasHitRect ? MergeRects(HitBoxesRect, hitBox->RectArea) : hitBox->RectArea;
            hasHitRect = true;
          }
        }
      }

      HurtBoxesRect = default;
      if (frame.TryResolveList(HurtBoxes, out QList<HurtBox> hurtBoxes)) {
        for (Int32 i = 0; i < hurtBoxes.Count; i++) {
          HurtBox* hurtBox = hurtBoxes.GetPointer(i);
          hurtBox->PointA = BoxPointToWorld(frame, transform, hasJoints, jointsKeyFrame, hurtBox->JointA,
            hurtBox->CachePointA, hurtBox->CacheLocalOffsetA, hurtBox->CacheGlobalOffsetA);
          hurtBox->PointB = BoxPointToWorld(frame, transform, hasJoints, jointsKeyFrame, hurtBox->JointB,
            hurtBox->CachePointB, hurtBox->CacheLocalOffsetB, hurtBox->CacheGlobalOffsetB);
          hurtBox->RectArea = CapsuleRect(hurtBox->PointA, hurtBox->PointB, hurtBox->Radius);
          HurtBoxesRect = i == 0 ? hurtBox->RectArea : MergeRects(HurtBoxesRect, hurtBox->RectArea);
        }
      }
    }

    /// <summary>
    /// Replaces the hit boxes with new ones at frame 0 of the given data. A new attack also forgets
    /// the entities hit; boxes rebuilt every frame (linecast) keep them.
    /// </summary>
    public void SetupHitBoxes(Frame frame, HitBoxData[] hitBoxesData, FP scale, Boolean clearEntitiesHit) {
      ClearHitBoxes(frame);
      if (clearEntitiesHit) {
        ClearEntitiesHit(frame);
      }
      if (!frame.TryResolveList(HitBoxes, out QList<HitBox> hitBoxes)) {
        hitBoxes = frame.AllocateList<HitBox>();
        HitBoxes = hitBoxes;
      }
      for (Int32 i = 0; i < hitBoxesData.Length; i++) {
        HitBoxData data = hitBoxesData[i];
        QList<Int32> attackDatas = frame.AllocateList<Int32>();
        for (Int32 j = 0; j < data.AttackDatas.Length; j++) {
          attackDatas.Add(data.AttackDatas[j].Hash);
        }
        var hitBox = new HitBox {
          ID = data.ID.Hash,
          HitBoxType = data.HitBoxType,
          Priority = data.Priority,
          // Joint 0 anchors the box to the entity origin.
          JointID = data.HitBoxPositionType == CombatCapsulePointSetupType.FollowJoint ? data.JointID.Hash : 0,
          AttackDatas = attackDatas,
        };
        SetHitBoxFrame(&hitBox, data, 0, scale);
        hitBox.Interpolate = false;
        hitBoxes.Add(hitBox);
      }
    }

    /// <summary>
    /// Moves the hit boxes made by SetupHitBoxes to the given frame of the same data, box i
    /// following entry i.
    /// </summary>
    public void UpdateHitBoxes(Frame frame, HitBoxData[] hitBoxesData, Int32 currentFrame, FP scale) {
      if (!frame.TryResolveList(HitBoxes, out QList<HitBox> hitBoxes)) {
        return;
      }
      Int32 count = Math.Min(hitBoxes.Count, hitBoxesData.Length);
      for (Int32 i = 0; i < count; i++) {
        SetHitBoxFrame(hitBoxes.GetPointer(i), hitBoxesData[i], currentFrame, scale);
      }
    }

    /// <summary>
    /// Replaces the hurt boxes with new ones at frame 0 of the given data; they start tangible and
    /// vulnerable.
    /// </summary>
    public void SetupHurtBoxes(Frame frame, HurtBoxData[] hurtBoxesData, FP scale) {
      ClearHurtBoxes(frame);
      if (!frame.TryResolveList(HurtBoxes, out QList<HurtBox> hurtBoxes)) {
        hurtBoxes = frame.AllocateList<HurtBox>();
        HurtBoxes = hurtBoxes;
      }
      for (Int32 i = 0; i < hurtBoxesData.Length; i++) {
        HurtBoxData data = hurtBoxesData[i];
        var hurtBox = new HurtBox {
          ID = data.ID.Hash,
          JointA = data.JointAIdentifier.Hash,
          JointB = data.JointBIdentifier.Hash,
        };
        SetHurtBoxFrame(&hurtBox, data, 0, scale);
        hurtBoxes.Add(hurtBox);
      }
    }

    public void UpdateHurtBoxes(Frame frame, HurtBoxData[] hurtBoxesData, Int32 currentFrame, FP scale) {
      if (!frame.TryResolveList(HurtBoxes, out QList<HurtBox> hurtBoxes)) {
        return;
      }
      Int32 count = Math.Min(hurtBoxes.Count, hurtBoxesData.Length);
      for (Int32 i = 0; i < count; i++) {
        SetHurtBoxFrame(hurtBoxes.GetPointer(i), hurtBoxesData[i], currentFrame, scale);
      }
    }

    public void AddHitLag(FP frames) {
      HitLagFrames += frames;
    }

    public void AddHitStun(FP frames) {
      HitStunFrames += frames;
    }

    /// <summary>
    /// The instigator's side of a hit: remembers the hit and the victim (so this attack cannot hit
    /// it again), freezes for the hit-lag, plays the attack's effects and notifies its hit state.
    /// </summary>
    public void OnHit(Frame frame, CombatSettingsData combatSettingsData, CombatData combatData, HitInfo hitInfo) {
      LastInflictedHit = hitInfo;
      if (!frame.TryResolveList(EntitiesHit, out QList<EntityRef> entitiesHit)) {
        entitiesHit = frame.AllocateList<EntityRef>();
        EntitiesHit = entitiesHit;
      }
      entitiesHit.Add(hitInfo.Victim);

      FP hitLag = hitInfo.HitLag;
      if (hitInfo.PerfectBlock) {
        hitLag = combatSettingsData.PerfectBlockInstigatorHitLagFrames;
      } else if (hitInfo.Blocked) {
        hitLag = hitInfo.BlockHitLag;
      }
      HitLagFrames = hitLag * combatSettingsData.GetHitLagMultiplier(frame);

      if (combatData == null) {
        return;
      }
      if (combatData.TryGetAttackData(frame, hitInfo.AttackDataID, out AttackData attackData)) {
        if (attackData.VFXID.Hash != 0) {
          frame.Events.PlayVFX(attackData.VFXID.Hash, hitInfo.Victim, attackData.PlayAttributes);
        }
        if (!String.IsNullOrEmpty(attackData.SFXEventName.Value)) {
          frame.Events.PlaySFX(attackData.SFXEventName.Value, hitInfo.HitBoxPosition, FP._0, attackData.UpdateSoundPosition, hitInfo.Victim);
        }
      }
      NotifyState(frame, combatData.HitNotificationMode, combatData.HitState);
    }

    /// <summary>
    /// The victim's side of a hit. Order: entities redirected by anything are redirected instead of
    /// hurt; a blocked hit only costs block stamina; otherwise hit-lag and damage (none while
    /// invincible), the hurt state, then unless invincible, knocked out, flinchless or armored, the
    /// reaction by knockback: down flinch (jab lock while down), flinch, flop or launched, which
    /// sets the hit-stun.
    /// </summary>
    public void OnHurt(Frame frame, CombatSettingsData combatSettingsData, CombatData combatData, HitInfo hitInfo) {
      LastReceivedHit = hitInfo;
      if (RedirectedByAnything) {
        if (EntityUtils.TryGetCombat(frame, hitInfo.Instigator, out Combat* instigatorCombat)) {
          OnRedirected(frame, instigatorCombat, hitInfo.Angle);
        }
        return;
      }

      FP hitLagMultiplier = combatSettingsData.GetHitLagMultiplier(frame);
      if (hitInfo.Blocked && !hitInfo.IsVictimInvincible) {
        OnBlock(frame, combatSettingsData, combatData, hitInfo, hitLagMultiplier);
        return;
      }

      Boolean knockedOut = false;
      if (!hitInfo.IsVictimInvincible) {
        HitLagFrames = hitInfo.HitLag * hitLagMultiplier;
        ApplyDamage(frame, hitInfo.Damage, out knockedOut);
      }
      if (combatData == null) {
        return;
      }
      NotifyState(frame, combatData.HurtNotificationMode, combatData.HurtState);
      if (hitInfo.IsVictimInvincible || knockedOut) {
        return;
      }
      if (hitInfo.Flinchless && !AffectedByFlinchlessHits) {
        return;
      }
      if (combatData.CanUseArmor && EntityUtils.TryGetCombatArmor(frame, Entity, out CombatArmor* combatArmor)) {
        if (combatArmor->SuperArmor) {
          return;
        }
        // Cumulative armor soaks the damage of each hit until it runs out; the hit that breaks it
        // flinches.
        if (combatArmor->Armor > 0) {
          combatArmor->Armor = FPMath.Max(FP._0, combatArmor->Armor - hitInfo.Damage);
          if (combatArmor->Armor > 0) {
            return;
          }
        }
      }

      StateNotificationMode reactionMode;
      HashString reactionState;
      if (IsDown && hitInfo.JabLock) {
        reactionMode = combatData.DownFlinchNotificationMode;
        reactionState = combatData.DownFlinchState;
      } else if (hitInfo.Knockback <= combatData.MaxKnockbackForFlinch) {
        reactionMode = combatData.FlinchNotificationMode;
        reactionState = combatData.FlinchState;
      } else if (hitInfo.Knockback <= combatData.MaxKnockbackForFlop) {
        reactionMode = combatData.FlopNotificationMode;
        reactionState = combatData.FlopState;
      } else {
        reactionMode = combatData.LaunchedNotificationMode;
        reactionState = combatData.LaunchedState;
      }
      // Without a reaction state the hurt state owns the stun (it adds its own hit-stun).
      if (reactionMode == StateNotificationMode.None) {
        return;
      }
      HitStunFrames = hitInfo.HitStun;
      NotifyState(frame, reactionMode, reactionState);
    }

    /// <summary>
    /// A clank or a grab rebound: freezes for the hit-lag and, unless the attack tramples, sends
    /// the entity to its rebound state.
    /// </summary>
    public void OnRebound(Frame frame, CombatData combatData, FP hitLag, Boolean trample = false) {
      HitLagFrames = hitLag;
      if (trample || combatData == null) {
        return;
      }
      NotifyState(frame, combatData.ReboundNotificationMode, combatData.ReboundState);
    }

    /// <summary>
    /// Hit by a reflect box: the reflector's owner becomes LastReflector, which the reflected state
    /// (Reflect_Behaviour) hands the entity to.
    /// </summary>
    public void OnReflected(Frame frame, Combat* reflector) {
      if (!CanBeReflected) {
        return;
      }
      LastReflector = reflector->GetOwnerEntity(frame);
      if (frame.TryFindAsset(CombatData, out CombatData combatData)) {
        NotifyState(frame, combatData.ReflectedNotificationMode, combatData.ReflectedState);
      }
    }

    /// <summary>
    /// Hit by a redirect box (or by any hit when RedirectedByAnything): stores the redirector's
    /// owner and the new angle for the redirected state (Redirect_Behaviour).
    /// </summary>
    public void OnRedirected(Frame frame, Combat* redirector, FP angle) {
      if (!CanBeRedirected && !RedirectedByAnything) {
        return;
      }
      LastRedirector = redirector->GetOwnerEntity(frame);
      RedirectAngle = angle;
      if (frame.TryFindAsset(CombatData, out CombatData combatData)) {
        NotifyState(frame, combatData.RedirectedNotificationMode, combatData.RedirectedState);
      }
    }

    /// <summary>
    /// Adds damage to a damage percent (capped at MaxDamage) or takes it from stamina (floored at
    /// 0). knockedOut is true when this damage emptied the stamina, which also notifies the
    /// stamina-depleted state.
    /// </summary>
    public void ApplyDamage(Frame frame, FP damage, out Boolean knockedOut) {
      knockedOut = false;
      if (EntityUtils.TryGetCombatDamage(frame, Entity, out CombatDamage* combatDamage)) {
        CombatSettingsData combatSettingsData = frame.SimulationConfig.GetCombatSettingsData(frame);
        combatDamage->UpdateDamage(frame, Entity, FPMath.Min(combatDamage->Damage + damage, combatSettingsData.MaxDamage));
      }
      if (EntityUtils.TryGetCombatStamina(frame, Entity, out CombatStamina* combatStamina)) {
        Boolean hadStamina = combatStamina->Stamina > 0;
        combatStamina->UpdateStamina(frame, Entity, FPMath.Max(FP._0, combatStamina->Stamina - damage));
        if (hadStamina && combatStamina->Stamina <= 0) {
          knockedOut = true;
          if (frame.TryFindAsset(CombatData, out CombatData combatData)) {
            NotifyState(frame, combatData.StaminaDepletedNotificationMode, combatData.StaminaDepletedState);
          }
        }
      }
    }

    /// <summary>
    /// Sends the entity to its knocked-out state (KnockedOut_Behaviour sets KnockedOut and tells
    /// the game mode).
    /// </summary>
    public void NotifyKnockOut(Frame frame) {
      if (frame.TryFindAsset(CombatData, out CombatData combatData)) {
        NotifyState(frame, combatData.KnockedOutNotificationMode, combatData.KnockedOutState);
      }
    }

    /// <summary>
    /// Clears the attack's hit list and the hit-lag and hit-stun, then sends the entity to its
    /// respawn state.
    /// </summary>
    public void NotifyRespawn(Frame frame) {
      ClearEntitiesHit(frame);
      HitLagFrames = FP._0;
      HitStunFrames = FP._0;
      if (frame.TryFindAsset(CombatData, out CombatData combatData)) {
        NotifyState(frame, combatData.RespawnNotificationMode, combatData.RespawnState);
      }
    }

    /// <summary>
    /// Called after GameEntity.Owner changes; the new owner answers GetOwnerEntity from now on.
    /// </summary>
    public void OnChangeOwner(Frame frame, EntityRef newOwner) {
      OwnerOverride = newOwner;
    }

    /// <summary>
    /// OwnerOverride if set, else the GameEntity owner, else the entity itself (so a character owns
    /// itself).
    /// </summary>
    public EntityRef GetOwnerEntity(Frame frame) {
      if (OwnerOverride != EntityRef.None) {
        return OwnerOverride;
      }
      if (EntityUtils.TryGetGameEntity(frame, Entity, out GameEntity* gameEntity) && gameEntity->Owner != EntityRef.None) {
        return gameEntity->Owner;
      }
      return Entity;
    }

    /// <summary>
    /// Follows the owners up from this entity to the first Character; EntityRef.None when the chain
    /// has no character (stage hazards).
    /// </summary>
    public EntityRef GetCharacterOwnerEntity(Frame frame) {
      EntityRef current = Entity;
      EntityRef owner = GetOwnerEntity(frame);
      // The bound stops a loop of owners owning each other.
      for (Int32 i = 0; i < 16; i++) {
        if (!EntityUtils.TryGetGameEntity(frame, current, out GameEntity* gameEntity)) {
          break;
        }
        if (gameEntity->EntityType == GameEntityType.Character) {
          return current;
        }
        if (owner == EntityRef.None || owner == current) {
          break;
        }
        current = owner;
        owner = EntityUtils.TryGetGameEntity(frame, current, out GameEntity* ownerGameEntity) ? ownerGameEntity->Owner : EntityRef.None;
      }
      return EntityRef.None;
    }

    /// <summary>
    /// Used in the lockstep safe Quantum Expression system. Booleans read as 1 or 0;
    /// CharacterIndexTeam is the team index of the owning character (0 without Teams).
    /// </summary>
    public FP GetValue(Frame frame, CombatVariable variable) {
      switch (variable) {
        case CombatVariable.Active: return Active ? FP._1 : FP._0;
        case CombatVariable.IsDown: return IsDown ? FP._1 : FP._0;
        case CombatVariable.HitLagFrames: return HitLagFrames;
        case CombatVariable.HitStunFrames: return HitStunFrames;
        case CombatVariable.WeightForKnockback: return WeightForKnockback;
        case CombatVariable.CharacterIndexTeam:
          if (EntityUtils.TryGetTeams(frame, GetCharacterOwnerEntity(frame), out Teams* teams)) {
            return teams->TeamIndex;
          }
          return FP._0;
        case CombatVariable.IsIntangible: return IsIntangible ? FP._1 : FP._0;
        case CombatVariable.IntangibilityFrames: return IntangibilityFrames;
        case CombatVariable.IsInvincible: return IsInvincible ? FP._1 : FP._0;
        case CombatVariable.InvincibilityFrames: return InvincibilityFrames;
        case CombatVariable.RedirectedByAnything: return RedirectedByAnything ? FP._1 : FP._0;
        case CombatVariable.CanBeRedirected: return CanBeRedirected ? FP._1 : FP._0;
        case CombatVariable.CanBeReflected: return CanBeReflected ? FP._1 : FP._0;
        case CombatVariable.IsInHitLag: return IsInHitLag() ? FP._1 : FP._0;
        case CombatVariable.IsHitStunned: return IsHitStunned() ? FP._1 : FP._0;
        case CombatVariable.HasIntangibility: return HasIntangibility() ? FP._1 : FP._0;
        case CombatVariable.HasInvincibility: return HasInvincibility() ? FP._1 : FP._0;
        case CombatVariable.RedirectAngle: return RedirectAngle;
      }
      return FP._0;
    }

    /// <summary>
    /// The derived values (CharacterIndexTeam, IsInHitLag, IsHitStunned, HasIntangibility,
    /// HasInvincibility) are read-only and ignored here.
    /// </summary>
    public void SetValue(Frame frame, CombatVariable variable, FP value) {
      switch (variable) {
        case CombatVariable.Active: Active = FPUtility.ToBoolean(value); break;
        case CombatVariable.IsDown: IsDown = FPUtility.ToBoolean(value); break;
        case CombatVariable.HitLagFrames: HitLagFrames = value; break;
        case CombatVariable.HitStunFrames: HitStunFrames = value; break;
        case CombatVariable.WeightForKnockback: WeightForKnockback = value; break;
        case CombatVariable.IsIntangible: IsIntangible = FPUtility.ToBoolean(value); break;
        case CombatVariable.IntangibilityFrames: IntangibilityFrames = value; break;
        case CombatVariable.IsInvincible: IsInvincible = FPUtility.ToBoolean(value); break;
        case CombatVariable.InvincibilityFrames: InvincibilityFrames = value; break;
        case CombatVariable.RedirectedByAnything: RedirectedByAnything = FPUtility.ToBoolean(value); break;
        case CombatVariable.CanBeRedirected: CanBeRedirected = FPUtility.ToBoolean(value); break;
        case CombatVariable.CanBeReflected: CanBeReflected = FPUtility.ToBoolean(value); break;
        case CombatVariable.RedirectAngle: RedirectAngle = value; break;
      }
    }

    /// <summary>
    /// A blocked hit: block hit-lag and block stun, no damage. Block stamina pays BlockDamage
    /// (nothing on a perfect block); emptying it breaks the block with the long block-break stun.
    /// </summary>
    private void OnBlock(Frame frame, CombatSettingsData combatSettingsData, CombatData combatData, HitInfo hitInfo, FP hitLagMultiplier) {
      if (hitInfo.PerfectBlock) {
        HitLagFrames = combatSettingsData.PerfectBlockVictimHitLagFrames * hitLagMultiplier;
        HitStunFrames = combatSettingsData.PerfectBlockStunFrames;
        return;
      }
      HitLagFrames = hitInfo.BlockHitLag * hitLagMultiplier;
      HitStunFrames = hitInfo.BlockStun;
      if (!EntityUtils.TryGetCombatBlock(frame, Entity, out CombatBlock* combatBlock)) {
        return;
      }
      combatBlock->BlockStamina = FPMath.Max(FP._0, combatBlock->BlockStamina - hitInfo.BlockDamage);
      if (combatBlock->BlockStamina <= 0) {
        combatBlock->Blocking = false;
        HitLagFrames = combatSettingsData.BlockBreakHitLagFrames * hitLagMultiplier;
        HitStunFrames = FPMath.Max(combatSettingsData.BlockBreakMinimumStun, hitInfo.HitStun * combatSettingsData.BlockBreakExtraStunMultiplier);
      }
      frame.Events.NotifyBlockState(Entity, combatBlock->Blocking, combatBlock->BlockStamina);
      if (!combatBlock->Blocking && combatData != null) {
        NotifyState(frame, combatData.BlockBreakNotificationMode, combatData.BlockBreakState);
      }
    }

    private void NotifyState(Frame frame, StateNotificationMode notificationMode, HashString state) {
      if (notificationMode != StateNotificationMode.None && EntityUtils.TryGetStateMachine(frame, Entity, out StateMachine* stateMachine)) {
        stateMachine->NotifyStateEvent(frame, notificationMode, state.Hash, out _, out _);
      }
    }

    /// <summary>
    /// Caches the local position and offsets of the given frame; Update turns them into world
    /// positions. A box that turns active starts a fresh sweep.
    /// </summary>
    private static void SetHitBoxFrame(HitBox* hitBox, HitBoxData data, Int32 currentFrame, FP scale) {
      Boolean active = data.IsActive(currentFrame);
      if (active && !hitBox->Active) {
        hitBox->Interpolate = false;
      }
      hitBox->Active = active;
      hitBox->Radius = data.Radius * scale;
      hitBox->CachePoint = data.GetPositionForFrame(currentFrame);
      data.OffsetForFrame(currentFrame, out hitBox->CacheLocalOffset, out hitBox->CacheGlobalOffset);
    }

    private static void SetHurtBoxFrame(HurtBox* hurtBox, HurtBoxData data, Int32 currentFrame, FP scale) {
      hurtBox->Radius = data.Radius * scale;
      hurtBox->CachePointA = data.GetAPositionForFrame(currentFrame);
      hurtBox->CachePointB = data.GetBPositionForFrame(currentFrame);
      data.GetAOffsetForFrame(currentFrame, out hurtBox->CacheLocalOffsetA, out hurtBox->CacheGlobalOffsetA);
      data.GetBOffsetForFrame(currentFrame, out hurtBox->CacheLocalOffsetB, out hurtBox->CacheGlobalOffsetB);
    }

    /// <summary>
    /// The point plus its local offset is placed in the joint's space (joint 0, or a joint missing
    /// from the pose, is the entity origin), the global offset is added in entity space, and the
    /// result goes to world space with the entity's scale, facing and rotation.
    /// </summary>
    private FPVector2 BoxPointToWorld(Frame frame, Transform2D* transform, Boolean hasJoints, JointKeyFrame jointsKeyFrame,
      Int32 jointID, FPVector2 point, FPVector3 localOffset, FPVector2 globalOffset) {
      FPVector3 jointPosition = FPVector3.Zero;
      FPVector3 jointRotation = FPVector3.Zero;
      if (jointID != 0 && hasJoints) {
        jointsKeyFrame.TryGetJointFrameTransform(jointID, out jointPosition, out jointRotation);
      }
      FPVector3 anchored = MathUtils.GlobalPoint(point.ToFPVector3() + localOffset, jointPosition,
        FPQuaternion.Euler(jointRotation), FPVector3.One);
      return frame.LocalToWorldPoint(Entity, transform, anchored.ToFPVector2() + globalOffset);
    }

    /// <summary>
    /// Bounds of the capsule between a and b; Y grows upward, so the top edge is the larger Y.
    /// </summary>
    private static SimpleAABB CapsuleRect(FPVector2 a, FPVector2 b, FP radius) {
      return new SimpleAABB {
        TopLeft = new FPVector2(FPMath.Min(a.X, b.X) - radius, FPMath.Max(a.Y, b.Y) + radius),
        BottomRight = new FPVector2(FPMath.Max(a.X, b.X) + radius, FPMath.Min(a.Y, b.Y) - radius),
      };
    }

    private static SimpleAABB MergeRects(SimpleAABB a, SimpleAABB b) {
      return new SimpleAABB {
        TopLeft = new FPVector2(FPMath.Min(a.TopLeft.X, b.TopLeft.X), FPMath.Max(a.TopLeft.Y, b.TopLeft.Y)),
        BottomRight = new FPVector2(FPMath.Max(a.BottomRight.X, b.BottomRight.X), FPMath.Min(a.BottomRight.Y, b.BottomRight.Y)),
      };
    }
  }
}
