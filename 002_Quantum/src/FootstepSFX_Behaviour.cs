/*
 * Plays footstep sound events at set frames of the target's current animation and stores the key
 * frame of the last step played in an entity variable. The variable is reset to 0 on enter. Each
 * update reads the clip's current frame, wraps it by LoopFrame, finds the last footstep at or
 * before that frame, and fires it only if its key is later than the stored one. The stored value
 * therefore stops a step from repeating within one pass of the loop.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public unsafe class FootstepSFX_Behaviour : StateBehaviour
	{
		/// <summary>
		/// The search stops at the first entry past the current frame, so steps must be listed in
		/// ascending Frame order.
		/// </summary>
		public BehaviourFootStepInfo[] Footsteps = new BehaviourFootStepInfo[0];
		[DrawWithLabel]
		public EntityVariable OutLastStepIndex;
		public bool UseExplicitChannelTargeting;
		[DrawIf(nameof(UseExplicitChannelTargeting), 1, hideType: DrawIfHideType.Hide)]
		public AnimationChannel TargetChannel;

		public int LoopFrame;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Marks the behaviour as having update logic and starts step tracking from frame 0.
			HasUpdateLogic = true;
			OutLastStepIndex.SetValue(frame, targetEntityData, 0);
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			if (targetEntityData.CustomAnimator == null)
			{
				return;
			}

			int currentFrameClipTime = 0;

			if (!UseExplicitChannelTargeting)
			{
				// Without explicit targeting, the frame of whichever clip has the highest weight
				// drives the steps.
				currentFrameClipTime = targetEntityData.CustomAnimator->HighestWeightClipFrame.RoundFrame();
			}
			else
			{
				// The channel's clip time is in seconds and is converted to a frame number before
				// rounding.
				currentFrameClipTime = (targetEntityData.CustomAnimator->CurrentClips[(int)TargetChannel].Time * MathUtils.SecondsToFrame).RoundFrame();
			}

			int lastPlayedStep = OutLastStepIndex.GetValue(frame, targetEntityData).RoundFrame();

			// Example: with LoopFrame 30 and clip frame 47, the looped frame is 17. A LoopFrame of
			// 0 or less uses the raw frame.
			int loopFrameResult = LoopFrame > 0 ? currentFrameClipTime % LoopFrame : currentFrameClipTime;

			//If the current time is lower, it means the loop has reseted
			if (loopFrameResult < lastPlayedStep)
			{
				// A looped frame lower than the stored step means a new pass has begun, so all
				// steps are eligible again.
				lastPlayedStep = 0;
			}

			BehaviourFootStepInfo currentStep = default;
			//Search for a step, currentStep wil be the one with the key behind currentTime or default(FootStepInfo) if there isnt any
			for (int i = 0; i < Footsteps.Length; i++)
			{
				if (Footsteps[i].Frame > loopFrameResult)
				{
					break;
				}

				// Example: with steps at 5, 15 and 25 and looped frame 17, currentStep ends as the
				// step at 15. It plays if the stored value is 5 and is stored as 15.
				currentStep = Footsteps[i];
			}

			if (currentStep.Frame > lastPlayedStep)
			{
				SurfaceType surfaceType = SurfaceType.Default;

				// The floor surface type goes out with the footstep event, and SurfaceType.Default
				// is set before the lookup.
				targetEntityData.PhysicsBody->TryGetFloorSurfaceType(frame, out surfaceType);

				frame.Events.PlayCharacterFootstepSFX(targetEntityData.Entity, currentStep.FootstepSFXEventID.Hash, surfaceType);

				OutLastStepIndex.SetValue(frame, targetEntityData, currentStep.Frame);
			}
		}
	}

}
