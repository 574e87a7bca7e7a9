// Stand-in for the deterministic library: a byte stream for baked asset data (nav meshes, static
// collider triangles), little-endian, and its serialize extensions.
using System;
using System.IO;
using System.Text;

namespace Photon.Deterministic {
  /// <summary>
  /// Each Serialize(write, value) writes the value and returns it, or reads and returns the stored one.
  /// </summary>
  public class ByteStream : IDisposable {
    readonly MemoryStream _stream;
    readonly BinaryReader _reader;
    readonly BinaryWriter _writer;

    /// <summary>
    /// Reads the given bytes.
    /// </summary>
    public ByteStream(Byte[] data) {
      _stream = new MemoryStream(data, false);
      _reader = new BinaryReader(_stream);
    }

    /// <summary>
    /// Writes into a growing buffer; see ToArray.
    /// </summary>
    public ByteStream() {
      _stream = new MemoryStream();
      _writer = new BinaryWriter(_stream);
    }

    public Byte[] ToArray() => _stream.ToArray();

    public Int32 ReadInt() => _reader.ReadInt32();
    public void WriteInt(Int32 value) => _writer.Write(value);

    public Int32 Serialize(Boolean write, Int32 value) {
      if (write) {
        _writer.Write(value);
        return value;
      }
      return _reader.ReadInt32();
    }

    public UInt64 Serialize(Boolean write, UInt64 value) {
      if (write) {
        _writer.Write(value);
        return value;
      }
      return _reader.ReadUInt64();
    }

    public FP Serialize(Boolean write, FP value) {
      if (write) {
        _writer.Write(value.RawValue);
        return value;
      }
      return FP.FromRaw(_reader.ReadInt64());
    }

    public FPVector3 Serialize(Boolean write, FPVector3 value) {
      return new FPVector3(Serialize(write, value.X), Serialize(write, value.Y), Serialize(write, value.Z));
    }

    /// <summary>
    /// UTF-8 bytes after their count; null travels as count -1.
    /// </summary>
    public String SerializeString(Boolean write, String value) {
      if (write) {
        if (value == null) {
          _writer.Write(-1);
        } else {
          var bytes = Encoding.UTF8.GetBytes(value);
          _writer.Write(bytes.Length);
          _writer.Write(bytes);
        }
        return value;
      }
      Int32 count = _reader.ReadInt32();
      return count < 0 ? null : Encoding.UTF8.GetString(_reader.ReadBytes(count));
    }

    /// <summary>
    /// Only the length travels (-1 for null); reading returns a new array of that length for the
    /// caller to fill element by element.
    /// </summary>
    public T[] SerializeArrayLength<T>(Boolean write, T[] array) {
      if (write) {
        _writer.Write(array == null ? -1 : array.Length);
        return array;
      }
      Int32 length = _reader.ReadInt32();
      return length < 0 ? null : new T[length];
    }

    public Int32[] SerializeIntArray(Boolean write, Int32[] array) {
      array = SerializeArrayLength(write, array);
      if (array != null) {
        for (Int32 i = 0; i < array.Length; ++i) {
          array[i] = Serialize(write, array[i]);
        }
      }
      return array;
    }

    public void Dispose() {
      _reader?.Dispose();
      _writer?.Dispose();
      _stream.Dispose();
    }
  }

  public static class ByteStreamExtension {
    public static Int32 Serialize(this ByteStream stream, Boolean write, Int32 value) => stream.Serialize(write, value);
    public static FP Serialize(this ByteStream stream, Boolean write, FP value) => stream.Serialize(write, value);
    public static FPVector3 Serialize(this ByteStream stream, Boolean write, FPVector3 value) => stream.Serialize(write, value);
  }
}
