/*
 * Describes a timed impulse whose X and Y velocities are each a constant or a curve between two
 * values. CalculateLeftStickInfluence resolves the stick factors, and the caller passes them into
 * Update. Update is called once per frame with a frame counter the caller keeps: it advances the
 * counter, evaluates both axes, applies the stick, converts the result to world space and returns
 * true once the duration is reached.
 */
using Photon.Deterministic;
using System;
using Quantum;
using Quantum.Inspector;

namespace Quantum
{
	[System.Serializable]
	public unsafe class ImpulseData
	{
		/// <summary>
		/// With a negative duration, Update never reports completion, so the caller must end the
		/// impulse some other way.
		/// </summary>
		public int FramesDuration = 10;
		public bool UseLocalCoordinates;

		/// <summary>
		/// The flag is only stored here, and no method in this class reads it.
		/// </summary>
		public bool InheritVelocityOnStop;

		[Space(5)]
		public ImpulseVelocitySettings XVelocitySettings;
		[Space(5)]
		public ImpulseVelocitySettings YVelocitySettings;

		/// <summary>
		/// Returns the stick factors as a vector, with the X and Y factors kept
		/// independent. With no input buffer the result stays zero.
		/// </summary>
		public FPVector2 CalculateLeftStickInfluence(Frame frame, EntityRef entity, int facingDirection)
		{
			FPVector2 result = new FPVector2(0, 0);

			if (EntityUtils.TryGetInputBuffer(frame, entity, out InputBuffer* inputBuffer))
			{
				CachedEntityData reference = default;

				// An entity data cache is built only when some axis reads a custom variable.
				// Otherwise the default value stays unused.
				if (YVelocitySettings.LeftStickInfluence == ImpulseStickInfluence.CustomVariable || XVelocitySettings.LeftStickInfluence == ImpulseStickInfluence.CustomVariable)
				{
					reference = CachedEntityData.Create(frame, entity, false);
				}

				if (YVelocitySettings.LeftStickInfluence == ImpulseStickInfluence.CustomVariable)
				{
					result.Y = YVelocitySettings.LeftStickInfluenceFactor.GetValue(frame, reference);
				}
				else
				{
					// Y always uses the raw normalized stick Y, and facing does not change it.
					result.Y = inputBuffer->CalculateReferenceStickValue(YVelocitySettings.LeftStickInfluence, inputBuffer->NormalizedLeftStickY(frame));
				}

				if (XVelocitySettings.LeftStickInfluence == ImpulseStickInfluence.CustomVariable)
				{
					result.X = XVelocitySettings.LeftStickInfluenceFactor.GetValue(frame, reference);
				}
				else if (XVelocitySettings.LeftStickInfluence == ImpulseStickInfluence.PositiveOnly)
				{
					// The forward and back modes read stick components that are already relative
					// to facing, so facingDirection is not applied again.
					result.X = inputBuffer->CalculateReferenceStickValue(XVelocitySettings.LeftStickInfluence, inputBuffer->NormalizedLeftStickForward(frame));
				}
				else if (XVelocitySettings.LeftStickInfluence == ImpulseStickInfluence.NegativeOnly)
				{
					result.X = inputBuffer->CalculateReferenceStickValue(XVelocitySettings.LeftStickInfluence, inputBuffer->NormalizedLeftStickBack(frame));
				}
				else
				{
					// Multiplying by facingDirection makes positive mean toward the facing side.
					// Example: facing -1 with stick X -1 gives 1 before the influence mode is
					// applied.
					result.X = inputBuffer->CalculateReferenceStickValue(XVelocitySettings.LeftStickInfluence, inputBuffer->NormalizedLeftStickX(frame) * facingDirection);
				}
			}

			return result;
		}

		public bool Update(Frame frame, CachedEntityData entityData, ref FP impulseFrames, FPVector2 referenceLeftStick, FP velocityMultiplier, ref FPVector2 impulseVelocity)
		{
			// The counter is advanced before velocities are evaluated, so the first call already
			// samples the curves at the advanced frame.
			impulseFrames = FrameCountUtils.UpdateFrameCounter(frame, impulseFrames, velocityMultiplier);

			FP xCurrentVelocity = EvaluateVelocity(frame, entityData, XVelocitySettings, impulseFrames);
			FP yCurrentVelocity = EvaluateVelocity(frame, entityData, YVelocitySettings, impulseFrames);

			// With ForwardAndBackwards the stick factor is not applied to that axis here.
			if (XVelocitySettings.LeftStickInfluence != ImpulseStickInfluence.ForwardAndBackwards)
			{
				xCurrentVelocity *= referenceLeftStick.X;
			}

			if (YVelocitySettings.LeftStickInfluence != ImpulseStickInfluence.ForwardAndBackwards)
			{
				yCurrentVelocity *= referenceLeftStick.Y;
			}

			if (UseLocalCoordinates)
			{
				// In local mode the velocity is rotated by the sum of root and entity rotation,
				// and then X is mirrored by facing.
				impulseVelocity = MathUtils.RotatePointAroundPivot(new FPVector2(xCurrentVelocity, yCurrentVelocity), FPVector2.Zero, entityData.GameEntity->RootRotation + entityData.GameEntity->Rotation);
				impulseVelocity.X *= entityData.GameEntity->FacingDirection;
			}
			else
			{
				// Example: an X velocity of 5 with facing -1 gives -5. Y is used as is.
				impulseVelocity.X = xCurrentVelocity * entityData.GameEntity->FacingDirection;
				impulseVelocity.Y = yCurrentVelocity;
			}

			// An upward impulse on a grounded body calls OnLeaveFloor so the body is taken off the
			// floor in the same frame.
			if (impulseVelocity.Y > FP._0 && entityData.PhysicsBody->Grounded)
			{
				entityData.PhysicsBody->OnLeaveFloor(frame);
			}

			if (FramesDuration >= 0 && impulseFrames.IsFrameCounterComplete(FramesDuration))
			{
				return true;
			}

			return false;
		}

		private FP EvaluateVelocity(Frame frame, CachedEntityData entityData, ImpulseVelocitySettings velocitySettings, FP currentFrame)
		{
			// Without interpolation the axis keeps its start velocity for the whole impulse.
			if (velocitySettings.ApplyInterpolation == false)
			{
				return velocitySettings.StartVelocity.GetValue(frame, entityData);
			}

			FP progress = FrameCountUtils.Progress(velocitySettings.InterpolationStartFrame.GetValue(frame, entityData), velocitySettings.InterpolationEndFrame.GetValue(frame, entityData), currentFrame, velocitySettings.Loop);
			progress = velocitySettings.InterpolationCurve.Evaluate(progress);

			// The lerp is unclamped, so curve outputs past 0 to 1 overshoot. Example: start 0,
			// target 10 and a curve value of 1.2 give 12.
			return FPMath.LerpUnclamped(velocitySettings.StartVelocity.GetValue(frame, entityData), velocitySettings.TargetVelocity.GetValue(frame, entityData), progress);
		}
	}
}
