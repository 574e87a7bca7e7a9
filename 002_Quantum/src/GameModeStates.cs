/*
 * State enums for game modes, a character's match lifecycle and activation, an initial wait timer,
 * and a flag set of difficulties.
 */
namespace Quantum
{
  public enum BossFightState
  {
    Undefined = 0,
    BannerShow,
    Countdown,
    Playing,
    RoundWait,
    FightFinished,
    PlayerWon,
    PlayerLost
  }

  /// <summary>
  /// PlatformFightState and RaceState have identical members and values; BossFightState matches
  /// them through RoundWait and then differs.
  /// </summary>
  public enum PlatformFightState
  {
    Undefined = 0,
    BannerShow,
    Countdown,
    Playing,
    RoundWait,
    RaceFinished
  }

  public enum RaceState
  {
    Undefined = 0,
    BannerShow,
    Countdown,
    Playing,
    RoundWait,
    RaceFinished
  }

  public enum CharacterMatchState
  {
    Undefined = 0,
    Intro,
    Playing,
    Death,
    Respawning,
    Eliminated,
    Unavailable,
    Preload
  }

  public enum CharacterActivationType
  {
    None = 0,
    FullActivation,
    TemporalActivation
  }

  public enum InitialWaitTimerState
  {
    Inactive = 0,
    InCountdown,
    Finished
  }

  /// <summary>
  /// No member is 0, so default(Difficulties) is an empty set with no name; Easy | Hard is 1 + 4 =
  /// 5.
  /// </summary>
  [System.Flags]
  public enum Difficulties
  {
    Easy    = 1 << 0,
    Normal  = 1 << 1,
    Hard    = 1 << 2,
    Unfair  = 1 << 3
  }
}
