/*
 * Makes the camera follow the first CampaignBoss entity along the horizontal axis.
 * UpdateCameraRect finds the CameraManager and hands off to CalculateCameraRect. That method
 * builds a target from the boss X (Y fixed at zero) plus the single-player offset and this
 * manager's offsets. Unless forceUpdate is set, it eases the current rect centre toward that
 * target using InterpolateCameraToPosition. Zoom is written back as one on both paths.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public class EndlessCameraManager : CameraManagerData
  {
    public override unsafe SimpleAABB UpdateCameraRect(Frame frame, GlobalCameraSettingsData globalData,
      bool forceUpdate = false)
    {
      CameraManager* cameraManager;
      if (!CameraManager.TryFind(frame, out cameraManager))
      {
        return DefaultViewPort;
      }

      SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
      return CalculateCameraRect(frame, cameraManager, speedRunnersSettingsData, globalData, forceUpdate);
    }

    public unsafe SimpleAABB CalculateCameraRect(Frame frame, CameraManager* cameraManager,
      SpeedRunnersSettingsData speedRunnersSettingsData, GlobalCameraSettingsData globalData, bool forceUpdate = false)
    {
      // If the filter yields no CampaignBoss, DefaultViewPort comes back untouched.
      SimpleAABB cameraRect = DefaultViewPort;
      var deltaTime = GameTimeManager.UnscaledDeltaTime(frame);
      var cameraFocusPosition = FPVector2.Zero;
      var cameraZoom = cameraManager->Zoom;

      var playerFilter = frame.Filter<CampaignBoss, PhysicsBody, Transform2D>();
      EntityRef player;
      CampaignBoss* campaignBoss;
      PhysicsBody* physicsBody;
      Transform2D* transform; 
      // NextUnsafe is called once, so only the first matching boss is followed.
      if (playerFilter.NextUnsafe(out player, out campaignBoss, out physicsBody, out transform))
      {
        cameraFocusPosition = new FPVector2(transform->Position.X, FP._0)
                              + new FPVector2(speedRunnersSettingsData.SinglePlayerCameraOffset.X, speedRunnersSettingsData.SinglePlayerCameraOffset.Y)
                              + new FPVector2(HorizontalOffset, VerticalOffset);

        // Example: deltaTime 1/60 with smoothing 6 gives a step of 0.1. The cap at 1 keeps a
        // single step from passing the target.
        FP interpolationStep = FPMath.Min(1, deltaTime * speedRunnersSettingsData.SinglePlayerMovementSmoothing);

        if (!forceUpdate)
        {
          var iterpolatedPosition = InterpolateCameraToPosition(frame, cameraFocusPosition,
            cameraManager->CameraRect.Center, interpolationStep);
          // The size uses the stored Zoom before it is reset to one, so an earlier non-one zoom
          // still scales this frame's rect.
          cameraRect = UpdateFocusPosition(iterpolatedPosition,
            new SimpleAABB(FPVector2.Zero, speedRunnersSettingsData.DefaultViewPort.BottomRight * cameraManager->Zoom));
          cameraManager->Zoom = FP._1;
        }
        else
        {
          cameraRect = UpdateFocusPosition(cameraFocusPosition,
            new SimpleAABB(FPVector2.Zero, speedRunnersSettingsData.DefaultViewPort.BottomRight));
          cameraManager->Zoom = FP._1;
        }

        if (frame.RuntimeConfig.IsEditor)
        {
          frame.Events.DrawDebugAABB(cameraRect, ColorRGBA.Red);
        }
        return cameraRect;
      }

      return cameraRect;
    }

    public static FPVector2 InterpolateCameraToPosition(Frame frame, FPVector2 desiredViewTarget, FPVector2 currentViewTarget, FP interpolationStep)
    {
      // Example: current (0,0), desired (10,4), step 0.1 gives a move of (1,0.4), magnitude about
      // 1.08. At DeltaTime 1/60 the cap 1250/32 × 1/60 is about 0.65, so the move shrinks to about
      // (0.60,0.24). Y is then added twice, giving (0.60,0.48).
      FPVector2 cameraMove = (desiredViewTarget - currentViewTarget) * interpolationStep;
      FP cameraMoveMagnitude = cameraMove.Magnitude;
      // A zero move is not normalised; it stays zero, and the Min below keeps it zero.
      if (cameraMoveMagnitude > 0)
      {
        cameraMove = cameraMove.Normalized;
      }
      cameraMove *= FPMath.Min(cameraMoveMagnitude, 1250 * FP._1 / 32 * GameTimeManager.DeltaTime(frame));

      currentViewTarget.X += cameraMove.X;
      currentViewTarget.Y += cameraMove.Y * 2;

      return currentViewTarget;
    }
  }
}
