/*
 * Holds the input thresholds and per-direction angle windows used to classify stick input.
 * Initialize copies the general hold buffer, deadzone and detection threshold, then takes the up,
 * forward and down angle ranges from either the grounded or the air direction settings, depending
 * on the flag.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public struct AxisSettings
  {
    public int DirectionFrames;
    public FP AxisDeadzone;
    public FP AxisDetectionThreshold;
    public FP UpMinAngle;
    public FP UpMaxAngle;
    public FP ForwardMinAngle;
    public FP ForwardMaxAngle; 
    public FP DownMinAngle;
    public FP DownMaxAngle;

    /// <summary>
    /// The grounded angles are always written first. When grounded is false, all six are
    /// overwritten with the air values, so the grounded reads are discarded in that case. A
    /// default-constructed instance holds zeros until this runs.
    /// </summary>
    public void Initialize(GameplayInputSettingsData gameplayInputSettingsData, bool grounded)
    {
      this.DirectionFrames = gameplayInputSettingsData.GeneralDirectionHoldBufferFrames;
      this.AxisDeadzone = gameplayInputSettingsData.GeneralAxisDeadzone;
      this.AxisDetectionThreshold = gameplayInputSettingsData.GeneralAxisThreshold;

      this.UpMinAngle = gameplayInputSettingsData.GroundedDirectionSettings.UpDetectionMinAngle;
      this.UpMaxAngle = gameplayInputSettingsData.GroundedDirectionSettings.UpDetectionMaxAngle;

      this.ForwardMinAngle = gameplayInputSettingsData.GroundedDirectionSettings.ForwardDetectionMinAngle;
      this.ForwardMaxAngle = gameplayInputSettingsData.GroundedDirectionSettings.ForwardDetectionMaxAngle;

      this.DownMinAngle = gameplayInputSettingsData.GroundedDirectionSettings.DownDetectionMinAngle;
      this.DownMaxAngle = gameplayInputSettingsData.GroundedDirectionSettings.DownDetectionMaxAngle;

      if (grounded == false)
      {
        this.UpMinAngle = gameplayInputSettingsData.AirDirectionSettings.UpDetectionMinAngle;
        this.UpMaxAngle = gameplayInputSettingsData.AirDirectionSettings.UpDetectionMaxAngle;
        this.ForwardMinAngle = gameplayInputSettingsData.AirDirectionSettings.ForwardDetectionMinAngle;
        this.ForwardMaxAngle = gameplayInputSettingsData.AirDirectionSettings.ForwardDetectionMaxAngle;
        this.DownMinAngle = gameplayInputSettingsData.AirDirectionSettings.DownDetectionMinAngle;
        this.DownMaxAngle = gameplayInputSettingsData.AirDirectionSettings.DownDetectionMaxAngle;
      }
    }
  }
}
