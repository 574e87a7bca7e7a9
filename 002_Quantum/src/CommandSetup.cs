/*
 * Holds an obsolete command-setup entry point that builds no commands and returns null; its
 * attribute names the replacement.
 */
using Array = System.Array;
using Byte = System.Byte;
using Char = System.Char;
using Int32 = System.Int32;
using Int64 = System.Int64;
using TypeId = System.UInt32;
using UInt64 = System.UInt64;
using UInt32 = System.UInt32;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;
using System;
using Quantum.Inspector;
using Photon.Deterministic;
using Quantum.Physics2D;
using Quantum.Physics3D;
using Quantum.Collections;
using Quantum;


namespace Quantum {
  [System.Obsolete("'CommandSetup.CreateCommands' is now deprecated. Implement a partial declaration of 'DeterministicCommandSetup.AddCommandFactoriesUser' instead, as shown on 'CommandSetup.User.cs' available on the SDK package. Command instances can be used as factories of their own type.")]
  public static class CommandSetup {
    /// <summary>
    /// Always returns null, whatever configs are passed.
    /// </summary>
    public static DeterministicCommand[] CreateCommands(RuntimeConfig gameConfig, SimulationConfig simulationConfig) {
      return null;
    }
  }
}
