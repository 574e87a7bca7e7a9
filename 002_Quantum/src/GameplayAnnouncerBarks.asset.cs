/*
 * Announcer voice-over events, numbered by position from None at 0 to CharacterDeflected at 17.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum GameplayAnnouncerVOEvent
  {
    None,
    MidMatchComment,
    FirstKO,
    KO,
    SuddenDeathStart,
    FirstPlaceDisplaced,
    MatchFinished,
    CharacterFreeze,
    CharacterBurn,
    CharacterRocket,
    CharacterHooked,
    CharacterTackled,
    CharacterInSuperSpeed,
    CharacterBackfired,
    CharacterBigAir,
    CharacterRevenge,
    CharacterStillAlive,
    CharacterDeflected
  } 
}
