/*
 * Hit box enums: special attract or repel behaviour, the hit box type, and local or global speed
 * modes for redirection and reflection.
 */
using Photon.Deterministic;

namespace Quantum 
{
  public enum HitBoxSpecialBehaviour
  {
    None,
    Attract,
    Repel,
  }

  public enum HitBoxType
  {
    Default,
    Reflect,
    Redirect,
    Grab,
    HitGrab
  }

  public enum RedirectionMode
  {
    LocalSpeed,
    GlobalSpeed
  }

  public enum ReflectionMode
  {
    LocalSpeed,
    GlobalSpeed
  }
}
