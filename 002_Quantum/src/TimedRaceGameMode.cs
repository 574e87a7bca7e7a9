/*
 * Runs a race against a countdown match timer. When loading finishes, the timer is set from
 * MatchTimer in the runtime match rules. Each playing update subtracts unscaled delta time and
 * reports the value to the view. When the timer reaches zero, the last player is knocked out and
 * the timer restarts from KnockDownsDelay. When the countdown-over hook runs, the timer is set
 * from KnockDownsDelay if more than one character has won a round, and from MatchTimer otherwise.
 */
using Photon.Deterministic;
using System.Collections.Generic;

namespace Quantum
{
	[System.Serializable]
	public unsafe class TimedRaceGameMode : RaceGameMode
	{
		public override void OnLoadingFinished(Frame frame)
		{
			base.OnLoadingFinished(frame);

			if (!RaceGameMode.TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager))
			{
				return;
			}

			//Initial time
			raceGameModeManager->CurrentMatchTimer = (FP)frame.RuntimeConfig.MatchRules.MatchTimer;
		}

		public override void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
		{
			base.OnPlayingUpdate(frame, raceGameModeManager);

			// IsRaceCountdownOver also decrements the timer, so it must run once per update. For
			// example, a timer of 0.01 minus a delta of about 0.0167 gives about -0.0067, which
			// triggers a knockout, and the overshoot is discarded by the reset.
			if (IsRaceCountdownOver(frame, raceGameModeManager))
			{
				KnockOutLastPlayer(frame);
				//After knock down deadline
				raceGameModeManager->CurrentMatchTimer = (FP)frame.RuntimeConfig.MatchRules.KnockDownsDelay;
			}
		}

		public override void OnCountdownUpdateOver(Frame frame, RaceGameModeManager* raceGameModeManager)
		{
			base.OnCountdownUpdateOver(frame, raceGameModeManager);

			// Only characters with PlayerStats and RoundsWon above zero are counted. With two
			// players at 1 and 0 rounds, winners is 1, so MatchTimer is used.
			int winners = 0;

			List<EntityRef> players = CharacterUtils.GetAllPlayableCharacters(frame);
			for (int i = 0; i < players.Count; i++)
			{
				if (EntityUtils.TryGetPlayerStats(frame, players[i], out PlayerStats* playerStats))
				{
					if (playerStats->RoundsWon > 0)
					{
						winners++;
					}
				}
			}

			if (winners > 1)
			{
				//After knock down deadline
				raceGameModeManager->CurrentMatchTimer = (FP)frame.RuntimeConfig.MatchRules.KnockDownsDelay;
			}
			else
			{
				raceGameModeManager->CurrentMatchTimer = (FP)frame.RuntimeConfig.MatchRules.MatchTimer;
			}
		}

		public override void OnMatchEnd(Frame frame)
		{
			base.OnMatchEnd(frame);
			frame.Events.ResetRaceTimer();
		}

		private bool IsRaceCountdownOver(Frame frame, RaceGameModeManager* raceGameModeManager)
		{
			// The decrement uses unscaled delta time, so changes to the game speed do not change
			// how fast the timer runs.
			raceGameModeManager->CurrentMatchTimer -= GameTimeManager.UnscaledDeltaTime(frame);
			//Update UI
			frame.Events.TimeRaceTimer(raceGameModeManager->CurrentMatchTimer);
			//On match time end
			if (raceGameModeManager->CurrentMatchTimer <= 0)
			{
				return true;
			}
			return false;
		}
	}
}
