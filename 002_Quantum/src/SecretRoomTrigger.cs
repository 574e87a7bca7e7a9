/*
 * Field-free marker component: four padding bytes give it a size, its hash is always 977, and
 * Serialize writes nothing.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct SecretRoomTrigger : IComponent
	{
		[FieldOffset(0)]
		private fixed Byte _alignment_padding_[4];
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 977;
				return hash;
			}
		}
		public static void Serialize(void* ptr, FrameSerializer serializer)
		{
		}
	}
}
