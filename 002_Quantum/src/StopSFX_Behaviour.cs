/*
 * Raises a stop event for the named sound on the target entity when the state executes. Entering,
 * exiting and per-frame updates do nothing.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
	[Serializable]
	public class StopSFX_Behaviour : StateBehaviour
	{
		public string SFXEventName;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Only the event name and the entity are passed.
			frame.Events.StopSFX(SFXEventName, targetEntityData.Entity);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}

	}

}
