/*
 * Registry of game mode identifiers as HashString values, with a lookup from an integer hash to
 * the matching HashString. GetHashString builds a fresh 28-entry list on every call, Undefined and
 * Testing first and then the modes PopulateGameModes appends, and searches it through HashString.
 * Each of the 28 declared fields appears in that list exactly once.
 */
using System.Collections.Generic;

namespace Quantum
{
	public static class GameModeID
    {
        public static List<HashString> GetAllGameModes()
        {
            List<HashString> list = new List<HashString> { Undefined, Testing };
            PopulateGameModes(list);
            return list;
        }

        /// <summary>
        /// A new mode needs both a static field and an entry in this initializer, because the
        /// lookup searches only this list and never the fields themselves.
        /// </summary>
        private static void PopulateGameModes(List<HashString> list)
        {
            // List order follows this initializer, not the field declarations. For example,
            // TimedRace is sixth in the returned list but the eighth field declared.
            List<HashString> gameModes = new List<HashString>
            {
                Race, Training, RaceTutorial, TimedRace, TournamentMode, PlatformFight, LapsRace, Collectors, HazardsRace,
                BuildingSpeedTutorial, MaintainingSpeedTutorial, SwitchingDirectionsTutorial, ClimbingWallsTutorial,
                CratesAndBombsTutorial, GoldenHookTutorial, FreezeRayTutorial, RocketTutorial, FireBallTutorial, ShockwaveTutorial,
                CampaignRace, BossFight, EndlessFrog, EndlessFalcon, EscapeRoom, CampaignLapsRace, CampaignHazardsRace
            };
            list.AddRange(gameModes);
        }

        /// <summary>
        /// A new list is allocated on each call, so code that resolves hashes often pays that cost
        /// every time.
        /// </summary>
        public static HashString GetHashString(int hash)
        {
            List<HashString> allGameModes = GetAllGameModes();
            return HashString.GetHashStringFromList(allGameModes, hash);
        }

		public static HashString Race = new HashString("Race");
		public static HashString Training = new HashString("Training");
		public static HashString RaceTutorial = new HashString("RaceTutorial");
		public static HashString PlatformFight = new HashString("PlatformFight");
		public static HashString LapsRace = new HashString("LapsRace");
		public static HashString Collectors = new HashString("Collectors");
		public static HashString HazardsRace = new HashString("HazardsRace");
		public static HashString TimedRace = new HashString("TimedRace");
		/// <summary>
		/// This hash is built from the string Tournament, not from the field name TournamentMode,
		/// so anything that matches by string must use Tournament.
		/// </summary>
		public static HashString TournamentMode = new HashString("Tournament");
		public static HashString BuildingSpeedTutorial = new HashString("BuildingSpeedTutorial");
		public static HashString MaintainingSpeedTutorial = new HashString("MaintainingSpeedTutorial");
		public static HashString SwitchingDirectionsTutorial = new HashString("SwitchingDirectionsTutorial");
		public static HashString ClimbingWallsTutorial = new HashString("ClimbingWallsTutorial");
		public static HashString CratesAndBombsTutorial = new HashString("CratesAndBombsTutorial");
		public static HashString GoldenHookTutorial = new HashString("GoldenHookTutorial");
		public static HashString FreezeRayTutorial = new HashString("FreezeRayTutorial");
		public static HashString RocketTutorial = new HashString("RocketTutorial");
		public static HashString FireBallTutorial = new HashString("FireBallTutorial");
		public static HashString ShockwaveTutorial = new HashString("ShockwaveTutorial");
		public static HashString CampaignRace = new HashString("CampaignRace");
		public static HashString BossFight = new HashString("BossFight");
        public static HashString EscapeRoom = new HashString("EscapeRoom");
        public static HashString EndlessFalcon = new HashString("EndlessFalcon");
        public static HashString EndlessFrog = new HashString("EndlessFrog");
        public static HashString CampaignLapsRace = new HashString("CampaignLapsRace");
        public static HashString CampaignHazardsRace = new HashString("CampaignHazardsRace");
		/// <summary>
		/// Undefined and Testing are declared last yet come first in GetAllGameModes.
		/// </summary>
		public static HashString Undefined = new HashString("Undefined");
		public static HashString Testing = new HashString("Testing");
	}
}
