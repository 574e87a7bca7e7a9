/*
 * Asset holding a list of NPC difficulty data and a list of NPC item use data, with no logic.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Inspector;
  using System;
  using System.Collections.Generic;
  using Byte = System.Byte;
  using Int32 = System.Int32;
	
	[Serializable]
	public class NPCSettingsData : AssetObject {
		public List<NPCDifficultyData> DifficultyData;
		public List<NPCItemUseData> ItemUsageData;
	}
}
