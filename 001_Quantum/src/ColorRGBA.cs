/*
 * Defines a four-byte RGBA color with opaque preset colors and per-channel value equality. The
 * nested comparer forwards to the struct's own Equals and GetHashCode, so it can be passed to
 * hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Quantum {
  /// <summary>
  /// Represents a RGBA color value, used only in editor now.
  /// Memory layout and property names are similar to Unity's Color32.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public partial struct ColorRGBA : IEquatable<ColorRGBA> {
    /// <summary>
    /// Explicit offsets place each channel in a single byte, so the struct occupies four contiguous
    /// bytes in R, G, B, A order.
    /// </summary>
    [FieldOffset(0)] public Byte R;
    [FieldOffset(1)] public Byte G;
    [FieldOffset(2)] public Byte B;
    [FieldOffset(3)] public Byte A;

    public ColorRGBA(Byte r, Byte g, Byte b, Byte a) {
      R = r;
      G = g;
      B = b;
      A = a;
    }

    /// <summary>
    /// Each preset builds a new value on every access, and every preset has A = 255.
    /// </summary>
    public static ColorRGBA White => new ColorRGBA(255, 255, 255, 255);
    public static ColorRGBA Red => new ColorRGBA(255, 0, 0, 255);
    public static ColorRGBA Blue => new ColorRGBA(0, 0, 255, 255);
    public static ColorRGBA Yellow => new ColorRGBA(255, 255, 0, 255);
    public static ColorRGBA Cyan => new ColorRGBA(0, 255, 255, 255);
    public static ColorRGBA Magenta => new ColorRGBA(255, 0, 255, 255);
    public static ColorRGBA Lightgray => new ColorRGBA(192, 192, 192, 255);

    public bool Equals(ColorRGBA other) {
      return R == other.R && G == other.G && B == other.B && A == other.A;
    }

    public override bool Equals(object obj) {
      return obj is ColorRGBA other && Equals(other);
    }

    public override int GetHashCode() {
      // Packs the channels into one int with R in the top byte, so (255, 0, 0, 255) gives
      // 0xFF0000FF. Bytes widen to int before shifting, so any R of 128 or more yields a negative
      // hash.
      return (R << 24) | (G << 16) | (B << 8) | A;
    }

    public class EqualityComparer : IEqualityComparer<ColorRGBA> {
      /// <summary>
      /// Shared comparer instance.
      /// </summary>
      public static readonly EqualityComparer Instance = new EqualityComparer();

      bool IEqualityComparer<ColorRGBA>.Equals(ColorRGBA x, ColorRGBA y) {
        return x.Equals(y);
      }

      int IEqualityComparer<ColorRGBA>.GetHashCode(ColorRGBA x) {
        return x.GetHashCode();
      }
    }
  }
}
