/*
 * A hit-stun state stops horizontal target velocity on entry. On every update it reshapes air
 * control from the stick until the target's combat data reports the hit stun over, then marks
 * itself finished and runs the end group. UpdateVelocity holds the physics tuning shared by enter
 * and update.
 */
using Photon.Deterministic;

namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// Stunned Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class Stunned_Behaviour : Quantum.StateBehaviour
	{
		public ExecuteGroupEvent HitStunEndGroup;

		protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
			// Target X is zeroed before UpdateVelocity, which only overwrites it when airborne, so
			// a grounded stun starts with no target speed.
			targetEntityData.PhysicsBody->TargetVelocity.X = 0;

			UpdateVelocity(frame, targetEntityData, 0);
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			if (!targetEntityData.Combat->IsHitStunned())
			{
				MarkAsFinished(frame, stateMachineOwner);
				// The end group runs in the same update that marks the state finished, and
				// velocity is still updated afterwards in this frame.
				ExecuteGroup(frame, targetEntityData, HitStunEndGroup);
			}

			UpdateVelocity(frame, targetEntityData, currentFrame);
		}

		private unsafe void UpdateVelocity(Frame frame, CachedEntityData targetEntityData, int currentFrame)
		{
			if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
			{
				return;
			}

			FP dt = GameTimeManager.DeltaTime(frame);
			var speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			if (!targetEntityData.PhysicsBody->Grounded)
			{
				var controlDir = (int)FPMath.SignZero(targetEntityData.InputBuffer->NormalizedLeftStickX(frame));
				// Target speed follows only the stick's direction: with StunnedMaxVelocity 4 and
				// any leftward stick, controlDir is -1 and target X is -4.
				targetEntityData.PhysicsBody->TargetVelocity.X = speedRunnersSettings.StunnedMaxVelocity * controlDir;

				if (controlDir != 0)
				{
					if (controlDir == FPMath.Sign(targetEntityData.GameEntity->FacingDirection))
					{
						targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = speedRunnersSettings.StunnedAcceleration;
					}
					else if (controlDir != FPMath.Sign(targetEntityData.GameEntity->FacingDirection))
					{
						targetEntityData.PhysicsBody->RuntimePhysics.AirAcceleration = speedRunnersSettings.StunnedTurnAcceleration;
						targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = targetEntityData.PhysicsBody->RuntimePhysics.AirAcceleration;
					}
				}
				else if (targetEntityData.PhysicsBody->GetVelocity().X != 0)
				{
					targetEntityData.PhysicsBody->TargetVelocity.X = 0;
					targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = speedRunnersSettings.StunnedDeceleration;
				}
			}
			else
			{
				targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = speedRunnersSettings.GroundDeceleration;
			}
		}
	}
}
