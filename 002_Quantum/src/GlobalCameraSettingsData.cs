/*
 * Camera settings shared across stages. A HUDSaveSpaceMultiplier of zero makes the HUD multiplier
 * 0.
 */
namespace Quantum {
	using Photon.Deterministic;
	using System;
	
	[Serializable]
	public class GlobalCameraSettingsData : AssetObject {
		public FP FOV;
		
		public FP EntityMarginOffset = 2;

		public FP HUDSaveSpaceMultiplier = 6;
	}
}
