using Quantum;
using System;

namespace Quantum
{
	/// <summary>
	/// Moves the camera target's focus onto the entity's position on execute.
	/// </summary>
	[Serializable]
	public unsafe class ForceCameraTargetPosition_Behaviour : StateBehaviour
	{
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Does nothing unless the entity has both a camera target and a transform.
			if (EntityUtils.TryGetCameraTarget(frame, targetEntityData.Entity, out CameraTarget* target) && EntityUtils.TryGetTransform(frame, targetEntityData.Entity, out Transform2D* transform))
			{
				// Presumably the 1 sets how much weight the new position gets; the shown code does
				// not say.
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
