/*
 * Starts a charged attack on execute. It switches on the charge multiplier in the target's
 * CombatCharge, names which multiplier to use and resets the charge power to 0, and entities
 * without that component are skipped.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class StartAttackCharge_Behaviour : StateBehaviour {
    /// <summary>
    /// Only the hash is stored on the component; the default ID is built from the text Charge.
    /// </summary>
    public HashString ChargeAttackMultiplierID = new HashString("Charge");
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      CombatCharge* combatCharge;
      if (frame.TryGetCombatCharge(targetEntityData.Entity, out combatCharge)) {
        combatCharge->UseChargeMultiplier = true;
        combatCharge->ChargeAttackMultiplierID = ChargeAttackMultiplierID.Hash;
        // Starting at 0 lets the power build up from nothing as UpdateAttackCharge_Behaviour later
        // sets it from elapsed frames.
        combatCharge->ChargeAttackPower = 0;
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
