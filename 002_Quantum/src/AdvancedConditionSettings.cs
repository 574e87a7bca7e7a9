/*
 * Three enums for value comparisons, And/Or joining and arithmetic actions; each starts at zero
 * and numbers the rest by position.
 */
namespace Quantum
{
  public enum AdvancedConditionComparer
  {
    Equals = 0,
    NotEquals,
    Greater,
    GreaterOrEquals,
    Less,
    LessOrEquals,
  }

  public enum AdvancedConditionLogicalOperator
  {
    And = 0,
    Or,
  }

  public enum AdvancedOperationAction
  {
    Set = 0,
    Add,
    Subtract,
    Multiply,
    Divide,
  }
}
