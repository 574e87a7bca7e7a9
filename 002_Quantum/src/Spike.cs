/*
 * Component holding one spike direction; its hash starts from the seed 1031 and mixes in the
 * direction's integer value.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	[StructLayout(LayoutKind.Explicit)]
	public unsafe partial struct Spike : IComponent {
		[FieldOffset(0)]
		public SpikeDirection Direction;
		public override int GetHashCode() {
			unchecked {
				var hash = 1031;
				hash = hash * 31 + (int)Direction;
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
