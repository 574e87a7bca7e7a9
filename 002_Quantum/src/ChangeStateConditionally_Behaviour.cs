/*
 * Switches the target entity's state machine to the first listed state whose conditions pass.
 * Entries are scanned in array order. An entry is skipped when AdvancedCondition.EvaluateMultiple
 * rejects its conditions under its logical operator, or when the state machine reports the state
 * unavailable. The first entry that passes starts a transition blend if the entity has a custom
 * animator, then changes state and ends the scan.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
	[Serializable]
	public unsafe partial class ChangeStateConditionally_Behaviour : StateBehaviour
	{
		#region Public Properties
		/// <summary>
		/// Length is read in OnExecute, so the array must be assigned before the state executes.
		/// When several entries would pass, the earlier one wins.
		/// </summary>
		public ConditionalState[] ConditionalStates;
		#endregion
		
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			for (int i = 0; i < ConditionalStates.Length; i++)
			{
				ConditionalState conditionalState = ConditionalStates[i];
				
				// Evaluate Condition
				if (AdvancedCondition.EvaluateMultiple(frame, targetEntityData, conditionalState.LogicalOperator, conditionalState.Conditions) == false)
					continue;
				
				// Is State Available
				if (targetEntityData.StateMachine->IsStateAvailable(frame, conditionalState.TargetState.StateName.Hash) == false)
					continue;
				
				// Change State
				if (targetEntityData.CustomAnimator != null)
					targetEntityData.CustomAnimator->StartTransitionBlend(frame, conditionalState.TargetState.TransitionFrames);
				targetEntityData.StateMachine->ChangeState(frame, conditionalState.TargetState.StateName.Hash);
				// Leaving the loop here limits each execution to a single state change, even when
				// later entries would also pass.
				break;
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
		{

		}
		#endregion

		#region Public Structures
		[Serializable]
		public partial struct ConditionalState
		{
			#region Public Properties
			public ChangeStateEvent TargetState;
			public AdvancedConditionLogicalOperator LogicalOperator;
			/// <summary>
			/// All of these are combined through LogicalOperator into one pass or fail result for
			/// the entry.
			/// </summary>
			public AdvancedCondition[] Conditions;
			#endregion
		}
		#endregion
	}
}
