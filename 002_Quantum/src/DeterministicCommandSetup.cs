using System.Collections.Generic;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum
{
	/// <summary>
	/// Provides a collection of factory objects used to instantiate and pool <see cref="DeterministicCommand"/> objects.
	/// </summary>
	public static class DeterministicCommandSetup
	{
		/// <summary>
		/// Gets all the deterministic command factory instances that will be used by a <see cref="QuantumGame"/> instance.
		/// </summary>
		/// <param name="gameConfig">The <see cref="RuntimeConfig"/> instance being used by the game.</param>
		/// <param name="simulationConfig">The <see cref="SimulationConfig"/> instance being used by the game.</param>
		/// <returns>An array of deterministic command factory instances.</returns>
		public static IDeterministicCommandFactory[] GetCommandFactories(RuntimeConfig gameConfig, SimulationConfig simulationConfig)
		{
			// The two built-in pools are added first, so they always lead the returned array.
			List<IDeterministicCommandFactory> allFactories = new List<IDeterministicCommandFactory>()
			{
				// This pool is always needed.
				DebugCommand.CreateCommand(),

				// Compound command used for combining multiple commands into one.
				new DeterministicCommandPool<CompoundCommand>()
			};

			// The game's commands follow the built-ins. Commands from the deprecated hook are
			// appended after them.
			AddCommandFactoriesUser(allFactories, gameConfig, simulationConfig);

			DeterministicCommand[] obsoleteCommands = CommandSetup.CreateCommands(gameConfig, simulationConfig);
			// A null or empty result from the deprecated hook adds nothing and logs no warning.
			if (obsoleteCommands != null && obsoleteCommands.Length > 0)
			{
				Log.Warn($"'{nameof(CommandSetup)}.{nameof(CommandSetup.CreateCommands)}' is now deprecated. Implement a partial declaration of '{nameof(DeterministicCommandSetup)}.{nameof(AddCommandFactoriesUser)}' instead, as shown on 'CommandSetup.User.cs' available on the SDK package." + "Command instances can be used as factories of their own type.");
				// Each command instance is added directly because it acts as the factory for its
				// own type.
				allFactories.AddRange(obsoleteCommands);
			}

			// The array keeps insertion order: the built-in pools, then the core commands, then
			// the additional commands, then the deprecated-hook commands.
			return allFactories.ToArray();
		}

		/// <summary>
		/// Adds the game's own command types to the command setup.
		/// </summary>
		/// <param name="factories">The command factories collection to populate.</param>
		/// <param name="gameConfig">The <see cref="RuntimeConfig"/> instance being used by the game.</param>
		/// <param name="simulationConfig">The <see cref="SimulationConfig"/> instance being used by the game.</param>
		private static void AddCommandFactoriesUser(ICollection<IDeterministicCommandFactory> factories, RuntimeConfig gameConfig, SimulationConfig simulationConfig)
		{
			// Core gameplay, pause, debug-stepping and entity commands. There is one instance per
			// command type, and each instance is the factory for its own type.
			factories.Add(new CommandSpawnPlayerCharacter());
			factories.Add(new CommandNotifyCharacterLoaded());
			factories.Add(new CommandFinishCharacterLoading());
			factories.Add(new CommandTogglePause());
			factories.Add(new CommandStopMatch());
			factories.Add(new CommandDestroyEntity());
			factories.Add(new CommandChangeCharacterState());
			factories.Add(new CommandApplyPosition());
			factories.Add(new CommandUpdateCameraPosition());
			factories.Add(new CommandStartFrameByFrame());
			factories.Add(new CommandStopFrameByFrame());
			factories.Add(new CommandAdvanceFrameByFrame());
			factories.Add(new CommandSpawnGameEntity());
			factories.Add(new CommandDespawnEntity());
			factories.Add(new CommandAttackEntity());
			factories.Add(new CommandResetEntityStatus());
			factories.Add(new CommandChangeEnergyBarAmount());
			factories.Add(new CommandForceReloadStateMachine());
			factories.Add(new CommandAddGameSpeedModifier());
			factories.Add(new CommandRemoveGameSpeedModifier());
			factories.Add(new CommandModifyPlayerDamage());

			// The additional commands are appended after the core list, so they always come later
			// in the returned array.
			AdditionalCommandsSetup(factories, gameConfig, simulationConfig);
		}

		/// <summary>
		/// Used to setup the additional game commands.
		/// </summary>
		private static void AdditionalCommandsSetup(ICollection<IDeterministicCommandFactory> factories, RuntimeConfig gameConfig, SimulationConfig simulationConfig)
		{
			// Dialogue, tutorial, campaign, NPC and modifier commands. They are added on every
			// call, with no condition on either config.
			factories.Add(new CommandDialogueFinished());
			factories.Add(new CommandSetupRaceTutorialInfo());
			factories.Add(new CommandSetupMechanicTutorialSection());
			factories.Add(new CommandEquipItem());
			factories.Add(new CommandToggleFlyMode());
			factories.Add(new CommandAddSpeedBoost());
			factories.Add(new CommandClearSpeedBoost());
			factories.Add(new CommandSpawnNPC());
			factories.Add(new CommandToggleBlastzone());
			factories.Add(new CommandApplyGameModifierOptions());
			factories.Add(new CommandDeletePlayerEntity());
			factories.Add(new CommandToggleNPCs());
			factories.Add(new CommandCampaignChapterFinished());
			factories.Add(new CommandCampaignDialogueFinished());
			factories.Add(new CommandSetupCampaignRaceLevelInfo());
			factories.Add(new CommandCampaignRestartMatch());
			factories.Add(new CommandSetupEscapeRoomCourse());
			factories.Add(new CommandSetupBossFightInfo());
			factories.Add(new CommandCampaignForceWin());
		}
	}
}
