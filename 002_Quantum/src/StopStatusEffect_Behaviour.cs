/*
 * Removes status effects from the target when executed, matching IdToRemove against an effect's
 * name, its origin or its type depending on RemoveType. Entities without a StatusEffectsHolder are
 * skipped.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class StopStatusEffect_Behaviour : StateBehaviour {

    /// <summary>
    /// Chooses which of the holder's removal methods receives the single IdToRemove.
    /// </summary>
    public enum statusEffectRemoveEnum {
      ByNameId,
      ByOriginId,
      ByType
    }
    public statusEffectRemoveEnum RemoveType;
    /// <summary>
    /// The same hash is read as a name, origin or type ID according to RemoveType.
    /// </summary>
    public HashString IdToRemove;
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }
    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      StatusEffectsHolder* statusEffectsHolder;
      if (frame.TryGetStatusEffectsHolder(targetEntityData.Entity, out statusEffectsHolder)) {
        switch (RemoveType) {
          case statusEffectRemoveEnum.ByNameId:
            statusEffectsHolder->RemoveStatusEffect(frame, IdToRemove);
            break;
          case statusEffectRemoveEnum.ByOriginId:
            statusEffectsHolder->RemoveStatusEffectByOrigin(frame, IdToRemove);
            break;
          case statusEffectRemoveEnum.ByType:
            statusEffectsHolder->RemoveStatusEffectByType(frame, IdToRemove);
            break;
        }
      }
    }
    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
