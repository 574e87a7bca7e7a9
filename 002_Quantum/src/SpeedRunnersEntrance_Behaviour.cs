/*
 * On entering the entrance state, resets a character's movement state: super speed, super boost
 * and its last boosting entity, hook pull, and the super-speed and big-air cooldowns. On exit, it
 * starts the item-use cooldown at the round-start value from the settings.
 */
namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// SpeedRunnersEntrance Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class SpeedRunnersEntrance_Behaviour : Quantum.StateBehaviour
	{
		protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
			{
				character->HasSuperSpeed = false;
				character->IsInSuperBoost = false;
				character->LastSuperBoostEntity = EntityRef.None;
				character->PulledByHook = false;
			}

			// Each reset depends on its own component: a character without PlayerStats still has
			// its flags cleared, and stats are zeroed even without a SpeedRunnersCharacter.
			if (EntityUtils.TryGetPlayerStats(frame, targetEntityData.Entity, out var playerStats))
			{
				playerStats->SuperSpeedCooldownFrames = 0;
				playerStats->BigAirCooldownFrames = 0;
			}
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
			{
				var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
				character->ItemUseCooldownFrames = speedRunnersSettings.RoundStartItemUseCooldownFrames;
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) { }
	}
}
