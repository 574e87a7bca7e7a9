/*
 * Flag sets for recording and for checksum error dumps, and a choice of source for the
 * simulation's update time.
 */
namespace Quantum
{
  [System.Flags]
  public enum RecordingFlags
  {
    None      = 0,
    Input     = 1 << 0,
    Checksums = 1 << 1,
    /// <summary>
    /// Default is 1 | 2 = 3. All is 0xFF, which sets eight bits, six of them with no named flag.
    /// </summary>
    Default   = Input | Checksums,
    All       = 0xFF
  }

  [System.Flags]
  public enum SimulationConfigChecksumErrorDumpOptions
  {
    /// <summary>
    /// This flag set has no zero member, so selecting no options gives a value with no name.
    /// </summary>
    SendAssetDBChecksums  = 1 << 0,
    ReadableDynamicDB     = 1 << 1,
    RawFPValues           = 1 << 2,
    ComponentChecksums    = 1 << 3
  }

  public enum SimulationUpdateTime
  {
    Default = 0,
    EngineDeltaTime,
    EngineUnscaledDeltaTime
  }
}
