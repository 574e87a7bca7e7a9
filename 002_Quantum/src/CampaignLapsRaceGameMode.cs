/*
 * Runs a campaign laps race: the first character whose lap count reaches LapsToFinish ends the
 * match, a player win completes the chapter, and an NPC win sends the race to round wait, where it
 * is restarted once the countdown expires. A campaign match timer starts when the pre-race
 * countdown ends, advances on each Playing tick while not paused, is zeroed on restart, and is
 * reported as the chapter best time when the finish countdown expires.
 */
namespace Quantum
{
    using Photon.Deterministic;
    using Quantum.Core;

    [System.Serializable]
    public class CampaignLapsRaceGameMode : CampaignRaceGameMode
    {
        /// <summary>
        /// Laps a character must complete; OnLapCompleted ends the match when the character's Laps
        /// counter is at least this value.
        /// </summary>
        public int LapsToFinish = 3;

        /// <inheritdoc cref="RaceGameMode.OnLoadingFinished"/>
        public override unsafe void OnLoadingFinished(Frame frame)
        {
            base.OnLoadingFinished(frame);

            // Disable players as a visibility source.
            if (CameraManager.TryFind(frame, out var cameraManager))
            {
                cameraManager->ExcludeAsVisibilitySource = true;
            }
        }
        
        /// <summary>
        /// Knocked-out characters are sent to RespawnState and then straight to IdleState in the
        /// same call; entities lacking a character component or a state machine are ignored.
        /// </summary>
        public override unsafe void OnCharacterKnockOut(Frame frame, EntityRef entity)
        {
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out var characterComponent)
                && EntityUtils.TryGetStateMachine(frame, entity, out var stateMachine))
            {
                stateMachine->ChangeState(frame, RespawnState.Hash, true);
                stateMachine->ChangeState(frame, IdleState.Hash, true);
            }
        }

        /// <summary>
        /// The winner's RoundsWon is set directly to 3 rather than incremented, so a single race
        /// decides the match. An NPC winner leads to RoundWait and a later restart in
        /// OnRoundWaitUpdate; a player winner leads to RaceFinished, and the chapter completes when
        /// that countdown ends.
        /// </summary>
        public override unsafe void OnMatchEnd(Frame frame)
        {
            DisablePlayersInput(frame);
            DisableNPCs(frame);

            var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            // OnRaceFinishedUpdate removes this modifier by its ID hash once the finish countdown
            // is over.
            GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

            var matchWinner = GetWinnerCharacter(frame);

            // Set the round win count
            if (EntityUtils.TryGetPlayerStats(frame, matchWinner, out var playerStats))
            {
                playerStats->RoundsWon = 3;
            }

            // Items flagged DestroyOnRoundEnd are removed before the next race state is chosen.
            ComponentFilter<SpeedRunnersItem> speedRunnerItemFilter = frame.Filter<SpeedRunnersItem>();

            while (speedRunnerItemFilter.NextUnsafe(out var entity, out var speedRunnersItem))
            {
                if (speedRunnersItem->DestroyOnRoundEnd)
                {
                    EntityUtils.DestroyEntity(frame, entity);
                }
            }


            if (RaceGameMode.TryFindRaceModeManager(frame, out var raceModeManager))
            {
                if (EntityUtils.IsCharacterNPC(frame, matchWinner))
                {
                    raceModeManager->CurrentState = RaceState.RoundWait;
                    raceModeManager->CurrentCountdown = WaitTimeBetweenRounds;

                    GeneralCharacterEvents.OnRoundVictory(frame, matchWinner);

                    // playerStats is null when the winner has no PlayerStats.
                    frame.Events.ShowRaceRoundEndMessage(matchWinner, playerStats != null ? playerStats->RoundsWon : 0);
                }
                else
                {
                    raceModeManager->CurrentState = RaceState.RaceFinished;
                    raceModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;

                    GeneralCharacterEvents.OnMatchVictory(frame, matchWinner);

                    frame.Events.NotifyRaceEnd(frame);
                }
            }
        }

        public override void OnCharacterSpawn(Frame frame, EntityRef entity, CharacterSpawnData characterSpawnData)
        {
            base.OnCharacterSpawn(frame, entity, characterSpawnData);
        }

        public override bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity)
        {
            // It shouldn't be possible to enter the blastzone in this game mode, but
            // let's return false just in case.
            return false;
        }

        /// <summary>
        /// Lap completions after the race has reached RaceFinished are ignored, so a later
        /// character crossing the line cannot call OnMatchEnd a second time. Otherwise the lap
        /// event is raised, and the match ends as soon as this character's Laps counter reaches
        /// LapsToFinish; with LapsToFinish 3, the third completed lap ends it.
        /// </summary>
        public override unsafe void OnLapCompleted(Frame frame, EntityRef checkpointEntity, EntityRef characterEntity)
        {

            if (RaceGameMode.TryFindRaceModeManager(frame, out var raceModeManager)
                && raceModeManager->CurrentState == RaceState.RaceFinished)
            {
                return;
            }

            frame.Events.OnLapFinished(0, characterEntity);

            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, characterEntity, out var speedRunnersCharacter))
            {
                if (speedRunnersCharacter->Laps >= LapsToFinish)
                {
                    OnMatchEnd(frame);
                }
            }
        }

        /// <inheritdoc cref="RaceGameMode.OnCountdownUpdateOver"/>
        public override unsafe void OnCountdownUpdateOver(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            base.OnCountdownUpdateOver(frame, raceGameModeManager);

            // Start campaign race timer
            if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager))
            {
                campaignRaceManager->StartedTimer = true;
            }
        }

        /// <inheritdoc cref="RaceGameMode.OnPlayingUpdate"/>
        public override unsafe void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            base.OnPlayingUpdate(frame, raceGameModeManager);

            if (!GameTimeManager.TryFind(frame, out var gameTimeManager))
            {
                return;
            }

            // Advance match timer while not paused
            if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager)
                && campaignRaceManager->StartedTimer
                && !gameTimeManager->Paused)
            {
                campaignRaceManager->CurrentMatchTimer += GameTimeManager.UnscaledDeltaTime(frame);
            }
        }

        /// <inheritdoc cref="RaceGameMode.OnRoundWaitUpdate"/>
        public override unsafe void OnRoundWaitUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            // Replaces the base round-wait handling: nothing happens until the countdown set in
            // OnMatchEnd expires, then the timer is stopped and zeroed and the restart event is
            // raised.
            if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager)
                && IsCountdownOver(frame, raceGameModeManager))
            {
                campaignRaceManager->StartedTimer = false;
                campaignRaceManager->CurrentMatchTimer = 0;

                frame.Events.RestartLapsRace();
            }
        }

        /// <summary>
        /// Once the return-to-menu countdown ends, clears LoadingFinished, sets the state to
        /// Undefined, removes the slowdown and stops the timer. It then reports the elapsed time
        /// for saving before raising the finish and chapter events.
        /// </summary>
        public override unsafe void OnRaceFinishedUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            if (IsCountdownOver(frame, raceGameModeManager))
            {
                frame.Global->LoadingFinished = false;

                raceGameModeManager->CurrentState = RaceState.Undefined;
                GameTimeManager.RemoveSpeedModifier(frame, SlowdownTimeModifier.ID.Hash);

                if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager))
                {
                    campaignRaceManager->StartedTimer = false;

                    frame.Events.SaveChapterBestTime(campaignRaceManager->CurrentMatchTimer);
                }

                frame.Events.NotifyMatchFinished();

                frame.Events.CampaignChapterCompleted();
            }
        }
    }
}
