/*
 * Input configuration: directions, a bit-flag set of buttons, stick deadzone and angle settings,
 * per-direction detection angle ranges, per-action buffer frame counts and readable input
 * variables.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum InputDirection
  {
    None,
    Up,
    Down,
    Left,
    Right
  }

  /// <summary>
  /// Each button is one bit, so flags combine with OR: Jump | Boost is 1 + 16 = 17. Last is bit 6,
  /// value 64, one bit above Taunt.
  /// </summary>
  [System.Flags]
  public enum InputFlag
  {
    None         = 0,
    Jump         = 1 << 0,
    Slide        = 1 << 1,
    GrappleHook  = 1 << 2,
    UsePickup    = 1 << 3,
    Boost        = 1 << 4,
    Taunt        = 1 << 5,
    Last         = 1 << 6
  }

  [System.Serializable]
  public struct InputDirectionSettings
  {
    public int BufferFrames;

    public FP Deadzone;
    public FP Threshold;
    public FP MinAngle;
    public FP MaxAngle;
  }

  [System.Serializable]
  public struct InputDirectionDetectionSettings
  {
    public FP UpDetectionMinAngle;
    public FP UpDetectionMaxAngle;
    /// <summary>
    /// Inspector.Space only adds visual gaps between the up, forward and down min/max pairs.
    /// </summary>
    [Inspector.Space(10f)]
    public FP ForwardDetectionMinAngle;
    public FP ForwardDetectionMaxAngle;
    [Inspector.Space(10f)]
    public FP DownDetectionMinAngle;
    public FP DownDetectionMaxAngle;
  }
  
  [System.Serializable]
  public struct GameSpecificInputSettings
  {
    public int HookBufferFrames;
    
    public int JumpBufferFrames;
    
    public int UseItemBufferFrames;
  }

  /// <summary>
  /// Numbered by position; the blank lines group members without changing values, so BufferCheck is
  /// 2 and LeftStickBack is 6.
  /// </summary>
  public enum InputVariable
  {
    LeftStickX,
    LeftStickY,

    BufferCheck,
    
    NormalizedLeftStickX,
    NormalizedLeftStickY,

    LeftStickForward,
    LeftStickBack
  }
}
