/*
 * Flags for restarting on a freeze, a lethal obstacle hit or a golden hook hit.
 */
using System;

namespace Quantum
{
  [Serializable]
  public struct HurtEvents
  {
    public bool RestartOnFreeze;
    public bool RestartOnLethalObstacleHit;
    public bool RestartOnGoldenHookHit;
  }
}
