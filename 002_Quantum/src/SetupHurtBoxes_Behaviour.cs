/*
 * Sets up and refreshes the target's hurt boxes while a state runs, taking them either from a
 * preset in the entity's CombatData asset or from an array set directly on the behaviour. Execute
 * creates them, each update refreshes them for the current frame, and exit clears them. Both paths
 * scale the boxes by the GameEntity scale, or by 1 when there is none, and nothing happens without
 * a Combat component.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class SetupHurtBoxes_Behaviour : StateBehaviour {
    public enum HurtBoxUpdateMode {
      FromPreset,
      Manual
    }

    public HurtBoxUpdateMode UpdateMode;

    /// <summary>
    /// Shown in the inspector only in FromPreset mode; its hash is the key looked up in the
    /// CombatData presets.
    /// </summary>
    [DrawIf(nameof(UpdateMode), (int)HurtBoxUpdateMode.FromPreset, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public HashString PresetID;

    /// <summary>
    /// Shown only in Manual mode, and it defaults to an empty array rather than null.
    /// </summary>
    [DrawIf(nameof(UpdateMode), (int)HurtBoxUpdateMode.Manual, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public HurtBoxData[] HurtBoxes = new HurtBoxData[0];

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Needed so that OnUpdate runs and the hurt boxes follow the state's frames.
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (targetEntityData.Combat != null) {
        FP scale = 1;
        if (targetEntityData.GameEntity != null) {
          scale = targetEntityData.GameEntity->Scale;
        }

        switch (UpdateMode) {
          case HurtBoxUpdateMode.FromPreset:
            // If the asset or the preset can't be found, this step leaves the hurt boxes
            // untouched.
            CombatData combatData;
            if (frame.TryFindAsset<AssetRefCombatData, CombatData>(targetEntityData.Combat->CombatData, out combatData)) {
              HurtBoxPreset hurtBoxPreset;
              if (combatData.TryGetHurtBoxPreset(PresetID.Hash, out hurtBoxPreset)) {
                targetEntityData.Combat->SetupHurtBoxes(frame, hurtBoxPreset.HurtBoxes, scale);
                // This break leaves the switch just like the one below, so both outcomes end the
                // case.
                break;
              }
            }
            break;
          case HurtBoxUpdateMode.Manual:
            targetEntityData.Combat->SetupHurtBoxes(frame, HurtBoxes, scale);
            break;
        }
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (targetEntityData.Combat != null) {
        targetEntityData.Combat->ClearHurtBoxes(frame);
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      if (targetEntityData.Combat != null) {
        FP scale = 1;
        if (targetEntityData.GameEntity != null) {
          scale = targetEntityData.GameEntity->Scale;
        }

        switch (UpdateMode) {
          case HurtBoxUpdateMode.FromPreset:
            // The preset is looked up again on every frame, so a missing preset silently skips
            // each update.
            CombatData combatData;
            if (frame.TryFindAsset<AssetRefCombatData, CombatData>(targetEntityData.Combat->CombatData, out combatData)) {
              HurtBoxPreset hurtBoxPreset;
              if (combatData.TryGetHurtBoxPreset(PresetID.Hash, out hurtBoxPreset)) {
                targetEntityData.Combat->UpdateHurtBoxes(frame, hurtBoxPreset.HurtBoxes, currentFrame, scale);
                break;
              }
            }
            break;
          case HurtBoxUpdateMode.Manual:
            targetEntityData.Combat->UpdateHurtBoxes(frame, HurtBoxes, currentFrame, scale);
            break;
        }
      }
    }
  }
}
