/*
 * Component describing a spawn rectangle by its top-left and bottom-right corners plus a spawn
 * direction. All three fields feed a hash seeded with 1049 using the same multiply-by-31 pattern.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	[StructLayout(LayoutKind.Explicit)]
	public unsafe partial struct StageHazardSpawnArea : IComponent {
		[FieldOffset(0)]
		public HazardSpawnDirection SpawnDirection;
		[FieldOffset(8)]
		public FPVector2 BottomRight;
		[FieldOffset(24)]
		public FPVector2 TopLeft;
		public override int GetHashCode() {
			unchecked {
				var hash = 1049;
				hash = hash * 31 + BottomRight.GetHashCode();
				hash = hash * 31 + (int)SpawnDirection;
				hash = hash * 31 + TopLeft.GetHashCode();
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
