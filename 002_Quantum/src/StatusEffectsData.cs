/*
 * Registry that resolves the available status effect assets once and indexes them by NameId for
 * lookup.
 */
namespace Quantum {
    using System.Collections.Generic;

    using Photon.Deterministic;
	using System;
	
	[Serializable]
	public class StatusEffectsData : AssetObject {

		public AssetRefStatusEffectBase[] StatusEffectsAvailable;

		public bool Initialized { get; set; }
		
		public Dictionary<HashString, StatusEffectBase> StatusEffectsDict {get; set; }

		/// <summary>
		/// Later calls do nothing, so changes to StatusEffectsAvailable after the first call are
		/// ignored. Unresolved references are skipped. Dictionary.Add throws on a duplicate NameId,
		/// which leaves Initialized false.
		/// </summary>
		public void Init(Frame frame)
		{
			if (Initialized)
			{
				return;
			}

			StatusEffectsDict = new Dictionary<HashString, StatusEffectBase>();

			for (int i = 0; i < this.StatusEffectsAvailable.Length; ++i)
			{
				AssetRefStatusEffectBase statusEffectRef = this.StatusEffectsAvailable[i];
				
				if (frame.TryFindAsset(statusEffectRef, out StatusEffectBase loadedData)) {
					StatusEffectsDict.Add(loadedData.NameId, loadedData);
				}
			}
			
			Initialized = true;
		}
	}
}
