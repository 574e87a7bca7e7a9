/*
 * Three ground-movement states are driven by horizontal velocity and left-stick input. Idle moves
 * to Run once speed reaches MinVelocity. Run moves to RunTurn when the stick opposes fast enough
 * motion, or to Idle when the stick is released and speed drops. RunTurn sets facing on execute,
 * then goes to Idle or Run once the stick is released or matches the velocity direction. Each
 * transition starts the animator blend with the event's frame count before changing state by the
 * event's state-name hash.
 */
namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// Idle Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class Idle_Behaviour : Quantum.StateBehaviour
	{
		public ChangeStateEvent RunState;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			SpeedRunnersSettingsData settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
			// Only the X component counts; with MinVelocity 1, a velocity of (-0.5, 8) stays idle
			// because 0.5 < 1.
			FP velocity = FPMath.Abs(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X);

			if (velocity < settings.MinVelocity)
			{
				// Stay on idle
			}
			else
			{
				// The blend is started before the state change, using RunState's transition
				// frames.
				targetEntityData.CustomAnimator->StartTransitionBlend(frame, RunState.TransitionFrames);
				targetEntityData.StateMachine->ChangeState(frame, RunState.StateName.Hash);
				return;
			}
		}
	}
}
namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// RunTurn Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class RunTurn_Behaviour : Quantum.StateBehaviour
	{
		public ChangeStateEvent RunState;
		public ChangeStateEvent IdleState;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Instantly set the entity's facing direction
			int tempDir = (int)FPMath.Sign(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X) * -1;
			targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, tempDir);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			SpeedRunnersSettingsData settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
			// SignZero maps the stick to -1, 0 or 1, so a released stick gives 0 rather than a
			// direction.
			FP dir = FPMath.SignZero(targetEntityData.InputBuffer->NormalizedLeftStickX(frame));

			//movement animation logic
			if (dir == 0 || dir == FPMath.Sign(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X))
			{
				FP velocity = FPMath.Abs(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X);

				if (velocity < settings.MinVelocity)
				{
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleState.TransitionFrames);
					targetEntityData.StateMachine->ChangeState(frame, IdleState.StateName.Hash);
					return;
				}
				else
				{
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, RunState.TransitionFrames);
					targetEntityData.StateMachine->ChangeState(frame, RunState.StateName.Hash);
				}
			}
		}
	}
}
namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// Run Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class Run_Behaviour : Quantum.StateBehaviour
	{
		public ChangeStateEvent IdleState;
		public ChangeStateEvent RunTurnState;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			SpeedRunnersSettingsData settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			FP dir = targetEntityData.InputBuffer->NormalizedLeftStickX(frame);
			//plays turn animation when moving in the opposite direction
			if (dir != 0 && FPMath.Abs(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X) > settings.MinVelocityForRunTurn && FPMath.Sign(dir) != FPMath.Sign(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X))
			{
				targetEntityData.CustomAnimator->StartTransitionBlend(frame, RunTurnState.TransitionFrames);
				targetEntityData.StateMachine->ChangeState(frame, RunTurnState.StateName.Hash);
				return;
			}
			else if (dir == 0 && FPMath.Abs(targetEntityData.PhysicsBody->GetTotalVelocity(frame).X) < settings.MinVelocity) //plays idle when velocity is low enough
			{
				targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleState.TransitionFrames);
				targetEntityData.StateMachine->ChangeState(frame, IdleState.StateName.Hash);
			}
		}
	}
}
