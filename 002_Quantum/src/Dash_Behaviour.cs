/*
 * Dash state. On execute it pushes the entity along its facing direction and sets a run-speed
 * target. While the state is active it scales ground acceleration by forward stick input. On exit
 * it undoes the edge and acceleration changes.
 */
namespace Quantum
{
	using Photon.Deterministic;
	using Quantum.Inspector;
	using System;

	[Serializable]
	public unsafe class Dash_Behaviour : StateBehaviour
	{
		[Space(10)] public bool StopCurrentForces;
		[Space(10)] public FP InitialForce = 8;

		public FP MinimumAcceleration = 6;
		public FP MaxAcceleration = 32;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Sets HasUpdateLogic on entry, as the other behaviours here with a working OnUpdate
			// do.
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			StartDash(frame, targetEntityData);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			targetEntityData.PhysicsBody->CanLeaveEdges = true;
			targetEntityData.PhysicsBody->TargetVelocity.X = 0;
			// Ground acceleration goes back to the DefaultPhysicsData asset value, undoing the
			// lerped value from OnUpdate. If the asset is not found, the current value stays.
			if (frame.TryFindAsset(targetEntityData.PhysicsBody->DefaultPhysicsData, out var defaultPhysicsData))
			{
				targetEntityData.PhysicsBody->RuntimePhysics.GroundAcceleration = defaultPhysicsData.GroundAcceleration;
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			var stickForward = targetEntityData.InputBuffer->NormalizedLeftStickForward(frame);
			if (stickForward > 0)
			{
				targetEntityData.PhysicsBody->CanLeaveEdges = true;
				// Forward stick input maps linearly onto the acceleration range. With 6 and 32, a
				// stick value of 0.5 gives 19.
				targetEntityData.PhysicsBody->RuntimePhysics.GroundAcceleration = FPMath.Lerp(MinimumAcceleration, MaxAcceleration, stickForward);
				return;
			}

			// With no forward input, the body may not walk off edges and its target X velocity is
			// cleared.
			targetEntityData.PhysicsBody->CanLeaveEdges = false;
			targetEntityData.PhysicsBody->TargetVelocity.X = 0;
		}

		private void StartDash(Frame frame, CachedEntityData targetEntityData)
		{
			if (StopCurrentForces)
			{
				targetEntityData.PhysicsBody->StopImpulse(frame);
			}

			// FacingDirection sets the sign. InitialForce 8 facing -1 adds -8 to X velocity, and
			// ClampVelocityX then receives InitialForce.
			targetEntityData.PhysicsBody->AddVelocityX(frame, InitialForce * targetEntityData.GameEntity->FacingDirection);
			targetEntityData.PhysicsBody->ClampVelocityX(InitialForce);
			targetEntityData.PhysicsBody->TargetVelocity.X = (targetEntityData.PhysicsBody->RuntimePhysics.RunSpeed * targetEntityData.GameEntity->FacingDirection);
		}
	}
}
