namespace Quantum {
  using System;

  /// <summary>
  /// Deterministic hash helpers for generated GetHashCode bodies.
  /// </summary>
  public static unsafe class HashCodeUtils {
    public static Int32 CombineHashCodes(Int32 h1, Int32 h2) {
      return ((h1 << 5) + h1) ^ h2;
    }

    public static Int32 CombineHashCodes(Int32 h1, Int32 h2, Int32 h3) {
      return CombineHashCodes(CombineHashCodes(h1, h2), h3);
    }

    public static Int32 GetArrayHashCode<T>(T* items, Int32 length) where T : unmanaged {
      var hash = 0;
      for (Int32 i = 0; i < length; ++i) {
        hash = hash * 31 + items[i].GetHashCode();
      }
      return hash;
    }

    public static Int32 GetArrayHashCode<T>(FixedArray<T> array) where T : unmanaged {
      return GetArrayHashCode(ref array, 0);
    }

    /// <summary>
    /// Starts from the given hash and folds in every item of the array.
    /// </summary>
    public static Int32 GetArrayHashCode<T>(ref FixedArray<T> array, Int32 hash) where T : unmanaged {
      for (Int32 i = 0; i < array.Length; ++i) {
        hash = hash * 31 + array.GetPointer(i)->GetHashCode();
      }
      return hash;
    }
  }
}
