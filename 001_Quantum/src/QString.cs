namespace Quantum {
  using System;
  using System.Text;
  using Photon.Deterministic;

  public static unsafe partial class QString {
    /// <summary>
    /// Writes the first charCount chars of str (two bytes each); the caller has made sure they fit
    /// in maxByteCount.
    /// </summary>
    static void ConstructNoByteCountCheck<T>(string str, int charCount, int maxByteCount, out T qstr) where T : unmanaged, IQString {
      Assert.Check(charCount * sizeof(char) <= maxByteCount);
      qstr = default;
      if (charCount == 0) {
        return;
      }
      fixed (T* p = &qstr)
      fixed (char* s = str) {
        var layout = (QStringCommonLayout*)p;
        layout->byteCount = (ushort)(charCount * sizeof(char));
        Native.Utils.Copy(layout->bytes, s, layout->byteCount);
      }
    }

    /// <summary>
    /// Like ConstructFrom, but a string too long is cut off to what fits instead of throwing.
    /// Returns false when it was cut off.
    /// </summary>
    internal static bool ConstructFromTruncated<T>(string str, int maxByteCount, out T qstr) where T : unmanaged, IQString {
      var count = GetFittingCharacterCount(str, maxByteCount, null);
      ConstructNoByteCountCheck(str, count, maxByteCount, out qstr);
      return count == (str?.Length ?? 0);
    }

    public static string GetString<T>(ref T qstr) where T : unmanaged, IQString {
      fixed (T* p = &qstr) {
        var layout = (QStringCommonLayout*)p;
        return layout->byteCount == 0 ? String.Empty : new string((char*)layout->bytes, 0, GetCharCount(layout->byteCount));
      }
    }

    public static int CompareOrdinal<T>(ref T qstr, byte* bytes, ushort byteCount) where T : unmanaged, IQString {
      fixed (T* p = &qstr) {
        var layout = (QStringCommonLayout*)p;
        return CompareOrdinal(layout->bytes, layout->byteCount, bytes, byteCount);
      }
    }

    /// <summary>
    /// Equal to another QString (of any size) or a string holding the same chars.
    /// </summary>
    public static bool AreEqual<T>(ref T qstr, object obj) where T : unmanaged, IQString {
      fixed (T* p = &qstr) {
        var layout = (QStringCommonLayout*)p;
        if (obj is IQString other) {
          return other.CompareOrdinal(layout->bytes, layout->byteCount) == 0;
        }
        if (obj is string str) {
          return CompareOrdinal(layout->bytes, layout->byteCount, str) == 0;
        }
        return false;
      }
    }
  }

  public static unsafe partial class QStringUtf8 {
    /// <summary>
    /// Encodes the first charCount chars of str as UTF-8; the caller has made sure they fit in
    /// maxByteCount.
    /// </summary>
    static void ConstructNoByteCountCheck<T>(string str, int charCount, int maxByteCount, out T qstr) where T : unmanaged, IQStringUtf8 {
      qstr = default;
      if (charCount == 0) {
        return;
      }
      fixed (T* p = &qstr)
      fixed (char* s = str) {
        var layout = (QStringCommonLayout*)p;
        layout->byteCount = (ushort)Encoding.UTF8.GetBytes(s, charCount, layout->bytes, maxByteCount);
      }
    }

    /// <summary>
    /// Like ConstructFrom, but a string too long is cut off to what fits instead of throwing.
    /// Returns false when it was cut off.
    /// </summary>
    internal static bool ConstructFromTruncated<T>(string str, int maxByteCount, out T qstr) where T : unmanaged, IQStringUtf8 {
      var count = GetFittingCharacterCount(str, maxByteCount, (int*)null);
      ConstructNoByteCountCheck(str, count, maxByteCount, out qstr);
      return count == (str?.Length ?? 0);
    }

    public static string GetString<T>(ref T qstr) where T : unmanaged, IQStringUtf8 {
      fixed (T* p = &qstr) {
        var layout = (QStringCommonLayout*)p;
        return layout->byteCount == 0 ? String.Empty : Encoding.UTF8.GetString(layout->bytes, layout->byteCount);
      }
    }

    public static int CompareOrdinal<T>(ref T qstr, byte* bytes, ushort byteCount) where T : unmanaged, IQStringUtf8 {
      fixed (T* p = &qstr) {
        var layout = (QStringCommonLayout*)p;
        return CompareOrdinal(layout->bytes, layout->byteCount, bytes, byteCount);
      }
    }

    /// <summary>
    /// Equal to another QStringUtf8 (of any size) or a string with the same UTF-8 encoding.
    /// </summary>
    public static bool AreEqual<T>(ref T qstr, object obj) where T : unmanaged, IQStringUtf8 {
      fixed (T* p = &qstr) {
        var layout = (QStringCommonLayout*)p;
        if (obj is IQStringUtf8 other) {
          return other.CompareOrdinal(layout->bytes, layout->byteCount) == 0;
        }
        if (obj is string str) {
          return CompareOrdinal(layout->bytes, layout->byteCount, str) == 0;
        }
        return false;
      }
    }
  }
}
