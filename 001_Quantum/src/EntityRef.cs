/*
 * Packs an entity's Index and Version into one 8-byte value, overlaid by Raw, so equality and
 * validity test both halves with a single 64-bit compare.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public struct EntityRef : IEquatable<EntityRef> {
    public const int SIZE = 8;

    /// <summary>
    /// Index occupies bytes 0-3 and Version bytes 4-7, while Raw at offset 0 spans both, which is
    /// why SIZE is 8.
    /// </summary>
    [FieldOffset(0)]
    [Quantum.Core.FieldOverlap(0)]
    public int Index;
    [FieldOffset(4)]
    public int Version;

    [FieldOffset(0)]
    [Quantum.Core.FieldOverlap(0)]
    internal ulong Raw;

    private const String StringFormat       = "E.{0:00000}.{1:000}{2}";
    private const String VersionSeparator   = ".";
    private const String Prefix             = "E.";
    private const String ActiveSign         = "";
    private const String InactiveSign       = "-";

    public static EntityRef None {
      get {
        return new EntityRef();
      }
    }

    /// <summary>
    /// Only the all-zero value, as returned by None, is invalid; any nonzero Index or Version makes
    /// the reference valid.
    /// </summary>
    public bool IsValid => Raw != 0ul;

    public static bool operator == (EntityRef a, EntityRef b) {
      return a.Raw == b.Raw;
    }

    public static bool operator != (EntityRef a, EntityRef b) {
      return a.Raw != b.Raw;
    }

    public bool Equals(EntityRef other) {
      return Raw == other.Raw;
    }

    public override bool Equals(object obj) {
      return (obj is EntityRef) ? Equals((EntityRef)obj) : false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() {
      unchecked {
        // Overflow wraps; for example, Index 1 and Version 2 give 2 + 1 * 59209 = 59211.
        return (int)(((uint)this.Version) + ((uint)this.Index * 59209));
      }
    }

    public override string ToString () {
      // The high bit of Version picks the trailing sign and is masked out of the printed number:
      // Index 12 with Version 3 prints "E.00012.003-", and with the high bit also set it prints
      // "E.00012.003".
      return String.Format(StringFormat,Index, Version & Int32.MaxValue, (Version & Int32.MinValue) == Int32.MinValue ? ActiveSign : InactiveSign);
    }

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (EntityRef*)ptr;
      // The halves go through the stream separately, Index first, and Raw itself is never written.
      serializer.Stream.Serialize(&p->Index);
      serializer.Stream.Serialize(&p->Version);
    }
  }
}
