/*
 * Launcher component with a target entity at offset 0 and a cooldown at offset 8, hashed from seed
 * 967 in declaration order.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct RocketLauncher : IComponent
	{
		[FieldOffset(8)]
		public FP ShootCooldownFrames;
		[FieldOffset(0)]
		public EntityRef Target;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 967;
				hash = hash * 31 + ShootCooldownFrames.GetHashCode();
				hash = hash * 31 + Target.GetHashCode();
				return hash;
			}
		}
	}
}
