/*
 * Runs a round-based race as a state machine kept on one RaceGameModeManager component, which
 * StartMatch creates on a new entity. OnUpdate looks up that component each tick and dispatches on
 * CurrentState: BannerShow leads to Countdown, and Countdown leads to Playing. A knockout that
 * leaves at most one player or team alive calls OnMatchEnd, which moves to RoundWait or
 * RaceFinished depending on rounds won. RoundWait resets the round and loops back to Countdown,
 * while RaceFinished ends the match and parks the state in Undefined, which the switch ignores.
 * All waiting states share CurrentCountdown, which IsCountdownOver decrements using unscaled delta
 * time.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public class RaceGameMode : SpeedRunnersBaseGameMode
  {
    /// <summary>
    /// Time in seconds that will wait from the current state to Previous state.
    /// Used to wait a little moment after the race ended and the character 
    /// reach the end line and finally move into another screen
    /// </summary>
    public FP WaitTimeBetweenRounds = 2;

    [Header("Time modifiers")]
    public GameSpeedModifier SlowdownTimeModifier = new GameSpeedModifier(new HashString("RaceEndSlowdown"), FP._0_20, true);

    /// <summary>
    /// Time in seconds to wait after a match has ended - before going to the 
    /// final screen and return to menu
    /// </summary>
    public FP WaitTimeToReturnToMainMenu = 3;


    /// <summary>
    /// StartMatch loads this into CurrentCountdown, so it is how long BannerShow lasts before the
    /// intro animation starts.
    /// </summary>
    public FP WaitTimeToShowBanners = 1;


    /// <summary>
    /// Overridable hook; when it returns false, OnLoadingFinished only starts the character
    /// entrance, and some other code path has to call StartMatch.
    /// </summary>
    protected virtual bool StartMatchAutomatically()
    {
      return true;
    }
    /// <summary>
    /// Returns the first RaceGameModeManager the filter yields; it is false until StartMatch has
    /// created one.
    /// </summary>
    public static unsafe bool TryFindRaceModeManager(Frame frame, out RaceGameModeManager* raceGameModeManager)
    {
      var filter = frame.Filter<RaceGameModeManager>();

      if (filter.NextUnsafe(out _, out raceGameModeManager))
      {
        return true;
      }

      return false;
    }

    public override void OnLoadingFinished(Frame frame)
    {
      base.OnLoadingFinished(frame);

      StartCharactersEntrance(frame);

      if (StartMatchAutomatically())
      {
        StartMatch(frame);
      }
    }

    /// <summary>
    /// Creating the manager is what arms the state machine, because OnUpdate returns early until
    /// one exists.
    /// </summary>
    protected virtual void StartMatch(Frame frame)
    {
      //assign race game mode manager
      frame.Events.ShowCountdownBannerAnimation();
      var failFinishEntity = frame.Create();
      RaceGameModeManager gameModeManager = new RaceGameModeManager();
      gameModeManager.CurrentState = RaceState.BannerShow;
      gameModeManager.CurrentCountdown = WaitTimeToShowBanners;

      frame.Set(failFinishEntity, gameModeManager);
    }
    public override unsafe void OnUpdate(Frame frame)
    {
      base.OnUpdate(frame);

      if (TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager) == false)
      {
        return;
      }

      // The blastzone updates in every state, including countdown and waits, as soon as a manager
      // exists.
      if (BlastzoneActive)
      {
        UpdateBlastzone(frame);
      }

      // States without a case, such as Undefined after the match ends, leave the manager idle.
      switch (raceGameModeManager->CurrentState)
      {
        // Wait for the first round.
        case RaceState.BannerShow:
          OnBannerShowUpdate(frame, raceGameModeManager);
          break;

        case RaceState.Countdown:
          OnCountdownUpdate(frame, raceGameModeManager);
          break;

        // Checks if all player finalized the race.
        case RaceState.Playing:
          OnPlayingUpdate(frame, raceGameModeManager);
          break;

        case RaceState.RoundWait:
          OnRoundWaitUpdate(frame, raceGameModeManager);
          break;

        case RaceState.RaceFinished:
          OnRaceFinishedUpdate(frame, raceGameModeManager);
          break;
      }
    }

    /// <summary>
    /// Runs only after the deciding round, and only once, because the state leaves RaceFinished in
    /// the same step.
    /// </summary>
    public virtual unsafe void OnRaceFinishedUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
    {
      if (IsCountdownOver(frame, raceGameModeManager))
      {
        // Lets the game no longer try to call race loogic on each characters finish
        frame.Global->LoadingFinished = false;

        raceGameModeManager->CurrentState = RaceState.Undefined;
        GameTimeManager.RemoveSpeedModifier(frame, SlowdownTimeModifier.ID.Hash);
        frame.Events.NotifyMatchFinished();
      }
    }

    /// <summary>
    /// Used after a round that did not decide the match: it waits WaitTimeBetweenRounds, then
    /// reloads the countdown with IntroAnimationDuration and respawns everyone. The slowdown is
    /// removed only after ResetRound has run.
    /// </summary>
    public virtual unsafe void OnRoundWaitUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
    {
      if (IsCountdownOver(frame, raceGameModeManager))
      {
        // Go back to playing
        raceGameModeManager->CurrentState = RaceState.Countdown;
        raceGameModeManager->CurrentCountdown = frame.RuntimeConfig.IntroAnimationDuration;
        ResetRound(frame);

        GameTimeManager.RemoveSpeedModifier(frame, SlowdownTimeModifier.ID.Hash);
      }
    }

    /// <summary>
    /// The first CheckpointManager found updates itself. Then each character with
    /// SpeedRunnersCharacter, Transform2D and Movable adds the straight-line distance from its
    /// previous to its current position; for example, a move from (0,0) to (3,4) adds 5.
    /// </summary>
    public virtual unsafe void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
    {
      // find a checkpoint manager
      var managerFilter = frame.Filter<CheckpointManager>();

      if (managerFilter.NextUnsafe(out _, out var manager))
      {
        manager->Update(frame);
      }

      var characterFilter = frame.Filter<SpeedRunnersCharacter, Transform2D, Movable>();

      while (characterFilter.NextUnsafe(out var e, out var localPlayerCharacter, out var transform2d, out var movable))
      {

        localPlayerCharacter->DistanceTraveled += FPVector2.Distance(transform2d->Position, movable->PreviousPosition);

        // Alert about running in the wrong direction
        if (localPlayerCharacter->CheckIfRunningBackwards())
        {
          frame.Events.PlayerWrongDirection(e);
        }
      };
    }

    public virtual unsafe void OnCountdownUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
    {

      if (IsCountdownOver(frame, raceGameModeManager))
      {
        OnCountdownUpdateOver(frame, raceGameModeManager);
      }
    }

    /// <summary>
    /// Hands control to players and NPCs, ends the entrance, switches to Playing and enables an
    /// existing blastzone trigger. Knockouts only count from this point, since OnCharacterKnockOut
    /// ignores other states.
    /// </summary>
    public virtual unsafe void OnCountdownUpdateOver(Frame frame, RaceGameModeManager* raceGameModeManager)
    {
      CheckAllCharactersAreEnabled(frame);
      EnablePlayersInput(frame);
      EnableNPCs(frame);
      EndCharactersEntrance(frame);

      raceGameModeManager->CurrentState = RaceState.Playing;
      frame.Events.CountdownFinished();

      if (Blastzone.TryFind(frame, out var existingBlastzone))
      {
        existingBlastzone->TriggerEnabled = true;
      }
    }

    /// <summary>
    /// When the banner time runs out, the countdown is reloaded with the runtime
    /// IntroAnimationDuration. The match-start, intro and music events are raised in the same tick.
    /// </summary>
    public virtual unsafe void OnBannerShowUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
    {

      if (IsCountdownOver(frame, raceGameModeManager))
      {
        raceGameModeManager->CurrentCountdown = frame.RuntimeConfig.IntroAnimationDuration;
        frame.Events.MatchStarted();
        frame.Events.ShowIntroAnimation();
        frame.Events.PlayStageMusic();
        raceGameModeManager->CurrentState = RaceState.Countdown;
      }
    }

    /// <summary>
    /// Outside Playing, only the base handler and the final OnCharacterKnockOut event run.
    /// </summary>
    public override unsafe void OnCharacterKnockOut(Frame frame, EntityRef entity)
    {
      base.OnCharacterKnockOut(frame, entity);

      if (TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager))
      {
        if (raceGameModeManager->CurrentState != RaceState.Playing)
        {
          return;
        }

        if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* character))
        {
          character->Alive = false;
        }

        // Ranking is recomputed after the character is marked dead and before HasMatchEnded, and
        // GetWinnerCharacter inside OnMatchEnd picks the character this ranking gives Rank 1.
        if (CheckpointManager.TryFind(frame, out CheckpointManager* checkpointManager))
        {
          checkpointManager->UpdateRanking(frame);
        }

        // True only for the knockout that first starts sudden death; it is passed on with the
        // CharacterKnockout event.
        var isSuddenDeath = false;
        if (HasMatchEnded(frame))
        {
          OnMatchEnd(frame);
        }
        else
        {
          // If the match continues, the first knockout switches the blastzone into sudden death
          // and starts the second music part; later knockouts find it already active.
          if (SpeedRunnersBlastzone.TryFind(frame, out SpeedRunnersBlastzone* blastzone))
          {
            if (blastzone->IsInSuddenDeath == false)
            {
              isSuddenDeath = true;
              blastzone->StartSuddenDeath(frame);
              frame.Events.PlayStageMusicPart2();
            }

          }
        }

        // Send location of KO
        if (EntityUtils.TryGetTransform(frame, entity, out Transform2D* transform2d))
        {
          frame.Events.CharacterKnockout(transform2d->Position, isSuddenDeath);
          frame.Events.PlaySFX("event:/Sound Effects/UI/CharacterKO", transform2d->Position);
        }
      }
      frame.Events.OnCharacterKnockOut(entity);
    }

    /// <summary>
    /// Stops all control, applies the slowdown, resets the blastzone, credits the Rank 1 character
    /// with a round and destroys items flagged DestroyOnRoundEnd. It then decides whether the whole
    /// race is over.
    /// </summary>
    public override unsafe void OnMatchEnd(Frame frame)
    {
      base.OnMatchEnd(frame);

      DisablePlayersInput(frame);
      DisableNPCs(frame);

      var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
      GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

      if (SpeedRunnersBlastzone.TryFind(frame, out SpeedRunnersBlastzone* blastzone))
      {
        blastzone->IsInSuddenDeath = false;
        blastzone->ResetBlastzone(frame);
      }

      // This is EntityRef.None when no character has Rank 1; then no stats are found and no round
      // is credited.
      var aliveCharacter = GetWinnerCharacter(frame);

      if (EntityUtils.TryGetPlayerStats(frame, aliveCharacter, out PlayerStats* winnerPlayerStats))
      {
        winnerPlayerStats->RoundsWon += 1;
      }

      var filter = frame.Filter<SpeedRunnersItem>();

      while (filter.NextUnsafe(out var entityRef, out var sItem))
      {
        if (sItem->DestroyOnRoundEnd)
        {
          EntityUtils.DestroyEntity(frame, entityRef);
        }
      }

      // Is the race completely finished?
      if (TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager))
      {

        // Example: with RoundsAmount 3, a winner reaching RoundsWon 3 goes to RaceFinished and
        // waits WaitTimeToReturnToMainMenu, while RoundsWon 2 goes to RoundWait. When there are no
        // winner stats, the RoundWait branch is taken.
        if (winnerPlayerStats != null && winnerPlayerStats->RoundsWon >= frame.RuntimeConfig.MatchRules.RoundsAmount)
        {
          raceGameModeManager->CurrentState = RaceState.RaceFinished;
          raceGameModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;
          GeneralCharacterEvents.OnMatchVictory(frame, aliveCharacter);
          frame.Events.NotifyRaceEnd(frame);
        }
        else
        {
          raceGameModeManager->CurrentState = RaceState.RoundWait;
          raceGameModeManager->CurrentCountdown = WaitTimeBetweenRounds;
          GeneralCharacterEvents.OnRoundVictory(frame, aliveCharacter);
          frame.Events.ShowRaceRoundEndMessage(aliveCharacter, winnerPlayerStats != null ? winnerPlayerStats->RoundsWon : 0);
        }
      }


    }

    /// <summary>
    /// Returning true requests a knockout. The leader is never knocked out here. A character ranked
    /// at or below the alive count uses the last-player frame threshold, and everyone else uses the
    /// non-last one. For example, with 3 alive, Rank 3 uses LastPlayerFramesInBlastzoneToKO and
    /// Rank 2 uses NonLastPlayerFramesInBlastzoneToKO.
    /// </summary>
    public override unsafe bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity)
    {
      var alivePlayers = GetPlayersAliveAmount(frame);

      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* sCharacter))
      {
        if (sCharacter->Rank == 1)
        {
          // checkpoint manager handles this case (warping player back)
          return false;
        }

        var settingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

        if (sCharacter->Rank >= alivePlayers)
        {
          // last player, instant KO
          if (FrameCountUtils.IsFrameCounterComplete(sCharacter->FramesInBlastzone, settingsData.LastPlayerFramesInBlastzoneToKO))
          {
            return true;
          }
        }
        else if (FrameCountUtils.IsFrameCounterComplete(sCharacter->FramesInBlastzone, settingsData.NonLastPlayerFramesInBlastzoneToKO))
        {
          return true;
        }
      }

      return false;
    }
    /// <summary>
    /// When checkpoints are active but no CheckpointManager exists, it logs an error and returns
    /// before moving anyone. RoundStart is raised only when a race manager exists, but the intro,
    /// music and reset events are always raised.
    /// </summary>
    protected virtual unsafe void ResetRound(Frame frame)
    {
      if (CheckpointsActive && CheckpointManager.TryFind(frame, out CheckpointManager* checkpointManager) == false)
      {
        Log.Error("No checkpoint manager found");
        return;
      }

      MovePlayersToRespawnPoints(frame, false);

      FocusCamera(frame);
      UpdateBlastzone(frame);

      if (TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager))
      {
        frame.Events.RoundStart();
      }

      frame.Events.ShowIntroAnimation();
      frame.Events.PlayStageMusic();

      frame.Events.OnResetRaceRound();
    }

    /// <summary>
    /// Each call subtracts one tick of unscaled delta time, so each state calls it once per tick.
    /// Example: a 1 second wait at a delta of 1/60 becomes true on about the 60th call. A countdown
    /// that starts at 0 or less is over on the first call.
    /// </summary>
    protected unsafe bool IsCountdownOver(Frame frame, RaceGameModeManager* raceGameModeManager)
    {
      raceGameModeManager->CurrentCountdown -= GameTimeManager.UnscaledDeltaTime(frame);

      if (raceGameModeManager->CurrentCountdown <= 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the first playable character whose Rank is 1, so the result depends on the last
    /// ranking update, or EntityRef.None if there is none.
    /// </summary>
    protected virtual unsafe EntityRef GetWinnerCharacter(Frame frame)
    {
      var characters = CharacterUtils.GetAllPlayableCharacters(frame);
      foreach (EntityRef entity in characters)
      {
        if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* character))
        {
          if (character->Rank == 1)
          {
            return entity;
          }
        }
      }

      return EntityRef.None;
    }

    /// <summary>
    /// Among alive characters, it keeps the one with the highest Rank number, which is last place;
    /// on a tie, the first one found stays. It then triggers that character's knockout through its
    /// Combat component.
    /// </summary>
    public unsafe void KnockOutLastPlayer(Frame frame)
    {
      SpeedRunnersCharacter* lastPlayer = null;

      var filter = frame.Filter<SpeedRunnersCharacter>();

      while (filter.NextUnsafe(out _, out var speedRunnersCharacter))
      {
        if (speedRunnersCharacter->Alive)
        {
          if (lastPlayer == null)
          {
            lastPlayer = speedRunnersCharacter;
          }
          else if (lastPlayer->Rank < speedRunnersCharacter->Rank)
          {
            lastPlayer = speedRunnersCharacter;
          }
        }
      }

      if (EntityUtils.TryGetCombat(frame, lastPlayer->Entity, out Combat* combat))
      {
        combat->NotifyKnockOut(frame);
      }
    }

    /// <summary>
    /// Counts teams when teams are active, otherwise players. One or zero left ends the match, so
    /// two players going down on the same tick also ends it.
    /// </summary>
    public override bool HasMatchEnded(Frame frame)
    {
      if (frame.RuntimeConfig.MatchRules.TeamsActive)
      {
        if (GetTeamsAliveAmount(frame) <= 1)
        {
          return true;
        }
      }
      else
      {
        if (GetPlayersAliveAmount(frame) <= 1)
        {
          return true;
        }
      }

      return false;
    }
  }
}
