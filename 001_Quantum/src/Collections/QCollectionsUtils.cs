namespace Quantum.Collections {
  using System;

  public static class QCollectionsUtils {
    /// <summary>
    /// Growth steps for hash tables: primes that roughly double.
    /// </summary>
    static readonly Int32[] _primes = {
      3, 7, 17, 37, 79, 163, 331, 673, 1361, 2729, 5471, 10949, 21911, 43853, 87719, 175447, 350899,
      701819, 1403641, 2807303, 5614657, 11229331, 22458671, 44917381, 89834777, 179669557
    };

    /// <summary>
    /// The first growth prime above value; past the table, the smallest prime above twice value.
    /// </summary>
    public static Int32 GetNextPrime(Int32 value) {
      for (Int32 i = 0; i < _primes.Length; ++i) {
        if (_primes[i] > value) {
          return _primes[i];
        }
      }
      return GetNextPrimeGreaterThanOrEqual(value * 2 + 1);
    }

    /// <summary>
    /// The smallest prime that is at least value (2 for anything below 2).
    /// </summary>
    public static Int32 GetNextPrimeGreaterThanOrEqual(Int32 value) {
      if (value <= 2) {
        return 2;
      }
      for (var candidate = value | 1; ; candidate += 2) {
        if (IsPrime(candidate)) {
          return candidate;
        }
      }
    }

    static Boolean IsPrime(Int32 value) {
      for (Int32 d = 3; (Int64)d * d <= value; d += 2) {
        if (value % d == 0) {
          return false;
        }
      }
      return true;
    }

    public static void RegisterTypes(Action<Type, Int32> register) {
      register(typeof(QBuffer), QBuffer.SIZE);
      register(typeof(QListInternal), QListInternal.SIZE);
      register(typeof(QHashCollection), QHashCollection.SIZE);
      register(typeof(QDictionaryInternal), QDictionaryInternal.SIZE);
    }
  }
}
