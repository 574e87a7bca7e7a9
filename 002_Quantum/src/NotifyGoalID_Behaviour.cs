/*
 * When executed during a MechanicTutorialGameMode, clears each listed goal in that mode by its
 * hash; under any other game mode, or when no game mode is found, it does nothing.
 */
using Photon.Deterministic;

namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// NotifyGoalID Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class NotifyGoalID_Behaviour : Quantum.StateBehaviour
	{
		public HashString[] GoalIDs = new HashString[0];

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			var config = frame.SimulationConfig;
			if (config.TryGetGameMode(frame, out var gameMode) && gameMode is MechanicTutorialGameMode tutorialGameMode)
			{
				// Goals are cleared in array order; an empty GoalIDs array clears none.
				for (int i = 0; i < GoalIDs.Length; i++)
				{
					tutorialGameMode.ClearGoal(frame, GoalIDs[i].Hash);
				}
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}
}
