/*
 * Runs a campaign race whose match start waits on dialogue. OnInfoSetup resets the per-match flags
 * and plays the dialogue. OnCampaignDialogueFinished then lifts the dialogue speed modifier and
 * calls StartMatch. State shared across calls lives in one CampaignRaceGameModeManager component,
 * which TryFindManager creates on first use. The chapter timer runs from the end of the countdown
 * until the next round wait, skipping paused frames. It is reported as the chapter time when the
 * finished-race countdown expires. A human reaching the round target ends the chapter, while an
 * NPC reaching it restarts the match.
 */
namespace Quantum {

	using System.Collections.Generic;
	using Photon.Deterministic;

	[System.Serializable()]
	public class CampaignRaceGameMode : RaceGameMode {

		/// <summary>
		/// Handed to PlayCampaignDialogue in OnInfoSetup and removed by its ID hash in
		/// OnCampaignDialogueFinished.
		/// </summary>
		public GameSpeedModifier DialogueSpeedModifier = new GameSpeedModifier(new HashString("Dialogue"), FP._0, true, false);

		/// <summary>
		/// Returns the first manager found. When none exists, it creates an entity, adds the
		/// component and searches again, so every lookup in this class works on one lazily created
		/// manager.
		/// </summary>
		public unsafe static bool TryFindManager(Frame frame, out CampaignRaceGameModeManager* campaignManager) {
			ComponentFilter<CampaignRaceGameModeManager> filter = frame.Filter<CampaignRaceGameModeManager>();

			if (filter.NextUnsafe(out EntityRef entity, out campaignManager)) {
				return true;
			}

			EntityRef campaignModeManagerEntity = frame.Create();
			frame.Add<CampaignRaceGameModeManager>(campaignModeManagerEntity);

			return TryFindManager(frame, out campaignManager);
		}

		/// <summary>
		/// Answers false, so the match starts through StartMatch, which this class calls from
		/// OnCampaignDialogueFinished.
		/// </summary>
		protected override bool StartMatchAutomatically() {
			return false;
		}

		public virtual void StartMatch(Frame frame) {
			base.StartMatch(frame);
		}

		public unsafe void RestartMatch(Frame frame) {
			if (!TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				return;
			}

			// MatchCompleted makes the restart one-shot: further calls raise no event until
			// OnInfoSetup clears the flag for the next match.
			if (campaignManager->MatchCompleted) {
				return;
			}

			campaignManager->MatchCompleted = true;
			frame.Events.RestartCampaignMatch();
		}

		public override void OnLoadingFinished(Frame frame) {
			base.OnLoadingFinished(frame);

			frame.Events.CampaignMatchLoadedAndReady();
		}

		public unsafe void OnCampaignDialogueFinished(Frame frame) {
			if (!TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				return;
			}

			// The dialogue is over, so its speed modifier is taken off before the match begins.
			// The manager lookup above only gates this path.
			GameTimeManager.RemoveSpeedModifier(frame, DialogueSpeedModifier.ID.Hash);

			StartMatch(frame);
		}

		public unsafe void OnCampaignChapterFinished(Frame frame) {
			if (!TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				return;
			}

			frame.Events.CampaignChapterCompleted();
		}

		internal unsafe void OnInfoSetup(Frame frame, bool hasDialogue) {
			if (!TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				return;
			}

			// Both flags are reset before the dialogue plays, so RestartMatch can fire again in
			// this match.
			campaignManager->HasDialogue = hasDialogue;
			campaignManager->MatchCompleted = false;

			SpeedRunners.Classes.CampaignUtils.PlayCampaignDialogue(frame, this, hasDialogue, DialogueSpeedModifier);
		}

		public override unsafe void OnCountdownUpdateOver(Frame frame, RaceGameModeManager* raceGameModeManager) {
			base.OnCountdownUpdateOver(frame, raceGameModeManager);

			if (TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				// Chapter timing starts once the countdown ends.
				campaignManager->StartedTimer = true;
			}
		}

		public override unsafe void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager) {
			base.OnPlayingUpdate(frame, raceGameModeManager);

			if (!GameTimeManager.TryFind(frame, out GameTimeManager* gameTimeManager)) {
				return;
			}

			if (TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				// Grows by UnscaledDeltaTime only between the end of the countdown and the next
				// round wait, and never on paused frames.
				if (campaignManager->StartedTimer && !gameTimeManager->Paused) {
					campaignManager->CurrentMatchTimer += GameTimeManager.UnscaledDeltaTime(frame);
				}
			}
		}

		public override unsafe void OnRoundWaitUpdate(Frame frame, RaceGameModeManager* raceGameModeManager) {
			// Stops the timer during the wait between rounds; it resumes when the next countdown
			// ends.
			if (TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
				campaignManager->StartedTimer = false;
			}

			base.OnRoundWaitUpdate(frame, raceGameModeManager);
		}

		public override unsafe void OnMatchEnd(Frame frame) {
			DisablePlayersInput(frame);
			DisableNPCs(frame);

			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

			if (SpeedRunnersBlastzone.TryFind(frame, out SpeedRunnersBlastzone* speedRunnersBlastzone)) {
				speedRunnersBlastzone->IsInSuddenDeath = false;
				speedRunnersBlastzone->ResetBlastzone(frame);
			}

			EntityRef winnerCharacter = GetWinnerCharacter(frame);

			// If the winner has no PlayerStats, playerStats stays null below.
			if (EntityUtils.TryGetPlayerStats(frame, winnerCharacter, out PlayerStats* playerStats)) {
				// Counted before the round-target check below, so the win that reaches
				// RoundsAmount ends the match in this same call. With RoundsAmount 2, a player's
				// first win goes to RoundWait and the second goes to RaceFinished.
				playerStats->RoundsWon++;
			}

			// > Destroy Bonus Items
			ComponentFilter<SpeedRunnersItem> speedRunnersItemFilter = frame.Filter<SpeedRunnersItem>();

			// Only items flagged DestroyOnRoundEnd are removed; other items persist into the next
			// round.
			while (speedRunnersItemFilter.NextUnsafe(out var e, out SpeedRunnersItem* speedRunnersItem)) {
				if (speedRunnersItem->DestroyOnRoundEnd) {
					EntityUtils.DestroyEntity(frame, e);
				}
			}

			if (RaceGameMode.TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager)) {
				// > Config Next State Behaviour
				if (playerStats != null && playerStats->RoundsWon >= frame.RuntimeConfig.MatchRules.RoundsAmount) {

					// An NPC reaching the target does not end the chapter. The match timer is
					// zeroed and the campaign match restarts instead.
					if (EntityUtils.IsCharacterNPC(frame, winnerCharacter)) {
						// > Next Round
						raceGameModeManager->CurrentState = RaceState.RoundWait;
						raceGameModeManager->CurrentCountdown = WaitTimeBetweenRounds;

						if (TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
							campaignManager->CurrentMatchTimer = 0;
						}

						frame.Events.RestartCampaignMatch();
					} else {
						// > Return to Main Menu
						raceGameModeManager->CurrentState = RaceState.RaceFinished;
						raceGameModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;

						GeneralCharacterEvents.OnMatchVictory(frame, winnerCharacter);

						frame.Events.NotifyRaceEnd(frame);
					}						
				} else {
					// > Next Round
					raceGameModeManager->CurrentState = RaceState.RoundWait;
					raceGameModeManager->CurrentCountdown = WaitTimeBetweenRounds;
					GeneralCharacterEvents.OnRoundVictory(frame, winnerCharacter);
					// When the winner has no PlayerStats, the message carries a win count of 0.
					frame.Events.ShowRaceRoundEndMessage(winnerCharacter, playerStats != null ? playerStats->RoundsWon : default);
				}
			}

			frame.Events.ResetRaceTimer();
		}

		public override unsafe void OnRaceFinishedUpdate(Frame frame, RaceGameModeManager* raceGameModeManager) {
			if (IsCountdownOver(frame, raceGameModeManager)) {
				// > Set back Loading to continue the simulation
				frame.Global->LoadingFinished = false;

				// > Set back the current State to proceed with the new round
				raceGameModeManager->CurrentState = RaceState.Undefined;

				// Undoes the slowdown added in OnMatchEnd or OnCampaignForceWin.
				GameTimeManager.RemoveSpeedModifier(frame, SlowdownTimeModifier.ID.Hash);

				if (TryFindManager(frame, out CampaignRaceGameModeManager* campaignManager)) {
					campaignManager->StartedTimer = false;
					// The timer is stopped and its accumulated unscaled time is reported as the
					// chapter time before the completion events go out.
					frame.Events.SaveChapterBestTime(campaignManager->CurrentMatchTimer);
				}

				frame.Events.NotifyMatchFinished();
				frame.Events.CampaignChapterCompleted();
			}
		}

		/// <summary>
		/// Ends the chapter at once with a player victory. It repeats OnMatchEnd's shutdown steps,
		/// but the winner is the first entry from GetAllPlayableCharacters and the round target is
		/// not checked, so the race goes straight to RaceFinished.
		/// </summary>
		public unsafe void OnCampaignForceWin(Frame frame) {
			DisablePlayersInput(frame);
			DisableNPCs(frame);

			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

			if (SpeedRunnersBlastzone.TryFind(frame, out SpeedRunnersBlastzone* speedRunnersBlastzone)) {
				speedRunnersBlastzone->IsInSuddenDeath = false;
				speedRunnersBlastzone->ResetBlastzone(frame);
			}

			List<EntityRef> players = CharacterUtils.GetAllPlayableCharacters(frame);

			EntityRef winnerCharacter = players[0];

			if (EntityUtils.TryGetPlayerStats(frame, winnerCharacter, out PlayerStats* playerStats)) {
				playerStats->RoundsWon++;
			}

			// > Destroy Bonus Items
			ComponentFilter<SpeedRunnersItem> speedRunnersItemFilter = frame.Filter<SpeedRunnersItem>();

			while (speedRunnersItemFilter.NextUnsafe(out var e, out SpeedRunnersItem* speedRunnersItem)) {
				if (speedRunnersItem->DestroyOnRoundEnd) {
					EntityUtils.DestroyEntity(frame, e);
				}
			}

			if (RaceGameMode.TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager)) {
				// > Return to Main Menu
				raceGameModeManager->CurrentState = RaceState.RaceFinished;
				raceGameModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;

				GeneralCharacterEvents.OnMatchVictory(frame, winnerCharacter);

				frame.Events.NotifyRaceEnd(frame);
			}			

			frame.Events.ResetRaceTimer();
		}
	}
}
