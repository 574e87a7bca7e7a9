/*
 * Runs a solo race for training that times laps. When loading finishes, a manager entity is
 * created with HighestLap 1. The first completed lap starts timing, and each later completion that
 * raises the character's lap count emits the elapsed time and resets it. Time accumulates only
 * while the race is playing and the game is not paused. A knockout asks the view to restart the
 * match instead of running the base handling.
 */
using Photon.Deterministic;

namespace Quantum
{
	[System.Serializable]
	public unsafe class TrainingGameMode : RaceGameMode
	{
		/// <summary>
		/// Returns the first manager the filter yields and never creates one, so callers do nothing
		/// until OnLoadingFinished has run.
		/// </summary>
		public static bool TryFindTrainingModeManager(Frame frame, out TrainingGameModeManager* trainingManager)
		{
			ComponentFilter<TrainingGameModeManager> filter = frame.Filter<TrainingGameModeManager>();

			if (filter.NextUnsafe(out EntityRef entity, out trainingManager))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The base knockout logic is not called here; only the restart event is raised.
		/// </summary>
		public override void OnCharacterKnockOut(Frame frame, EntityRef entity)
		{
			frame.Events.RestartTrainingMatch();
		}

		public override void OnLapCompleted(Frame frame, EntityRef checkpointEntity, EntityRef characterEntity)
		{
			base.OnLapCompleted(frame, checkpointEntity, characterEntity);

			if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, characterEntity, out SpeedRunnersCharacter* character))
			{
				return;
			}

			if (TryFindTrainingModeManager(frame, out TrainingGameModeManager* trainingModeManager))
			{
				// At the first completion, timing starts. For example, with Laps 1, HighestLap
				// becomes 1 and LapTime becomes 0, and no event is sent.
				if (!trainingModeManager->StartedFirstLap)
				{
					trainingModeManager->StartedFirstLap = true;
					trainingModeManager->HighestLap = character->Laps;
					trainingModeManager->LapTime = FP._0;
				}
				else
				{
					// A completion is reported only when the lap count rises. With HighestLap 1
					// and Laps 2, the accumulated time is sent and LapTime restarts; a completion
					// with Laps 2 or lower does nothing.
					if (character->Laps > trainingModeManager->HighestLap)
					{
						FP oldTime = trainingModeManager->LapTime;
						trainingModeManager->HighestLap = character->Laps;
						trainingModeManager->LapTime = FP._0;

						frame.Events.OnLapFinished(oldTime, characterEntity);
					}
				}
			}
		}

		public override void OnLoadingFinished(Frame frame)
		{
			base.OnLoadingFinished(frame);

			// A new manager entity is created each time loading finishes, and StartedFirstLap
			// keeps its default false.
			EntityRef entity = frame.Create();

			frame.Set(entity, new TrainingGameModeManager()
			{
				HighestLap = 1,
				LapTime = FP._0
			});
		}

		public override void OnUpdate(Frame frame)
		{
			base.OnUpdate(frame);

			if (!TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager))
			{
				return;
			}

			if (raceGameModeManager->CurrentState != RaceState.Playing)
			{
				return;
			}

			if (!GameTimeManager.TryFind(frame, out GameTimeManager* gameTimeManager))
			{
				return;
			}

			//Increase lap time
			if (TryFindTrainingModeManager(frame, out TrainingGameModeManager* trainingModeManager))
			{
				// Nothing accumulates before the first lap completion, so time spent reaching the
				// first checkpoint is excluded.
				if (trainingModeManager->StartedFirstLap)
				{
					if (!gameTimeManager->Paused)
					{
						trainingModeManager->LapTime += GameTimeManager.UnscaledDeltaTime(frame);
					}
				}
			}
		}
	}
}
