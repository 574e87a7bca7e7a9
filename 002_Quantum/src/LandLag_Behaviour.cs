/*
 * Landing-lag state. On execute it slows the current animation so it lasts at least the lag
 * length. While active it counts the lag down in an entity variable, then finishes the state and
 * runs LandLagEndGroup when the countdown completes.
 */
namespace Quantum
{
	using Quantum.Inspector;
	using System;
	using System.Collections.Generic;

	[Serializable]
	public unsafe class LandLag_Behaviour : StateBehaviour
	{
		public int FrameToExtendAnimation = 5;

		public ExecuteGroupEvent LandLagEndGroup;

		[DrawWithLabel]
		public EntityVariable OutLandLagFrames;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (targetEntityData.CustomAnimator == null)
			{
				return;
			}

			var currentClip = targetEntityData.CustomAnimator->GetHighestWeightClip(out var animationLayer);
			// The clip length in seconds is converted to frames and truncated to an int.
			var currentClipFrames = (int)(currentClip.ClipDuration * MathUtils.SecondsToFrame);

			var landLagFrames = OutLandLagFrames.GetValue(frame, targetEntityData);

			// Only clips shorter than the lag are adjusted. For example, a 20-frame clip,
			// FrameToExtendAnimation 5 and 30 lag frames give one element at frame 5 with speed 15
			// divided by 30.
			if (landLagFrames > currentClipFrames)
			{
				var speedElements = new List<AnimationSpeedElement>();
				var element = new AnimationSpeedElement();

				element.Frame = FrameToExtendAnimation;
				element.Speed = (currentClipFrames - FrameToExtendAnimation) / landLagFrames;

				speedElements.Add(element);

				targetEntityData.CustomAnimator->SetAnimationSpeedData(frame, speedElements.ToArray(), layer: animationLayer);
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			var landLagFrames = OutLandLagFrames.GetValue(frame, targetEntityData);

			// A countdown that is already complete is left alone. This keeps MarkAsFinished and
			// ExecuteGroup to the single tick on which the update completes the countdown.
			if (FrameCountUtils.IsFrameCountDownComplete(landLagFrames))
			{
				return;
			}

			landLagFrames = FrameCountUtils.UpdateFrameCountdown(frame, landLagFrames);
			OutLandLagFrames.SetValue(frame, targetEntityData, landLagFrames);

			if (FrameCountUtils.IsFrameCountDownComplete(landLagFrames))
			{
				MarkAsFinished(frame, stateMachineOwner);
				ExecuteGroup(frame, targetEntityData, LandLagEndGroup);
			}
		}
	}
}
