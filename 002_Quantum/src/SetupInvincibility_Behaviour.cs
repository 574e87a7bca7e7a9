/*
 * Makes a combat entity invincible for the length of a state, either fully through a flag with a
 * frame count or per hurt box by matching IDs. Execute sets the flag and frame count and marks the
 * matching hurt boxes. Exit clears the flag, zeroes the frame count and unmarks every hurt box in
 * the list, not only the ones marked here. Entities without a Combat component are skipped.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Collections;

  [System.Serializable]
  public unsafe class SetupInvincibility_Behaviour : StateBehaviourWithEndFrame {
    /// <summary>
    /// Hashes are compared with hurt box IDs; an ID with no matching hurt box is simply ignored.
    /// </summary>
    public HashString[] InvincibleHurtBoxes = new HashString[0];

    public bool FullInvincibility;
    public int InvincibilityFrames;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {

    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (targetEntityData.Combat == null) {
        return;
      }
      // Both values are written exactly as configured, so FullInvincibility set to false also
      // clears any earlier full invincibility.
      targetEntityData.Combat->IsInvincible = FullInvincibility;
      targetEntityData.Combat->InvincibilityFrames = InvincibilityFrames;

      // Setup invincible hurtboxes
      QList<HurtBox> hurtBoxes;
      if (frame.TryResolveList(targetEntityData.Combat->HurtBoxes, out hurtBoxes)) {
        // Loop each invincible hurtbox
        for (int i = 0; i < InvincibleHurtBoxes.Length; i++) {
          // Search for that hurtbox in the hurtboxes list
          for (int j = 0; j < hurtBoxes.Count; j++) {
            HurtBox* hurtBox = hurtBoxes.GetPointer(j);

            // Because of the break, only the first hurt box with this ID is marked; later
            // duplicates in the list stay vulnerable.
            if (InvincibleHurtBoxes[i].Hash == hurtBox->ID) {
              // Found it, set it as invincible
              hurtBox->IsInvincible = true;
              break;
            }
          }
        }
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (targetEntityData.Combat == null) {
        return;
      }
      // Reset invincible hurtboxes
      targetEntityData.Combat->IsInvincible = false;
      targetEntityData.Combat->InvincibilityFrames = 0;
      QList<HurtBox> hurtBoxes;
      if (frame.TryResolveList(targetEntityData.Combat->HurtBoxes, out hurtBoxes)) {
        // Every hurt box is reset, including any that were made invincible by something other than
        // this behaviour.
        for (int i = 0; i < hurtBoxes.Count; i++) {
          HurtBox* hurtBox = hurtBoxes.GetPointer(i);
          hurtBox->IsInvincible = false;
        }
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {

    }
  }
}
