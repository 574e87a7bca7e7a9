/*
 * Stores checksums per frame in a growable array and compares later checksums against them,
 * logging an error on a mismatch. RecordChecksum appends at writeIndex, VerifyChecksum finds an
 * entry from the frame's offset, and Clear rewinds writeIndex and zeroes the entries.
 */
using System;
using Photon.Deterministic;

namespace Quantum {
  [Serializable]
  public class ChecksumFile {
    [Serializable]
    public struct ChecksumEntry {
      public Int32  Frame;
      public Int64  ChecksumAsLong;
    }

    /// <summary>
    /// Growth step of 3600 entries: the array starts at this size and grows by this much each time
    /// it is full.
    /// </summary>
    public const int        GrowSize = 60 * 60;
    public ChecksumEntry[]  Checksums;
    Int32                   writeIndex;

    internal void RecordChecksum(QuantumGame game, int frame, ulong checksum) {
      if (Checksums == null) {
        Checksums = new ChecksumEntry[GrowSize];
      }

      if (writeIndex + 1 > Checksums.Length) {
        Array.Resize(ref Checksums, Checksums.Length + GrowSize);
      }

      Checksums[writeIndex].Frame           = frame;
      Checksums[writeIndex].ChecksumAsLong = ChecksumFileHelper.UlongToLong(checksum);
      ++writeIndex;
    }

    internal void VerifyChecksum(QuantumGame game, int frame, ulong checksum) {
      if (Checksums.Length == 0) {
        return;
      }

      // Lookup assumes one entry for every ChecksumInterval frames, starting at the first recorded
      // frame. For example, first frame 60, interval 60 and frame 180 give index 2.
      var index = (frame - Checksums[0].Frame) / game.Session.SessionConfig.ChecksumInterval;

      if (Checksums[index].ChecksumAsLong != ChecksumFileHelper.UlongToLong(checksum)) {
        Log.Error($"Checksum mismatch in frame {frame}: {Checksums[index].ChecksumAsLong} != {ChecksumFileHelper.UlongToLong(checksum)}");
      }
    }

    internal void Clear() {
      writeIndex = 0;
      // clear values, is a bit slow
      if (Checksums != null) {
        for (int i = 0; i < Checksums.Length; ++i) {
          Checksums[i] = default;
        }
      }
    }
  }

}
