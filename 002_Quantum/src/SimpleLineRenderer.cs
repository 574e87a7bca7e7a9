/*
 * Two-point line component: each end has a position and a rotation mode, alongside a visibility
 * flag and the owning entity, all at explicit offsets.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct SimpleLineRenderer : IComponent
	{
		[FieldOffset(16)]
		public EntityRef Entity;
		[FieldOffset(24)]
		public FPVector2 PointA;
		[FieldOffset(4)]
		public SimpleLineEndRotationMode PointARotationMode;
		[FieldOffset(40)]
		public FPVector2 PointB;
		[FieldOffset(8)]
		public SimpleLineEndRotationMode PointBRotationMode;
		[FieldOffset(0)]
		public QBoolean Visible;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 991;
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + PointA.GetHashCode();
				// The rotation-mode enums enter the hash as their integer values rather than
				// through GetHashCode.
				hash = hash * 31 + (int)PointARotationMode;
				hash = hash * 31 + PointB.GetHashCode();
				hash = hash * 31 + (int)PointBRotationMode;
				hash = hash * 31 + Visible.GetHashCode();
				return hash;
			}
		}
	}
}
