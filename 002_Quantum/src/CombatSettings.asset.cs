/*
 * Enumerates combat variables by explicit number and hit-info variables by position.
 */
namespace Quantum
{
  public enum CombatVariable
  {
    /// <summary>
    /// Values are explicit, with 1–4, 6–7, 11 and 13–14 unused, so each member keeps its number no
    /// matter where it sits.
    /// </summary>
    Active                = 0,
    IsDown                = 5,
    HitLagFrames          = 8,
    HitStunFrames         = 9,
    WeightForKnockback    = 10,
    CharacterIndexTeam    = 12,
    IsIntangible          = 15,
    IntangibilityFrames   = 16,
    IsInvincible          = 17,
    InvincibilityFrames   = 18,
    RedirectedByAnything  = 19,
    CanBeRedirected       = 20,
    CanBeReflected        = 21,
    IsInHitLag            = 22,
    IsHitStunned          = 23,
    HasIntangibility      = 24,
    HasInvincibility      = 25,
    RedirectAngle         = 26,
  }

  public enum HitInfoVariable
  {
    /// <summary>
    /// HitInfoVariable has no explicit values: AttackData is 0 and BlockStun 24, so inserting a
    /// member shifts every member after it.
    /// </summary>
    AttackData,
    Flinchless,
    JabLock,
    IsVictimInvisible,
    Blocked,
    Knockback,
    Push,
    HitStun,
    DIMultiplier,
    SDIMultiplier,
    HitLag,
    BlockHitLag,
    Damage,
    BlockDamage,
    Angle,
    InstigatorAdvantageOnHit,
    InstigatorAdvantageOnBlock,
    DirectionX,
    DirectionY,
    HitBoxPositionX,
    HitBoxPositionY,
    InstigatorPushBack,
    Trade,
    PerfectBlock,
    BlockStun
  }
}
