/*
 * Asset for a pickup item holding its button use mode, auto-use and infinite-use flags, charge
 * speed and an array of usage steps. Use runs the step indexed by the character's item use count.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Inspector;
  using System;
  using Byte = System.Byte;
  using Int32 = System.Int32;
	
	[Serializable]
	public class PickupItemUsageData : AssetObject {

		public ItemButtonUseMode ButtonUseMode;
		public Boolean AutoUseOnFullCharge;
		public Boolean HasInfiniteUses;

		public unsafe void Use(Frame frame, EntityRef fromEntity) {
			if (EntityUtils.TryGetSpeedRunnersCharacter(frame, fromEntity, out SpeedRunnersCharacter* characterInfo)) {
				// A count outside the array runs nothing; for example, ItemUses 3 with three
				// usages skips execution.
				if (characterInfo->ItemUses >= 0 && characterInfo->ItemUses < Usages.Length) {
					Usages[characterInfo->ItemUses].Execute(frame, fromEntity);
				}
			}
			else {//in case it is an NPC, character has no 0 items
				Usages[0].Execute(frame, fromEntity);
			}
		}

		public PickupItemUsage[] Usages = new PickupItemUsage[0];

		public FP ChargePowerIncreaseSpeed = 1;
	}
}
