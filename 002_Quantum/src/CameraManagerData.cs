/*
 * Holds camera configuration in fixed-point units and gives helpers that build and limit camera
 * rectangles. Rectangles use Y pointing up: TopLeft has the larger Y and BottomRight the smaller.
 * GetCameraTargetsBounds merges the focus rects of visible CameraTarget components into one
 * rectangle. UpdateFocusPosition centres a rectangle of a given size on a point.
 * AdjustCameraRectInStageBounds shifts a rectangle back inside StageCameraBounds.
 */
namespace Quantum {
	using Quantum;

	using System;

	using Inspector;
	using Photon.Deterministic;
	
	[Serializable]
	public class CameraManagerData : AssetObject {

		[Header("General")]
		public SimpleAABB StageCameraBounds = new SimpleAABB(new FPVector2(-100,200), new FPVector2(100,-200));

		/// <summary>
		/// Size in world units: 780/32 = 24.375 wide and 480/32 = 15 tall, anchored at the origin.
		/// </summary>
		public SimpleAABB DefaultViewPort = new SimpleAABB(new FPVector2(0, 0), new FPVector2(780 / (FP)32, -480 / (FP)32));

		public FP MaxHUDMultiplier = 4;

		public FP ProjectionOffset;

		[Header("Tilt Settings")]
		public bool TiltCamera = false;

		[Header("Offset")]
		public FP VerticalOffset = 0;

		public FP HorizontalOffset = 0;

		[Header("Zoom Multiplier")]
		public FP ZoomInMultiplier = 0;

		public FP ZoomOutMultiplier = 0;

		[Header("Interpolation Multiplier")]
		public bool ApplyInterpolation  = true;

		public FP PositionInterpolationSpeed = 45;

		public FP ZoomInterpolationSpeed = 45;

		public float TiltXAngle = 0.5f;

		public float TiltMaxAngle = 18;

		public float TiltSpeed = 5;

		public float TiltFactor = 0.5f;
		
		/// <summary>
		/// The base version ignores its arguments. It returns a default-viewport-sized rect centred
		/// on StageCameraBounds.Center.
		/// </summary>
		public virtual SimpleAABB UpdateCameraRect(Frame frame, GlobalCameraSettingsData GlobalData, bool forcePosition = false) {
			return UpdateFocusPosition(StageCameraBounds.Center, new SimpleAABB(FPVector2.Zero, DefaultViewPort.BottomRight));
		}

		/// <summary>
		/// Example: maxPoint.Y = -12 with a multiplier of 6 gives |-12/6| = 2. A multiplier of zero
		/// skips the division and returns 0.
		/// </summary>
		public FP GetSaveHUDSpaceMultiplier(FPVector2 maxPoint, GlobalCameraSettingsData globalData) {

			FP saveHUDMultiplier = 0;
			
			if (globalData.HUDSaveSpaceMultiplier != 0) {
				saveHUDMultiplier = FPMath.Abs(maxPoint.Y / globalData.HUDSaveSpaceMultiplier);
			}
			
			return saveHUDMultiplier;
		}
		
		/// <summary>
		/// Starts from MaxValue/MinValue so the first visible target sets both extremes. The result
		/// takes top-left (minX, maxY) and bottom-right (maxX, minY). If no target qualifies,
		/// SimpleAABB.Default is returned.
		/// </summary>
		public static unsafe SimpleAABB GetCameraTargetsBounds(Frame frame, GlobalCameraSettingsData GlobalData, CameraManagerData cameraData, bool excludeCharacter = false)
        {
			var bounds = SimpleAABB.Default;

			var filter = frame.Filter<CameraTarget>();
			var minPoint = FPVector2.MaxValue;
			var maxPoint = FPVector2.MinValue;
			var noEntityFound = true;

			while (filter.NextUnsafe(out var e, out var target))
			{

				if (target->Visible == false)
				{
					continue;
				}

				// When excludeCharacter is set, targets whose focus rect is not fully inside the
				// stage bounds are skipped.
				if (excludeCharacter)
				{
					if (excludeCharacter == false)
					{
						continue;
					}

					if (!CheckIfCameraTargetIsInsideStageBounds(target, cameraData.StageCameraBounds))
					{
						continue;
					}
				}

				minPoint = FPVector2.Min(minPoint, target->FocusRect.BottomLeft);
				maxPoint = FPVector2.Max(maxPoint, target->FocusRect.TopRight);
					
				noEntityFound = false;
			}
			if (noEntityFound == false)
			{
				bounds = new SimpleAABB(new FPVector2(minPoint.X, maxPoint.Y), new FPVector2(maxPoint.X, minPoint.Y));
			}
			return bounds;
        }

		/// <summary>
		/// Half the extent is taken from TopLeft - BottomRight. For the default viewport, (0,0) -
		/// (24.375,-15) = (-24.375,15), and half of that is (-12.1875,7.5). The result is center +
		/// (-12.1875,7.5) for TopLeft and center - (-12.1875,7.5) for BottomRight.
		/// </summary>
		public SimpleAABB UpdateFocusPosition(FPVector2 CenterPosition, SimpleAABB BaseRect) {
			
			SimpleAABB res = new SimpleAABB();
			
			var sizeMulti = (BaseRect.TopLeft - BaseRect.BottomRight) * FP._0_50;
			res.TopLeft = CenterPosition + sizeMulti;
			res.BottomRight = CenterPosition - sizeMulti;
			
			return res;
		}

		/// <summary>
		/// Returns true only when all four edges lie within the stage. Touching an edge counts as
		/// inside.
		/// </summary>
		public static unsafe bool CheckIfCameraTargetIsInsideStageBounds(CameraTarget* target, SimpleAABB StageCameraBounds)
        {
			if (target->FocusRect.TopLeft.X < StageCameraBounds.TopLeft.X)
			{
				return false;
			}

			if (target->FocusRect.BottomRight.X > StageCameraBounds.BottomRight.X)
			{
				return false;
			}

			if (target->FocusRect.TopLeft.Y > StageCameraBounds.TopLeft.Y)
			{
				return false;
			}

			if (target->FocusRect.BottomRight.Y < StageCameraBounds.BottomRight.Y)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Moves the rect without resizing it. Example: stage X from -100 to 100 and a rect from
		/// -110 to -60 give disX = 10, so the rect becomes -100 to -50. The checks run left, right,
		/// top, bottom. For a rect larger than the stage, the right and bottom corrections run last
		/// and decide where it ends up.
		/// </summary>
		public SimpleAABB AdjustCameraRectInStageBounds(SimpleAABB cameraTargetRect) {
			
			if (cameraTargetRect.TopLeft.X < StageCameraBounds.TopLeft.X) {

				var disX = FPMath.Abs(StageCameraBounds.TopLeft.X - cameraTargetRect.TopLeft.X);
				cameraTargetRect.TopLeft.X += disX;
				cameraTargetRect.BottomRight.X += disX;
			}
			
			if (cameraTargetRect.BottomRight.X > StageCameraBounds.BottomRight.X) {

				var disX = FPMath.Abs(StageCameraBounds.BottomRight.X - cameraTargetRect.BottomRight.X);
				cameraTargetRect.TopLeft.X -= disX;
				cameraTargetRect.BottomRight.X -= disX;
			}

			if (cameraTargetRect.TopLeft.Y > StageCameraBounds.TopLeft.Y) {

				var disY = FPMath.Abs(StageCameraBounds.TopLeft.Y - cameraTargetRect.TopLeft.Y);
				cameraTargetRect.TopLeft.Y -= disY;
				cameraTargetRect.BottomRight.Y -= disY;
			}

			if (cameraTargetRect.BottomRight.Y < StageCameraBounds.BottomRight.Y) {

				var disY = FPMath.Abs(StageCameraBounds.BottomRight.Y - cameraTargetRect.BottomRight.Y);
				cameraTargetRect.TopLeft.Y += disY;
				cameraTargetRect.BottomRight.Y += disY;
			}

			return cameraTargetRect;
		}
	}
}
