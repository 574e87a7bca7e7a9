/*
 * Declares the powerup and level-type enumerations, a per-round reset callback contract, and an
 * emote-use signal interface.
 */
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;

namespace Quantum
{
  using Core;

  public enum PowerupEnum
  {
    /// <summary>
    /// NONE comes first, so it is the default value of any unset PowerupEnum field.
    /// </summary>
    NONE,
    SPEED,
    JETPACK,
    BOXING_GLOVES,
    SHIELD,
    POGO_STICK,
    ROCKET
  }

  public enum LevelType {
    RACE,
    SURVIVE,
    TEAM_FOOTBALL,
    TEAM_ROCKET
  }

  internal interface IRoundReset
  {
    void OnReset(Frame f);
  }

  public interface ISignalUseEmote : ISignal {
    void UseEmote(Frame f, EntityRef entity, PlayerRef player, int EmoteID);
  }
}
