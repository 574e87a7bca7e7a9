/*
 * Shockwave component holding its entity, a power value and start and target positions at explicit
 * offsets, with a hash over all four.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct Shockwave : IComponent
	{
		[FieldOffset(0)]
		public EntityRef Entity;
		[FieldOffset(16)]
		public FPVector2 InitialPosition;
		[FieldOffset(8)]
		public FP Power;
		[FieldOffset(32)]
		public FPVector2 TargetPosition;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				// Fields enter the hash in declaration order, not offset order, starting from 983.
				var hash = 983;
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + InitialPosition.GetHashCode();
				hash = hash * 31 + Power.GetHashCode();
				hash = hash * 31 + TargetPosition.GetHashCode();
				return hash;
			}
		}
	}
}
