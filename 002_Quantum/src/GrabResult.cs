/*
 * Plain record of one grab attempt: the instigator and victim combat entities, their distance and
 * the IsHitGrab flag.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public struct GrabResult
  {
    public CombatEntity Instigator;
    public CombatEntity Victim;
    public FP Distance;
    public bool IsHitGrab;

    public GrabResult(CombatEntity instigator, CombatEntity victim, FP distance, bool isHitGrab)
    {
      Instigator = instigator;
      Victim = victim;
      Distance = distance;
      IsHitGrab = isHitGrab;
    }
  }
}
