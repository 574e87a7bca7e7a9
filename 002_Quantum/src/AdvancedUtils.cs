/*
 * Data-driven checks and edits on entity variables, set up as serializable fields.
 * AdvancedCondition compares two EntityVariable values read for the same frame and entity, and
 * EvaluateMultiple combines an array of conditions with And or Or. AdvancedOperation reads Target
 * and Value and writes an arithmetic result back into Target. The visibility and slot behaviours
 * call EvaluateMultiple to decide whether each configured entry applies.
 */
namespace Quantum
{
	using Quantum.Inspector;
	using System;
	using System.Collections;
	using System.Collections.Generic;

	[Serializable]
	public class AdvancedCondition
	{
		public EntityVariable Target;
		public EntityVariable Value;
		public AdvancedConditionComparer Comparer;

		/// <summary>
		/// Both operands are read again on every call, so the result follows what the variables
		/// hold in this frame. A comparer value not listed in the switch yields false.
		/// </summary>
		public bool Evaluate(Frame frame, CachedEntityData entityData)
		{
			switch (Comparer)
			{
				case AdvancedConditionComparer.Equals:
					return Target.GetValue(frame, entityData) == Value.GetValue(frame, entityData);
				case AdvancedConditionComparer.NotEquals:
					return Target.GetValue(frame, entityData) != Value.GetValue(frame, entityData);
				case AdvancedConditionComparer.Greater:
					return Target.GetValue(frame, entityData) > Value.GetValue(frame, entityData);
				case AdvancedConditionComparer.GreaterOrEquals:
					return Target.GetValue(frame, entityData) >= Value.GetValue(frame, entityData);
				case AdvancedConditionComparer.Less:
					return Target.GetValue(frame, entityData) < Value.GetValue(frame, entityData);
				case AdvancedConditionComparer.LessOrEquals:
					return Target.GetValue(frame, entityData) <= Value.GetValue(frame, entityData);
				default:
					return false;
			}
		}

		public static bool EvaluateMultiple(Frame frame, CachedEntityData entityData, AdvancedConditionLogicalOperator logicalOperator, AdvancedCondition[] conditions)
		{
			// An empty array counts as satisfied whatever the operator, so an entry with no
			// conditions always passes.
			if (conditions.Length == 0)
			{
				return true;
			}

			var result = false;

			switch (logicalOperator)
			{
				case AdvancedConditionLogicalOperator.And:
					result = true;
					break;
				case AdvancedConditionLogicalOperator.Or:
					result = false;
					break;
			}

			// The loop stops early. With And, [true, false, true] returns false at index 1 and
			// never evaluates index 2. With Or, the first true returns. Reaching the end means And
			// saw no false, giving true, or Or saw no true, giving false. Any other operator value
			// also ends with false.
			for (var i = 0; i < conditions.Length; i++)
			{
				if (conditions[i].Evaluate(frame, entityData) == false)
				{
					if (logicalOperator == AdvancedConditionLogicalOperator.And)
					{
						return false;
					}
				}
				else if (logicalOperator == AdvancedConditionLogicalOperator.Or)
				{
					return true;
				}
			}

			return result;
		}
	}

	[Serializable]
	public class AdvancedOperation
	{
		[EnableReadOnly]
		public EntityVariable Target;
		public EntityVariable Value;
		public AdvancedOperationAction Action;

		/// <summary>
		/// Add, Subtract, Multiply and Divide read Target before writing the combined value back.
		/// For example, Target 10 and Value 3 under Subtract stores 7. An Action outside the switch
		/// leaves Target unchanged.
		/// </summary>
		public void Execute(Frame frame, CachedEntityData entityData)
		{
			switch (Action)
			{
				case AdvancedOperationAction.Set:
					Target.SetValue(frame, entityData, Value.GetValue(frame, entityData));
					break;
				case AdvancedOperationAction.Add:
					Target.SetValue(frame, entityData, Target.GetValue(frame, entityData) + Value.GetValue(frame, entityData));
					break;
				case AdvancedOperationAction.Subtract:
					Target.SetValue(frame, entityData, Target.GetValue(frame, entityData) - Value.GetValue(frame, entityData));
					break;
				case AdvancedOperationAction.Multiply:
					Target.SetValue(frame, entityData, Target.GetValue(frame, entityData) * Value.GetValue(frame, entityData));
					break;
				case AdvancedOperationAction.Divide:
					Target.SetValue(frame, entityData, Target.GetValue(frame, entityData) / Value.GetValue(frame, entityData));
					break;
			}
		}
	}
}
