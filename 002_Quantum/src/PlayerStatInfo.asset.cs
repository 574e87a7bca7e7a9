namespace Quantum
{
  /// <summary>
  /// Kinds of player stat events.
  /// </summary>
  public enum PlayerStatEventType
  {
    Reflect,
    Block,
    Taunt,
    Treasure,
    Combo
  }
}
