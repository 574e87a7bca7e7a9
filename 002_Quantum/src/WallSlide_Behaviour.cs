/*
 * Wall-slide state. On execute it flags the jump component, caps the fall, snaps to the wall,
 * stops horizontal motion and turns the entity away from the wall. Each update it picks a normal
 * or braking fall speed from stick input, or leaves the wall into IdleAirState. OnExit clears the
 * jump flag and the wall-snap state.
 */
namespace Quantum
{
	using Photon.Deterministic;
	using Quantum.Inspector;
	using System;

	[Serializable]
	public unsafe class WallSlide_Behaviour : StateBehaviour
	{
		/// <summary>
		/// Target state for leaving the wall: its name hash, and the blend frames passed to
		/// StartTransitionBlend.
		/// </summary>
		[Space(10)] public ChangeStateEvent IdleAirState = new ChangeStateEvent(new HashString("Idle Air"), 10);

		[Space(10)] public FP FallSpeed = 20;
		public FP BrakeFallSpeed = 5;

		[DrawIf(nameof(LeaveWallWithStickMove), 1, DrawIfCompareOperator.Equal, (DrawIfHideType)3)]
		public FP StickValueToLeaveWall = FP._0_50;
		public ExecuteGroupEvent OnLeaveWallGroup;
		public bool LeaveWallWithStickMove;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out var jump))
			{
				jump->OnWallSlide = true;
			}

			if (targetEntityData.PhysicsBody->GetVelocity().Y < -FallSpeed)
			{
				targetEntityData.PhysicsBody->SetVelocityY(frame, -FallSpeed);
			}

			targetEntityData.PhysicsBody->StartWallSnap(frame, targetEntityData.Transform->Position);
			targetEntityData.PhysicsBody->SetVelocityX(frame, 0);
			targetEntityData.PhysicsBody->TargetVelocity.X = 0;

			if (targetEntityData.PhysicsBody->OnLeftWall)
			{
				// A left wall sets facing to 1 and a right wall to -1. Touching neither leaves
				// facing unchanged.
				targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, 1);
			}
			else if (targetEntityData.PhysicsBody->OnRightWall)
			{
				targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, -1);
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetJump(frame, targetEntityData.Entity, out var jump))
			{
				jump->OnWallSlide = false;
			}

			targetEntityData.PhysicsBody->SnapToWall = false;
			targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.None;
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			var currentFallSpeed = FallSpeed;
			var byPassCondition = false;
			var velocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);

			// Stick X toward the wall (negative on a left wall, positive on a right wall) switches
			// to BrakeFallSpeed. Stick X away from the wall by at least StickValueToLeaveWall,
			// with LeaveWallWithStickMove set, leaves the wall. For example, on a right wall with
			// a threshold of 0.5, a stick value of -0.6 leaves and 0.2 brakes.
			if (targetEntityData.PhysicsBody->OnLeftWall)
			{
				if (targetEntityData.InputBuffer->CurrentLeftStickX < 0)
				{
					currentFallSpeed = BrakeFallSpeed;
				}
				else if (LeaveWallWithStickMove && targetEntityData.InputBuffer->CurrentLeftStickX >= StickValueToLeaveWall)
				{
					byPassCondition = true;
				}
			}
			else if (targetEntityData.PhysicsBody->OnRightWall)
			{
				if (targetEntityData.InputBuffer->CurrentLeftStickX > 0)
				{
					currentFallSpeed = BrakeFallSpeed;
				}
				else if (LeaveWallWithStickMove && targetEntityData.InputBuffer->CurrentLeftStickX <= -StickValueToLeaveWall)
				{
					byPassCondition = true;
				}
			}
			else
			{
				// Touching neither wall always leaves, whatever the stick input.
				byPassCondition = true;
			}

			// OnLeaveWallGroup runs before the state change, and the return skips the fall-speed
			// write below.
			if (byPassCondition)
			{
				ExecuteGroup(frame, targetEntityData, OnLeaveWallGroup);

				if (targetEntityData.CustomAnimator != null)
				{
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleAirState.TransitionFrames);
				}

				targetEntityData.StateMachine->ChangeState(frame, IdleAirState.StateName.Hash);
				return;
			}

			targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed = currentFallSpeed;
			// Caps only the descent: with BrakeFallSpeed 5, a Y velocity of -12 becomes -5.
			if (targetEntityData.PhysicsBody->GetVelocity().Y < -currentFallSpeed)
			{
				targetEntityData.PhysicsBody->SetVelocityY(frame, -currentFallSpeed);
			}
		}
	}
}
