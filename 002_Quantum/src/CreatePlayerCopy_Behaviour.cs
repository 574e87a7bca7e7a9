/*
 * Spawns a new entity from the target's own GameEntityData asset and moves it to the target's
 * current position, but only when the target character's SpawnOrder is 0. All the other lifecycle
 * hooks do nothing.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class CreatePlayerCopy_Behaviour : StateBehaviour {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Only a target whose SpawnOrder is 0 is copied; any other value skips the whole step.
      if (targetEntityData.Character->SpawnOrder == 0) {
        GameEntityData entityData;
        if (frame.TryFindAsset<AssetRefGameEntityData, GameEntityData>(targetEntityData.GameEntity->GameEntityData, out entityData)) {
          EntityRef e = entityData.Spawn(frame);

          Transform2D* transform;
          // If the spawned entity has no transform, it keeps whatever position Spawn gave it.
          if (frame.TryGetTransform(e, out transform)) {
            transform->Position = targetEntityData.Transform->Position;
          }

          StellarCharacter* character;
          if (frame.TryGetStellarCharacter(e, out character)) {
          }
        }
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
