/*
 * Plays a set of animation clips on the target's animator when the state executes. The behaviour
 * optionally starts a transition blend, plays each listed clip on its channel with its resolved
 * speed and weight, clears the channels whose index has no entry, and forces an animator update.
 * It does nothing if the target has no animator.
 */
using System;
using System.Linq;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public unsafe class PlayAnimation_Behaviour : StateBehaviour
	{
		/// <summary>
		/// The default holds one entry, so a new behaviour starts with a single clip slot.
		/// </summary>
		public AnimationPlayableInfo[] Animations = new AnimationPlayableInfo[1];

		public bool ApplyBlendToCurrent;
		[DrawIf("ApplyBlendToCurrent", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public FP BlendFrames = FP._0;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (targetEntityData.CustomAnimator != null)
			{
				if (ApplyBlendToCurrent)
				{
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, BlendFrames);
				}

				// At least five indices are visited. Example: with 1 animation, indices 1 to 4 are
				// cleared.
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

						targetEntityData.CustomAnimator->PlayClip(frame, clipInfo.Animation.Hash, (int)clipInfo.TargetChannel, clipInfo.StartFrame, clipInfo.EndFrame, speed, weight, clipInfo.Loop,
							clipInfo.AnimationFinishedGroupEvent.GroupName.Hash, clipInfo.AnimationFinishedGroupEvent.ExecutionMode);

						// The animation speed data is applied after PlayClip, on the clip's own
						// channel.
						targetEntityData.CustomAnimator->SetAnimationSpeedData(frame, clipInfo.AnimationSpeedData, (int)clipInfo.TargetChannel);
					}
				}

				// Forcing the update applies the new clips in this frame.
				targetEntityData.CustomAnimator->ForceUpdate(frame);
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}

	}

}
