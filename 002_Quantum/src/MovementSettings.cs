/*
 * Movement enums for slide direction, jump behaviour and jump type, and running direction, each
 * starting at zero.
 */
namespace Quantum
{
  public enum SlideDirection
  {
    Up = 0,
    Down
  }

  public enum JumpBehaviourType
  {
    Ground = 0,
    Air,
    Wall
  }

  public enum JumpType
  {
    None = 0,
    Ground,
    GroundShort,
    Air,
    Wall
  }

  public enum RunningDirection
  {
    Left = 0,
    Right,
    Stop
  }
}
