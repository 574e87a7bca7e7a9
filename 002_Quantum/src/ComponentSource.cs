/*
 * Enumerates component sources by explicit number, plus a separate enum for game-specific sources
 * numbered above them.
 */
namespace Quantum
{
  public enum ComponentSource
  {
    /// <summary>
    /// Values are explicit: 7 is unused and GameSpecific jumps to 99, so a member's number does not
    /// follow its position.
    /// </summary>
    Float                 = 0,
    Math                  = 1,
    GameEntity            = 2,
    PhysicsBody           = 3,
    KinematicBody         = 4,
    StateMachineVariable  = 5,
    Input                 = 6,
    Combat                = 8,
    LastReceivedHit       = 9,
    LastInflictedHit      = 10,
    Grab                  = 11,
    StateMachine          = 12,
    Text                  = 13,
    Boolean               = 14,
    CombatDamage          = 15,
    CombatStamina         = 16,
    CombatStocks          = 17,
    CombatBlock           = 18,
    CombatTech            = 19,
    CombatCharge          = 20,
    CombatArmor           = 21,
    CombatDI              = 22,
    Transform             = 23,
    Trigger               = 24,
    MovesetLimiter        = 25,
    EntityType            = 26,
    PhysicsCollider       = 27,
    CameraTarget          = 28,
    StatusEffects         = 29,
    VisibilitySource      = 30,
    GameSpecific          = 99,
  }

  public enum GameSpecificComponentSource
  {
    /// <summary>
    /// SpeedRunnersCharacter is 100, one above ComponentSource.GameSpecific, and carries the
    /// VariableTarget attribute.
    /// </summary>
    [VariableTarget]
    SpeedRunnersCharacter = 100,
  }
}
