/*
 * Sets clip weights per animation channel when the state executes. Each entry's weight variable is
 * resolved against the target entity and applied to its channel in array order, and an empty array
 * does nothing.
 */
using Quantum;
using System;

namespace Quantum
{
	[Serializable]
	public unsafe class SetAnimationWeight_Behaviour : StateBehaviour
	{
		public AnimationWeightUpdater[] AnimationWeights = new AnimationWeightUpdater[0];

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			for (int i = 0; i < AnimationWeights.Length; i++)
			{
				AnimationWeightUpdater weightUpdater = AnimationWeights[i];

				// The weight is read fresh from the variable on each execution, so it reflects the
				// target's current values.
				targetEntityData.CustomAnimator->SetClipWeight((int)weightUpdater.TargetChannel, weightUpdater.Weight.GetValue(frame, targetEntityData));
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
