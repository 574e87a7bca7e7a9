/*
 * Raises a sound-parameter event for a named sound event on the target entity when the state
 * executes. It sends either a string or a float value, chosen by ParameterType, and the global
 * flag comes from the field.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public class SetParameterSFX_Behaviour : StateBehaviour
	{
		public SFXParameterType ParameterType;
		public string EventID;
		public string ParameterName;
		/// <summary>
		/// This field is passed through as the last argument of the parameter event, in both
		/// branches.
		/// </summary>
		public bool GlobalParamter;

		[DrawIf("ParameterType", 0, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public string ParameterStringValue;
		[DrawIf("ParameterType", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public FP ParameterFloatValue;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (ParameterType == SFXParameterType.String)
			{
				// For string values the float slot is 0 and the sixth argument is true.
				frame.Events.SetSFXParameter(EventID, ParameterName, ParameterStringValue, 0, targetEntityData.Entity, true, GlobalParamter);
			}
			else
			{
				// For float values the string slot is empty and the sixth argument is false.
				frame.Events.SetSFXParameter(EventID, ParameterName, "", ParameterFloatValue, targetEntityData.Entity, false, GlobalParamter);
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
