/*
 * Component that links an entity to its parent room entity; its hash is 971*31 plus that
 * reference's hash.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct RoomMember : IComponent
	{
		[FieldOffset(0)]
		public EntityRef ParentRoom;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 971;
				hash = hash * 31 + ParentRoom.GetHashCode();
				return hash;
			}
		}
	}
}
