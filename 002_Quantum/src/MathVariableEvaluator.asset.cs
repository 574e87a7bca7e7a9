/*
 * Math operations for a variable evaluator, and the methods for combining a result with a value.
 */
namespace Quantum
{
  public enum MathOperation
  {
    /// <summary>
    /// Members marked DisplayTwoInputs or DisplayThreeInputs carry that attribute, and unmarked
    /// ones such as Sqrt and Floor carry none. Values follow position, so Add is 0, Clamp is 9 and
    /// Random is 41.
    /// </summary>
    [DisplayTwoInputs] Add,
    [DisplayTwoInputs] Subtract,
    [DisplayTwoInputs] Multiply,
    [DisplayTwoInputs] Divide,
    Sqrt,
    Abs,
    [DisplayTwoInputs] Min,
    [DisplayTwoInputs] Max,
    [DisplayTwoInputs] Mod,
    [DisplayThreeInputs] Clamp,
    [DisplayTwoInputs] Repeat,
    Floor,
    Ceiling,
    Round,
    Sign,
    SignZero,
    Exp,
    Sin,
    Cos,
    Tan,
    Atan,
    [DisplayTwoInputs] Atan2,
    [DisplayTwoInputs] Log,
    Log10,
    Log2,
    [DisplayThreeInputs] Lerp,
    [DisplayThreeInputs] LerpRadians,
    [DisplayThreeInputs] InverseLerp,
    [DisplayThreeInputs] InverseLerpUnclamped,
    [DisplayThreeInputs] MoveToward,
    [DisplayThreeInputs] MoveTowardAngle,
    [DisplayThreeInputs] SmoothStep,
    Rad2Deg,
    Deg2Rad,
    [DisplayThreeInputs] Select,
    [DisplayTwoInputs] Equals,
    [DisplayTwoInputs] NotEquals,
    [DisplayTwoInputs] Greater,
    [DisplayTwoInputs] GreaterOrEquals,
    [DisplayTwoInputs] Less,
    [DisplayTwoInputs] LessOrEquals,
    [DisplayTwoInputs] Random
  }

  public enum MathOperationMethod
  {
    /// <summary>
    /// None is 0, so a default value selects no method.
    /// </summary>
    None = 0,
    Set,
    Add,
    Substract,
    Multiply
  }
}
