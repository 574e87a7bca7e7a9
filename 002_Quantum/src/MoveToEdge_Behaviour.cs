/*
 * Snaps an entity that holds an edge onto that edge when executed. It first turns the entity to
 * face the side of the grabbed edge, then teleports it so that its scaled hook offset lines up
 * with the edge position.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class MoveToEdge_Behaviour : StateBehaviour {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      EdgeGrab* edgeGrab;
      if (frame.TryGetEdgeGrab(targetEntityData.Entity, out edgeGrab)) {
        EdgeSide edgeSide = edgeGrab->GrabbedEdgeSide(frame);
        FPVector2 edgePosition = edgeGrab->GrabbedEdgePosition(frame);

        // A Left edge makes the entity face +1 and a Right edge makes it face -1; any other side
        // leaves the facing unchanged.
        switch (edgeSide) {
          case EdgeSide.Left:
            targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, 1);
            break;
          case EdgeSide.Right:
            targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, -1);
            break;
        }

        // The offset stays zero if the asset can't be found, so the entity is then placed exactly
        // on the edge point.
        FPVector2 edgeOffset = FPVector2.Zero;
        GameEntityData gameEntityData;
        if (frame.TryFindAsset<AssetRefGameEntityData, GameEntityData>(targetEntityData.GameEntity->GameEntityData, out gameEntityData)) {
          edgeOffset = gameEntityData.EdgeHook * targetEntityData.GameEntity->Scale;
          // X is mirrored by the facing set above, so the facing update must come first; e.g.
          // EdgeHook (2, 3) at scale 1 facing -1 gives offset (-2, 3).
          edgeOffset.X *= targetEntityData.GameEntity->FacingDirection;
        }

        PhysicsSystem.TeleportEntity(frame, targetEntityData.Entity, edgePosition - edgeOffset, true);
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
