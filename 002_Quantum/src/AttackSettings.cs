/*
 * Attack tuning data: an ID paired with attack values, a score-transfer record between victim and
 * instigator, and enums for data operations, victim facing and hit kinds.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public struct AttackMultiplier
  {
    public HashString       ID;
    public AttackDataValues AttackValues;
  }

  [System.Serializable]
  public struct CollectorAttackData
  {
    public HashString       AttackData;
    public bool             FlipScores;
    public int              ScoreToLoseOnVictim;
    public int              ScoreToEarnOnInstigator;
  }

  /// <summary>
  /// No values are set here, so Set, FaceTowards and Hook are each 0.
  /// </summary>
  public enum AttackDataOperation
  {
    Set,
    Multiply
  }

  public enum AttackVictimDirection
  {
    FaceTowards,
    FaceAway
  }

  public enum HitType
  {
    Hook = 0,
    RemoteBomb,
    Missile,
    Fireball,
    Tackle,
    Crate,
    Freeze,
    ShockWave
  }
}
