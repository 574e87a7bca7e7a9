/*
 * Sets clip playback speeds per animation channel. Each AnimationSpeedUpdater works out a speed
 * for one channel, either read straight from a variable or mapped from an input range onto a speed
 * range. The behaviour applies every updater's speed to its channel, in array order, when the
 * state executes.
 */
using Quantum;
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public struct AnimationSpeedUpdater
	{
		public AnimationChannel TargetChannel;
		public AnimationSpeedUpdateMode UpdateMode;

		/// <summary>
		/// Speed is drawn in the inspector only for mode 1, and the range fields below only for
		/// mode 2.
		/// </summary>
		[DrawWithLabel]
		[DrawIf("UpdateMode", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public EntityVariable Speed;

		[DrawWithLabel]
		[DrawIf("UpdateMode", 2, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public EntityVariable MinAnimationSpeed;

		[DrawWithLabel]
		[DrawIf("UpdateMode", 2, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public EntityVariable MaxAnimationSpeed;

		[DrawWithLabel]
		[DrawIf("UpdateMode", 2, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public EntityVariable MinInputValue;

		[DrawWithLabel]
		[DrawIf("UpdateMode", 2, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public EntityVariable MaxInputValue;

		[DrawWithLabel]
		[DrawIf("UpdateMode", 2, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public EntityVariable InputValue;

		public FP CalculateSpeed(Frame frame, CachedEntityData entityData)
		{
			// Simple reads Speed directly. MapRange maps InputValue from the Min to Max input
			// range onto the Min to Max speed range.
			switch (UpdateMode)
			{
				case AnimationSpeedUpdateMode.Simple:
				{
					return Speed.GetValue(frame, entityData);
				}
				case AnimationSpeedUpdateMode.MapRange:
				{
					return MathUtils.MapRange(InputValue.GetValue(frame, entityData), MinInputValue.GetValue(frame, entityData), MaxInputValue.GetValue(frame, entityData), MinAnimationSpeed.GetValue(frame, entityData), MaxAnimationSpeed.GetValue(frame, entityData));
				}
			}

			// Any other update mode gives a speed of 0.
			return FP._0;
		}
	}



	[Serializable]
	public unsafe class SetAnimationSpeed_Behaviour : StateBehaviour
	{
		/// <summary>
		/// An empty array, the default, makes execution do nothing.
		/// </summary>
		public AnimationSpeedUpdater[] AnimationSpeeds = new AnimationSpeedUpdater[0];

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			for (int i = 0; i < AnimationSpeeds.Length; i++)
			{
				AnimationSpeedUpdater speedUpdater = AnimationSpeeds[i];

				// Each channel's speed is worked out against the target entity, not the state
				// machine owner.
				targetEntityData.CustomAnimator->SetClipSpeed((int)speedUpdater.TargetChannel, speedUpdater.CalculateSpeed(frame, targetEntityData));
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
