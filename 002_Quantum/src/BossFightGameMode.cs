/*
 * Runs a single-player boss fight as a per-update state machine whose state lives on a
 * BossFightGameModeManager component. OnBossFightInfoSetup creates the manager, sets the boss
 * stamina from the difficulty, keeps the boss AI inactive and starts the dialogue.
 * OnCampaignDialogueFinished then sets BannerShow and calls StartMatch. OnUpdate fits the
 * blastzone to the camera and moves the fight through its states: BannerShow, Countdown and
 * Playing. Stamina changes pass through OnCharacterStaminaUpdate and HasMatchEnded, which switch
 * to PlayerWon or PlayerLost; those lead to FightFinished or RoundWait and then to Undefined, with
 * an event for the UI. All timed states share CurrentCountdown, which IsCountdownOver decrements
 * by unscaled time.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Quantum.SpeedRunners.Classes;
  using System.Collections.Generic;

  [System.Serializable]
  public unsafe class BossFightGameMode : SpeedRunnersBaseGameMode
  {
    /// <summary>
    /// Starting stamina written onto each spawned character; it is also the first baseline stored
    /// in PlayerStaminaBeforeHit.
    /// </summary>
    public FP PlayerStamina;
    /// <summary>
    /// Indexed by the difficulty passed to OnBossFightInfoSetup, so it needs an entry for every
    /// difficulty used; for example, difficulty 2 needs at least three entries.
    /// </summary>
    public FP[] BossStamina;
    public FP WaitTimeBetweenRounds = (FP)2;
    public FP WaitTimeToReturnToMainMenu = (FP)3;
    public FP WaitTimeToShowBanners = (FP)1;
    /// <summary>
    /// Factor passed to MathUtils.MultiplyRect with the camera rect on every update; 1 - 0.10 gives
    /// 0.9.
    /// </summary>
    public FP BlastzonePercentage = FP._1 - FP._0_10;
    public FP BlastzoneDamage = (FP)1;
    public FP IntagibilityFrames;
    /// <summary>
    /// Copied into Combat.IntangibilityFrames whenever the player's stamina changes to a new value.
    /// </summary>
    public int PlayerIntangibilityFramesOnHurt = 60;
    /// <summary>
    /// Set by HasMatchEnded when the player's stamina reaches zero; while it is true,
    /// OnCharacterStaminaUpdate ignores every stamina change. It is cleared at setup and when the
    /// round wait ends.
    /// </summary>
    public bool RoundLost = false;
    public string BossDifficultyVariableID = "Difficulty";

    [Header("Time modifiers")]
    public GameSpeedModifier SlowdownTimeModifier = new GameSpeedModifier(new HashString("RaceEndSlowdown"), FP._0_20, true);
    /// <summary>
    /// Passed to PlayCampaignDialogue at setup and removed by ID in OnCampaignDialogueFinished.
    /// </summary>
    public GameSpeedModifier DialogueSpeedModifier = new GameSpeedModifier(new HashString("Dialogue"), FP._0, true);

    /// <summary>
    /// Yields only the first manager the filter finds; the pointer stays null and the result is
    /// false when there is none.
    /// </summary>
    public static bool TryFindBossFightModeManager(Frame frame, out BossFightGameModeManager* bossFightGameModeManager)
    {
      bossFightGameModeManager = null;

      var filter = frame.Filter<BossFightGameModeManager>();
      if (filter.NextUnsafe(out EntityRef entity, out bossFightGameModeManager) == true)
      {
        return true;
      }

      return false;
    }

    public override void OnLoadingFinished(Frame frame)
    {
      base.OnLoadingFinished(frame);
      frame.Events.BossFightStarted();
    }

    public virtual void OnBossFightInfoSetup(Frame frame, bool hasDialogue, int difficulty)
    {
      this.RoundLost = false;

      // Every later step reads this manager, and without it OnUpdate returns before the state
      // switch.
      EntityRef managerEntity = frame.Create();
      frame.Set(managerEntity, new BossFightGameModeManager());
      this.StartCharactersEntrance(frame);

      // set boss stamina
      var bossFilter = frame.Filter<CampaignBoss, StateMachine, CombatStamina>();
      // Only the first entity with CampaignBoss, StateMachine and CombatStamina is configured.
      if (bossFilter.NextUnsafe(out var bossEntity, out CampaignBoss* bossData, out StateMachine* bossStateMachine, out CombatStamina* bossStamina))
      {
        EntityUtils.TryGetStateMachine(frame, bossEntity, out StateMachine* stateMachine);
        // The boss AI stays off through the dialogue, banner and countdown; OnCountdownUpdateOver
        // turns it back on.
        stateMachine->Active = false;

        bossStamina->Stamina = this.BossStamina[difficulty];
        // The difficulty is also handed to the boss state machine as an FP variable, stored under
        // BossDifficultyVariableID.
        bossStateMachine->SetVariable(frame, this.BossDifficultyVariableID, (FP)difficulty);
        frame.Events.SetInitialBossHUDInfo(bossStamina->Stamina, bossData->BossID);
      }

      if (TryFindBossFightModeManager(frame, out var manager))
      {
        manager->HasDialogue = hasDialogue;
        // Seeding the baseline with the starting stamina means an update that reports an unchanged
        // value grants no intangibility.
        manager->PlayerStaminaBeforeHit = this.PlayerStamina;
        CampaignUtils.PlayCampaignDialogue(frame, this, hasDialogue, this.DialogueSpeedModifier);
      }
      else
      {
        Log.Info("BossFight Manager not found!!");
      }
    }

    public override void OnCharacterSpawn(Frame frame, EntityRef entity, CharacterSpawnData characterSpawnData)
    {
      base.OnCharacterSpawn(frame, entity, characterSpawnData);

      // Force the player stamina to start at the configured value
      CombatStamina combatStamina = new CombatStamina();
      combatStamina.Stamina = this.PlayerStamina;
      // Set replaces the whole component, so any other CombatStamina fields go back to their
      // defaults.
      frame.Set(entity, combatStamina);
    }

    /// <summary>
    /// Shows the banner, turns on blastzone detection for every playable character and resets both
    /// health HUDs.
    /// </summary>
    public virtual void StartMatch(Frame frame)
    {
      if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager))
      {
        frame.Events.ShowCountdownBannerAnimation();
        manager->CurrentState = BossFightState.BannerShow;
        manager->CurrentCountdown = this.WaitTimeToShowBanners;
      }

      List<EntityRef> playableOpponentsEntityRefs = CharacterUtils.GetAllPlayableCharacters(frame);
      foreach (EntityRef characeterEntity in playableOpponentsEntityRefs)
      {
        if (EntityUtils.TryGetPhysicsBody(frame, characeterEntity, out var body))
        {
          // Detection includes the top edge, so a character leaving through any side reaches
          // OnCharacterEnterBlastzone.
          body->DetectBlastzones = true;
          body->DetectTopBlastzone = true;
        }
      }

      frame.Events.ResetPlayerHealthPointsHUD();
      frame.Events.ResetBossHealthPointsHUD();
    }

    public override void OnUpdate(Frame frame)
    {
      base.OnUpdate(frame);

      if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager) == false)
      {
        return;
      }

      // Runs on every update, in every state, so the blastzone follows the camera; with a factor
      // of 0.9, the zone is the camera rect passed through MultiplyRect at 0.9.
      if (CameraManager.TryFind(frame, out CameraManager* cameraManager) && Blastzone.TryFind(frame, out Blastzone* blastzone))
      {
        var rectWithBlastzone = MathUtils.MultiplyRect(cameraManager->CameraRect, this.BlastzonePercentage);
        frame.Events.UpdateBlastzone(rectWithBlastzone);
        blastzone->TopLeft = rectWithBlastzone.TopLeft;
        blastzone->BottomRight = rectWithBlastzone.BottomRight;
      }

      // Undefined has no case, so after a finish or a round wait the manager idles until something
      // sets a new state. The PlayerWon and PlayerLost handlers change the state at once, so each
      // runs for a single update.
      switch (manager->CurrentState)
      {
        case BossFightState.BannerShow:
          this.OnBannerShowUpdate(frame, manager);
          break;
        case BossFightState.Countdown:
          this.OnCountdownUpdate(frame, manager);
          break;
        case BossFightState.Playing:
          this.OnPlayingUpdate(frame, manager);
          break;
        case BossFightState.RoundWait:
          this.OnRoundWaitUpdate(frame, manager);
          break;
        case BossFightState.PlayerWon:
          this.OnPlayerWon(frame);
          break;
        case BossFightState.PlayerLost:
          this.OnPlayerLost(frame);
          break;
        case BossFightState.FightFinished:
          this.OnRaceFinishedUpdate(frame, manager);
          break;
      }
    }

    public override bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity)
    {
      // The character is always sent back to the origin and reset, whether or not damage applies.
      PhysicsSystem.TeleportEntity(frame, entity, FPVector2.Zero);

      // Only deal damage if the player does not have any immunity active
      if (EntityUtils.TryGetCombat(frame, entity, out Combat* combat) && EntityUtils.TryGetCombatStamina(frame, entity, out CombatStamina* combatStamina) && combat->HasIntangibility() == false)
      {
        // For example, stamina 3 with BlastzoneDamage 1 becomes 2.
        combatStamina->UpdateStamina(frame, entity, combatStamina->Stamina - this.BlastzoneDamage, true);
      }

      // We should only delete entity when the player completely runs out of HP - HP managed in UI
      if (EntityUtils.TryGetTransform(frame, entity, out Transform2D* transform))
      {
        frame.Events.CharacterKnockout(transform->Position, false);
        frame.Events.PlaySFX("event:/Sound Effects/UI/CharacterKO", transform->Position);
      }

      if (EntityUtils.TryGetStateMachine(frame, entity, out StateMachine* state))
      {
        // Forcing the idle state drops whatever action was running when the character left the
        // zone.
        state->ChangeState(frame, IdleState.Hash, true);
      }

      if (EntityUtils.TryGetPhysicsBody(frame, entity, out PhysicsBody* body))
      {
        body->SetVelocity(frame, FPVector2.Zero);
      }

      if (EntityUtils.TryGetMovesetLimiter(frame, entity, out MovesetLimiter* limiter))
      {
        limiter->Reset(frame, MovesetLimiterResetContext.FromLand);
      }

      return false;
    }

    /// <summary>
    /// Once WaitTimeToReturnToMainMenu has run out, reports the fight time, clears LoadingFinished,
    /// idles the manager and raises the completion events.
    /// </summary>
    public virtual void OnRaceFinishedUpdate(Frame frame, BossFightGameModeManager* bossFightGameModeManager)
    {
      if (IsCountdownOver(frame, bossFightGameModeManager))
      {
        frame.Global->LoadingFinished = false;

        bossFightGameModeManager->StartedTimer = false;
        // CurrentMatchTimer holds the unscaled seconds counted during Playing.
        frame.Events.SaveChapterBestTime(bossFightGameModeManager->CurrentMatchTimer);
        bossFightGameModeManager->CurrentState = BossFightState.Undefined;
        GameTimeManager.RemoveSpeedModifier(frame, this.SlowdownTimeModifier.ID.Hash);

        // HAX: Need to raise an event for UI since only the local player will receive the winner events due to race ending early
        frame.Events.NotifyMatchFinished();
        frame.Events.CampaignChapterCompleted();
        frame.Events.DisableBossHealthHUD();
      }
    }

    /// <summary>
    /// The round goes to the character found by GetWinnerCharacter; the state then moves to
    /// FightFinished with the return-to-menu countdown.
    /// </summary>
    public virtual void OnPlayerWon(Frame frame)
    {
      if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager))
      {
        EntityRef winnerCharacter = this.GetWinnerCharacter(frame);

        if (EntityUtils.TryGetPlayerStats(frame, winnerCharacter, out PlayerStats* stats))
        {
          stats->RoundsWon += 1;
        }

        manager->CurrentState = BossFightState.FightFinished;
        manager->CurrentCountdown = this.WaitTimeToReturnToMainMenu;

        frame.Events.ShowRaceRoundEndMessage(winnerCharacter, 3);
        GeneralCharacterEvents.OnMatchVictory(frame, winnerCharacter);

        // HAX: Need to raise an event for UI since only the local player will receive the winner events due to race ending early
        frame.Events.NotifyRaceEnd(frame);

        frame.Events.BossFightCompleted();
      }
    }

    /// <summary>
    /// A loss never ends the fight; RoundWait counts down WaitTimeBetweenRounds and then asks for a
    /// restart.
    /// </summary>
    public virtual void OnPlayerLost(Frame frame)
    {
      if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager))
      {
        manager->CurrentState = BossFightState.RoundWait;
        manager->CurrentCountdown = this.WaitTimeBetweenRounds;
      }
    }

    /// <summary>
    /// Resets the timer, RoundLost and the slowdown before raising RestartBossFight, leaving the
    /// manager in Undefined.
    /// </summary>
    public virtual void OnRoundWaitUpdate(Frame frame, BossFightGameModeManager* bossFightGameModeManager)
    {
      if (IsCountdownOver(frame, bossFightGameModeManager))
      {
        GameTimeManager.RemoveSpeedModifier(frame, this.SlowdownTimeModifier.ID.Hash);
        bossFightGameModeManager->StartedTimer = false;
        bossFightGameModeManager->CurrentMatchTimer = FP._0;
        this.RoundLost = false;
        bossFightGameModeManager->CurrentState = BossFightState.Undefined;
        frame.Events.RestartBossFight();
      }
    }

    /// <summary>
    /// The timer advances only when StartedTimer is set and the game is not paused. It uses
    /// unscaled delta rather than the speed-modified one.
    /// </summary>
    public virtual void OnPlayingUpdate(Frame frame, BossFightGameModeManager* bossFightGameModeManager)
    {
      if (GameTimeManager.TryFind(frame, out GameTimeManager* gameTimeManager) == false)
      {
        return;
      }

      if (bossFightGameModeManager->StartedTimer == true && gameTimeManager->Paused == false)
      {
        bossFightGameModeManager->CurrentMatchTimer += GameTimeManager.UnscaledDeltaTime(frame);
      }
    }

    public virtual void OnCountdownUpdate(Frame frame, BossFightGameModeManager* BossFightGameModeManager)
    {
      if (IsCountdownOver(frame, BossFightGameModeManager))
      {
        this.OnCountdownUpdateOver(frame, BossFightGameModeManager);
      }
    }

    /// <summary>
    /// Hands control over in order: input and NPCs first, then the entrance ends, the blastzone
    /// trigger turns on and the boss AI is activated. Only after that do the Playing state and the
    /// match timer start.
    /// </summary>
    public virtual void OnCountdownUpdateOver(Frame frame, BossFightGameModeManager* bossFightGameModeManager)
    {
      this.EnablePlayersInput(frame);
      this.EnableNPCs(frame);
      this.EndCharactersEntrance(frame);

      if (Blastzone.TryFind(frame, out Blastzone* blastzone))
      {
        blastzone->TriggerEnabled = true;
      }

      // Start boss fight
      var bossFilter = frame.Filter<CampaignBoss>();
      if (bossFilter.NextUnsafe(out var bossEntity, out CampaignBoss* bossData))
      {
        EntityUtils.TryGetStateMachine(frame, bossEntity, out StateMachine* stateMachine);
        stateMachine->Active = true;
      }

      bossFightGameModeManager->CurrentState = BossFightState.Playing;
      bossFightGameModeManager->StartedTimer = true;
      frame.Events.CountdownFinished();
    }

    /// <summary>
    /// BannerShow lasts WaitTimeToShowBanners; the same countdown is then reloaded with
    /// IntroAnimationDuration for the Countdown state.
    /// </summary>
    public virtual void OnBannerShowUpdate(Frame frame, BossFightGameModeManager* bossFightGameModeManager)
    {
      if (IsCountdownOver(frame, bossFightGameModeManager))
      {
        bossFightGameModeManager->CurrentCountdown = frame.RuntimeConfig.IntroAnimationDuration;
        frame.Events.MatchStarted();
        frame.Events.ShowIntroAnimation();
        frame.Events.PlayStageMusic();
        bossFightGameModeManager->CurrentState = BossFightState.Countdown;
      }
    }

    /// <summary>
    /// Stops input and NPCs, slows time to the slowdown modifier's speed and destroys items flagged
    /// DestroyOnRoundEnd.
    /// </summary>
    public override void OnMatchEnd(Frame frame)
    {
      base.OnMatchEnd(frame);

      this.DisablePlayersInput(frame);
      this.DisableNPCs(frame);

      // Slow down time and freeze
      var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
      GameTimeManager.AddSpeedModifier(frame, this.SlowdownTimeModifier);

      // Destroy match objects/items
      var itemTransformFilter = frame.Filter<SpeedRunnersItem>();
      while (itemTransformFilter.NextUnsafe(out var e, out var spawnedItem))
      {
        if (spawnedItem->DestroyOnRoundEnd)
        {
          EntityUtils.DestroyEntity(frame, e);
          continue;
        }
      }
    }

    /// <summary>
    /// Both player and boss stamina changes come through here; any entity without
    /// SpeedRunnersCharacter is treated as the boss for the HUD.
    /// </summary>
    public override void OnCharacterStaminaUpdate(Frame frame, EntityRef entity, FP newStaminaValue)
    {
      if (this.RoundLost) // round already lost
      {
        return;
      }

      base.OnCharacterStaminaUpdate(frame, entity, newStaminaValue);

      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* player))
      {
        // Keep track of the last values on CampaignManager and add intangibility accordingly
        if (EntityUtils.TryGetCombat(frame, entity, out Combat* combat) && TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager))
        {
          // if the player state hasn't changed don't add intangibility
          if (manager->PlayerStaminaBeforeHit == newStaminaValue)
          {
            // Returning here also skips the HUD update and the HasMatchEnded check below.
            return;
          }

          manager->PlayerStaminaBeforeHit = newStaminaValue;
          // For example, with the default of 60 the player gets 60 intangibility frames, during
          // which OnCharacterEnterBlastzone deals no damage.
          combat->IntangibilityFrames = (FP)this.PlayerIntangibilityFramesOnHurt;
        }

        // update UI HUD
        frame.Events.UpdatePlayerHealthPointsHUD(true, newStaminaValue);
      }
      else
      {
        frame.Events.UpdateBossHealthPointsHUD(true, newStaminaValue);
      }

      // HasMatchEnded sets the manager state as a side effect, so OnMatchEnd runs in the same call
      // in which stamina reaches zero.
      if (this.HasMatchEnded(frame))
      {
        this.OnMatchEnd(frame);
      }
    }

    // This is called to calculate boss AI or any other things that require match to finish, so we can't call events since they're delayed
    // Should not call anything from UI here, since UI can delay the event code and make an event happen in the wrong moment
    public override bool HasMatchEnded(Frame frame)
    {
      // The round is lost once the player runs out of stamina
      var opponentsFilter = frame.Filter<SpeedRunnersCharacter, CombatStamina>();
      // Only the first SpeedRunnersCharacter is checked, and before the boss, so if both hit zero
      // together the round counts as lost.
      if (opponentsFilter.NextUnsafe(out var playerEntity, out var player, out var playerStamina) && playerStamina->Stamina <= 0)
      {
        if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager))
        {
          this.RoundLost = true;
          manager->CurrentState = BossFightState.PlayerLost;
        }

        return true;
      }

      // Check boss stamina for defeat
      var bossFilter = frame.Filter<CampaignBoss, CombatStamina>();
      if (bossFilter.NextUnsafe(out var bossEntity, out CampaignBoss* bossData, out var bossStamina) && bossStamina->Stamina <= 0)
      {
        if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager))
        {
          manager->CurrentState = BossFightState.PlayerWon;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Skips the stamina path, so OnMatchEnd is not called here; the next OnUpdate runs
    /// OnPlayerWon.
    /// </summary>
    public void OnCampaignForceWin(Frame frame)
    {
      if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager) == false)
      {
        return;
      }

      manager->CurrentState = BossFightState.PlayerWon;
    }

    /// <summary>
    /// Decrements on every call, so it should be called only once per update for the current state.
    /// For example, a countdown of 1 with an unscaled delta of 1/60 returns true on the sixtieth
    /// call; the value may go below zero until the next state reloads it.
    /// </summary>
    protected bool IsCountdownOver(Frame frame, BossFightGameModeManager* bossFightGameModeManager)
    {
      bossFightGameModeManager->CurrentCountdown -= GameTimeManager.UnscaledDeltaTime(frame);
      if (bossFightGameModeManager->CurrentCountdown <= 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Removes the dialogue freeze and starts the match; StartMatch sets the same banner state and
    /// countdown again.
    /// </summary>
    public virtual void OnCampaignDialogueFinished(Frame frame)
    {
      if (TryFindBossFightModeManager(frame, out BossFightGameModeManager* manager) == false)
      {
        return;
      }

      frame.Events.ShowCountdownBannerAnimation();
      manager->CurrentState = BossFightState.BannerShow;
      manager->CurrentCountdown = this.WaitTimeToShowBanners;

      GameTimeManager.RemoveSpeedModifier(frame, this.DialogueSpeedModifier.ID.Hash);
      this.StartMatch(frame);
    }

    /// <summary>
    /// Returns the first playable character that has SpeedRunnersCharacter, or EntityRef.None if
    /// none has it.
    /// </summary>
    protected virtual EntityRef GetWinnerCharacter(Frame frame)
    {
      List<EntityRef> playableOpponentsEntityRefs = CharacterUtils.GetAllPlayableCharacters(frame);
      foreach (EntityRef player in playableOpponentsEntityRefs)
      {
        if (EntityUtils.TryGetSpeedRunnersCharacter(frame, player, out SpeedRunnersCharacter* character))
        {
          return player;
        }
      }

      return EntityRef.None;
    }
  }
}
