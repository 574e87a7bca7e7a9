namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;
  using Byte = System.Byte;
  using SByte = System.SByte;
  using Int16 = System.Int16;
  using UInt16 = System.UInt16;
  using Int32 = System.Int32;
  using UInt32 = System.UInt32;
  using Int64 = System.Int64;
  using UInt64 = System.UInt64;
  using Boolean = System.Boolean;
  using String  = System.String;
  using Object  = System.Object;
  using FrameBase = Quantum.Core.FrameBase;

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet1024
  {
    /// <summary>
    /// The size in bytes is the sixteen 64-bit words of the buffer, 16 × 8 = 128. It must stay in
    /// step with the buffer length below.
    /// </summary>
    public const Int32 SIZE = 128;
    public const Int32 ALIGNMENT = 8;

    /// <summary>
    /// Bit n lives in word n / 64 at position n % 64. For example, bit 130 is in word 2 at position
    /// 2.
    /// </summary>
    [FieldOffset(0)] private fixed ulong bits[16];

    /// <summary>
    /// This is 16 words × 64 bits. Valid bit indices are 0 to 1023, and Set and IsSet check nothing
    /// themselves.
    /// </summary>
    public const Int32 BitsSize = 1024;

    ///
    /// Sets the bits at the specified position.
    ///
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(Int32 bit) { fixed (ulong* b = bits)  { b[bit / 64] |= (1UL << (bit % 64)); } }


    ///
    /// Reads the bits at the specified position.
    ///
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Boolean IsSet(Int32 bit) { fixed (ulong* b = bits) { return (b[bit / 64] & (1UL << (bit % 64))) != 0; } }

    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      // Each bit set width starts from a different seed, so words holding the same bits in two
      // widths usually hash apart.
      var value = 37;
      // All 16 words are hashed, including unused ones, so two sets with the same set bits give
      // the same hash only while their other words match too.
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 16); }
      return value;
    }
  }

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet12
  {
    /// <summary>
    /// Twelve bits fit in a single 64-bit word, so the struct takes 8 bytes. Bits 12 to 63 of that
    /// word are unused.
    /// </summary>
    public const Int32 SIZE = 8;
    public const Int32 ALIGNMENT = 8;

    [FieldOffset(0)] private fixed ulong bits[1];

    /// <summary>
    /// This is the logical width, smaller than the 64 bits the word can hold.
    /// </summary>
    public const Int32 BitsSize = 12;
    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      var value = 41;
      // The whole word is hashed, so any bit above 11 changes the hash as well.
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 1); }
      return value;
    }
  }

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet128
  {
    /// <summary>
    /// This is 2 words × 64 = 128 bits.
    /// </summary>
    [FieldOffset(0)] private fixed ulong bits[2];
    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      var value = 43;
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 2); }
      return value;
    }
  }

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet2048
  {
    /// <summary>
    /// This is 32 words × 64 = 2048 bits.
    /// </summary>
    [FieldOffset(0)] private fixed ulong bits[32];
    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      var value = 47;
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 32); }
      return value;
    }
  }

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet256
  {
    /// <summary>
    /// This is 4 words × 64 = 256 bits.
    /// </summary>
    [FieldOffset(0)] private fixed ulong bits[4];
    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      var value = 53;
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 4); }
      return value;
    }
  }

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet4096
  {
    /// <summary>
    /// This is 64 words × 64 = 4096 bits.
    /// </summary>
    [FieldOffset(0)] private fixed ulong bits[64];
    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      var value = 59;
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 64); }
      return value;
    }
  }

  /// <summary>
  /// Defines a SIZE bit set
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BitSet512
  {
    /// <summary>
    /// This is 8 words × 64 = 512 bits.
    /// </summary>
    [FieldOffset(0)] private fixed ulong bits[8];
    
    /// Calculate a hashcode
    public override Int32 GetHashCode() {
      var value = 61;
      fixed (ulong* b = bits) { value = (value * 31) + HashCodeUtils.GetArrayHashCode(b, 8); }
      return value;
    }
  }

  /// <summary>
  /// Defines a fixed length string.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QString128 : IQString, IEquatable<QString128>
  {
    /// The number of bytes in the buffer.
    [FieldOffset(0)] public UInt16 ByteCount;

    /// The string buffer where the string is encoded as UTF16.
    [FieldOffset(2)] [FixedBufferDynamicLength(nameof(ByteCount))] public fixed byte Bytes[126];

    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    public QString128(string str) {
      // The 2-byte count plus 126 buffer bytes fill 128 bytes. At two bytes per UTF-16 unit this
      // holds at most 63 units, and longer input is cut off.
      QString.ConstructFrom<QString128>(str, 126, out this);
    }

    /// Returns the corresponding C# string.
    public override string ToString() {
      return QString.GetString(ref this);
    }

    int IQString.CompareOrdinal(byte* bytes, ushort byteCount) {
      return QString.CompareOrdinal(ref this, bytes, byteCount);
    }

    /// <summary>
    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    /// </summary>
    public static implicit operator QString128(string str) {
      return new QString128(str);
    }

    /// Convert the QString back into a C# string.
    public static implicit operator string(QString128 str) {
      return str.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return QString.AreEqual(ref this, obj);
    }

    /// <inheritdoc />
    public bool Equals(QString128 str) {
      // Equality compares only the first ByteCount bytes of each value, so stale bytes past the
      // count do not matter.
      return QString.CompareOrdinal(ref this, str.Bytes, str.ByteCount) == 0;
    }

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(QString128));
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      var value = 67;
      // The count is mixed in before the bytes, so strings that share a prefix but differ in
      // length hash differently.
      value = (value * 31) + ByteCount.GetHashCode();
      fixed (byte* ptr = Bytes) {
        // Only the bytes in use are hashed. This keeps the hash consistent with Equals, which
        // ignores bytes past ByteCount.
        value = (value * 31) + HashCodeUtils.GetArrayHashCode(ptr, ByteCount);
      }
      return value;
    }
  }

  /// <summary>
  /// Defines a fixed length string.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QString256 : IQString, IEquatable<QString256>
  {
    /// The number of bytes in the buffer.
    [FieldOffset(0)] public UInt16 ByteCount;

    /// The string buffer where the string is encoded as UTF16.
    [FieldOffset(2)] [FixedBufferDynamicLength(nameof(ByteCount))] public fixed byte Bytes[254];

    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    public QString256(string str) {
      // The 2-byte count plus 254 buffer bytes fill 256 bytes, which is room for at most 127
      // UTF-16 units.
      QString.ConstructFrom<QString256>(str, 254, out this);
    }

    /// Returns the corresponding C# string.
    public override string ToString() {
      return QString.GetString(ref this);
    }

    int IQString.CompareOrdinal(byte* bytes, ushort byteCount) {
      return QString.CompareOrdinal(ref this, bytes, byteCount);
    }

    /// <summary>
    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    /// </summary>
    public static implicit operator QString256(string str) {
      return new QString256(str);
    }

    /// Convert the QString back into a C# string.
    public static implicit operator string(QString256 str) {
      return str.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return QString.AreEqual(ref this, obj);
    }

    /// <inheritdoc />
    public bool Equals(QString256 str) {
      return QString.CompareOrdinal(ref this, str.Bytes, str.ByteCount) == 0;
    }

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(QString256));
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      // Each string width uses its own seed, so equal text held in different widths usually hashes
      // differently.
      var value = 71;
      value = (value * 31) + ByteCount.GetHashCode();
      fixed (byte* ptr = Bytes) {
        value = (value * 31) + HashCodeUtils.GetArrayHashCode(ptr, ByteCount);
      }
      return value;
    }
  }

  /// <summary>
  /// Defines a fixed length string.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QString64 : IQString, IEquatable<QString64>
  {
    /// <summary>
    /// SIZE is the 2-byte count plus MaxByteCount, 2 + 62 = 64.
    /// </summary>
    public const Int32 SIZE = 64;
    public const Int32 ALIGNMENT = 4;
    /// <summary>
    /// 62 bytes hold 31 UTF-16 units. The buffer length is taken from this constant, so the two
    /// stay in step.
    /// </summary>
    public const Int32 MaxByteCount = 62;

    /// The number of bytes in the buffer.
    [FieldOffset(0)] public UInt16 ByteCount;

    /// The string buffer where the string is encoded as UTF16.
    [FieldOffset(2)] [FixedBufferDynamicLength(nameof(ByteCount))] public fixed byte Bytes[MaxByteCount];

    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    public QString64(string str) {
      // Input longer than 31 UTF-16 units is cut off to fit.
      QString.ConstructFrom<QString64>(str, QString64.MaxByteCount, out this);
    }

    /// Returns the corresponding C# string.
    public override string ToString() {
      return QString.GetString(ref this);
    }

    int IQString.CompareOrdinal(byte* bytes, ushort byteCount) {
      return QString.CompareOrdinal(ref this, bytes, byteCount);
    }

    /// <summary>
    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    /// </summary>
    public static implicit operator QString64(string str) {
      return new QString64(str);
    }

    /// Convert the QString back into a C# string.
    public static implicit operator string(QString64 str) {
      return str.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return QString.AreEqual(ref this, obj);
    }

    /// <inheritdoc />
    public bool Equals(QString64 str) {
      return QString.CompareOrdinal(ref this, str.Bytes, str.ByteCount) == 0;
    }

    /// The number of UTF16 characters.
    public Int32 Length => ByteCount / sizeof(char);

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(QString64));
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      var value = 73;
      value = (value * 31) + ByteCount.GetHashCode();
      fixed (byte* ptr = Bytes) {
        value = (value * 31) + HashCodeUtils.GetArrayHashCode(ptr, ByteCount);
      }
      return value;
    }
  }

  /// <summary>
  /// Defines a fixed length string.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QStringUtf8_64 : IQStringUtf8, IEquatable<QStringUtf8_64>
  {
    /// <summary>
    /// SIZE is the 2-byte count plus MaxByteCount, 2 + 62 = 64.
    /// </summary>
    public const Int32 SIZE = 64;
    public const Int32 ALIGNMENT = 4;
    /// <summary>
    /// In UTF-8 this is 62 bytes, not 62 characters. ASCII takes one byte per character, but other
    /// characters take two to four bytes, so fewer of them fit.
    /// </summary>
    public const Int32 MaxByteCount = 62;

    /// The number of bytes in the buffer.
    [FieldOffset(0)] public UInt16 ByteCount;

    /// The string buffer where the string is encoded as UTF8.
    [FieldOffset(2)] [FixedBufferDynamicLength(nameof(ByteCount))] public fixed byte Bytes[MaxByteCount];

    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    public QStringUtf8_64(string str) {
      // Over-long input is cut off to 62 bytes of UTF-8.
      QStringUtf8.ConstructFrom<QStringUtf8_64>(str, QStringUtf8_64.MaxByteCount, out this);
    }

    /// Returns the corresponding C# string.
    public override string ToString() {
      return QStringUtf8.GetString(ref this);
    }

    int IQStringUtf8.CompareOrdinal(byte* bytes, ushort byteCount) {
      return QStringUtf8.CompareOrdinal(ref this, bytes, byteCount);
    }

    /// <summary>
    /// Creates a QString from a C# string.
    /// If the string is too long it will be cut off.
    /// </summary>
    public static implicit operator QStringUtf8_64(string str) {
      return new QStringUtf8_64(str);
    }

    /// Convert the QString back into a C# string.
    public static implicit operator string(QStringUtf8_64 str) {
      return str.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return QStringUtf8.AreEqual(ref this, obj);
    }

    /// <inheritdoc />
    public bool Equals(QStringUtf8_64 str) {
      // The comparison is ordinal over the UTF-8 bytes, so text that differs only in Unicode
      // normalization compares unequal.
      return QStringUtf8.CompareOrdinal(ref this, str.Bytes, str.ByteCount) == 0;
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      var value = 79;
      value = (value * 31) + ByteCount.GetHashCode();
      fixed (byte* ptr = Bytes) {
        // Only the ByteCount bytes in use are hashed, which matches Equals ignoring bytes past the
        // count.
        value = (value * 31) + HashCodeUtils.GetArrayHashCode(ptr, ByteCount);
      }
      return value;
    }
  }
}
