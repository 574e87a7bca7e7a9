namespace Quantum.Core
{
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// Provides methods to serialize commands for live commands.
  /// </summary>
  public static class DebugCommand
  {
    internal static DeterministicCommand CreateCommand() => new InternalCommand();
    class InternalCommand : DeterministicCommand
    {
      public override void Serialize(BitStream stream)
      {
        // Serializing this command always throws, so it must never be sent as a real input.
        throw new NotSupportedException("DebugCommands only work in DEBUG mode");
      }
    }
  }
}
