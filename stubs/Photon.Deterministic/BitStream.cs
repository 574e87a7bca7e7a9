// Stand-in for the deterministic library: the bit stream interface and a growable bit stream that
// serializes frames, commands and configs.
using System;
using System.Text;

namespace Photon.Deterministic {
  /// <summary>
  /// Two-way stream: each Serialize call writes when Writing and reads when Reading.
  /// </summary>
  public unsafe interface IBitStream {
    Boolean Writing { get; set; }
    Boolean Reading { get; set; }
    Boolean Condition(Boolean condition);
    void Serialize(ref Int64 value);
    void Serialize(ref UInt32 value);
    void Serialize(ref Int32 value);
    void Serialize(Byte* v);
    void Serialize(Int16* v);
    void Serialize(UInt16* v);
    void Serialize(Int32* v);
    void Serialize(UInt32* v);
    void Serialize(Int64* v);
    void Serialize(UInt64* v);
    void Serialize(UInt32* v, Int32 bits);
    void Serialize(Int32* v, Int32 bits);
    void SerializeBuffer(Byte* buffer, Int32 length);
    void SerializeBuffer(Int16* buffer, Int32 length);
    void SerializeBuffer(UInt64* buffer, Int32 length);
    Boolean WriteBool(Boolean v);
    Boolean WriteBoolean(Boolean v);
    void WriteInt(Int32 v);
    void WriteUInt(UInt32 v);
    UInt32 ReadUInt();
    Boolean ReadBool();
    Boolean ReadBoolean();
    Int32 ReadInt();
    void CopyFromArray(Byte[] data);
    Byte[] ToArray();
    void Reset();
  }

  /// <summary>
  /// Bits are packed least significant first; the buffer grows while writing.
  /// </summary>
  public unsafe class BitStream : IBitStream {
    Byte[] _data;
    Int32  _ptr;
    Int32  _length;

    public Boolean Writing { get; set; }
    public Boolean Reading {
      get { return !Writing; }
      set { Writing = !value; }
    }

    public Int32 BytesRequired => (_length + 7) >> 3;

    /// <summary>
    /// Reads the given bytes.
    /// </summary>
    public BitStream(Byte[] data) {
      _data   = data;
      _length = data.Length << 3;
    }

    /// <summary>
    /// Writes into a buffer of the given starting size.
    /// </summary>
    public BitStream(Int32 size) {
      _data   = new Byte[Math.Max(size, 1)];
      Writing = true;
    }

    void WriteBits(UInt64 value, Int32 bits) {
      if (((_ptr + bits + 7) >> 3) > _data.Length) {
        Array.Resize(ref _data, Math.Max(_data.Length * 2, (_ptr + bits + 7) >> 3));
      }
      for (Int32 i = 0; i < bits; ++i, ++_ptr) {
        Int32 mask = 1 << (_ptr & 7);
        if (((value >> i) & 1) != 0) {
          _data[_ptr >> 3] |= (Byte)mask;
        } else {
          _data[_ptr >> 3] &= (Byte)~mask;
        }
      }
      _length = Math.Max(_length, _ptr);
    }

    UInt64 ReadBits(Int32 bits) {
      if (_ptr + bits > _length) {
        throw new InvalidOperationException($"BitStream: reading {bits} bits at {_ptr} passes the end ({_length})");
      }
      UInt64 value = 0;
      for (Int32 i = 0; i < bits; ++i, ++_ptr) {
        value |= (UInt64)((_data[_ptr >> 3] >> (_ptr & 7)) & 1) << i;
      }
      return value;
    }

    UInt64 Bits(UInt64 value, Int32 bits) {
      if (Writing) {
        WriteBits(value, bits);
        return value;
      }
      return ReadBits(bits);
    }

    public Boolean Condition(Boolean condition) {
      return Writing ? WriteBool(condition) : ReadBool();
    }

    public Boolean WriteBool(Boolean v) {
      WriteBits(v ? 1UL : 0UL, 1);
      return v;
    }
    public Boolean WriteBoolean(Boolean v) => WriteBool(v);
    public Boolean ReadBool() => ReadBits(1) != 0;
    public Boolean ReadBoolean() => ReadBool();

    public void WriteByte(Byte v) => WriteBits(v, 8);
    public Byte ReadByte() => (Byte)ReadBits(8);
    public void WriteInt(Int32 v) => WriteBits((UInt32)v, 32);
    public Int32 ReadInt() => (Int32)(UInt32)ReadBits(32);
    public void WriteUInt(UInt32 v) => WriteBits(v, 32);
    public UInt32 ReadUInt() => (UInt32)ReadBits(32);

    /// <summary>
    /// UTF-8 bytes after their count; null is written as count -1.
    /// </summary>
    public void WriteString(String v) {
      if (v == null) {
        WriteInt(-1);
        return;
      }
      var bytes = Encoding.UTF8.GetBytes(v);
      WriteInt(bytes.Length);
      for (Int32 i = 0; i < bytes.Length; ++i) {
        WriteByte(bytes[i]);
      }
    }

    public String ReadString() {
      Int32 count = ReadInt();
      if (count < 0) {
        return null;
      }
      var bytes = new Byte[count];
      for (Int32 i = 0; i < count; ++i) {
        bytes[i] = ReadByte();
      }
      return Encoding.UTF8.GetString(bytes);
    }

    public void Serialize(ref Boolean value) => value = Condition(value);
    public void Serialize(ref Byte value) => value = (Byte)Bits(value, 8);
    public void Serialize(ref Int16 value) => value = (Int16)(UInt16)Bits((UInt16)value, 16);
    public void Serialize(ref UInt16 value) => value = (UInt16)Bits(value, 16);
    public void Serialize(ref Int32 value) => value = (Int32)(UInt32)Bits((UInt32)value, 32);
    public void Serialize(ref UInt32 value) => value = (UInt32)Bits(value, 32);
    public void Serialize(ref Int64 value) => value = (Int64)Bits((UInt64)value, 64);
    public void Serialize(ref UInt64 value) => value = Bits(value, 64);
    public void Serialize(ref FP value) => Serialize(ref value.RawValue);
    public void Serialize(ref FPVector2 value) {
      Serialize(ref value.X.RawValue);
      Serialize(ref value.Y.RawValue);
    }
    public void Serialize(ref String value) {
      if (Writing) {
        WriteString(value);
      } else {
        value = ReadString();
      }
    }

    public void Serialize(Byte* v) => Serialize(ref *v);
    public void Serialize(Int16* v) => Serialize(ref *v);
    public void Serialize(UInt16* v) => Serialize(ref *v);
    public void Serialize(Int32* v) => Serialize(ref *v);
    public void Serialize(UInt32* v) => Serialize(ref *v);
    public void Serialize(Int64* v) => Serialize(ref *v);
    public void Serialize(UInt64* v) => Serialize(ref *v);

    /// <summary>
    /// Only the low bits travel; the value must fit in them.
    /// </summary>
    public void Serialize(UInt32* v, Int32 bits) {
      *v = (UInt32)Bits(*v & (UInt32)((1UL << bits) - 1), bits);
    }

    /// <summary>
    /// Only the low bits travel; reading sign-extends them, so the value must fit in bits.
    /// </summary>
    public void Serialize(Int32* v, Int32 bits) {
      UInt64 raw = Bits((UInt32)(*v) & ((1UL << bits) - 1), bits);
      Int32 shift = 64 - bits;
      *v = (Int32)((Int64)(raw << shift) >> shift);
    }

    public void SerializeBuffer(Byte* buffer, Int32 length) {
      for (Int32 i = 0; i < length; ++i) {
        Serialize(buffer + i);
      }
    }

    public void SerializeBuffer(Int16* buffer, Int32 length) {
      for (Int32 i = 0; i < length; ++i) {
        Serialize(buffer + i);
      }
    }

    public void SerializeBuffer(UInt64* buffer, Int32 length) {
      for (Int32 i = 0; i < length; ++i) {
        Serialize(buffer + i);
      }
    }

    /// <summary>
    /// Replaces the content with the given bytes and rewinds for reading them.
    /// </summary>
    public void CopyFromArray(Byte[] data) {
      if (_data.Length < data.Length) {
        _data = new Byte[data.Length];
      }
      Buffer.BlockCopy(data, 0, _data, 0, data.Length);
      _length = data.Length << 3;
      _ptr    = 0;
    }

    /// <summary>
    /// The bytes written so far (the last byte padded with zero bits).
    /// </summary>
    public Byte[] ToArray() {
      var result = new Byte[BytesRequired];
      Buffer.BlockCopy(_data, 0, result, 0, result.Length);
      return result;
    }

    /// <summary>
    /// Rewinds; a writing stream also drops what it wrote.
    /// </summary>
    public void Reset() {
      _ptr = 0;
      if (Writing) {
        _length = 0;
        Array.Clear(_data, 0, _data.Length);
      }
    }
  }
}
