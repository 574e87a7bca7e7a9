/*
 * Replaces the target's combat hit filter while a state runs, using either the filter set on the
 * behaviour or the default from its CombatData asset. The default is restored on exit.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class UpdateEntityHitFilter_Behaviour : StateBehaviour {
    public bool ResetToDefault;
    /// <summary>
    /// HitFilter is shown only when ResetToDefault is off, since it is unused otherwise.
    /// </summary>
    [DrawIf(nameof(ResetToDefault), 0, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public EntityHitFilter HitFilter;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }
    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      if (ResetToDefault) {
        CombatData combatData;
        // If the CombatData asset can't be found, the filter is left as it was.
        if (frame.TryFindAsset<AssetRefCombatData, CombatData>(targetEntityData.Combat->CombatData, out combatData)) {
          targetEntityData.Combat->HitFilter = combatData.HitFilter;
        }
      } else {
        targetEntityData.Combat->HitFilter = HitFilter;
      }
    }
    /// <summary>
    /// Exit always restores the asset's filter, whichever option was used, so a custom filter lasts
    /// only as long as the state.
    /// </summary>
    protected override void OnExit(Frame frame,CachedEntityData stateMachineOwner,  CachedEntityData targetEntityData)
    {
      CombatData combatData;
      if (frame.TryFindAsset<AssetRefCombatData, CombatData>(targetEntityData.Combat->CombatData, out combatData)) {
        targetEntityData.Combat->HitFilter = combatData.HitFilter;
      }
    }
    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
