/*
 * Settings for an impulse velocity: how the left stick influences it, start and target velocities,
 * and a curve with start and end frames for interpolation, most of them held as EntityVariable
 * values.
 */
namespace Quantum
{
  [System.Serializable]
  public struct ImpulseVelocitySettings
  {
    public ImpulseStickInfluence LeftStickInfluence;
    /// <summary>
    /// Drawn in the inspector only when LeftStickInfluence is CustomVariable; the enum value is
    /// cast to long for the DrawIf argument.
    /// </summary>
    [DrawWithLabel]
    [Inspector.DrawIf("LeftStickInfluence", (long)ImpulseStickInfluence.CustomVariable)]
    public EntityVariable       LeftStickInfluenceFactor;
    public bool                 ApplyInterpolation;
    public bool                 Loop;
    [DrawWithLabel]
    public EntityVariable       StartVelocity;
    [DrawWithLabel]
    public EntityVariable       TargetVelocity;
    public FPAnimationCurve     InterpolationCurve;
    [DrawWithLabel]
    public EntityVariable       InterpolationStartFrame;
    [DrawWithLabel]
    public EntityVariable       InterpolationEndFrame;
  }

  public enum ImpulseStickInfluence
  {
    None = 0,
    Sign,
    Full,
    PositiveOnly,
    NegativeOnly,
    
    CustomVariable,
    ForwardAndBackwards,
  }
}
