/*
 * Drives a one-dimensional blend of several animation clips. On execute the behaviour turns on the
 * animator's 1D blend, optionally starts a transition blend, plays every listed clip on its
 * channel and clears unused channels. Each update maps InputValue from the Min to Max input range
 * onto -1 to 1 as the animator's blend position. Exit resets the blend position to 0 and turns the
 * blend off. The end frame is inherited as a field.
 */
using System;
using System.Linq;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public unsafe class Play1DBlendspace_Behaviour : StateBehaviourWithEndFrame
	{
		public AnimationPlayableInfo[] Animations = new AnimationPlayableInfo[0];

		public bool ApplyBlendToCurrent;
		[DrawIf("ApplyBlendToCurrent", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public FP BlendFrames = FP._0;

		[DrawWithLabel, Space(10)]
		public EntityVariable MinInputValue;
		[DrawWithLabel]
		public EntityVariable MaxInputValue;
		[DrawWithLabel]
		public EntityVariable InputValue;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Marks the behaviour as having update logic, which is where the blend position is
			// recomputed.
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (targetEntityData.CustomAnimator != null)
			{
				targetEntityData.CustomAnimator->Blend1DActive = true;

				if (ApplyBlendToCurrent)
				{
					// The transition blend starts before new clips are played, over BlendFrames
					// frames.
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, BlendFrames);
				}

				// The loop always covers at least indices 0 to 4. Example: with 2 animations,
				// indices 2, 3 and 4 are cleared.
				int minClipCount = System.Math.Max(5, Animations.Length);

				for (int i = 0; i < minClipCount; i++)
				{
					if (i >= Animations.Length)
					{
						// Clears blend of unsed clips
						targetEntityData.CustomAnimator->ClearClipChannel(i);
					}
					else
					{
						AnimationPlayableInfo clipInfo = Animations[i];

						FP speed = clipInfo.Speed.GetValue(frame, targetEntityData);
						FP weight = clipInfo.Weight.GetValue(frame, targetEntityData);

						// Speed and weight are resolved once here, and the finished-group event
						// name and mode go to the animator with the clip.
						targetEntityData.CustomAnimator->PlayClip(frame, clipInfo.Animation.Hash, (int)clipInfo.TargetChannel, clipInfo.StartFrame, clipInfo.EndFrame, speed, weight, clipInfo.Loop, 
							clipInfo.AnimationFinishedGroupEvent.GroupName.Hash, clipInfo.AnimationFinishedGroupEvent.ExecutionMode);

						targetEntityData.CustomAnimator->SetAnimationSpeedData(frame, clipInfo.AnimationSpeedData, (int)clipInfo.TargetChannel);
					}
				}

				// The animator is forced to update so the new clips take effect this frame.
				targetEntityData.CustomAnimator->ForceUpdate(frame);
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (targetEntityData.CustomAnimator == null)
				return;
			// Resetting to 0 keeps a stale blend position from carrying into the next state that
			// uses the 1D blend.
			targetEntityData.CustomAnimator->CurrentBlendX = FP._0;
			targetEntityData.CustomAnimator->Blend1DActive = false;
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
			if (targetEntityData.CustomAnimator != null)
				targetEntityData.CustomAnimator->CurrentBlendX = MathUtils.MapRange(InputValue.GetValue(frame, targetEntityData), MinInputValue.GetValue(frame, targetEntityData), MaxInputValue.GetValue(frame, targetEntityData), -FP._1, FP._1);
		}
	}
}
