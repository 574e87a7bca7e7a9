/*
 * Asset holding stick input tuning that builds per-direction detection settings.
 * GenerateDirectionSettings takes buffer frames, deadzone and threshold from either the flick or
 * the hold values. It then adds minimum and maximum angles chosen by direction and by grounded or
 * airborne state.
 */
namespace Quantum {
	using Photon.Deterministic;
	using Quantum.Inspector;
	using System;
	using Byte = System.Byte;
	using Int32 = System.Int32;

	[Serializable]
	public class GameplayInputSettingsData : AssetObject {
		public FPVector2 StickMinValues;
		public FPVector2 StickMaxValues;

		[Space(10)]
		public Int32 GeneralDirectionHoldBufferFrames;
		public FP GeneralAxisDeadzone;
		public FP GeneralAxisThreshold;

		[Space(10)]
		public Int32 FlickDirectionBufferFrames;
		public FP FlickAxisDeadzone;
		public FP FlickAxisThreshold;

		public InputDirectionDetectionSettings GroundedDirectionSettings;
		public InputDirectionDetectionSettings AirDirectionSettings;

		public GameSpecificInputSettings GameSpecificButtonSettings;

		
		public InputDirectionSettings GenerateDirectionSettings(InputDirection direction, Boolean flick, Boolean grounded) {
			InputDirectionSettings directionSettings;
			
			// Starts from the default struct, so a direction not matched by the switch keeps
			// MinAngle and MaxAngle at their default values.
			directionSettings = default(InputDirectionSettings);

			// For example, flick true gives BufferFrames = FlickDirectionBufferFrames; flick false
			// uses the GeneralDirectionHoldBufferFrames, GeneralAxisDeadzone and
			// GeneralAxisThreshold values.
			if (flick) {
				directionSettings.BufferFrames = FlickDirectionBufferFrames;
				directionSettings.Deadzone = FlickAxisDeadzone;
				directionSettings.Threshold = FlickAxisThreshold;
			}
			else {
				directionSettings.BufferFrames = GeneralDirectionHoldBufferFrames;
				directionSettings.Deadzone = GeneralAxisDeadzone;
				directionSettings.Threshold = GeneralAxisThreshold;
			}
			
			switch (direction) {
				case InputDirection.Up:
					if (grounded) {
						directionSettings.MinAngle = GroundedDirectionSettings.UpDetectionMinAngle;
						directionSettings.MaxAngle = GroundedDirectionSettings.UpDetectionMaxAngle;
					}
					else {
						directionSettings.MinAngle = AirDirectionSettings.UpDetectionMinAngle;
						directionSettings.MaxAngle = AirDirectionSettings.UpDetectionMaxAngle;
					}
					break;
				case InputDirection.Down:
					if (grounded) {
						directionSettings.MinAngle = GroundedDirectionSettings.DownDetectionMinAngle;
						directionSettings.MaxAngle = GroundedDirectionSettings.DownDetectionMaxAngle;
					}
					else {
						directionSettings.MinAngle = AirDirectionSettings.DownDetectionMinAngle;
						directionSettings.MaxAngle = AirDirectionSettings.DownDetectionMaxAngle;
					}
					break;
				case InputDirection.Left:
				// Left and Right share the Forward angle range; for example, Left while grounded
				// takes GroundedDirectionSettings.ForwardDetectionMinAngle and
				// ForwardDetectionMaxAngle.
				case InputDirection.Right:
					if (grounded) {
						directionSettings.MinAngle = GroundedDirectionSettings.ForwardDetectionMinAngle;
						directionSettings.MaxAngle = GroundedDirectionSettings.ForwardDetectionMaxAngle;
					}
					else {
						directionSettings.MinAngle = AirDirectionSettings.ForwardDetectionMinAngle;
						directionSettings.MaxAngle = AirDirectionSettings.ForwardDetectionMaxAngle;
					}
					break;
			}

			return directionSettings;
		}
	}
}
