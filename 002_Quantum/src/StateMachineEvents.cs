/*
 * State machine event data: a group execution request, input actions and transitions, input
 * prerequisite modes and stage execution modes.
 */
namespace Quantum
{
  [System.Serializable]
  public struct ExecuteGroupEvent
  {
    public HashString               GroupName;
    public StateGroupExecutionMode  ExecutionMode;
  }

  public enum InputAction
  {
    None = 0,
    ExecuteGroup,
    ChangeState,
  }

  /// <summary>
  /// InputTransition holds both GroupToExecute and TargetState; the ExecuteGroup and ChangeState
  /// members of Action match these two fields.
  /// </summary>
  [System.Serializable]
  public struct InputTransition
  {
    public InputAction        Action;
    public ExecuteGroupEvent  GroupToExecute;
    public ChangeStateEvent   TargetState;
  }

  public enum InputPrerequisiteMode
  {
    All = 0,
    Any,
    AnyOrMain,
  }

  public enum StageExecutionMode
  {
    None = 0,
    PlayOnEnter,
    PlayOnExit,
    Both,
  }
}
