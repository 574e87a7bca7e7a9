/*
 * A slide state keeps the character's IsSliding flag true from execute until exit, and on each
 * update leaves the slide when its exit conditions hold. On the ground, releasing the slide button
 * or dropping below MinVelocity in total speed returns to Idle. In the air, only releasing the
 * button ends it, going to IdleAir.
 */
namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// Slide Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class Slide_Behaviour : Quantum.StateBehaviour
	{
		public ChangeStateEvent IdleState;
		public ChangeStateEvent IdleAirState;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Update SpeedRunnersCharacter IsSliding flag
			if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
			{
				character->IsSliding = true;
			}
		}

		protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Update SpeedRunnersCharacter IsSliding flag
			if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
			{
				character->IsSliding = false;
			}
		}

		protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			if (targetEntityData.PhysicsBody->Grounded)
			{
				// Check Slide State Exit Conditions
				if (!targetEntityData.InputBuffer->IsButtonHold(InputFlag.Slide) ||
					FPMath.Abs(targetEntityData.PhysicsBody->GetTotalVelocity(frame).Magnitude) < settings.MinVelocity)
				{
					// Change state to idle
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleState.TransitionFrames);
					targetEntityData.StateMachine->ChangeState(frame, IdleState.StateName.Hash);
				}
			}
			else
			{
				// Check Slide State Exit Conditions
				if (!targetEntityData.InputBuffer->IsButtonHold(InputFlag.Slide))
				{
					// Change state to idle air (fall)
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleAirState.TransitionFrames);
					targetEntityData.StateMachine->ChangeState(frame, IdleAirState.StateName.Hash);
				}
			}
		}
	}
}
