/*
 * Resolves a character's PlayerSettings. NPCs get the default NPC settings, and a StellarCharacter
 * with a valid PlayerRef gets that player's settings. Otherwise the method returns false with
 * null.
 */
namespace Quantum {

	using Photon.Deterministic;

	public static class PlayerUtils {

		public unsafe static bool TryGetPlayerSettings(Frame frame, EntityRef entity, out PlayerSettings playerSettings) {
			playerSettings = null;
			OnTryGetPlayerSettings(frame, entity, ref playerSettings);
			if (playerSettings != null) {
				return true;
			}

			if (EntityUtils.TryGetStellarCharacter(frame, entity, out StellarCharacter* sr_character)) {
				if (sr_character->PlayerRef.IsValid) {
					playerSettings = frame.GetPlayerData(sr_character->PlayerRef).PlayerSettings;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs first, so an NPC takes the default settings whenever they are non-null.
		/// </summary>
		private static void OnTryGetPlayerSettings(Frame frame, EntityRef entity, ref PlayerSettings playerSettings) {
			if (EntityUtils.IsCharacterSpeedRunnersNPC(frame, entity)) {
				playerSettings = frame.SimulationConfig.GetDefaultNPCPlayerSettings(frame);
			}
		}
	}
}
