/*
 * Player settings asset type with no fields or logic.
 */
using Photon.Deterministic;
using Quantum.Inspector;
using Byte = System.Byte;

namespace Quantum {
	[System.Serializable]
	public class PlayerSettings : AssetObject {
	}
}
