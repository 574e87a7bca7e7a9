/*
 * Plays one clip on a named sub-animator of the target when the state executes, with speed and
 * weight resolved for the target. On exit the behaviour finds that sub-animator's clip entry and
 * stops it.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
	[Serializable]
	public unsafe class PlaySubAnimation_Behaviour : StateBehaviour
	{
		public SubAnimationPlayableInfo Animation;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (targetEntityData.CustomAnimator != null)
			{
				FP speed = Animation.Speed.GetValue(frame, targetEntityData);
				FP weight = Animation.Weight.GetValue(frame, targetEntityData);

				// The sub-animator is chosen by the hash of its name, and the same hash is used to
				// find the clip again on exit.
				targetEntityData.CustomAnimator->PlaySubAnimationClip(frame, Animation.SubanimatorName.Hash, Animation.Animation.Hash,
					Animation.StartFrame, Animation.EndFrame, speed, weight, Animation.Loop);
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// The exit does nothing if there is no animator, the clip dictionary cannot be
			// resolved, or no entry exists under the sub-animator's name hash.
			if (targetEntityData.CustomAnimator != null
				&& frame.TryResolveDictionary<int, CustomSubAnimatorPlayableClipInfo>(targetEntityData.CustomAnimator->SubAnimatorClip, out var result)
				&& result.TryGetValuePointer(Animation.SubanimatorName.Hash, out CustomSubAnimatorPlayableClipInfo* info))
			{
				info->StopAnimation();
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int AnimationsFrame)
		{
		}
	}
}
