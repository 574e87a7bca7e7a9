/*
 * Defines deterministic fixed-point and frame-heap data types: a sampled curve evaluated by
 * wrapping normalized time and interpolating between neighbouring samples, attributes carrying
 * field metadata, and unmanaged dictionary and hash-set handles that pair an IFrameHeap with a
 * pointer to their internal storage. Each handle converts implicitly to a Ptr-based pointer struct
 * that compares and hashes by Ptr alone, and that form is what the static Serialize helpers take.
 * Dictionary and set operations delegate layout and hashing to QDictionaryInternal and
 * QHashCollection.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using Collections;
  using Core;
  using Inspector;
  using Photon.Deterministic;

  /// <summary>
  /// A deterministic animation curve stored as evenly spaced samples.
  /// </summary>
  [Serializable]
  public struct FPAnimationCurve {
    /// <summary>
    /// Samples are evenly spaced from StartTime to EndTime; with n samples the spacing is 1/(n-1)
    /// of the normalized range.
    /// </summary>
    public FP[] Samples;
    /// <summary>
    /// In Evaluate, wrap mode 0 clamps, 1 repeats and 2 mirrors the out-of-range part; any other
    /// value leaves time unwrapped and only the later index clamps apply.
    /// </summary>
    public int PreWrapMode;
    public int PostWrapMode;
    public FP StartTime;
    public FP EndTime;
    public int Resolution;
    public int OriginalPreWrapMode;
    public int OriginalPostWrapMode;
    public Keyframe[] Keys;

    /// <summary>
    /// Evaluates a snapshot of the <see cref="T:UnityEngine.AnimationCurve"/> generated during initialization.
    /// Samples must be evenly spaced in the timescale.
    /// </summary>
    /// <param name="time">The position on the timescale, from the animation’s start to the end stored in this asset.</param>
    /// <returns>The value of the animation track at the sampled time.</returns>
    public FP Evaluate(FP time) {
      // Empty and single-sample curves return early, before dividing by EndTime - StartTime or by
      // maxIndex, which would be 0 for one sample.
      if (Samples == null || Samples.Length == 0) {
        return 0;
      }

      if (Samples.Length == 1) {
        return Samples[0];
      }

      time = FPMath.ClampUseable(time);

      // normalize time
      time = (time - StartTime) / (EndTime - StartTime);

      // Time is now 0 at StartTime and 1 at EndTime; e.g. StartTime 2, EndTime 4 and time 5 give
      // 1.5.
      if (time < 0) {
        switch (PreWrapMode) {
          case 0:
            time = FP._0;
            break;
          case 1: {
            // Taking absolute value, keeping fractional part only
            var sign = time.RawValue >> 63;
            // sign is -1 for negative raw values and 0 otherwise, so (raw + sign) ^ sign is the
            // two's-complement absolute value, and the mask keeps the low 16 fractional bits; e.g.
            // -1.25 becomes 0.25.
            time.RawValue = (time.RawValue + sign) ^ sign;
            time.RawValue = time.RawValue & 65535L;
            break;
          }
          case 2: {
            // Taking absolute value, mirroring the fractional part
            var sign = time.RawValue >> 63;
            time.RawValue = (time.RawValue + sign) ^ sign;
            time.RawValue = time.RawValue & 65535L;
            // E.g. -1.25 gives 1 - 0.25 = 0.75; a whole number keeps 0 instead of becoming 1.
            time.RawValue = time.RawValue == 0 ? time.RawValue : FP.RAW_ONE - time.RawValue;
            break;
          }
        }
      } else if (time > 1) {
        switch (PostWrapMode) {
          case 0:
            time = FP._1;
            break;
          case 1:
            // Keeping fractional part only, a full cycle maps to the end
            time.RawValue = time.RawValue & 65535L;
            time.RawValue = time.RawValue == 0 ? FP.RAW_ONE : time.RawValue;
            break;
          case 2:
            // E.g. 2.25 gives 1 - 0.25 = 0.75; a whole number gives 1.
            time.RawValue = time.RawValue & 65535L;
            time.RawValue = FP.RAW_ONE - time.RawValue;
            break;
        }
      }

      // i0 is the floor of maxIndex * time and i1 its ceiling, both clamped to the sample range;
      // e.g. 5 samples and time 0.3 give 1.2, so i0 = 1 and i1 = 2.
      int maxIndex = Samples.Length - 1;
      int i0       = FPMath.Clamp((int)FP.MulTruncate(maxIndex, time), 0, maxIndex);
      // ceiling of maxIndex * time
      long intermediate = maxIndex * time.RawValue;
      // The product is a raw fixed-point value, so any nonzero fractional bit rounds up; an exact
      // product such as 2.0 gives i1 = i0 = 2.
      int i1     = (intermediate & 65535L) >= 1L ? ((int)(intermediate >> 16) + 1) : (int)(intermediate >> 16);
      i1 = FPMath.Clamp(i1, 0, maxIndex);

      // linear interpolation
      FP step  = FP._1 / maxIndex;
      FP delta = time / step;
      FP t     = default;
      t.RawValue = delta.RawValue & 65535L;
      return Samples[i0] + FPMath.Clamp01(t) * (Samples[i1] - Samples[i0]);
    }

    /// <summary>
    /// A keyframe of the curve.
    /// </summary>
    [Serializable]
    public struct Keyframe {
      public FP Time;
      public FP Value;
      public FP InTangent;
      public FP OutTangent;
      public int TangentMode;
      public Byte TangentModeLeft;
      public Byte TangentModeRight;
      public Byte WeightedMode;
    }
  }

  /// <summary>
  /// Empty abstract base that ties dictionary entry prototypes to IPrototype.
  /// </summary>
  public abstract class DictionaryEntryPrototype : IPrototype {
  }
}

namespace Quantum.Inspector {
  using System;
  using Quantum;

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class MaxStringByteCountAttribute : PropertyAttribute {
    private readonly int _maxByteCount;
    private readonly string _encoding;

    /// <param name="count">Max byte count for string field buffer at runtime</param>
    public MaxStringByteCountAttribute(int count, string encoding) {
      // Limit and encoding name are stored as given, without validation.
      _maxByteCount = count;
      _encoding     = encoding;
    }
  }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class DictionaryAttribute : PropertyAttribute {
    public DictionaryAttribute() {
    }
  }
}

namespace Quantum.Core {
  using System;

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class FixedBufferDynamicLengthAttribute : Attribute {
    readonly string _lengthSource;
    /// <summary>
    /// Holds, as a string, the source of a fixed buffer's runtime length, unchanged.
    /// </summary>
    public FixedBufferDynamicLengthAttribute(string lengthSource) => _lengthSource = lengthSource;
  }
}


namespace Quantum.Collections {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using Core;
  using Allocator;

  public unsafe partial struct QDictionary<K, V> where K : unmanaged, IEquatable<K> where V : unmanaged {
    /// <summary>
    /// A default instance has a null heap and map; the implicit conversion maps that case to a
    /// default pointer.
    /// </summary>
    private IFrameHeap             _heap;
    private QDictionaryInternal* _map;

    public void Add(K key, V value) {
      // Duplicate keys throw ArgumentException instead of returning false as TryAdd does.
      if (TryAdd(key, value) == false) {
        throw new ArgumentException("Key already added.");
      }
    }

    /// <summary>
    /// Enables foreach over the live map; the iterator holds the map pointer, not a copy of the
    /// entries.
    /// </summary>
    public QDictionaryIterator<K, V> GetEnumerator() {
      return new QDictionaryIterator<K, V>(_heap, _map);
    }

    public static QDictionary<K, V> Allocate<THeap>(THeap heap, int capacity) where THeap : IFrameHeap {
      
      // Key and value byte sizes are passed because the internal map is untyped and lays out
      // entries from them.
      return new QDictionary<K, V>(heap,QDictionaryInternal.Allocate<THeap>(heap, capacity, sizeof(K), sizeof(V)));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void* GetValue(QHashCollection.Entry* entry) => (byte*)entry + _map->_valueOffset;

    public static implicit operator QDictionaryPtr<K, V>(QDictionary<K, V> dict) {
      if (dict._heap == null || dict._map == null) {
        return default;
      }

      // Converts through the heap's Void to the Ptr form; an unallocated dictionary yields
      // default, which equals any other default pointer.
      return new QDictionaryPtr<K, V>(dict._heap.Void(dict._map));
    }

    internal QDictionary(IFrameHeap heap, QDictionaryInternal* map) {
      _heap = heap;
      _map  = map;
    }
  }

  /// <summary>
  /// QDictionary's internal data pointer type.
  /// </summary>
  /// <typeparam name="K">Type of the keys.</typeparam>
  /// <typeparam name="V">Type of the values.</typeparam>
  public struct QDictionaryPtr<K, V> : IEquatable<QDictionaryPtr<K, V>> where K : unmanaged where V : unmanaged {
    /// <summary>
    /// Equality and hashing depend only on Ptr.
    /// </summary>
    public readonly Ptr Ptr;

    public QDictionaryPtr(Ptr ptr) {
      Ptr = ptr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() => Ptr.GetHashCode();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj) => obj is QDictionaryPtr<K, V> && Equals((QDictionaryPtr<K, V>)obj);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(QDictionaryPtr<K, V> other) => Ptr == other.Ptr;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(QDictionaryPtr<K, V> a, QDictionaryPtr<K, V> b)                         => a.Ptr == b.Ptr;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(QDictionaryPtr<K, V> a, QDictionaryPtr<K, V> b)                         => a.Ptr != b.Ptr;
  }

  public unsafe struct QDictionaryIterator<K, V> where K : unmanaged where V : unmanaged {
    /// <summary>
    /// _index starts at -1 so the first pre-increment in MoveNext examines slot 0.
    /// </summary>
    private Int32 _index;

    private IFrameHeap _heap;
    private QDictionaryInternal* _map;
    private byte* _current;

    internal QDictionaryIterator(IFrameHeap heap, QDictionaryInternal* map) {
      _index = -1;

      _heap    = heap;
      _map     = map;
      _current = null;
    }

    public KeyValuePair<K, V> Current {
      get {
        // Key and value are read from their byte offsets on each access; before the first MoveNext
        // or after the end, _current is null and IndexOutOfRangeException is thrown.
        if (_current != null) {
          return new KeyValuePair<K, V>(*(K*)(_current + _map->_collection.KeyOffset), *(V*)(_current + _map->_valueOffset));
        }

        throw new IndexOutOfRangeException();
      }
    }

    /// <summary>
    /// Steps to the next used entry; changing the dictionary during iteration is not supported.
    /// </summary>
    public bool MoveNext() {
      if (_map != null) {
        // Scans slots up to UsedCount - 1 and skips those whose Used flag is 0; e.g. UsedCount 4
        // with slot 1 unused yields slots 0, 2, 3 and then false. A null map returns false at
        // once.
        while (++_index < _map->_collection.UsedCount) {
          var entry = QHashCollection.GetEntry(_heap, &_map->_collection, _index);
          if (entry->Used != 0) {
            _current = (byte*)entry;
            return true;
          }
        }
      }
      // Clearing _current makes Current throw once the end is reached.
      _current = null;
      return false;
    }
  }

  public static unsafe class QDictionary {

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Serialize<K,V>(QDictionaryPtr<K,V> p, Ptr* ptr, FrameSerializer serializer, FrameSerializer.Delegate keySerializer, FrameSerializer.Delegate valSerializer) 
      where K : unmanaged where V : unmanaged {
      // Element sizes come from K and V, and the key and value delegates handle their bytes.
      QDictionaryInternal.Serialize(ptr, serializer, sizeof(K), sizeof(V), keySerializer, valSerializer);
    }
  }


  public unsafe struct QHashSet<T> where T : unmanaged, IEquatable<T> {
    private QHashCollection* _hashCollection;
    private IFrameHeap       _heap;

    internal QHashSet(IFrameHeap heap, QHashCollection* hashCollection) {
      _hashCollection = hashCollection;
      _heap           = heap;
    }

    public static implicit operator QHashSetPtr<T>(QHashSet<T> hashSet) {
      // Same default-handle rule as the dictionary: an unallocated set converts to a default
      // pointer.
      if (hashSet._heap == null || hashSet._hashCollection == null) {
        return default;
      }

      return new QHashSetPtr<T>(hashSet._heap.Void(hashSet._hashCollection));
    }

    internal void Free() {
      // The collection is passed to QHashCollection.Free before its own block is freed; nulling
      // the fields affects only this struct copy, so other copies still hold the old pointers.
      QHashCollection.Free<IFrameHeap>(_heap, _hashCollection);
      _heap.Free(_hashCollection);

      _hashCollection = null;
      _heap           = null;
    }

    /// <summary>
    /// The value's GetHashCode, cast to UInt32, is the hash; a null result from Find means the
    /// value is absent.
    /// </summary>
    public bool Contains(T value) => QHashCollection.Find<T, IFrameHeap>(_heap, _hashCollection, value, (UInt32)value.GetHashCode()) !=  null;

    public void Clear() => QHashCollection.Clear<IFrameHeap>(_heap, _hashCollection);

    public bool Add(T value) {
      var hash  = (UInt32)value.GetHashCode();
      // Looks up first and inserts only when missing, reusing one hash for both calls; a duplicate
      // returns false and leaves the set unchanged.
      var entry = QHashCollection.Find<T, IFrameHeap>(_heap, _hashCollection, value, hash);
      if (entry == null) {
        QHashCollection.Insert<T, IFrameHeap>(_heap, _hashCollection, value, hash);
        return true;
      }

      return false;
    }

    public static QHashSet<T> Allocate<THeap>(THeap heap, int capacity) where THeap : IFrameHeap {
      return new QHashSet<T>(heap, QHashCollection.Allocate<T,THeap>(heap, capacity));
    }
  }

  public static unsafe class QHashSet {

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Serialize<T>(QHashSetPtr<T> p, Ptr* ptr, FrameSerializer serializer, FrameSerializer.Delegate valSerializer) 
      where T : unmanaged {
      QHashCollection.Serialize<T>(ptr, serializer, valSerializer);
    }
  }

  /// <summary>
  /// QHashSet's internal data pointer type.
  /// </summary>
  /// <typeparam name="T">Type of the stored values.</typeparam>
  public struct QHashSetPtr<T> : IEquatable<QHashSetPtr<T>> where T : unmanaged {
    public readonly Ptr Ptr;

    public QHashSetPtr(Ptr ptr) {
      Ptr = ptr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() => Ptr.GetHashCode();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj) => obj is QHashSetPtr<T> && Equals((QHashSetPtr<T>)obj);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(QHashSetPtr<T> other) => Ptr == other.Ptr;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(QHashSetPtr<T> a, QHashSetPtr<T> b)                   => a.Ptr == b.Ptr;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(QHashSetPtr<T> a, QHashSetPtr<T> b)                   => a.Ptr != b.Ptr;
  }
}
