/*
 * Per-match rule settings. Campaign OnMatchEnd compares a winner's RoundsWon against RoundsAmount.
 */
namespace Quantum {

    using System.Collections.Generic;
    using Photon.Deterministic;

	[System.Serializable]
	public class MatchRules {
		public int RoundsAmount;
		public int MatchTimer;
		public int KnockDownsDelay;
		public int StageItemUseDelay;
		public HashString GameMode;
		public bool TeamsActive;
		public bool FriendlyFire;
		public List<int> ActiveItems = new List<int>();
	}
}
