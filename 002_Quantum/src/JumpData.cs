/*
 * Holds the tuning for a jump: its impulse, the upward gravity multiplier, and the pre-jump
 * horizontal force and its limit.
 */
using Photon.Deterministic;
using System;
using Quantum;
using Quantum.Inspector;

namespace Quantum
{
	[System.Serializable]
	public unsafe class JumpData
	{
		[Tooltip("Impulse applied to the entity during the jump")]
		public ImpulseData ImpulseData;

		[Tooltip("Gravity multiplier for the jump while going up (Applied while the jump impulse is active)")]
		public FP GravityMultiplier = FP._1 - FP._0_10;

		[Tooltip("Force applied in the last pre-jump frame")]
		public FP HorizontalForce = 3;
		[Tooltip("Velocity limit for pre-jump horizontal force")]
		public FP HorizontalMaxVelocity = 11;
	}
}
