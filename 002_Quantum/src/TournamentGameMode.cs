/*
 * Runs a race mode that adds sudden-death rockets on top of the base race. Starting a match sets
 * the rocket and warning timers from the serialized fields, shows the countdown banner and spawns
 * the ItemSpawner entity. Each playing update counts the rocket timer down to zero. Once the blast
 * zone is in sudden death, the warning timer counts down next, and then the item trigger fires
 * repeatedly on ItemSpawnCooldown. Ending the match restores both timers.
 */
using Photon.Deterministic;

namespace Quantum
{
	[System.Serializable]
	public unsafe class TournamentGameMode : RaceGameMode
	{
		/// <summary>
		/// The entity asset is spawned once at match start, provided the asset resolves.
		/// </summary>
		public AssetRefGameEntityData ItemSpawner;
		public FP ItemSpawnCooldown;
		public FP StartRocketsTimer;
		/// <summary>
		/// StartRocketsTimer is the delay before the warning phase can begin, and
		/// RocketsIncomingTimer is the length of that warning.
		/// </summary>
		public FP RocketsIncomingTimer;

		protected override void StartMatch(Frame frame)
		{
			base.StartMatch(frame);

			if (TryFindManager(frame, out TournamentGameModeManager* tournamentManager))
			{
				tournamentManager->CurrentRocketsTimer = StartRocketsTimer;
				tournamentManager->RocketsWarningTimer = RocketsIncomingTimer;
			}

			frame.Events.ShowCountdownBannerAnimation();
			// If no race manager is found, the method returns before the item spawner is created.
			if (!RaceGameMode.TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager))
			{
				return;
			}

			if (frame.TryFindAsset(this.ItemSpawner, out GameEntityData gameEntityData))
			{
				gameEntityData.Spawn(frame, 0);
			}
		}

		public static bool TryFindGameModeItemAutoTrigger(Frame frame, out GameModeItemAutoTrigger* autoTrigger)
		{
			ComponentFilter<GameModeItemAutoTrigger> filter = frame.Filter<GameModeItemAutoTrigger>();

			if (filter.NextUnsafe(out EntityRef entity, out autoTrigger))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The manager is created on demand when none exists. The recursive call then finds the
		/// newly set component, so it returns true after at most one creation.
		/// </summary>
		public static bool TryFindManager(Frame frame, out TournamentGameModeManager* tournamentManager)
		{
			ComponentFilter<TournamentGameModeManager> filter = frame.Filter<TournamentGameModeManager>();

			if (filter.NextUnsafe(out EntityRef entity, out tournamentManager))
			{
				return true;
			}

			EntityRef tournamentModeManager = frame.Create();
			frame.Set(tournamentModeManager, new TournamentGameModeManager { });
			return TryFindManager(frame, out tournamentManager);
		}

		public override void OnLoadingFinished(Frame frame)
		{
			base.OnLoadingFinished(frame);

			RaceGameMode.TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager);
		}

		public override void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager)
		{
			base.OnPlayingUpdate(frame, raceGameModeManager);

			if (!TryFindManager(frame, out TournamentGameModeManager* tournamentManager))
			{
				return;
			}

			FP delta = GameTimeManager.UnscaledDeltaTime(frame);

			//Sudden deathrockets
			if (tournamentManager->CurrentRocketsTimer > FP._0)
			{
				tournamentManager->CurrentRocketsTimer -= delta;
			}

			if (!SpeedRunnersBlastzone.TryFind(frame, out SpeedRunnersBlastzone* blastZone))
			{
				return;
			}

			if (!blastZone->IsInSuddenDeath)
			{
				return;
			}

			// The warning timer is tested with less than zero, so a value of exactly 0 takes the
			// else branch once more. With a delta of 1/60, it goes from 0 to about -0.0167, and
			// item spawning begins on the next tick.
			if (tournamentManager->CurrentRocketsTimer <= FP._0)
			{
				//Rockets are incoming! Show warning now
				if (tournamentManager->RocketsWarningTimer < FP._0)
				{
					// A manager created by TryFindManager starts with ItemSpawnCooldown at zero,
					// so the first activation comes on the first tick after the warning ends;
					// after that, the activations are spaced by the configured field.
					tournamentManager->ItemSpawnCooldown -= delta;
					if (tournamentManager->ItemSpawnCooldown <= FP._0)
					{
						tournamentManager->ItemSpawnCooldown = ItemSpawnCooldown;
						//Activate item spawner in last place
						if (TryFindGameModeItemAutoTrigger(frame, out GameModeItemAutoTrigger* autoTrigger))
						{
							autoTrigger->Activate(frame);
						}
					}
				}
				else
				{
					tournamentManager->RocketsWarningTimer -= delta;
				}

				// The event is raised every tick of this phase, and it may carry a negative
				// warning value.
				frame.Events.RocketsIncoming(tournamentManager->RocketsWarningTimer);
			}
		}

		public override void OnMatchEnd(Frame frame)
		{
			base.OnMatchEnd(frame);

			if (TryFindManager(frame, out TournamentGameModeManager* tournamentManager))
			{
				// Only the two rocket timers are restored here; the manager's ItemSpawnCooldown
				// keeps its current value.
				tournamentManager->CurrentRocketsTimer = StartRocketsTimer;
				tournamentManager->RocketsWarningTimer = RocketsIncomingTimer;
			}

			frame.Events.ResetRaceTimer();
		}
	}
}
