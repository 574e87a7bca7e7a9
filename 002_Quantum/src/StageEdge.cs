/*
 * Component for a stage edge holding its side, an active flag and a grabbed entity reference
 * hidden from the inspector. All three fields are folded into a hash seeded with 1039.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	[StructLayout(LayoutKind.Explicit)]
	public unsafe partial struct StageEdge : IComponent {
		[FieldOffset(0)]
		public EdgeSide EdgeSide;
		[FieldOffset(4)]
		public QBoolean Active;
		[FieldOffset(8)]
		[HideInInspector]
		public EntityRef GrabbedEntity;
		public override int GetHashCode() {
			unchecked {
				var hash = 1039;
				hash = hash * 31 + Active.GetHashCode();
				hash = hash * 31 + (int)EdgeSide;
				hash = hash * 31 + GrabbedEntity.GetHashCode();
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
