namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Text;
  
  public static partial class QString {
    
    /// <summary>
    /// Check whether the string will not get trimmed when constructing from <param name="str"/>.
    /// </summary>
    public static bool CanHold(string str, int maxByteCount) => GetByteCount(str) <= maxByteCount;
    

    /// <summary>
    /// Throws on failure.
    /// </summary>
    public static void ConstructFrom<T>(string str, int maxByteCount, out T qstr) where T : unmanaged, IQString {
      // Two bytes per char, and null counts as zero bytes.
      if (!CanHold(str, maxByteCount)) {
        throw new ArgumentException("String is too long", nameof(str));
      }

      // A null string is passed with length 0.
      ConstructNoByteCountCheck<T>(str, str?.Length ?? 0, maxByteCount, out qstr);
    }

    /// <summary>
    /// Returns the number of characters that can be contained in <paramref name="str"/>
    /// without the resulting <see cref="QString"/> exceeding <paramref name="maxByteCount"/>.
    /// </summary>
    public static unsafe int GetFittingCharacterCount(string str, int maxByteCount) 
      => GetFittingCharacterCount(str, maxByteCount, null);

    // Deterministic native strcmp ordinal comparison
    static unsafe int CompareOrdinal(byte* bytes, ushort byteCount, string s) {
      // When either side is empty only the sign matters. Stored 0 bytes against "ab" gives -2, and
      // 4 bytes against "" gives 4.
      if (byteCount == 0 || s.Length == 0) {
        // string(Length == 0 ? "" : unmanaged.Value) == s, differing lengths means nonEqual
        return byteCount - s.Length;
      }

      fixed (char* p = s) {
        // The stored bytes are read as UTF-16 chars; an odd trailing byte is dropped by
        // GetCharCount.
        return CompareOridinalNot4ByteAligned((char*)bytes, GetCharCount(byteCount), p, s.Length);
      }
    }

    // shim overload to merge streams
    static unsafe int CompareOrdinal(byte* a, ushort aCount, byte* b, ushort bCount) {
      // [a]string(unmanaged.Value) == [b]string(unmanaged.Value)
      var stringRes = CompareOridinalNot4ByteAligned((char*)a, GetCharCount(aCount), (char*)b, GetCharCount(bCount));
      // Equal chars fall back to byte count, so 5 stored bytes still sort after 4.
      if (stringRes == 0) {
        return aCount - bCount;
      }

      return stringRes;
    }

    /// <summary>
    /// Basically a memcmp that interprets the bytes as char[].
    /// </summary>
    static unsafe int CompareOridinalNot4ByteAligned(char* a, int aLength, char* b, int bLength) {

      // Compares UTF-16 code unit values with no culture rules. A shorter prefix sorts first. The
      // result is only -1, 0 or 1.
      var min = aLength < bLength ? aLength : bLength;

      for (var i = 0; i < min; i++) {
        if (*(a + i) < *(b + i)) return -1;
        if (*(a + i) > *(b + i)) return 1;
      }

      if (aLength < bLength) return -1;
      if (aLength > bLength) return 1;

      return 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static int GetByteCount(string str) => (str?.Length ?? 0) * sizeof(char);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static int GetCharCount(int byteCount) => byteCount / sizeof(char);

    // Primary entry for getting the optimal character count
    static unsafe int GetFittingCharacterCount(string str, int maxByteCount, int* actualByteCount) {
      var byteCount = GetByteCount(str);
      // The limit is rounded down to even so no half char is counted. Limit 7 on "abcd" (8 bytes)
      // gives 6 bytes, 3 chars.
      var subByteCount = System.Math.Min(byteCount, maxByteCount & ~(sizeof(char)-1));
      if (actualByteCount != null) {
        *actualByteCount = subByteCount;
      }
      return GetCharCount(subByteCount);
    }

    /// <summary>
    /// The byte count fills the first two bytes and the data starts at offset 2, so at most 65535
    /// bytes can be recorded.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private unsafe struct QStringCommonLayout {
      [FieldOffset(0)] public ushort byteCount;
      [FieldOffset(sizeof(UInt16))] public fixed byte bytes[1];
    }
  }

  public static partial class QStringUtf8 {

    /// <summary>
    /// Check whether the string will not get trimmed when constructing from <param name="str"/>.
    /// </summary>
    public static bool CanHold(string str, int maxByteCount) {
      // Null and empty strings need no bytes.
      if (string.IsNullOrEmpty(str)) {
        return true;
      }

      // best and worst cases solve most checks quickly

      if (CanHoldWorstCase(str, maxByteCount)) {
        return true;
      }

      if (!CanHoldBestCase(str, maxByteCount)) {
        return false;
      }

      // Well, it's in between. Need to compute depending on the string.
      return Encoding.UTF8.GetByteCount(str) <= maxByteCount;
    }

    /// <summary>
    /// Throws on failure.
    /// </summary>
    public static void ConstructFrom<T>(string str, int maxByteCount, out T qstr) where T : unmanaged, IQStringUtf8 {
      if (!CanHold(str, maxByteCount)) {
        throw new ArgumentException("String is too long", nameof(str));
      }

      ConstructNoByteCountCheck<T>(str, str?.Length ?? 0, maxByteCount, out qstr);
    }

    /// <summary>
    /// Returns the number of characters that can be contained in <paramref name="str"/>
    /// without the resulting <see cref="QStringUtf8"/> exceeding <paramref name="maxByteCount"/>.
    /// </summary>
    public static unsafe int GetFittingCharacterCount(string str, int maxByteCount)
      => GetFittingCharacterCount(str, maxByteCount, (int*)null);

    /// <summary>
    /// Returns the number of characters that can be contained in <paramref name="str"/>
    /// without the resulting <see cref="QStringUtf8"/> exceeding <paramref name="maxByteCount"/>.
    /// </summary>
    public static unsafe int GetFittingCharacterCount(string str, int maxByteCount, out int actualByteCount) {
      fixed (int* p = &actualByteCount) {
        return GetFittingCharacterCount(str, maxByteCount, p);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool CanHoldBestCase(string str, int maxByteCount) => str.Length <= maxByteCount;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool CanHoldWorstCase(string str, int maxByteCount) => (Encoding.UTF8.GetMaxByteCount(str.Length) <= maxByteCount);

    // Deterministic native strlen Utf8 ordinal comparison
    unsafe static int CompareOrdinal(byte* bytes, ushort byteCount, string s) {
      if (byteCount == 0 || s.Length == 0) {
        // Length == 0 ? "" : unmanaged.Value == s, differing lengths means nonEqual
        return byteCount - s.Length;
      }

      // Only the prefix of s that fits in byteCount bytes plus room for one more character is
      // encoded, so the stack buffer stays close to the stored length.
      var sMaxLength = GetFittingCharacterCount(s, System.Math.Min(byteCount + Encoding.UTF8.GetMaxByteCount(1), ushort.MaxValue), out var sMaxByteCount);
      var maxEncode = stackalloc byte[sMaxByteCount];

      fixed (char* p = s) {
        Encoding.UTF8.GetBytes(p, sMaxLength, maxEncode, sMaxByteCount);
        var res = CompareOrdinal(bytes, byteCount, maxEncode, (ushort)sMaxByteCount);
        
        // Stored bytes match the fitting prefix. The result is zero only if all of s fitted;
        // otherwise it is negative by the number of chars left over.
        if (res == 0) {
          // return the character count as difference
          return sMaxLength - s.Length;
        }

        return res;
      }
    }

    // shim overload to merge streams
    unsafe static int CompareOrdinal(byte* a, ushort aCount, byte* b, ushort bCount) {
      // [a]string(unmanaged.Value) == [b]string(unmanaged.Value)
      var stringRes = Photon.Deterministic.Native.Utils.Compare(a, b, System.Math.Min(aCount, bCount));
      if (stringRes == 0) {
        return aCount - bCount;
      }

      return stringRes;
    }

    // Primary entry for getting the optimal character count
    static unsafe int GetFittingCharacterCount(string str, int maxByteCount, int* actualByteCount) {
      if (string.IsNullOrEmpty(str)) {
        if (actualByteCount != null) {
          *actualByteCount = 0;
        }
        return 0;
      }

      // If the worst case fits, the whole string fits, and the byte count is the exact encoded
      // size.
      if (CanHoldWorstCase(str, maxByteCount)) {
        if (actualByteCount != null) {
          *actualByteCount = Encoding.UTF8.GetByteCount(str);
        }
        return str.Length;
      }

      fixed (char* pStr = str) {
        var encoding = (UTF8Encoding) Encoding.UTF8;

        // we start off assuming the longest possible index,
        var lowIndexBorder = 0;
        var highIndexBorder = str.Length - 1;


        var byteCount = 0;

        // Binary search that grows the fitting prefix. Each probe encodes chars
        // lowIndexBorder..halfway and adds them to the bytes already accepted.
        while (lowIndexBorder <= highIndexBorder) {
          // optimistic test string
          var halfway = lowIndexBorder + ((highIndexBorder - lowIndexBorder) >> 1);
          var extraByteCount = encoding.GetByteCount(pStr + lowIndexBorder, halfway - lowIndexBorder + 1);

          var testByteCount = byteCount + extraByteCount;
          if (testByteCount > maxByteCount) {
            // too high, limit the boundaries
            highIndexBorder = halfway - 1;
          } else {
            byteCount = testByteCount;
            lowIndexBorder = halfway + 1;
            if (testByteCount == maxByteCount) {
              break;
            }
          }
        }

        // Tries one more char by encoding the whole prefix from the start. byteCount then matches
        // a single encoding of that prefix, and the binary search resumes past it.
        while (lowIndexBorder < str.Length) {
          // hungry test string
          var testByteCount = encoding.GetByteCount(pStr, lowIndexBorder + 1);
          if (testByteCount > maxByteCount) {
            break;
          }

          byteCount = testByteCount;
          lowIndexBorder++;
          highIndexBorder = str.Length - 1;
          while (lowIndexBorder <= highIndexBorder) {
            // optimistic test string
            var halfway = lowIndexBorder + ((highIndexBorder - lowIndexBorder) >> 1);
            var extraByteCount = encoding.GetByteCount(pStr + lowIndexBorder, halfway - lowIndexBorder + 1);

            var testByteCount2 = byteCount + extraByteCount;
            if (testByteCount2 > maxByteCount) {
              highIndexBorder = halfway - 1;
            } else {
              byteCount = testByteCount2;
              lowIndexBorder = halfway + 1;
              if (testByteCount2 == maxByteCount) {
                break;
              }
            }
          }
        }

        if (actualByteCount != null) {
          *actualByteCount = byteCount;
        }

        // lowIndexBorder is the count of leading chars whose encoding fits in maxByteCount.
        return lowIndexBorder;
      }
    }

    [StructLayout(LayoutKind.Explicit)]
    private unsafe struct QStringCommonLayout {
      [FieldOffset(0)]                   public ushort byteCount;
      [FieldOffset(sizeof(UInt16))] public fixed byte    bytes[1];
    }
  }
}
