/*
 * Defines Ptr, a four-byte handle holding an Int32 offset; equality, hashing and ToString use only
 * that offset, and Null is the default value with Offset 0.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct Ptr : IEquatable<Ptr> {
    [FieldOffset(0)]
    public Int32 Offset;

    public const int SIZE = 4;

    public static Ptr Null {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => default;
    }

    public bool Equals(Ptr other) {
      return Offset == other.Offset;
    }

    public override bool Equals(Object obj) {
      return obj is Ptr && Equals((Ptr)obj);
    }

    public override Int32 GetHashCode() {
      return Offset;
    }

    public override String ToString() {
      // Example: Offset 12 prints as <12>.
      return String.Format("<{0}>", Offset);
    }

    public static Boolean operator ==(Ptr a, Ptr b) => a.Offset == b.Offset;
    public static Boolean operator !=(Ptr a, Ptr b) => a.Offset != b.Offset;
  }
}
