/*
 * Runs one group of state-machine actions chosen by conditions. Entries are checked in array
 * order. The first entry whose conditions pass under its logical operator has its group executed,
 * and scanning stops there, so later entries are never evaluated.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
	[Serializable]
	public unsafe partial class ExecuteGroupConditionally_Behaviour : StateBehaviour
	{
		#region Public Properties
		/// <summary>
		/// Length is read in OnExecute, so this must be assigned before the state executes. Array
		/// order sets priority.
		/// </summary>
		public ConditionalGroup[] ConditionalGroups;
		#endregion
		
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			for (int i = 0; i < ConditionalGroups.Length; i++)
			{
				ConditionalGroup conditionalGroup = ConditionalGroups[i];
				
				// Evaluate Condition
				if (AdvancedCondition.EvaluateMultiple(frame, targetEntityData, conditionalGroup.LogicalOperator, conditionalGroup.Conditions) == false)
					continue;
				
				// Execute Group
				ExecuteGroup(frame, targetEntityData, conditionalGroup.GroupToExecute);
				// Leaving here limits each execution to a single group, even if later entries
				// would also pass.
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
		public partial struct ConditionalGroup
		{
			#region Public Properties
			public ExecuteGroupEvent GroupToExecute;
			[Space(5)]
			public AdvancedConditionLogicalOperator LogicalOperator;
			/// <summary>
			/// These are evaluated together through LogicalOperator, as in the other conditional
			/// behaviours.
			/// </summary>
			public AdvancedCondition[] Conditions;
			#endregion
		}
		#endregion
	}
}
