/*
 * Enums for the scope of an audio stop and for item spawn frequency levels.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum AudioContextStopMode
  {
    All = 0,
    GameplayOnly,
    NonGameplayOnly,
  }

  public enum ItemsSpawnFrecuency
  {
    None,
    Low,
    Medium,
    High
  }
}
