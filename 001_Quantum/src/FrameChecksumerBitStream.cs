namespace Quantum {
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// CRC64 implementation of the bit stream interface to checksum a Quantum simulation run.
  /// <para> All write calls are implemented with CRC64 and read calls are not implemented for this class. </para>
  /// </summary>
  public class FrameChecksumerBitStream : IBitStream {

    /// <summary>
    /// Running CRC64 state: each write folds its raw bytes into it, so order and byte width of
    /// writes change the result.
    /// </summary>
    ulong _crc;
    /// <summary>
    /// Returns if the bit stream is in writing mode.
    /// </summary>
    public bool Writing { get; set; }
    /// <summary>
    /// Returns if the bit stream is in reading mode.
    /// </summary>
    public bool Reading { get; set; }

    /// <summary>
    /// A CRC64 value of the simulation at the current frame.
    /// <para> When a desync occurs this value can be used to compare different simulation runs and hashes of CRC64 values to debug the cause of the desync.</para>
    /// </summary>
    public ulong          Checksum {
      get {
        return _crc;
      }
      set {
        _crc = value;
      }
    }

    /// <summary>
    /// The number of bytes required to store the <see cref="Data"/>. This is always 8.
    /// </summary>
    public Int32          BytesRequired => 8;
    /// <summary>
    /// The byte representation of <see cref="Checksum"/>.
    /// </summary>
    public Byte[]         Data => BitConverter.GetBytes(_crc);

    /// <summary>
    /// Creates a new FrameChecksumerBitStream and sets _crc to 0.
    /// </summary>
    public FrameChecksumerBitStream() {
      const UInt64 StartValue = 0;
      _crc = StartValue;
    }

    unsafe void CRC<T>(T value) where T : unmanaged {
      // Hashes the in-memory bytes of the value, so types of different width give different
      // checksums even for equal numbers.
      _crc = CRC64.Calculate(_crc, &value, sizeof(T));
    }

    unsafe void CRC<T>(T* value) where T : unmanaged {
      _crc = CRC64.Calculate(_crc, value, sizeof(T));
    }

    unsafe void CRC<T>(T* value, int length) where T : unmanaged {
      _crc = CRC64.Calculate(_crc, value, sizeof(T) * length);
    }

    /// <inheritdoc cref="IBitStream.Condition(bool)"/>
    public Boolean Condition(Boolean condition) {
      // A bool is hashed as one byte, 1 or 0. Condition, WriteBool and WriteBoolean hash
      // identically.
      CRC<byte>(condition ? (byte)1 : (byte)0);
      return condition;
    }

    /// <inheritdoc cref="IBitStream.Serialize(ref long)"/>
    public void Serialize(ref long value) {
      CRC(value);
    }

    /// <inheritdoc cref="IBitStream.Serialize(ref uint)"/>
    public void Serialize(ref UInt32 value) {
      CRC(value);
    }


    /// <inheritdoc cref="IBitStream.Serialize(ref int)"/>
    public void Serialize(ref Int32 value) {
      CRC(value);
    }

    /// <inheritdoc cref="IBitStream.Serialize(byte*)"/>
    public unsafe void Serialize(Byte* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(short*)"/>
    public unsafe void Serialize(Int16* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(ushort*)"/>
    public unsafe void Serialize(UInt16* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(int*)"/>
    public unsafe void Serialize(Int32* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(uint*)"/>
    public unsafe void Serialize(UInt32* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(long*)"/>
    public unsafe void Serialize(Int64* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(ulong*)"/>
    public unsafe void Serialize(UInt64* v) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(uint*, Int32)"/>
    public unsafe void Serialize(UInt32* v, Int32 bits) {
      // The bits argument is ignored: the full 4 bytes are always hashed.
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.Serialize(int*, Int32)"/>
    public unsafe void Serialize(Int32* v, Int32 bits) {
      CRC(v);
    }

    /// <inheritdoc cref="IBitStream.SerializeBuffer(byte*, Int32)"/>
    public unsafe void SerializeBuffer(Byte* buffer, Int32 length) {
      // length counts elements, not bytes. For example, 3 UInt64 values hash 24 bytes.
      CRC(buffer, length);
    }

    /// <inheritdoc cref="IBitStream.SerializeBuffer(short*, Int32)"/>
    public unsafe void SerializeBuffer(Int16* buffer, Int32 length) {
      CRC(buffer, length);
    }

    /// <inheritdoc cref="IBitStream.SerializeBuffer(ulong*, Int32)"/>
    public unsafe void SerializeBuffer(UInt64* buffer, Int32 length) {
      CRC(buffer, length);
    }

    public Boolean WriteBool(Boolean v) {
      CRC<byte>(v ? (byte)1 : (byte)0);
      return v;
    }

    public Boolean WriteBoolean(Boolean v) {
      CRC<byte>(v ? (byte)1 : (byte)0);
      return v;
    }

    public void WriteInt(Int32 v) {
      CRC<int>(v);
    }

    public void WriteUInt(UInt32 v) {
      CRC<uint>(v);
    }

    /// <summary>
    /// This stream only accumulates a checksum; every read and array operation throws.
    /// </summary>
    public UInt32 ReadUInt() {
      throw new InvalidOperationException();
    }

    public Boolean ReadBool() {
      throw new InvalidOperationException();
    }

    public Boolean ReadBoolean() {
      throw new InvalidOperationException();
    }

    public Int32 ReadInt() {
      throw new InvalidOperationException();
    }

    public void CopyFromArray(Byte[] data) {
      throw new InvalidOperationException();
    }

    public Byte[] ToArray() {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// Resets the CRC64 checksum back to 0.
    /// </summary>
    public void Reset() {
      const UInt64 StartValue = 0;
      _crc = StartValue;
    }
  }
}
