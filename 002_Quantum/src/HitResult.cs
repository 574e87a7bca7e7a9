/*
 * Carries one hit between an instigator and a victim, plus the HitInfo computed from it. The
 * constructor starts HitInfo empty. GenerateHitInfo replaces it only when both the instigator's
 * combat data asset and the attack data for AttackDataID resolve, so a failed lookup leaves the
 * empty HitInfo in place.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public unsafe struct HitResult
  {
    public GameEntityType InstigatorType;
    public CombatEntity Instigator;
    public CombatEntity Victim;
    public HitBox* HitBox;
    public HurtBox* HurtBox;
    public int AttackDataID;
    public bool HittingOwner;
    public bool HitFromOwner;
    public bool SameTeam;
    public int FacingDirection;
    public FP Distance;
    
    // Result
    public HitInfo HitInfo;

    public HitResult(GameEntityType instigatorType, CombatEntity instigator, CombatEntity victim, HitBox* hitBox, HurtBox* hurtBox, int attackDataID, bool hittingOwner, bool hitFromOwner, bool sameTeam, int facingDirection, FP distance)
    {
      InstigatorType = instigatorType;
      Instigator = instigator;
      Victim = victim;
      HitBox = hitBox;
      HurtBox = hurtBox;
      AttackDataID = attackDataID;
      HittingOwner = hittingOwner;
      HitFromOwner = hitFromOwner;
      SameTeam = sameTeam;
      FacingDirection = facingDirection;
      Distance = distance;
      HitInfo = new HitInfo();
    }

    /// <summary>
    /// The attack data is looked up through the instigator's combat data, so AttackDataID is read
    /// against the instigator's attacks, not the victim's.
    /// </summary>
    public void GenerateHitInfo(Frame frame, CombatSettingsData combatSettingsData)
    {
      if (frame.TryFindAsset(Instigator.Combat->CombatData, out CombatData combatData) 
          && combatData.TryGetAttackData(frame, AttackDataID, out AttackData attackData))
      {
        HitInfo = attackData.GenerateHitInfo(frame, combatSettingsData, this);
      }
    }
  }
}
