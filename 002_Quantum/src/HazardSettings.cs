/*
 * Direction enums for hazard spawning, lasers and spikes.
 */
namespace Quantum
{
  public enum HazardSpawnDirection
  {
    LeftToRight,
    RightToLeft,
    TopToBottom
  }

  public enum LaserDirection
  {
    Left,
    Right
  }

  public enum SpikeDirection
  {
    Up,
    Down,
    Left,
    Right
  }
}
