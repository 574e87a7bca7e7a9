namespace Quantum {

  /// <summary>
  /// None is the unset value of ExecuteGroupEvent; State.ExecuteStateGroup only warns on it.
  /// </summary>
  public enum StateGroupExecutionMode : int {
    None,
    AllAtOnce,
    IncludeInUpdate,
    Scheduled,
  }

  public enum StateNotificationMode : int {
    None,
    ChangeState,
    ExecuteState,
  }

  /// <summary>
  /// None is the default of StateGroup.EventToReact: such a group runs only when executed by name.
  /// </summary>
  public enum StateGroupEvent : int {
    None,
    OnEnterState,
    OnUpdateState,
    OnExitState,
    OnEntityEnter,
    OnEntityExit,
    OnGrabInPlace,
    OnGrabCarriable,
    OnGrabbed,
    OnTouchFloor,
    OnLeaveFloor,
    OnTouchCeiling,
    OnLeaveCeiling,
    OnTouchLeftWall,
    OnLeaveLeftWall,
    OnTouchRightWall,
    OnLeaveRightWall,
    OnReachLedge,
    OnBounce,
    OnFloorBounceFailed,
    OnStartDownSlope,
    OnEndDownSlope,
    OnStartUpSlope,
    OnEndUpSlope,
  }

  public enum StatusEffectEvent : int {
    OnRespawn,
  }

  public enum StatusEffectModifierOperation : int {
  }

  public enum SurfaceType : int {
    Default,
  }

  public enum VolumeMode : int {
    Replace,
    Stack,
  }

  /// <summary>
  /// The AIVolume inspector shows Frames below 5 and Temporary above 4, so the run directions come
  /// last.
  /// </summary>
  public enum VolumeType : int {
    Jump,
    Slide,
    Grapple,
    Boost,
    Stop,
    RunLeft,
    RunRight,
  }

  public enum VolumeDirection : int {
    Any,
    Right,
  }

  public enum VelocityType : int {
    Constant,
    Initial,
    InitialOnExit,
  }

  public enum VelocityOperation : int {
    Add,
    Set,
    Multiply,
  }

  public enum VelocityModifierCondition : int {
    Any,
    Positive,
    Negative,
  }

  public enum VelocityAxisInfluence : int {
    Horizontal,
    Vertical,
    Both,
  }

  public enum WallSnapDirection : int {
    None,
    Left,
    Right,
  }

  public enum SuperBoostDirection : int {
    Up,
    UpRight,
    Right,
    DownRight,
    Down,
    DownLeft,
    Left,
    UpLeft,
  }

  public enum TrapDoorSwitchActivationMode : int {
    Open,
    Close,
  }

  public enum TargetSlot : int {
  }

  public enum TargetDirection : int {
    Front,
    Back,
  }

  public enum ThrowDirection : int {
    Forward,
    Up,
    Down,
  }

  public enum TintCategories : int {
    Entity,
    Gameplay,
    Status,
    Overall,
  }

  /// <summary>
  /// Value keeps the authored vector; EntityVariable reads the X, Y and Z entity variables.
  /// </summary>
  public enum VFXVectorSource : int {
    Value,
    EntityVariable,
  }

  public enum StateMachineVariable : int {
    Active,
    CurrentState,
    PreviousState,
    SpeedMultiplier,
    StateTime,
  }

  public enum StatusEffectsVariable : int {
    TakingHit,
  }

  public enum TransformVariable : int {
    PositionX,
    PositionY,
    Rotation,
    RotationDegrees,
  }

  public enum TriggerVariable : int {
    Trigger_Active,
  }

  public enum VisibilitySourceVariable : int {
    Source_Active,
  }
}
