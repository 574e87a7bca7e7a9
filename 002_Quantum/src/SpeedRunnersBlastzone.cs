/*
 * Drives the shrinking kill area by writing bounds into the Blastzone component, which it finds in
 * the frame together with the CameraManager. Initialize or ResetBlastzone set the bounds to the
 * camera rectangle and start a countdown. Each UpdateBlastzone call then either keeps the bounds
 * matched to the camera while counting down, or, once sudden death has begun, scales the camera
 * rectangle by a multiplier that drops each update to a configured minimum. Disable stops all
 * updates until ResetData sets Active again.
 */
namespace Quantum
{
	using System;
	using Photon.Deterministic;
	using System.Runtime.InteropServices;
	using Quantum.Inspector;

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct SpeedRunnersBlastzone : IComponent
	{
		[FieldOffset(0)]
		[HideInInspector]
		public QBoolean Active;
		[FieldOffset(4)]
		[HideInInspector]
		public QBoolean IsInSuddenDeath;
		[FieldOffset(16)]
		[HideInInspector]
		public FP SuddenDeathMultiplier;
		[FieldOffset(24)]
		[HideInInspector]
		public FP TimeToStartSuddenDeath;
		[FieldOffset(8)]
		[HideInInspector]
		public QBoolean TimerSuddenDeath;
		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hash = 1009;
				hash = hash * 31 + Active.GetHashCode();
				hash = hash * 31 + IsInSuddenDeath.GetHashCode();
				hash = hash * 31 + SuddenDeathMultiplier.GetHashCode();
				hash = hash * 31 + TimeToStartSuddenDeath.GetHashCode();
				hash = hash * 31 + TimerSuddenDeath.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Returns the first component the filter yields, or false when none exists in the frame.
		/// </summary>
		public static bool TryFind(Frame frame, out SpeedRunnersBlastzone* speedRunnersBlastzone)
		{
			var queryResult = frame.Filter<SpeedRunnersBlastzone>();
			if (queryResult.NextUnsafe(out _, out speedRunnersBlastzone))
			{
				return true;
			}
			return false;
		}

		public void Initialize(Frame frame)
		{
			// Without a Blastzone, nothing changes, not even this component's own data.
			if (!Blastzone.TryFind(frame, out var blastzone))
			{
				return;
			}

			blastzone->TriggerEnabled = false;
			ResetData(frame);

			if (CameraManager.TryFind(frame, out var cameraManager))
			{
				blastzone->TopLeft = cameraManager->CameraRect.TopLeft;
				blastzone->BottomRight = cameraManager->CameraRect.BottomRight;
			}
		}

		public void UpdateBlastzone(Frame frame)
		{
			// An inactive component skips everything, including the editor debug box.
			if (!Active)
			{
				return;
			}

			if (!Blastzone.TryFind(frame, out var blastzone))
			{
				return;
			}

			if (!CameraManager.TryFind(frame, out var cameraManager))
			{
				return;
			}

			var speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
			if (IsInSuddenDeath)
			{
				ReduceBlastzone(frame, speedRunnersSettingsData, cameraManager);
			}
			else
			{
				var cameraRect = cameraManager->CameraRect;
				blastzone->TopLeft = cameraRect.TopLeft;
				blastzone->BottomRight = cameraRect.BottomRight;

				// With a start of 60 and a delta time of 0.5, the countdown reaches 0 after 120
				// updates.
				TimeToStartSuddenDeath -= GameTimeManager.DeltaTime(frame);
				// Timer events start only at or below BlastzoneTimeToShowTimer and only while
				// TimerSuddenDeath is set; when it is cleared, the countdown still falls but never
				// starts sudden death here.
				if (TimeToStartSuddenDeath <= speedRunnersSettingsData.BlastzoneTimeToShowTimer && TimerSuddenDeath)
				{
					frame.Events.UpdateBlastzoneTimer(TimeToStartSuddenDeath);

					if (TimeToStartSuddenDeath <= 0)
					{
						// Setting IsInSuddenDeath sends the next update down the reduce branch
						// instead.
						StartSuddenDeath(frame, true);
						frame.Events.PlayStageMusicPart2();
					}
				}
			}

			// Runs after either branch, so the debug box shows the bounds as they stand for this
			// frame.
			if (frame.RuntimeConfig.IsEditor)
			{
				if (frame.RuntimeConfig.IsEditor)
				{
					var bounds = new SimpleAABB(blastzone->TopLeft, blastzone->BottomRight);
					frame.Events.DrawDebugAABB(bounds, ColorRGBA.Red);
				}
			}
		}

		private void ReduceBlastzone(Frame frame, SpeedRunnersSettingsData speedRunnersSettingsData, CameraManager* cameraManager)
		{
			if (!Active)
			{
				return;
			}

			UpdateSuddenDeathMultiplier(frame, speedRunnersSettingsData);

			if (Blastzone.TryFind(frame, out var blastzone))
			{
				// The camera rectangle is scaled by the multiplier, which is forced to 1 while the
				// Blastzone trigger is disabled.
				var cameraRect = MathUtils.MultiplyRect(cameraManager->CameraRect, GetSuddenDeathMultiplier(frame));
				frame.Events.UpdateBlastzone(cameraRect, false);
				blastzone->TopLeft = cameraRect.TopLeft;
				blastzone->BottomRight = cameraRect.BottomRight;
			}
		}

		public void UpdateSuddenDeathMultiplier(Frame frame, SpeedRunnersSettingsData speedRunnersSettingsData)
		{
			FP deltaTime = GameTimeManager.DeltaTime(frame);
			// Example: at 1 with a reduce speed of 0.1 and a delta of 0.5, it becomes 0.95; it
			// never drops below BlastzoneMinimalSizePercent and keeps falling even while the
			// trigger is disabled.
			SuddenDeathMultiplier = FPMath.Max(speedRunnersSettingsData.BlastzoneMinimalSizePercent, SuddenDeathMultiplier - deltaTime * speedRunnersSettingsData.BlastzoneReduceSpeed);
		}

		public FP GetSuddenDeathMultiplier(Frame frame)
		{
			// With no Blastzone present, the stored multiplier is returned as is.
			if (Blastzone.TryFind(frame, out var blastzone))
			{
				if (!blastzone->TriggerEnabled)
				{
					return FP._1;
				}
			}
			return SuddenDeathMultiplier;
		}

		public void ResetBlastzone(Frame frame)
		{
			// Data is reset first, so it is restored even if the camera or Blastzone is missing.
			ResetData(frame);

			if (!CameraManager.TryFind(frame, out var cameraManager))
			{
				return;
			}

			if (!Blastzone.TryFind(frame, out var blastzone))
			{
				return;
			}

			blastzone->TopLeft = cameraManager->CameraRect.TopLeft;
			blastzone->BottomRight = cameraManager->CameraRect.BottomRight;
			blastzone->TriggerEnabled = false;

			// Sends the restored bounds with true, where ReduceBlastzone sends false, and clears
			// the shown timer to 0.
			frame.Events.UpdateBlastzone(new SimpleAABB(blastzone->TopLeft, blastzone->BottomRight), true);
			frame.Events.UpdateBlastzoneTimer(0);
		}

		private void ResetData(Frame frame)
		{
			var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			Active = true;
			TimerSuddenDeath = true;
			IsInSuddenDeath = false;
			SuddenDeathMultiplier = FP._1;
			// The countdown restarts from BlastzoneTimeToForceReduction, and a multiplier of 1
			// means full camera size.
			TimeToStartSuddenDeath = settings.BlastzoneTimeToForceReduction;
		}

		public void StartSuddenDeath(Frame frame, bool fromTime = false)
		{
			IsInSuddenDeath = true;
			// The announcer fires only for the countdown path, because direct calls default
			// fromTime to false.
			TimeToStartSuddenDeath = 0;

			if (fromTime)
			{
				frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.SuddenDeathStart);
			}

			if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode))
			{
				// Only a SpeedRunnersBaseGameMode is told that sudden death started.
				if (gameMode is SpeedRunnersBaseGameMode)
				{
					var gamemodeCast = gameMode as SpeedRunnersBaseGameMode;
					gamemodeCast.OnSuddenDeathStart(frame, fromTime);
				}
			}
		}

		public void Disable(Frame frame)
		{
			// Reset runs before clearing Active, so the next ResetData call brings back a fresh
			// countdown, while the Blastzone bounds are left as they were.
			ResetData(frame);
			Active = false;
		}
	}
}
