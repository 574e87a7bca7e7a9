/*
 * Spawn point component with an ordering number, a facing direction, a QString128 ID and a
 * position kept out of the inspector.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;
	using Quantum.Inspector;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct SpawnPoint : IComponent
	{
		[FieldOffset(4)]
		public SpawnPointDirection FacingDirection;
		[FieldOffset(24)]
		public QString128 ID;
		[FieldOffset(0)]
		public Int32 Order;
		[FieldOffset(8)]
		[HideInInspector]
		public FPVector2 Position;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 997;
				// The facing enum is mixed in as its integer value, in a sequence seeded with 997.
				hash = hash * 31 + (int)FacingDirection;
				hash = hash * 31 + ID.GetHashCode();
				hash = hash * 31 + Order.GetHashCode();
				hash = hash * 31 + Position.GetHashCode();
				return hash;
			}
		}
	}
}
