/*
 * Adds hit lag to the target entity's combat component when the state executes. Entering, exiting
 * and per-frame updates do nothing.
 */
using Quantum.Inspector;
using System;
using Photon.Deterministic;

namespace Quantum
{
	[Serializable]
	public unsafe class AddHitLag_Behaviour : StateBehaviour
	{
		[DrawWithLabel]
		public EntityVariable HitLagFrames;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// The hit lag frame count is read from the entity variable against the target entity,
			// not the state machine owner.
			targetEntityData.Combat->AddHitLag(HitLagFrames.GetValue(frame, targetEntityData));
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}
}
