/*
 * Drives the target's edge grab box over a state's frames from a list of keyed entries. On execute
 * and on each update it picks the latest entry whose frame has been reached and copies its grab
 * condition, velocity threshold and rectangle to the EdgeGrab component. Exit zeroes the previous
 * rectangle and turns off interpolation and the grab condition.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class UpdateEdgeGrabBox_Behaviour : StateBehaviourWithEndFrame {
    /// <summary>
    /// Entries must be sorted by Frame in ascending order, since the search stops at the first
    /// entry beyond the current frame.
    /// </summary>
    public EdgeGrabBoxDataObject[] EdgeGrabBoxDatas = new EdgeGrabBoxDataObject[0];

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Execute passes frame 0, so only entries keyed at frame 0 or earlier can apply at the
      // start.
      CheckEdgeGrabDatas(frame, targetEntityData, 0);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      EdgeGrab* edgeGrab;
      if (!frame.TryGetEdgeGrab(targetEntityData.Entity, out edgeGrab)) {
        return;
      }
      edgeGrab->PreviousRect.TopLeft = FPVector2.Zero;
      edgeGrab->PreviousRect.BottomRight = FPVector2.Zero;
      edgeGrab->Interpolate = false;
      edgeGrab->EdgeGrabCondition = EdgeGrabCondition.None;
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      CheckEdgeGrabDatas(frame, targetEntityData, currentFrame);
    }

    private void CheckEdgeGrabDatas(Frame frame, CachedEntityData entityData, int currentFrame) {
      if (EdgeGrabBoxDatas.Length == 0) {
        // No edge grab data
        return;
      }

      EdgeGrab* edgeGrab;
      if (!frame.TryGetEdgeGrab(entityData.Entity, out edgeGrab)) {
        return;
      }

      GameEntityData gameEntityData;
      if (!frame.TryFindAsset<AssetRefGameEntityData, GameEntityData>(entityData.GameEntity->GameEntityData, out gameEntityData)) {
        return;
      }

      // E.g. with entries at frames 0, 5 and 10 and currentFrame 7, index ends at 1; if the first
      // entry is later than currentFrame, index stays -1 and nothing changes.
      int index = -1;
      for (int i = 0; i < EdgeGrabBoxDatas.Length; i++) {
        // Stop searching once we've found an entry that is too far in the future
        if (EdgeGrabBoxDatas[i].Frame > currentFrame) {
          break;
        }
        index = i;
      }

      if (index != -1) {
        EdgeGrabBoxDataObject data = EdgeGrabBoxDatas[index];

        edgeGrab->EdgeGrabCondition = data.EdgeGrabCondition;

        // Interpolation is turned on only after the first entry's frame has passed, and the
        // current rectangle is saved as the previous one before it is replaced; otherwise the
        // previous rectangle is zeroed.
        if (currentFrame > 0 && currentFrame > EdgeGrabBoxDatas[0].Frame) {
          edgeGrab->PreviousRect = edgeGrab->CurrentRect;
          edgeGrab->Interpolate = true;
        } else {
          edgeGrab->PreviousRect.TopLeft = FPVector2.Zero;
          edgeGrab->PreviousRect.BottomRight = FPVector2.Zero;
          edgeGrab->Interpolate = false;
        }

        edgeGrab->GrabConditionVelocity = data.GrabVelocityThreshold;

        if (data.OverrideRect) {
          edgeGrab->CurrentRect = data.Rect;
        } else {
          // Without an override, the rectangle falls back to the default box from the entity's
          // GameEntityData.
          edgeGrab->CurrentRect = gameEntityData.EdgeGrabBox;
        }
      }
    }
  }
}
