// Stand-in for the deterministic library: byte helpers (Base64, GZip, little-endian writes).
using System;
using System.IO;
using System.IO.Compression;

namespace Photon.Deterministic {
  public static class ByteUtils {
    public static String Base64Encode(Byte[] data) => Convert.ToBase64String(data);

    public static Byte[] Base64Decode(String data) => Convert.FromBase64String(data);

    public static Byte[] GZipCompressBytes(Byte[] data) {
      using (var output = new MemoryStream()) {
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true)) {
          gzip.Write(data, 0, data.Length);
        }
        return output.ToArray();
      }
    }

    public static Byte[] GZipDecompressBytes(Byte[] data) {
      using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
      using (var output = new MemoryStream()) {
        input.CopyTo(output);
        return output.ToArray();
      }
    }

    /// <summary>
    /// Writes the value little-endian at offset and returns the number of bytes written (4).
    /// </summary>
    public static Int32 WriteBytes(Int32 value, Byte[] buffer, Int32 offset) {
      for (Int32 i = 0; i < 4; ++i) {
        buffer[offset + i] = (Byte)(value >> (i * 8));
      }
      return 4;
    }

    /// <summary>
    /// Writes the value little-endian at offset and returns the number of bytes written (8).
    /// </summary>
    public static Int32 WriteBytes(Int64 value, Byte[] buffer, Int32 offset) {
      for (Int32 i = 0; i < 8; ++i) {
        buffer[offset + i] = (Byte)(value >> (i * 8));
      }
      return 8;
    }
  }
}
