/*
 * Animation settings: enums for channel, speed-update and loop modes, a struct describing one
 * animation to play on a channel, a struct setting a channel's weight, and an enum of
 * animation-triggered actions.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum AnimationChannel
  {
    /// <summary>
    /// Values are explicit and skip 2, so Channel3 through Channel5 are 3, 4 and 5, and casting 2
    /// gives a value with no name.
    /// </summary>
    Channel1 = 0,
    Channel2 = 1,
    Channel3 = 3,
    Channel4 = 4,
    Channel5 = 5,
  }

  public enum AnimationSpeedUpdateMode
  {
    None = 0,
    Simple,
    MapRange,
  }

  public enum LoopMode
  {
    Continous = 0,
    PingPong,
    Once,
  }

  [System.Serializable]
  public struct AnimationPlayableInfo
  {
    public AnimationChannel     TargetChannel;
    public HashString           Animation;
    [DrawWithLabel]
    public EntityVariable       Speed;
    [DrawWithLabel]
    public EntityVariable       Weight;
    public bool                 Loop;
    public int                  StartFrame;
    public int                  EndFrame;
    public AnimationSpeedElement[] AnimationSpeedData;
    
    [Inspector.Space(5f)]
    public ExecuteGroupEvent    AnimationFinishedGroupEvent;
  }

  [System.Serializable]
  public struct AnimationWeightUpdater
  {
    public AnimationChannel     TargetChannel;
    
    [DrawWithLabel]
    public EntityVariable       Weight;
  }

  /// <summary>
  /// Same members and values as InputAction: None 0, ExecuteGroup 1, ChangeState 2.
  /// </summary>
  public enum AnimationEvent
  {
    None = 0,
    ExecuteGroup,
    ChangeState,
  }
}
