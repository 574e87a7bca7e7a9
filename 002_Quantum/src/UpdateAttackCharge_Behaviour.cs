/*
 * Raises the target's attack charge on each frame of a state and fires a group of behaviours once
 * the charge is due for release. The frame limits come from the global combat settings and can be
 * overridden for ground attacks. Whenever the entity is airborne, they are replaced by the air
 * limits from the settings.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class UpdateAttackCharge_Behaviour : StateBehaviour {
    public ExecuteGroupEvent ChargeFinishedGroup;

    public bool OverrideGroundAttackMaxChargeFrames;
    public int GroundAttackMaxChargeFrames;
    public bool OverrideFramesToReleaseChargeGroundAttack;
    public int FramesToReleaseChargeGroundAttack;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      CombatCharge* combatCharge;
      if (!frame.TryGetCombatCharge(targetEntityData.Entity, out combatCharge)) {
        return;
      }

      CombatSettingsData combatSettings = frame.SimulationConfig.GetCombatSettingsData(frame);
      FP maxFrameCharge = combatSettings.GroundAttackMaxChargeFrames;
      FP framesToReleaseCharge = combatSettings.FramesToReleaseChargeGroundAttack;

      if (OverrideGroundAttackMaxChargeFrames) {
        maxFrameCharge = GroundAttackMaxChargeFrames;
      }
      if (OverrideFramesToReleaseChargeGroundAttack) {
        framesToReleaseCharge = FramesToReleaseChargeGroundAttack;
      }

      // The air values win over the overrides, so an entity that is not grounded always uses the
      // settings' air limits; an entity without a PhysicsBody counts as grounded.
      if (targetEntityData.PhysicsBody != null && targetEntityData.PhysicsBody->Grounded == false) {
        maxFrameCharge = combatSettings.AirAttackMaxChargeFrames;
        framesToReleaseCharge = combatSettings.FramesToReleaseChargeAirAttack;
      }

      // Power is the current frame's position between 0 and the max, e.g. with a max of 30 frames,
      // frame 15 gives 0.5.
      FP chargePower = FPMath.InverseLerp(0, maxFrameCharge, currentFrame);
      combatCharge->ChargeAttackPower = chargePower;

      // This fires on every update from the release frame onward, not just once, for as long as
      // the state keeps running.
      if (currentFrame >= framesToReleaseCharge) {
        ExecuteGroup(frame, targetEntityData, ChargeFinishedGroup);
      }
    }
  }
}
