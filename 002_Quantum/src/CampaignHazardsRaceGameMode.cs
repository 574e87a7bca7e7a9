/*
 * Runs a campaign race in which, after a start delay, the stage warns of an incoming hazard and
 * then fires that hazard several times, while a campaign match timer records the chapter time.
 * Configured values on the game mode are copied into a HazardsRaceGameModeManager component at
 * StartMatch and again by ResetRoundTimers. OnPlayingUpdate counts those copies down each tick,
 * takes a spawn direction from the spawn area holding the camera centre, raises the warning once,
 * and calls the GameModeItemAutoTrigger until the hazard count runs out, which starts a new cycle.
 * OnMatchEnd chooses between another round, a restart after an NPC wins, or finishing the chapter,
 * and OnRaceFinishedUpdate reports the time once the final countdown ends.
 */
namespace Quantum
{
    using System.Collections.Generic;
    using Core;
    using Photon.Deterministic;

    [System.Serializable]
    public class CampaignHazardsRaceGameMode : CampaignRaceGameMode
    {
        /// <summary>
        /// Entity asset spawned once in StartMatch through frame.TryFindAsset; nothing is spawned
        /// if the reference does not resolve.
        /// </summary>
        public AssetRefGameEntityData ItemSpawner;
        /// <summary>
        /// Value the manager's ItemSpawnCooldown is re-armed to after each trigger attempt, which
        /// sets the gap between hazard activations once the warning has run out.
        /// </summary>
        public FP ItemSpawnCooldown;
        /// <summary>
        /// Delay, counted down with the scaled frame delta, before each cycle's warning is raised;
        /// copied into CurrentHazardsTimer at match start and on every reset.
        /// </summary>
        public FP StartHazardsTimer;
        /// <summary>
        /// How long the warning lasts before activations begin; copied into HazardsWarningTimer,
        /// which must drop strictly below zero before the first trigger.
        /// </summary>
        public FP HazardsIncomingTimer;
        /// <summary>
        /// Number of activations per cycle, held as FP and decremented by one per trigger; when the
        /// manager's copy reaches zero or less, ResetRoundTimers starts the next cycle.
        /// </summary>
        public FP AmountOfHazardsToSpawn;
        /// <summary>
        /// Candidate hazard ids; one entry per cycle is chosen through RandomHazardIndex and passed
        /// to both the warning event and the activation, so the warning names the hazard that is
        /// later fired.
        /// </summary>
        public List<HashString> HazardsList;

        /// <summary>
        /// Only copied into the manager by StartMatch, so a match starts with no warning shown and
        /// no direction chosen; ResetRoundTimers writes false directly.
        /// </summary>
        private bool HazardsWarningActive = false;
        private bool SpawnDirectionSet = false;

        /// <summary>
        /// Seeds the hazard cycle state on the manager, then spawns the item spawner entity with
        /// argument 0. TryFindManager creates the manager entity when none exists, so the seeding
        /// also works on a stage without one.
        /// </summary>
        public override unsafe void StartMatch(Frame frame)
        {
            base.StartMatch(frame);

            if (TryFindManager(frame, out var hazardsRaceManager))
            {
                hazardsRaceManager->CurrentHazardsTimer = StartHazardsTimer;
                hazardsRaceManager->HazardsWarningTimer = HazardsIncomingTimer;
                hazardsRaceManager->AmountOfHazardsToSpawn = AmountOfHazardsToSpawn;
                hazardsRaceManager->RandomHazardIndex = MathUtils.Random(frame, 0, HazardsList.Count - 1);
                // Each match starts from LeftToRight; OnPlayingUpdate replaces this once the
                // camera centre lies inside a spawn area.
                hazardsRaceManager->SpawnDirection = HazardSpawnDirection.LeftToRight;
                hazardsRaceManager->HazardsWarningActive = HazardsWarningActive;
                hazardsRaceManager->SpawnDirectionSet = SpawnDirectionSet;
            }

            if (!RaceGameMode.TryFindRaceModeManager(frame, out var raceModeManager))
            {
                return;
            }

            if (frame.TryFindAsset(ItemSpawner, out GameEntityData itemSpawnerData))
            {
                itemSpawnerData.Spawn(frame, 0);
            }
        }

        /// <summary>
        /// Runs each tick of the Playing state after the base race logic. The hazard cycle has
        /// three phases: CurrentHazardsTimer counts down, then the warning is raised once while
        /// HazardsWarningTimer counts down, then an activation is attempted every ItemSpawnCooldown
        /// until AmountOfHazardsToSpawn is used up. Example with StartHazardsTimer 5,
        /// HazardsIncomingTimer 2 and three hazards: after about 5 time units the warning shows,
        /// about 2 later activations begin, and the third one calls ResetRoundTimers, which
        /// restarts the 5-unit wait.
        /// </summary>
        public override unsafe void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            base.OnPlayingUpdate(frame, raceGameModeManager);

            if (!TryFindManager(frame, out var hazardsRaceManager))
            {
                return;
            }

            // If the manager or its spawn area list cannot be resolved the method returns here,
            // which also skips the campaign match timer advance at the end of the method.
            if (!frame.TryResolveList(hazardsRaceManager->HazardSpawnAreaList, out var hazardSpawnAreaList))
            {
                return;
            }

            FP deltaTime = GameTimeManager.DeltaTime(frame);

            // The timer is only decremented while positive, so once it reaches zero or below it
            // stays there and the block below runs on every tick until ResetRoundTimers restores
            // it.
            if (hazardsRaceManager->CurrentHazardsTimer > 0) hazardsRaceManager->CurrentHazardsTimer -= deltaTime;
            if (hazardsRaceManager->CurrentHazardsTimer <= 0)
            {
                if (CameraManager.TryFind(frame, out var cameraManager))
                {
                    // Every spawn area is checked, but SpawnDirectionSet lets the first area in
                    // list order that contains the camera centre win, and the direction then stays
                    // fixed for the rest of the cycle. If the centre lies in no area, the
                    // direction from StartMatch or from the previous cycle is kept.
                    for (int i = 0; i < hazardSpawnAreaList.Count; ++i)
                    {
                        EntityRef entity = hazardSpawnAreaList[i];

                        if (EntityUtils.TryGetStageHazardSpawnArea(frame, entity, out var hazardSpawnArea))
                        {
                            if (IsInside(cameraManager->CameraRect.Center, hazardSpawnArea->TopLeft, hazardSpawnArea->BottomRight)
                                && !hazardsRaceManager->SpawnDirectionSet)
                            {
                                hazardsRaceManager->SpawnDirection = hazardSpawnArea->SpawnDirection;
                                hazardsRaceManager->SpawnDirectionSet = true;
                            }
                        }
                    }

                }

                // HazardsWarningActive makes the warning event fire once per cycle rather than on
                // every tick.
                if (!hazardsRaceManager->HazardsWarningActive)
                {
                    int index = 0;

                    // Maps the direction to the index passed to the HazardsIncoming event:
                    // LeftToRight 0, TopToBottom 1, RightToLeft 2; any other value leaves the
                    // index at 0.
                    switch(hazardsRaceManager->SpawnDirection)
                    {
                        case HazardSpawnDirection.LeftToRight: index = 0; break;
                        case HazardSpawnDirection.TopToBottom: index = 1; break;
                        case HazardSpawnDirection.RightToLeft: index = 2; break;
                    }

                    frame.Events.HazardsIncoming(HazardsList[(int)hazardsRaceManager->RandomHazardIndex], index);
                    hazardsRaceManager->HazardsWarningActive = true;
                }

                // The warning phase ends only when HazardsWarningTimer is strictly negative, so a
                // timer that lands exactly on zero needs one more tick.
                if (hazardsRaceManager->HazardsWarningTimer < 0)
                {
                    // The manager's cooldown is not set by StartMatch or ResetRoundTimers, so its
                    // value carries over from the last trigger into the next cycle.
                    hazardsRaceManager->ItemSpawnCooldown -= deltaTime;
                    if (hazardsRaceManager->ItemSpawnCooldown <= 0)
                    {
                        // The cooldown is re-armed even when no auto trigger exists; in that case
                        // no hazard is counted and the next attempt waits a full cooldown.
                        hazardsRaceManager->ItemSpawnCooldown = ItemSpawnCooldown;
                        if (TryFindGameModeItemAutoTrigger(frame, out var autoTrigger))
                        {
                            frame.Events.HideHazardsIndicators();
                            autoTrigger->ActivateHazardsRace(frame, hazardsRaceManager->SpawnDirection, HazardsList[(int)hazardsRaceManager->RandomHazardIndex]);
                            // Example: with AmountOfHazardsToSpawn 3 the copy goes 3, 2, 1, 0, and
                            // the third activation calls ResetRoundTimers, which clears the
                            // warning flag and the direction lock for the next cycle.
                            hazardsRaceManager->AmountOfHazardsToSpawn -= 1;
                            if (hazardsRaceManager->AmountOfHazardsToSpawn <= 0)
                            {
                                ResetRoundTimers(frame);
                            }
                        }
                    }
                }
                else
                {
                    hazardsRaceManager->HazardsWarningTimer -= deltaTime;
                }                
            }

            if (!GameTimeManager.TryFind(frame, out var gameTimeManager))
            {
                return;
            }

            // Advance match timer while not paused
            if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager)
                && campaignRaceManager->StartedTimer
                && !gameTimeManager->Paused)
            {
                // Uses UnscaledDeltaTime, unlike the hazard timers above, which use DeltaTime.
                campaignRaceManager->CurrentMatchTimer += GameTimeManager.UnscaledDeltaTime(frame);
            }
        }

        /// <summary>
        /// Restores the manager to the start of a hazard cycle and draws a new hazard index.
        /// SpawnDirection is kept until a spawn area sets a new one, and the manager's
        /// ItemSpawnCooldown is left unchanged.
        /// </summary>
        public unsafe void ResetRoundTimers(Frame frame)
        {
            if (!TryFindManager(frame, out var hazardsRaceManager))
            {
                return;
            }

            hazardsRaceManager->CurrentHazardsTimer = StartHazardsTimer;
            hazardsRaceManager->HazardsWarningTimer = HazardsIncomingTimer;
            hazardsRaceManager->AmountOfHazardsToSpawn = AmountOfHazardsToSpawn;
            hazardsRaceManager->RandomHazardIndex = MathUtils.Random(frame, 0, HazardsList.Count - 1);
            hazardsRaceManager->HazardsWarningActive = false;
            hazardsRaceManager->SpawnDirectionSet = false;
        }

        /// <summary>
        /// Inclusive point-in-rectangle test for a rectangle whose top edge has the larger Y.
        /// Example: TopLeft (0, 10) and BottomRight (20, 0) contain (5, 5) and the corner (20, 0),
        /// but not (5, 12).
        /// </summary>
        public bool IsInside(FPVector2 pt, FPVector2 TopLeft, FPVector2 BottomRight)
        {
            return pt.X <= BottomRight.X &&
                    pt.X >= TopLeft.X &&
                    pt.Y <= TopLeft.Y &&
                    pt.Y >= BottomRight.Y;
        }

        /// <summary>
        /// Returns the first HazardsRaceGameModeManager in the frame. When none exists it creates
        /// an entity, adds a default-constructed manager and searches again, so callers receive a
        /// manager created on demand.
        /// </summary>
        public static unsafe bool TryFindManager(Frame frame, out HazardsRaceGameModeManager* hazardsRaceManager)
        {
            var filter = frame.Filter<HazardsRaceGameModeManager>();

            if (filter.NextUnsafe(out var entity, out hazardsRaceManager))
            {
                return true;
            }

            var raceCharacterManagerEntity = frame.Create();
            frame.Set(raceCharacterManagerEntity, new HazardsRaceGameModeManager());

            return TryFindManager(frame, out hazardsRaceManager);
        }

        /// <summary>
        /// Returns the first GameModeItemAutoTrigger found; unlike TryFindManager it creates
        /// nothing, so the result is false when the stage has none.
        /// </summary>
        public static unsafe bool TryFindGameModeItemAutoTrigger(Frame frame, out GameModeItemAutoTrigger* autoTrigger)
        {
            var filter = frame.Filter<GameModeItemAutoTrigger>();

            if (filter.NextUnsafe(out var entity, out autoTrigger))
            {
                return true;
            }

            return false;
        }

        public override unsafe void OnLoadingFinished(Frame frame)
        {
            base.OnLoadingFinished(frame);

            // Initialize RaceGameModeManager
            RaceGameMode.TryFindRaceModeManager(frame, out var raceGameModeManager);
        }

        /// <summary>
        /// Ends a round by freezing input and NPCs, slowing time, resetting the blastzone,
        /// crediting the winner with a round and removing items marked DestroyOnRoundEnd. It then
        /// picks the next state: another round while the winner's RoundsWon is below
        /// MatchRules.RoundsAmount, a full restart with the match timer zeroed if an NPC reaches
        /// it, or RaceFinished if a player does. Example with RoundsAmount 3: a player going from 2
        /// to 3 wins finishes the chapter, while going from 1 to 2 only waits for the next round.
        /// </summary>
        public override unsafe void OnMatchEnd(Frame frame)
        {
            DisablePlayersInput(frame);
            DisableNPCs(frame);

            var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            // OnRaceFinishedUpdate removes this modifier by its ID hash.
            GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

            // Reset blastzone
            if (SpeedRunnersBlastzone.TryFind(frame, out var blastzone))
            {
                blastzone->IsInSuddenDeath = false;
                blastzone->ResetBlastzone(frame);
            }

            // playerStats stays null below when the winner has no PlayerStats.
            var matchWinner = GetWinnerCharacter(frame);

            // Add a round win count
            if (EntityUtils.TryGetPlayerStats(frame, matchWinner, out var playerStats))
            {
                playerStats->RoundsWon++;
            }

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
                // A winner without PlayerStats counts as not having enough rounds, so the
                // round-wait branch runs and the message shows 0 wins.
                if (playerStats == null || playerStats->RoundsWon < frame.RuntimeConfig.MatchRules.RoundsAmount)
                {
                    raceModeManager->CurrentState = RaceState.RoundWait;
                    raceModeManager->CurrentCountdown = WaitTimeBetweenRounds;

                    GeneralCharacterEvents.OnRoundVictory(frame, matchWinner);

                    frame.Events.ShowRaceRoundEndMessage(matchWinner, playerStats != null ? playerStats->RoundsWon : 0);
                }
                else
                {
                    // An NPC reaching the round target does not complete the chapter: the match
                    // timer is zeroed and events tell listeners to restart the hazards race.
                    if (EntityUtils.IsCharacterNPC(frame, matchWinner))
                    {
                        raceModeManager->CurrentState = RaceState.RoundWait;
                        raceModeManager->CurrentCountdown = WaitTimeBetweenRounds;

                        if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager))
                        {
                            campaignRaceManager->CurrentMatchTimer = 0;
                        }

                        frame.Events.HideHazardsIndicators();
                        frame.Events.RestartHazardsRace();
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

            // Runs after every branch above, so each round ends with the race timer event, hidden
            // indicators and a fresh hazard cycle.
            frame.Events.ResetRaceTimer();
            frame.Events.HideHazardsIndicators();
            ResetRoundTimers(frame);
        }

        /// <summary>
        /// Starts the campaign match timer when the pre-race countdown ends; OnPlayingUpdate
        /// advances it only while StartedTimer is set.
        /// </summary>
        public override unsafe void OnCountdownUpdateOver(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            base.OnCountdownUpdateOver(frame, raceGameModeManager);

            if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager))
            {
                campaignRaceManager->StartedTimer = true;
            }
        }

        /// <summary>
        /// Stops the match timer and hides the indicators on every round-wait tick before the base
        /// handling runs.
        /// </summary>
        public override unsafe void OnRoundWaitUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            if (CampaignRaceGameMode.TryFindManager(frame, out var campaignRaceManager))
            {
                campaignRaceManager->StartedTimer = false;
            }

            frame.Events.HideHazardsIndicators();
            base.OnRoundWaitUpdate(frame, raceGameModeManager);
        }

        /// <summary>
        /// After the final countdown, clears LoadingFinished, sets the race state to Undefined,
        /// removes the slowdown added in OnMatchEnd, stops the timer, and raises the best-time,
        /// finish and chapter-completed events.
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
