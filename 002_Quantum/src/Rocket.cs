/*
 * Holds a rocket component's data at fixed byte offsets and hashes all four of its fields into one
 * value.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct Rocket : IComponent
	{
		[FieldOffset(0)]
		public EntityRef Entity;
		[FieldOffset(16)]
		public FP InterpolationSpeed;
		[FieldOffset(24)]
		public FP ReCheckTargetFrames;
		[FieldOffset(8)]
		public EntityRef Target;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 953;
				// Each field is folded in as hash*31 plus its own hash, starting from 953, and
				// unchecked lets the sum wrap on overflow.
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + InterpolationSpeed.GetHashCode();
				hash = hash * 31 + ReCheckTargetFrames.GetHashCode();
				hash = hash * 31 + Target.GetHashCode();
				return hash;
			}
		}
	}
}
