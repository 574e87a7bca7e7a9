// Stand-in for the deterministic library: session configuration, per-tick input records, flags
// and the small interfaces the project implements.
using System;

namespace Photon.Deterministic {
  [Flags]
  public enum DeterministicInputFlags : Byte {
    /// <summary>
    /// The input carries a command (rpc bytes).
    /// </summary>
    Command          = 1 << 0,
  }

  public enum DeterministicFrameSerializeMode {
    Serialize,
  }

  public interface IDeterministicFrameSerializer {
    Boolean Writing { get; }
    Boolean Reading { get; }
    IBitStream Stream { get; }
  }

  [Serializable]
  public class DeterministicSessionConfig {
    public Int32 PlayerCount      = 1;
    /// <summary>
    /// The session starts at this frame number; the first simulated frame is the next one.
    /// </summary>
    public Int32 RollbackWindow   = 60;
    public Int32 UpdateFPS        = 60;
    /// <summary>
    /// A checksum every this many frames; 0 turns checksums off.
    /// </summary>
    public Int32 ChecksumInterval = 60;
  }

  public class DeterministicPlatformInfo {
    /// <summary>
    /// Worker threads the simulation may use: this machine's cores, at most the 32 task threads the profiler holds.
    /// </summary>
    public Int32 CoreCount = Math.Min(Environment.ProcessorCount, 32);
  }

  /// <summary>
  /// Reported when peers disagree on a checksum; a local session never raises it.
  /// </summary>
  public class DeterministicTickChecksumError {
  }

  /// <summary>
  /// One player's input for one tick as stored in a replay. Tick 0 means not set.
  /// </summary>
  [Serializable]
  public class DeterministicTickInput {
    public Int32                   Tick;
    public Int32                   PlayerIndex;
    public Byte[]                  DataArray;
    public Int32                   DataLength;
    public DeterministicInputFlags Flags;
    public Byte[]                  Rpc;
    public Boolean                 Sent;
  }

  [Serializable]
  public struct DeterministicTickInputSet {
    public Int32                    Tick;
    public DeterministicTickInput[] Inputs;
  }

  /// <summary>
  /// One player's input for one frame as the session hands it around: input bytes, rpc (command)
  /// bytes and flags.
  /// </summary>
  public struct DeterministicFrameInputTemp {
    public Int32                   Frame;
    public Int32                   Player;
    public Byte[]                  Rpc;
    public Byte[]                  Data;
    public Int32                   DataLength;
    public DeterministicInputFlags Flags;
    public Boolean                 IsVerified;

    public static DeterministicFrameInputTemp Verified(Int32 frame, Int32 player, Byte[] rpc, Byte[] data, Int32 dataLength, DeterministicInputFlags flags) {
      return new DeterministicFrameInputTemp {
        Frame      = frame,
        Player     = player,
        Rpc        = rpc,
        Data       = data,
        DataLength = dataLength,
        Flags      = flags,
        IsVerified = true,
      };
    }

    /// <summary>
    /// A copy of the first DataLength input bytes, or null without data.
    /// </summary>
    public Byte[] CloneData() {
      if (Data == null) {
        return null;
      }
      var copy = new Byte[DataLength];
      Buffer.BlockCopy(Data, 0, copy, 0, DataLength);
      return copy;
    }
  }

  /// <summary>
  /// Marks a source of inputs; the project's InputProvider implements it.
  /// </summary>
  public interface IDeterministicInputProvider {
  }

  /// <summary>
  /// Marks a source of replayed inputs; the project's InputProvider implements it.
  /// </summary>
  public interface IDeterministicReplayProvider {
  }

  /// <summary>
  /// Marks a source of rpcs; the project's InputProvider implements it.
  /// </summary>
  public interface IDeterministicRpcProvider {
  }
}
