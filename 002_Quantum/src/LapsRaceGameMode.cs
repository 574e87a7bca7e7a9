/*
 * Runs a plain laps race: knockouts send a character through respawn to idle, blastzone entry is
 * refused, and the first character whose Laps counter reaches LapsToFinish ends the match. Match
 * end moves straight to RaceFinished and a match victory for the winner, whether player or NPC.
 */
namespace Quantum
{
    using Photon.Deterministic;
    using Quantum.Core;

    [System.Serializable]
    public class LapsRaceGameMode : RaceGameMode
    {
        /// <summary>
        /// Compared with the character's Laps counter after each completed lap; 3 means the third
        /// completed lap ends the match.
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
        /// Moves the character through RespawnState straight to IdleState; entities without a
        /// character component or state machine are ignored.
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
        /// Freezes input and NPCs, slows time, sets the winner's RoundsWon to 3, removes items
        /// flagged DestroyOnRoundEnd, and moves straight to RaceFinished with no round-wait branch,
        /// so the first finisher wins the match.
        /// </summary>
        public override unsafe void OnMatchEnd(Frame frame)
        {
            DisablePlayersInput(frame);
            DisableNPCs(frame);

            var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

            var matchWinner = GetWinnerCharacter(frame);

            // Set the round win count
            if (EntityUtils.TryGetPlayerStats(frame, matchWinner, out var playerStats))
            {
                playerStats->RoundsWon = 3;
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
                raceModeManager->CurrentState = RaceState.RaceFinished;
                raceModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;

                GeneralCharacterEvents.OnMatchVictory(frame, matchWinner);

                frame.Events.NotifyRaceEnd(frame);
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
        /// Ignores lap completions once the race is in RaceFinished, so later completions cannot
        /// call OnMatchEnd a second time.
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
    }
}
