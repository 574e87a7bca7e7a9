/*
 * Component describing a rectangular stage area by its top-left and bottom-right corners, each
 * stored at its own fixed offset, with both corners mixed into a hash seeded with 1033.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	[StructLayout(LayoutKind.Explicit)]
	public unsafe partial struct StageBounds : IComponent {
		[FieldOffset(0)]
		public FPVector2 BottomRight;
		[FieldOffset(16)]
		public FPVector2 TopLeft;
		public override int GetHashCode() {
			unchecked {
				var hash = 1033;
				hash = hash * 31 + BottomRight.GetHashCode();
				hash = hash * 31 + TopLeft.GetHashCode();
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
