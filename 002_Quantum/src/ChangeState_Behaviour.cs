/*
 * Switches the target entity's state machine to one configured state, but only if the state
 * machine reports that state as available. If the entity has a custom animator, a blend lasting
 * TargetState.TransitionFrames is started first. Without an animator the state changes with no
 * blend.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
  [Serializable]
  public unsafe partial class ChangeState_Behaviour : StateBehaviour
  {
		#region Public Properties
		public ChangeStateEvent TargetState;
		#endregion

		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		/// <summary>
		/// StateMachine is dereferenced directly, so the target must have one.
		/// </summary>
		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Check if Target State exists
			if (targetEntityData.StateMachine->IsStateAvailable(frame, TargetState.StateName.Hash) == false) 
				return;
				
			// Change State
			if (targetEntityData.CustomAnimator != null)
				targetEntityData.CustomAnimator->StartTransitionBlend(frame, TargetState.TransitionFrames);
			targetEntityData.StateMachine->ChangeState(frame, TargetState.StateName.Hash);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
		{
			
		}
		#endregion
	}
}
