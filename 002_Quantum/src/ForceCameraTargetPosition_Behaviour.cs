/*
 * Moves the target entity's camera focus to the entity's current position when the state executes.
 * Nothing happens unless the entity has both a camera target and a transform.
 */
using Quantum;
using System;

namespace Quantum
{
	[Serializable]
	public unsafe class ForceCameraTargetPosition_Behaviour : StateBehaviour
	{
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetCameraTarget(frame, targetEntityData.Entity, out CameraTarget* target) && EntityUtils.TryGetTransform(frame, targetEntityData.Entity, out Transform2D* transform))
			{
				// Scale 1 keeps the focus rect at its base size, centred on the entity.
				target->UpdateFocusPosition(frame, transform->Position, 1);
			}

		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}
}
