/*
 * Fast-fall state that, on execute, overwrites the runtime fall speed with an entity variable and
 * sets vertical velocity to its negative. Its other hooks do nothing.
 */
namespace Quantum
{
	using Photon.Deterministic;
	using Quantum.Inspector;
	using System;

	[Serializable]
	public unsafe class FastFall_Behaviour : StateBehaviour
	{
		[DrawWithLabel]
		public EntityVariable FastFallSpeed;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed = FastFallSpeed.GetValue(frame, targetEntityData);
			// A FastFallSpeed of 30 stores 30 and sets Y velocity to -30 at once.
			targetEntityData.PhysicsBody->SetVelocityY(frame, -targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}
}
