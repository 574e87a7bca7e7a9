/*
 * Builds a fixed camera view for boss fights. It resets zoom to one and centres a
 * default-viewport-sized rectangle on the configured ViewportPosition, then clamps it to the stage
 * bounds, so no entity movement affects it.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;

  [Serializable]
  public class BossFightCameraManagerData : CameraManagerData
  {
    [Header("Boss Fight specific Camera Settings")]
    public FPVector2 ViewportPosition;

    public override unsafe SimpleAABB UpdateCameraRect(Frame frame, GlobalCameraSettingsData globalData, bool forceUpdate = false)
    {
      CameraManager* cameraManager;
      if (!CameraManager.TryFind(frame, out cameraManager))
      {
        return SimpleAABB.Default;
      }

      SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
      SimpleAABB cameraRect = SimpleAABB.Default;

      cameraManager->Zoom = FP._1;
      // The rectangle runs from zero to DefaultViewPort.BottomRight, so it supplies only the view
      // size; UpdateFocusPosition places it at ViewportPosition.
      cameraRect = UpdateFocusPosition(ViewportPosition, new SimpleAABB(FPVector2.Zero, DefaultViewPort.BottomRight));

      if (frame.RuntimeConfig.IsEditor)
      {
        frame.Events.DrawDebugAABB(cameraRect, ColorRGBA.Blue);
      }

      return AdjustCameraRectInStageBounds(cameraRect);
    }
  }
}
