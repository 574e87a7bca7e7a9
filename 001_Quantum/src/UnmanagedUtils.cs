namespace Quantum {
  using System;
  using System.Text;
  using Photon.Deterministic;

  public static unsafe class UnmanagedUtils {
    /// <summary>
    /// Copies a managed array into a new block of the allocator; null or empty arrays give null.
    /// </summary>
    public static T* ToNativeBuffer<T>(T[] items, Native.Allocator allocator) where T : unmanaged {
      if (items == null || items.Length == 0) {
        return null;
      }
      var buffer = (T*)allocator.Alloc(sizeof(T) * items.Length);
      for (Int32 i = 0; i < items.Length; ++i) {
        buffer[i] = items[i];
      }
      return buffer;
    }

    /// <summary>
    /// Prints count bits, lowest bit of the first byte first, bitsPerLine on each line.
    /// </summary>
    public static void PrintBytesBits(Byte* bytes, Int32 count, Int32 bitsPerLine, FramePrinter printer) {
      var line = new StringBuilder();
      for (Int32 i = 0; i < count; ++i) {
        line.Append((bytes[i >> 3] & (1 << (i & 7))) != 0 ? '1' : '0');
        if ((i + 1) % bitsPerLine == 0 || i == count - 1) {
          printer.AddLine(line.ToString());
          line.Clear();
        }
      }
    }

    /// <summary>
    /// Prints count bytes as hex, bytesPerLine on each line.
    /// </summary>
    public static void PrintBytesHex(Byte* bytes, Int32 count, Int32 bytesPerLine, FramePrinter printer) {
      var line = new StringBuilder();
      for (Int32 i = 0; i < count; ++i) {
        line.Append(bytes[i].ToString("X2"));
        if ((i + 1) % bytesPerLine == 0 || i == count - 1) {
          printer.AddLine(line.ToString());
          line.Clear();
        } else {
          line.Append(' ');
        }
      }
    }
  }
}
