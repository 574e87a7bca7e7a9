using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
  [Serializable]
  public unsafe partial class CalculateRandomFromWeights_Behaviour : StateBehaviour
  {
		#region Public Properties
		/// <summary>
		/// Variable on the target's state machine that receives the OutputValue of the picked
		/// element.
		/// </summary>
		public HashString ParameterID;
		public WeightElement[] WeightElements = new WeightElement[0];
		#endregion
		
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		/// <summary>
		/// Picks one element with odds proportional to its weight and writes its OutputValue to
		/// ParameterID.
		/// </summary>
		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Get the Total Weight
			int totalWeight = 0;
			for (int i = 0; i < WeightElements.Length; i++)
			{
				totalWeight += WeightElements[i].Weight;
			}
			
			// Select the Random Weight (1..totalWeight, both inclusive, one point per unit of weight)
			int randomWeightPoint = MathUtils.Random(frame, 1, totalWeight);
			
			// Find out the Selected Weight 
			int rangeMin = 0;
			// Walks the running sum of weights; the first element whose running sum reaches the
			// random point wins. With weights 2 and 3 the total is 5, and points 1 and 2 of 1..5 pick
			// the first element.
			for (int i = 0; i < WeightElements.Length; i++)
			{
				var weightElement = WeightElements[i];
				rangeMin += weightElement.Weight;
				// A zero-weight element adds nothing to the running sum, so it never wins: the point
				// is at least 1, and an earlier element with the same running sum wins first.
				if (randomWeightPoint <= rangeMin)
				{
					// Without a state machine nothing is written, and the loop still stops at the
					// winning element.
					if (targetEntityData.StateMachine == null)
						break;
					
					targetEntityData.StateMachine->SetVariable(frame, ParameterID.Value, weightElement.OutputValue);
					break;
				}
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
		public partial struct WeightElement
		{
			#region Public Properties
			public HashString ID;
			public Int32 Weight;
			public Int32 OutputValue;
			#endregion
		}
		#endregion
	}
}
