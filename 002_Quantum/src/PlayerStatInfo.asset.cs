/*
 * Kinds of player stat event, numbered by position from Deflected at 0.
 */
namespace Quantum
{
  public enum PlayerStatEventType
  {
    Deflected,
    Block,
    Taunt,
    Treasure,
    Combo,
    Grabbed
  }
}
