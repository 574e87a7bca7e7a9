/*
 * Ends a fast fall by restoring the runtime fall speed from the DefaultPhysicsData asset and
 * capping downward velocity at that speed. Nothing changes if the asset is not found.
 */
namespace Quantum
{
	using Photon.Deterministic;
	using Quantum.Inspector;
	using System;

	[Serializable]
	public unsafe class StopFastFall_Behaviour : StateBehaviour
	{
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (frame.TryFindAsset(targetEntityData.PhysicsBody->DefaultPhysicsData, out var defaultPhysicsData))
			{
				targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed = defaultPhysicsData.FallSpeed;
				// Only a faster fall is cut. With a default of 20, a Y velocity of -35 becomes
				// -20, while -10 is left as is.
				if (targetEntityData.PhysicsBody->GetVelocity().Y < -defaultPhysicsData.FallSpeed)
				{
					targetEntityData.PhysicsBody->SetVelocityY(frame, -defaultPhysicsData.FallSpeed);
				}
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
