/*
 * Computes the SuperSpeedBros camera rectangle by framing every visible CameraTarget. The centre
 * comes from the bounding box of target positions, and the zoom comes from how far apart they are.
 * The zoom limits and movement smoothing come from this class's fields. The zoom easing rates come
 * from ZoomOutMultiplier and ZoomInMultiplier. The viewport fallback and CameraOffset come from
 * the SpeedRunners settings. The finished rect is pushed inside the stage bounds by
 * AdjustCameraRectInStageBounds.
 */
namespace Quantum
{
    using Inspector;
    using Photon.Deterministic;
    using System;
    using System.Linq;
    using System.Security.Cryptography;

    [Serializable]
    public class SuperSpeedBrosCameraManagerData : CameraManagerData
    {
        [Header("SpeedBros specific Camera Settings")]
        public FP MaxZoom = 1;
        public FP MinZoom = 0;
        public FP ZoomScale = 1;
        /// <summary>
        /// The step is min(1, dt × MovementSmoothing), which is about 0.067 at 60 frames per second
        /// with the default 4.
        /// </summary>
        public FP MovementSmoothing = 4;

        public override unsafe SimpleAABB UpdateCameraRect(Frame frame, GlobalCameraSettingsData globalData, bool forceUpdate = false)
        {
            if (!CameraManager.TryFind(frame, out var cameraManager))
            {
                return SimpleAABB.Default;
            }

            SpeedRunnersSettingsData runnersData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

            FP deltaTime = GameTimeManager.DeltaTime(frame);

            SimpleAABB result = SimpleAABB.Default;

            FPVector2 centerStageOffset = new(cameraManager->CameraRect.Width * FP._0_50, cameraManager->CameraRect.Height * FP._0_50);

            FP minX = FP.MaxValue;
            FP minY = FP.MaxValue;
            FP maxX = FP.MinValue;
            FP maxY = FP.MinValue;
            FP focusWidth = FP._0;
            FP focusHeight = FP._0;

            var cameraTargets = frame.Filter<CameraTarget, Transform2D>();
            while (cameraTargets.NextUnsafe(out var entity, out var target, out var transform))
            {
                if (target->Visible)
                {
                    var characterHeight = transform->Position;

                    // Only visible targets with SpeedRunnersCharacter set the focus size, and the
                    // last one visited wins. Other visible targets still widen the bounds.
                    if (frame.TryGet(entity, out SpeedRunnersCharacter speedRunnersCharacter))
                    {
                        focusWidth = target->FocusRect.Width;
                        focusHeight = target->FocusRect.Height;
                    }
                    if (characterHeight.X < minX)
                    {
                        minX = characterHeight.X;
                    }
                    if (characterHeight.Y < minY)
                    {
                        minY = characterHeight.Y;
                    }
                    if (characterHeight.X > maxX)
                    {
                        maxX = characterHeight.X;
                    }
                    if (characterHeight.Y > maxY)
                    {
                        maxY = characterHeight.Y;
                    }
                }
            }

            FP xRange = maxX - minX;
            FP yRange = maxY - minY;

            // Abort if there are no camera targets
            if (focusWidth <= FP._0 && focusHeight <= FP._0)
            {
                return cameraManager->CameraRect;
            }

            var cameraCenterTargetPosition = new FPVector2(FP._0_50 * (minX + maxX + focusWidth), FP._0_50 * (minY + maxY + focusHeight));

            FP interpolationStep = FP._1;

            // A zero-sized rect falls back to the SpeedRunners DefaultViewPort. The output size at
            // 513 uses this class's own DefaultViewPort instead.
            FP initialCameraWidth = cameraManager->CameraRect.Width == 0 ? runnersData.DefaultViewPort.Width : cameraManager->CameraRect.Width;
            FP initialCameraHeight = cameraManager->CameraRect.Height == 0 ? runnersData.DefaultViewPort.Height : cameraManager->CameraRect.Height;

            // Zoom should be the max of the camera ratio needing considering the current distance between players relative to the stage size
            FP zoomX = xRange / (initialCameraWidth / (FP)2);
            FP zoomY = yRange / (initialCameraHeight / (FP)4);
            FP zoom = FPMath.Clamp(FPMath.Max(zoomX, zoomY), MinZoom, MaxZoom);

            FP yOffsetZoom = 0;
            // Unlike the SpeedRunners path, this factor alone sets the offset. It is 1 when
            // targets share a height and falls toward 0 as the vertical spread approaches MaxZoom
            // × height.
            FP maxYOffsetZoom = FPMath.Max((FP)0, 1 - (yRange / ((MaxZoom * (initialCameraHeight)))));

            yOffsetZoom = maxYOffsetZoom;

            cameraCenterTargetPosition += yOffsetZoom * runnersData.CameraOffset;

            // Zoom eases exponentially toward its target, using ZoomOutMultiplier when growing and
            // ZoomInMultiplier when shrinking.
            if (zoom > cameraManager->Zoom)
            {
                cameraManager->Zoom += (zoom - cameraManager->Zoom) * ZoomOutMultiplier * deltaTime;
            }
            else
            {
                cameraManager->Zoom += (zoom - cameraManager->Zoom) * ZoomInMultiplier * deltaTime;
            }

            cameraManager->Zoom = cameraManager->Zoom;

            if (!forceUpdate)
            {
                interpolationStep = FPMath.Min(FP._1, deltaTime * MovementSmoothing);

                var newCameraPosition = InterpolateCameraToPosition(frame, cameraCenterTargetPosition, cameraManager->CameraRect.Center, interpolationStep);
                result = UpdateFocusPosition(newCameraPosition, new(FPVector2.Zero, DefaultViewPort.BottomRight * cameraManager->Zoom));
            }
            else
            {
                // A forced update snaps straight to the target at the unscaled size and resets
                // Zoom to 1.
                result = UpdateFocusPosition(cameraCenterTargetPosition, new(FPVector2.Zero, DefaultViewPort.BottomRight));
                cameraManager->Zoom = FP._1;
            }

            if (frame.RuntimeConfig.IsEditor)
            {
                frame.Events.DrawDebugAABB(result, ColorRGBA.Red);
            }

            // The stage-bounds adjustment runs after the debug draw, so the red box shows the rect
            // before adjustment.
            SimpleAABB adjustedRect = AdjustCameraRectInStageBounds(result);

            return adjustedRect;
        }

        /// <summary>
        /// Moves the current centre interpolationStep of the way toward the desired one. The move
        /// is capped at 39.0625 (1250/32) units per second times dt, and the Y part is doubled
        /// after the cap.
        /// </summary>
        public static FPVector2 InterpolateCameraToPosition(Frame frame, FPVector2 desiredViewTarget, FPVector2 currentViewTarget, FP interpolationStep)
        {
            var viewTargetDifference = (desiredViewTarget - currentViewTarget) * interpolationStep;

            var moveStep = viewTargetDifference.Magnitude;

            if (moveStep > 0)
            {
                // Calculate the movement direction
                viewTargetDifference = viewTargetDifference.Normalized;
            }

            var maxXSpeed = ((FP)1250 / 32) * GameTimeManager.DeltaTime(frame);

            // Move the camera toward the desired camera center target target position by magnitude * DeltaTime
            // this should be capped so the camera wont fall so many tiles per second
            viewTargetDifference *= FPMath.Min(moveStep, maxXSpeed);
            currentViewTarget.X += viewTargetDifference.X;
            currentViewTarget.Y += viewTargetDifference.Y * FP._2;

            return currentViewTarget;
        }
    }
}
