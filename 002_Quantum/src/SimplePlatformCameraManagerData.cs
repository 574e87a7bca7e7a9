/*
 * Computes the camera rectangle for a platform stage. The targets' bounds are centred with a fixed
 * offset, fitted to the default viewport, and then widened by margins.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public class SimplePlatformCameraManagerData : CameraManagerData
  {
    public override SimpleAABB UpdateCameraRect(Frame frame, GlobalCameraSettingsData globalData, bool forceUpdate = false)
    {
      SimpleAABB aabb = SimpleAABB.Default;

      aabb = GetCameraTargetsBounds(frame, globalData, this);

      // When no target bounds are available, the camera focuses on the stage centre with the
      // default viewport.
      if (aabb == SimpleAABB.Default)
      {
        return UpdateFocusPosition(StageCameraBounds.Center, new SimpleAABB(FPVector2.Zero, DefaultViewPort.BottomRight));
      }

      // Computed from the unpadded target bounds, before aabb is replaced below.
      FP spaceMultiplier = GetSaveHUDSpaceMultiplier(aabb.TopRight, globalData);
      FPVector2 centerPosition = aabb.Center + new FPVector2(HorizontalOffset, VerticalOffset);

      aabb = UpdateFocusPosition(centerPosition, new SimpleAABB(FPVector2.Zero, DefaultViewPort.BottomRight));

      // Left, right and top are pushed out by EntityMarginOffset. The bottom is instead lowered by
      // the value from GetSaveHUDSpaceMultiplier.
      aabb = new SimpleAABB(
        new FPVector2(aabb.BottomLeft.X - globalData.EntityMarginOffset, aabb.TopRight.Y + globalData.EntityMarginOffset),
        new FPVector2(aabb.TopRight.X + globalData.EntityMarginOffset, aabb.BottomLeft.Y - spaceMultiplier));

      return aabb;
    }
  }
}
