/*
 * Component storing an accumulated stage frame time and the interval at which that time is
 * broadcast; both fields feed a hash seeded with 1061.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	public unsafe partial struct StageTimeline : IComponent {
		[FieldOffset(0)]
		public FP FrameCheckInterval;
		[FieldOffset(8)]
		public FP StageFrameTime;
		public override int GetHashCode() {
			unchecked {
				var hash = 1061;
				hash = hash * 31 + FrameCheckInterval.GetHashCode();
				hash = hash * 31 + StageFrameTime.GetHashCode();
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
