/*
 * Character voice-over events, numbered by position with None as 0.
 */
namespace Quantum
{
  public enum GameplayCharacterVOEvent
  {
    None,
    RoundVictory,
    MatchVictory,
    Tumble,
    Trip,
    EnterSuperSpeed,
    Jump,
    GetItem,
    Freeze,
    Burn,
    Taunt,
    IdleAlt
  }
}
