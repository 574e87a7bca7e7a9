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
    /// Routes to ColorRGBA's own Equals and GetHashCode. Dictionaries and sets keyed by colors can
    /// use Instance to compare through the typed IEquatable path without boxing.
    /// </summary>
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
