/*
 * Runs a non-campaign race with periodic stage hazards. Each cycle waits StartHazardsTimer, takes
 * a spawn direction from the spawn area containing the camera centre, raises a warning for
 * HazardsIncomingTimer, then fires AmountOfHazardsToSpawn activations through the
 * GameModeItemAutoTrigger. The configured values live on the game mode and are copied into the
 * HazardsRaceGameModeManager component at StartMatch and by ResetRoundTimers. OnMatchEnd calls
 * ResetRoundTimers after the base round handling, so each round begins a fresh cycle.
 */
namespace Quantum
{
    using System.Collections.Generic;
    using Photon.Deterministic;
    using Core;

    [System.Serializable]
    public class HazardsRaceGameMode : RaceGameMode
    {
        /// <summary>
        /// Entity asset spawned once at match start, only when the reference resolves.
        /// </summary>
        public AssetRefGameEntityData ItemSpawner;
        /// <summary>
        /// Value the manager's cooldown is re-armed to after each trigger attempt once the warning
        /// has expired.
        /// </summary>
        public FP ItemSpawnCooldown;
        public FP StartHazardsTimer;
        public FP HazardsIncomingTimer;
        /// <summary>
        /// Activations per cycle, decremented by one per trigger; reaching zero or less starts a
        /// new cycle.
        /// </summary>
        public FP AmountOfHazardsToSpawn;
        /// <summary>
        /// Hazard ids; the entry at RandomHazardIndex feeds both the warning and the activations of
        /// a cycle.
        /// </summary>
        public List<HashString> HazardsList;
        
        /// <summary>
        /// Copied into the manager at StartMatch, so matches begin with no warning active and no
        /// direction locked.
        /// </summary>
        private bool HazardsWarningActive = false;
        private bool SpawnDirectionSet = false;

        /// <summary>
        /// Seeds the manager with the configured timers, a random hazard index and a LeftToRight
        /// default direction, then spawns the item spawner. TryFindManager creates the manager if
        /// needed.
        /// </summary>
        protected override unsafe void StartMatch(Frame frame)
        {
            base.StartMatch(frame);

            if (TryFindManager(frame, out var hazardsRaceManager))
            {
                hazardsRaceManager->CurrentHazardsTimer = StartHazardsTimer;
                hazardsRaceManager->HazardsWarningTimer = HazardsIncomingTimer;
                hazardsRaceManager->AmountOfHazardsToSpawn = AmountOfHazardsToSpawn;
                hazardsRaceManager->RandomHazardIndex = MathUtils.Random(frame, 0, HazardsList.Count - 1);
                hazardsRaceManager->SpawnDirection = HazardSpawnDirection.LeftToRight;
                hazardsRaceManager->HazardsWarningActive = HazardsWarningActive;
                hazardsRaceManager->SpawnDirectionSet = SpawnDirectionSet;
            }

            if (!RaceGameMode.TryFindRaceModeManager(frame, out var raceModeManager))
            {
                return;
            }

            if (frame.TryFindAsset(ItemSpawner,out GameEntityData itemSpawnerData))
            {
                itemSpawnerData.Spawn(frame, 0);
            }
        }

        /// <summary>
        /// Hides the hazard indicators on every round-wait tick, so a warning raised just before
        /// the round ended does not stay on screen.
        /// </summary>
        public override unsafe void OnRoundWaitUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            frame.Events.HideHazardsIndicators();
            base.OnRoundWaitUpdate(frame, raceGameModeManager);
        }

        /// <summary>
        /// Runs the hazard cycle each Playing tick after the base logic: a start delay, a one-time
        /// warning while HazardsWarningTimer runs down, then activations every ItemSpawnCooldown
        /// until the count is spent. Example: with three hazards, the third activation calls
        /// ResetRoundTimers and the start delay begins again.
        /// </summary>
        public override unsafe void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
        {
            base.OnPlayingUpdate(frame, raceGameModeManager);

            if (!TryFindManager(frame, out var hazardsRaceManager))
            {
                return;
            }

            if (!frame.TryResolveList(hazardsRaceManager->HazardSpawnAreaList, out var hazardSpawnAreaList))
            {
                return;
            }

            FP deltaTime = GameTimeManager.DeltaTime(frame);

            // Only decremented while positive; at zero or below, the phases below run every tick
            // until a reset.
            if (hazardsRaceManager->CurrentHazardsTimer > 0) hazardsRaceManager->CurrentHazardsTimer -= deltaTime;
            if (hazardsRaceManager->CurrentHazardsTimer <= 0)
            {
                if (CameraManager.TryFind(frame, out var cameraManager))
                {
                    for(int i = 0; i < hazardSpawnAreaList.Count; ++i)
                    {
                        EntityRef entity = hazardSpawnAreaList[i];
                        
                        if (EntityUtils.TryGetStageHazardSpawnArea(frame, entity, out var hazardSpawnArea))
                        {
                            // The first listed area containing the camera centre locks the
                            // direction for this cycle; with no match, the previous direction is
                            // kept.
                            if (IsInside(cameraManager->CameraRect.Center, hazardSpawnArea->TopLeft, hazardSpawnArea->BottomRight)
                                && !hazardsRaceManager->SpawnDirectionSet)
                            {
                                hazardsRaceManager->SpawnDirection = hazardSpawnArea->SpawnDirection;
                                hazardsRaceManager->SpawnDirectionSet = true;
                            }
                        }
                    }
                    
                }

                if (!hazardsRaceManager->HazardsWarningActive)
                {
                    // Directions not listed in the switch leave the index at 0.
                    int index = 0;

                    //Convert Spawn direction to index
                    switch (hazardsRaceManager->SpawnDirection)
                    {
                        case HazardSpawnDirection.LeftToRight: index = 0;break;
                        case HazardSpawnDirection.TopToBottom: index = 1;break;
                        case HazardSpawnDirection.RightToLeft: index = 2;break;
                    }

                    frame.Events.HazardsIncoming(HazardsList[(int)hazardsRaceManager->RandomHazardIndex], index);
                    hazardsRaceManager->HazardsWarningActive = true;
                }

                // Strictly negative: a warning timer landing on exactly zero takes one more tick.
                if (hazardsRaceManager->HazardsWarningTimer < 0)
                {
                    // This cooldown on the manager is not reset between cycles, so it carries over
                    // from the last trigger.
                    hazardsRaceManager->ItemSpawnCooldown -= deltaTime;
                    if (hazardsRaceManager->ItemSpawnCooldown <= 0)
                    {
                        // Re-armed even if no auto trigger exists; then no hazard is counted and
                        // the next attempt waits a full cooldown.
                        hazardsRaceManager->ItemSpawnCooldown = ItemSpawnCooldown;
                        if (TryFindGameModeItemAutoTrigger(frame, out var autoTrigger))
                        {
                            frame.Events.HideHazardsIndicators();
                            autoTrigger->ActivateHazardsRace(frame, hazardsRaceManager->SpawnDirection, HazardsList[(int)hazardsRaceManager->RandomHazardIndex]);
                            hazardsRaceManager->AmountOfHazardsToSpawn -= 1;
                            if (hazardsRaceManager->AmountOfHazardsToSpawn <= 0)
                            {
                                ResetRoundTimers(frame);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    hazardsRaceManager->HazardsWarningTimer -= deltaTime;
                }
            }
        }

        /// <summary>
        /// Starts a new cycle with a fresh random hazard index; SpawnDirection and the manager's
        /// ItemSpawnCooldown are kept.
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
        /// Inclusive test with the top edge at the larger Y: TopLeft (0, 10) and BottomRight (20,
        /// 0) contain (5, 5) but not (5, 12).
        /// </summary>
        public bool IsInside(FPVector2 pt, FPVector2 TopLeft, FPVector2 BottomRight)
        {
            return pt.X <= BottomRight.X &&
                    pt.X >= TopLeft.X &&
                    pt.Y <= TopLeft.Y &&
                    pt.Y >= BottomRight.Y;
        }

        /// <summary>
        /// Finds the manager or, when none exists, creates an entity with a default one and
        /// searches again.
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
        /// Finds the first auto trigger without creating one; returns false when none is present.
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
        /// Lets the base class end the round, then clears the race timer and indicators and
        /// restarts the hazard cycle.
        /// </summary>
        public override void OnMatchEnd(Frame frame)
        {
            base.OnMatchEnd(frame);
            frame.Events.ResetRaceTimer();
            frame.Events.HideHazardsIndicators();
            ResetRoundTimers(frame);
        }

    }
}
