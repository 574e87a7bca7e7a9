/*
 * Raises a sound event at the target entity's position when the state executes, with a delay and
 * an option to follow the entity. If SetParameters is on, a parameter event for the same sound
 * follows at once, carrying a string or a float value.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public unsafe class PlaySFX_Behaviour : StateBehaviour
	{
		public string SFXEventName;
		public FP Delay = FP._0;

		public bool UpdateSoundPosition;

		[Header("Parameters")]
		public bool SetParameters;
		public string ParameterName;
		public SFXParameterType ParameterType;
		[DrawIf("ParameterType", 0, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public string ParameterStringValue;
		[DrawIf("ParameterType", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public FP ParameterFloatValue;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// The play event is raised before any parameter event for the same sound name.
			frame.Events.PlaySFX(SFXEventName, targetEntityData.Transform->Position, Delay, UpdateSoundPosition, targetEntityData.Entity);

			if (SetParameters)
			{
				if (ParameterType == SFXParameterType.String)
				{
					// The string path sends 0 as the float value and true as the sixth argument.
					// The float path below sends an empty string and false.
					frame.Events.SetSFXParameter(SFXEventName, ParameterName, ParameterStringValue, 0, targetEntityData.Entity, true, false);
				}
				else
				{
					// The global flag is always false here, unlike SetParameterSFX_Behaviour,
					// which exposes it.
					frame.Events.SetSFXParameter(SFXEventName, ParameterName, "", ParameterFloatValue, targetEntityData.Entity, false, false);
				}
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
