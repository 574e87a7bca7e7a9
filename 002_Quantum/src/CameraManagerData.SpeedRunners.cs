/*
 * Computes each frame's camera rectangle for the SpeedRunners mode. UpdateCameraRect looks up the
 * CameraManager singleton and picks one of two calculators: a multiplayer camera that frames every
 * visible target, or a single-player camera that follows one character. The Testing game mode
 * always takes the single-player path. Both calculators read and write the manager's persistent
 * Zoom, and the single-player one also uses LookAhead. Each eases toward a target centre through
 * InterpolateCameraToPosition and passes the result to UpdateFocusPosition. Setting forceUpdate
 * skips the easing, snaps to the target and resets Zoom to one.
 */
namespace Quantum
{
    using Photon.Deterministic;
    using System;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Cryptography;

    [Serializable]
    public class SpeedRunnersCameraManagerData : CameraManagerData
    {
        public override unsafe SimpleAABB UpdateCameraRect(Frame frame, GlobalCameraSettingsData globalData, bool forceUpdate = false)
        {
            // With no CameraManager there is no stored rect or zoom to work from, so
            // SimpleAABB.Default is returned and nothing is written.
            if (!CameraManager.TryFind(frame, out var cameraManager))
            {
                return SimpleAABB.Default;
            }

            SpeedRunnersSettingsData settingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            if (frame.RuntimeConfig.MatchRules.GameMode == GameModeID.Testing)
            {
                return CalculateSinglePlayerCameraRect(frame, cameraManager, settingsData, globalData, forceUpdate);
            }

            // This loop counts every CameraTarget entity, invisible ones included. It only feeds
            // the choice below.
            int playableCount = 0;
            var cameraTargets = frame.Filter<CameraTarget>();
            while (cameraTargets.NextUnsafe(out var entity, out var target))
            {
                playableCount++;
            }

            // Multiplayer framing is chosen when either count exceeds one. For example, one
            // CameraTarget with two playable characters still takes the multiplayer path.
            if (playableCount > 1 || CharacterUtils.GetAllPlayableCharacters(frame).Count > 1)
            {
                return CalculateMultiplayerCameraRect(frame, cameraManager, settingsData, globalData, forceUpdate);
            }
            else
            {
                return CalculateSinglePlayerCameraRect(frame, cameraManager, settingsData, globalData, forceUpdate);
            }
        }

        /// <summary>
        /// Frames all visible targets. The bounding box of their positions gives the centre, and
        /// its spread drives the zoom. When a checkpoint leader exists, the centre is pulled toward
        /// the leader's side and kept within MaxDistanceToCenter of the leader in viewport space.
        /// </summary>
        public unsafe SimpleAABB CalculateMultiplayerCameraRect(Frame frame, CameraManager* cameraManager, SpeedRunnersSettingsData speedRunnersSettingsData, GlobalCameraSettingsData globalData, bool forceUpdate = false)
        {
            FP deltaTime = GameTimeManager.DeltaTime(frame);
            SimpleAABB result = SimpleAABB.Default;

            // Without a blast zone the multiplier stays 1, which leaves the rect scaling, the Y
            // offset limit and the smoothing unchanged.
            FP suddenDeathZoomMultiplier = 1;
            if (SpeedRunnersBlastzone.TryFind(frame, out var blastZone))
            {
                suddenDeathZoomMultiplier = blastZone->GetSuddenDeathMultiplier(frame);
            }

            FPVector2 centerStageOffset = new(cameraManager->CameraRect.Width * FP._0_50, cameraManager->CameraRect.Height * FP._0_50);

            FP minX = FP.MaxValue;
            FP minY = FP.MaxValue;
            FP maxX = FP.MinValue;
            FP maxY = FP.MinValue;
            FP focusWidth = FP._0;
            FP focusHeight = FP._0;

            var cameraTargets = frame.Filter<CameraTarget, Transform2D>();
            // Invisible targets are skipped, so they neither widen the bounds nor set the focus
            // size.
            while (cameraTargets.NextUnsafe(out var entity, out var target, out var transform))
            {
                if (!target->Visible)
                {
                    continue;
                }

                var characterPos = transform->Position;
                if (characterPos.X < minX)
                {
                    minX = characterPos.X;
                }
                if (characterPos.Y < minY)
                {
                    minY = characterPos.Y;
                }
                if (characterPos.X > maxX)
                {
                    maxX = characterPos.X;
                }
                if (characterPos.Y > maxY)
                {
                    maxY = characterPos.Y;
                }

                // focusWidth ends as the width of the last visible target visited, while
                // focusHeight keeps the largest height seen.
                focusWidth = target->FocusRect.Width;
                focusHeight = FPMath.Max(focusHeight, target->FocusRect.Height);
            }

            FP xRange = maxX - minX;
            FP yRange = maxY - minY;

            // Abort if there are no camera targets
            if (focusWidth <= FP._0 && focusHeight <= FP._0)
            {
                return cameraManager->CameraRect;
            }

            // CameraRect is scaled by the sudden-death multiplier only for the viewport
            // conversions and distance limits below. This saved copy is written back before the
            // rect is used for interpolation.
            var prevCameraRect = cameraManager->CameraRect;

            cameraManager->CameraRect = MathUtils.MultiplyRect(cameraManager->CameraRect, suddenDeathZoomMultiplier);

            // The centre is the midpoint of the position bounds shifted by half the focus size.
            // For example, minX 0, maxX 10 and focusWidth 2 give X = 0.5 × 12 = 6.
            var cameraCenterTargetPosition = new FPVector2(FP._0_50 * (minX + maxX + focusWidth), FP._0_50 * (minY + maxY + focusHeight));

            if (CheckpointManager.TryFind(frame, out var checkpointManager))
            {
                if (checkpointManager->CurrentWinningPlayer != EntityRef.None)
                {
                    var winnerPlayerRef = checkpointManager->CurrentWinningPlayer;
                    if (EntityUtils.TryGetTransform(frame, winnerPlayerRef, out var winnerTransform))
                    {
                        // The sign of this value says whether the leader is left of the group
                        // centre (negative) or right of it (positive).
                        var cameraFocalPoint = winnerTransform->Position.X - cameraCenterTargetPosition.X;
                        var midX = winnerTransform->Position.X;

                        // The X bounds are reset so the second pass can find the extreme visible,
                        // active target on the leader's side. If the leader sits exactly on the
                        // centre, neither branch runs and midX stays the leader's X.
                        minX = FP.MaxValue;
                        maxX = FP.MinValue;

                        cameraTargets = frame.Filter<CameraTarget, Transform2D>();
                        while (cameraTargets.NextUnsafe(out var entity, out var target, out var transform))
                        {
                            if (!target->Visible)
                            {
                                continue;
                            }

                            if (!target->Active)
                            {
                                continue;
                            }

                            // Only the X coordinate is compared in this pass.
                            var characterHeight = transform->Position.X;

                            if (cameraFocalPoint < 0)
                            {
                                if (characterHeight < minX)
                                {
                                    minX = characterHeight;
                                    midX = minX;
                                }
                            }
                            else if (cameraFocalPoint > 0)
                            {
                                if (characterHeight > maxX)
                                {
                                    maxX = characterHeight;
                                    midX = maxX;
                                }
                            }
                        }

                        // defaultX is 0.85 and specialX is 0.15, so the weights sum to 1. For
                        // example, a group centre of 10 and midX of 30 give 8.5 + 4.5 = 13.
                        var defaultX = FP._0_50 + FP._0_20 + FP._0_10 + FP._0_05;
                        var specialX = FP._0_10 + FP._0_05;

                        cameraCenterTargetPosition.X = cameraCenterTargetPosition.X * defaultX + midX * specialX;

                        // Clamping happens in viewport space. The corner point is the leader's
                        // position offset by its focus width and by its negated focus height.
                        if (EntityUtils.TryGetCameraTarget(frame, winnerPlayerRef, out var winnerCameraTarget))
                        {
                            var playerPosVP = cameraManager->WorldToViewport(winnerTransform->Position);
                            var topRightCornerC = cameraManager->WorldToViewport(winnerTransform->Position + new FPVector2(winnerCameraTarget->FocusRect.Width, -winnerCameraTarget->FocusRect.Height));
                            var focusWorldCamera = cameraManager->WorldToViewport(cameraCenterTargetPosition);

                            // The allowed distances are fractions of the sudden-death-scaled rect.
                            // For example, width 40 and MaxDistanceToCenter.X 0.25 give distanceX
                            // 10.
                            FP distanceX = cameraManager->CameraRect.Width * speedRunnersSettingsData.MaxDistanceToCenter.X;
                            FP distanceY = cameraManager->CameraRect.Height * speedRunnersSettingsData.MaxDistanceToCenter.Y;

                            // If the corner is more than distanceX past the focus, the focus is
                            // dragged so the gap is exactly distanceX. The check at 173 does the
                            // same when the leader falls more than distanceX behind.
                            if (topRightCornerC.X - focusWorldCamera.X > distanceX)
                            {
                                focusWorldCamera.X = topRightCornerC.X - distanceX;
                            }

                            if (playerPosVP.X - focusWorldCamera.X < -distanceX)
                            {
                                focusWorldCamera.X = playerPosVP.X + distanceX;
                            }

                            // The Y axis gets the same pair of limits as X, using distanceY.
                            if (topRightCornerC.Y - focusWorldCamera.Y > distanceY)
                            {
                                focusWorldCamera.Y = topRightCornerC.Y - distanceY;
                            }

                            if (playerPosVP.Y - focusWorldCamera.Y < -distanceY)
                            {
                                focusWorldCamera.Y = playerPosVP.Y + distanceY;
                            }

                            cameraCenterTargetPosition = cameraManager->ViewportToWorld(focusWorldCamera);
                        }
                    }
                }
            }

            FP interpolationStep = FP._1;

            // A zero-sized rect falls back to DefaultViewPort, so the zoom ratios below never
            // divide by zero width or height.
            FP initialCameraWidth = cameraManager->CameraRect.Width == 0 ? speedRunnersSettingsData.DefaultViewPort.Width : cameraManager->CameraRect.Width;
            FP initialCameraHeight = cameraManager->CameraRect.Height == 0 ? speedRunnersSettingsData.DefaultViewPort.Height : cameraManager->CameraRect.Height;

            // Zoom should be the max of the camera ratio needing considering the current distance between players relative to the stage size
            FP zoomX = xRange / (initialCameraWidth / (FP)2);
            // Vertical spread is measured against a quarter of the height. For example, yRange 5
            // with height 20 gives 1, the same as xRange 20 with width 40. The larger ratio is
            // then clamped into [MinZoom, MaxZoom].
            FP zoomY = yRange / (initialCameraHeight / (FP)4);
            FP zoom = FPMath.Clamp(FPMath.Max(zoomX, zoomY), speedRunnersSettingsData.MinZoom, speedRunnersSettingsData.MaxZoom);

            FP yOffsetZoom = 0;

            // This factor is 1 when targets share a height and drops toward 0 as the vertical
            // spread approaches MaxZoom × height. It never goes negative.
            FP maxYOffsetZoom = FPMath.Max((FP)0, 1 - (yRange / ((speedRunnersSettingsData.MaxZoom * (initialCameraHeight)))));

            // This factor is 1 at a multiplier of 1 and reaches 0 when the multiplier equals
            // MaxSuddenDeathZoom. For example, with a MaxSuddenDeathZoom of 0.5 and a multiplier
            // of 0.75, it is 1 − 0.25/0.5 = 0.5.
            FP maxYOffsetZoom2 = 1 - (1 - suddenDeathZoomMultiplier) / (1 - speedRunnersSettingsData.MaxSuddenDeathZoom);

            // Taking the smaller factor means CameraOffset is applied in full only when the
            // vertical spread is small and sudden death has not zoomed in.
            yOffsetZoom = FPMath.Min(maxYOffsetZoom, maxYOffsetZoom2);

            cameraCenterTargetPosition += yOffsetZoom * speedRunnersSettingsData.CameraOffset;

            // Zoom eases exponentially toward its target, using ZoomOutSpeed when growing and
            // ZoomInSpeed when shrinking. For example, Zoom 1, target 2, speed 2 and dt 0.1 give
            // 1.2.
            if (zoom > cameraManager->Zoom)
            {
                cameraManager->Zoom += (zoom - cameraManager->Zoom) * speedRunnersSettingsData.ZoomOutSpeed * deltaTime;
            }
            else
            {
                cameraManager->Zoom += (zoom - cameraManager->Zoom) * speedRunnersSettingsData.ZoomInSpeed * deltaTime;
            }

            cameraManager->Zoom = cameraManager->Zoom;

            cameraManager->CameraRect = prevCameraRect;

            if (!forceUpdate)
            {
                // Dividing by the multiplier speeds up following during sudden death. For example,
                // dt 1/60, smoothing 6 and multiplier 0.5 give a step of 0.2, capped at 1.
                interpolationStep = FPMath.Min(FP._1, deltaTime * (speedRunnersSettingsData.MovementSmoothing / suddenDeathZoomMultiplier));

                var newCameraPosition = InterpolateCameraToPosition(frame, cameraCenterTargetPosition, cameraManager->CameraRect.Center, interpolationStep);
                // The rect size is DefaultViewPort.BottomRight scaled by the eased Zoom, so a
                // larger Zoom yields a larger view.
                result = UpdateFocusPosition(newCameraPosition, new(FPVector2.Zero, speedRunnersSettingsData.DefaultViewPort.BottomRight * cameraManager->Zoom));
            }
            else
            {
                // A forced update snaps straight to the target at the unscaled size. Zoom is reset
                // to 1 so later frames ease from there.
                result = UpdateFocusPosition(cameraCenterTargetPosition, new(FPVector2.Zero, speedRunnersSettingsData.DefaultViewPort.BottomRight));
                cameraManager->Zoom = FP._1;
            }

            if (frame.RuntimeConfig.IsEditor)
            {
                frame.Events.DrawDebugAABB(result, ColorRGBA.Blue);
            }

            SimpleAABB multiplyRect = MathUtils.MultiplyRect(result, suddenDeathZoomMultiplier);

            return result;
        }

        /// <summary>
        /// Follows one character. Its speed sets the zoom, and its horizontal velocity feeds a
        /// smoothed look-ahead. The resulting rect is then pushed inside StageCameraBounds. If the
        /// chosen entity has no physics body or transform, SimpleAABB.Default is returned.
        /// </summary>
        public unsafe SimpleAABB CalculateSinglePlayerCameraRect(Frame frame, CameraManager* cameraManager, SpeedRunnersSettingsData speedRunnersSettingsData, GlobalCameraSettingsData globalData, bool forceUpdate = false)
        {

            var simpleAABB = SimpleAABB.Default;

            FP deltaTime = GameTimeManager.DeltaTime(frame);
            FPVector2 playerPos = FPVector2.Zero;

            var cameraTargets = frame.Filter<CameraTarget>();

            FPVector2 minPos = FPVector2.MaxValue;
            FPVector2 maxPos = FPVector2.MinValue;

            EntityRef cameraTargetEntity = EntityRef.None;

            FP currentZoom = cameraManager->Zoom;

            while (cameraTargets.NextUnsafe(out var entity, out var target))
            {
                if (!target->Visible)
                {
                    continue;
                }
                minPos = FPVector2.Min(minPos, target->FocusRect.BottomLeft);
                maxPos = FPVector2.Max(maxPos, target->FocusRect.TopRight);
                if (frame.TryGet(entity, out SpeedRunnersCharacter speedRunnersCharacter))
                {
                    // When several visible targets carry SpeedRunnersCharacter, the last one
                    // visited is followed. If none do, the entity stays EntityRef.None.
                    cameraTargetEntity = entity;
                }
            }

            if (EntityUtils.TryGetPhysicsBody(frame, cameraTargetEntity, out PhysicsBody* physicsBody))
            {
                if (EntityUtils.TryGetTransform(frame, cameraTargetEntity, out var transform))
                {
                    // The total velocity is used with its Y sign flipped.
                    var realVelocity = new FPVector2(physicsBody->GetTotalVelocity(frame).X, -physicsBody->GetTotalVelocity(frame).Y);
                    // Speed divided by MaxBoostVelocity gives the zoom target. For example, speed
                    // 15 with a max of 30 gives 0.5 before clamping.
                    var t = realVelocity.Magnitude / speedRunnersSettingsData.MaxBoostVelocity;

                    currentZoom = FPMath.Clamp(t, speedRunnersSettingsData.MinZoom, speedRunnersSettingsData.MaxZoom);

                    // Each frame the look-ahead closes a quarter of its gap to the velocity,
                    // scaled by dt. For example, velocity 10, look-ahead 2 and dt 0.1 give a step
                    // of 0.2.
                    var dis = deltaTime * FP._0_25 * FPMath.Abs(realVelocity.X - cameraManager->LookAhead.X);

                    // Min and Max stop the look-ahead at the velocity, so it never overshoots.
                    if (realVelocity.X > cameraManager->LookAhead.X)
                    {
                        cameraManager->LookAhead.X = FPMath.Min(cameraManager->LookAhead.X + dis, realVelocity.X);
                    }
                    else if (realVelocity.X < cameraManager->LookAhead.X)
                    {
                        cameraManager->LookAhead.X = FPMath.Max(cameraManager->LookAhead.X - dis, realVelocity.X);
                    }
                    else if (cameraManager->LookAhead.X > 0)
                    {
                        cameraManager->LookAhead.X = FPMath.Max(cameraManager->LookAhead.X - dis, 0);
                    }
                    else if (cameraManager->LookAhead.X < 0)
                    {
                        cameraManager->LookAhead.X = FPMath.Min(cameraManager->LookAhead.X + dis, 0);
                    }

                    // The look-ahead is limited to ±12.5 (400/32). LookAhead's Y is not changed in
                    // this method, but it is still added to the target below.
                    cameraManager->LookAhead.X = FPMath.Clamp(cameraManager->LookAhead.X, -400 / (FP)32, 400 / (FP)32);

                    playerPos = transform->Position + cameraManager->LookAhead + new FPVector2(speedRunnersSettingsData.SinglePlayerCameraOffset.X, speedRunnersSettingsData.SinglePlayerCameraOffset.Y);

                    // This uses the same exponential zoom easing as the multiplayer path, with the
                    // speed-based target.
                    if (currentZoom > cameraManager->Zoom)
                    {
                        cameraManager->Zoom += (currentZoom - cameraManager->Zoom) * speedRunnersSettingsData.ZoomOutSpeed * deltaTime;
                    }
                    else
                    {
                        cameraManager->Zoom += (currentZoom - cameraManager->Zoom) * speedRunnersSettingsData.ZoomInSpeed * deltaTime;
                    }

                    FP interpolationStep = FPMath.Min(FP._1, deltaTime * speedRunnersSettingsData.SinglePlayerMovementSmoothing);

                    if (!forceUpdate)
                    {
                        var newCameraPosition = InterpolateCameraToPosition(frame, playerPos, cameraManager->CameraRect.Center, interpolationStep);
                        simpleAABB = UpdateFocusPosition(newCameraPosition, new(FPVector2.Zero, speedRunnersSettingsData.DefaultViewPort.BottomRight * cameraManager->Zoom));
                    }
                    else
                    {
                        simpleAABB = UpdateFocusPosition(playerPos, new(FPVector2.Zero, speedRunnersSettingsData.DefaultViewPort.BottomRight));
                        cameraManager->Zoom = FP._1;
                    }

                    if (frame.RuntimeConfig.IsEditor)
                    {
                        frame.Events.DrawDebugAABB(simpleAABB, ColorRGBA.Red);
                    }

                    // Adjust camera based on the stage bounds
                    if (simpleAABB.TopLeft.X < StageCameraBounds.TopLeft.X)
                    {
                        FP difX = FPMath.Abs(StageCameraBounds.TopLeft.X - simpleAABB.TopLeft.X);
                        simpleAABB.TopLeft.X += difX;
                        simpleAABB.BottomRight.X += difX;
                    }

                    if (simpleAABB.BottomRight.X > StageCameraBounds.BottomRight.X)
                    {
                        FP difX = FPMath.Abs(StageCameraBounds.BottomRight.X - simpleAABB.BottomRight.X);
                        simpleAABB.TopLeft.X -= difX;
                        simpleAABB.BottomRight.X -= difX;
                    }

                    // Y grows upward here: a top edge above the bound moves the rect down. The
                    // bottom check runs last, so it wins when the rect is taller than the bounds.
                    if (simpleAABB.TopLeft.Y > StageCameraBounds.TopLeft.Y)
                    {
                        FP difY = FPMath.Abs(StageCameraBounds.TopLeft.Y - simpleAABB.TopLeft.Y);
                        simpleAABB.TopLeft.Y -= difY;
                        simpleAABB.BottomRight.Y -= difY;
                    }

                    if (simpleAABB.BottomRight.Y < StageCameraBounds.BottomRight.Y)
                    {
                        FP difY = FPMath.Abs(StageCameraBounds.BottomRight.Y - simpleAABB.BottomRight.Y);
                        simpleAABB.TopLeft.Y += difY;
                        simpleAABB.BottomRight.Y += difY;
                    }
                }
            }

            return simpleAABB;
        }

        /// <summary>
        /// Moves the current centre a fraction interpolationStep of the way toward the desired one.
        /// The length of that move is capped at 39.0625 (1250/32) units per second times dt. The
        /// vertical part is doubled after the cap.
        /// </summary>
        public static FPVector2 InterpolateCameraToPosition(Frame frame, FPVector2 desiredViewTarget, FPVector2 currentViewTarget, FP interpolationStep)
        {
            var viewTargetDifference = (desiredViewTarget - currentViewTarget) * interpolationStep;

            var moveStep = viewTargetDifference.Magnitude;

            // A zero difference is left unnormalized, which avoids dividing by zero. It stays
            // zero, so the camera does not move.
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
