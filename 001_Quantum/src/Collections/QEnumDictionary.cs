/*
 * Provides a dictionary keyed by an enum that lives in frame heap memory rather than on the
 * managed heap. The struct holds only the heap and a pointer to a QDictionaryInternal, and each
 * lookup, insert and removal goes to QHashCollection with the key and its Hash. Values are stored
 * inside each hash entry at the map's _valueOffset and are reached through GetValue. Copies of the
 * struct share the same map. Allocate creates the map, Free releases it, and the implicit
 * conversion turns it into a heap-relative QDictionaryPtr for storage and printing.
 */
namespace Quantum.Collections {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using Quantum.Allocator;

  public unsafe struct QEnumDictionary<K, V>
    where K : unmanaged, Enum
    where V : unmanaged {
    IFrameHeap _heap;
    QDictionaryInternal* _map;

    /// <summary>
    /// This is the size of the entry storage, not the number of keys stored; see Count.
    /// </summary>
    public Int32 Capacity => _map->_collection.Entries.Length;
    public Int32 Count => _map->_collection.Count;

    /// <summary>
    /// Reading a missing key throws; writing adds the key or overwrites its value.
    /// </summary>
    public V this[K key] {
      get {
        if (TryGetValuePointer(key, out var value)) {
          return *value;
        }
        throw new KeyNotFoundException($"Key not found: {key}");
      }
      set {
        // A present key is overwritten in place; otherwise TryAdd inserts it, and its result is
        // ignored because the key is already known to be absent.
        if (TryGetValuePointer(key, out var ptr)) {
          *ptr = value;
        } else {
          TryAdd(key, value);
        }
      }
    }

    internal void Free() {
      // Only this copy is nulled; other copies of the struct still hold the released pointer, so
      // Free must come after every other use of every copy.
      QDictionaryInternal.Free(_heap, _map);
      _map  = null;
      _heap = null;
    }

    public Boolean ContainsKey(K key) {
      return QHashCollection.Find(_heap, &_map->_collection, key, Hash(key)) != null;
    }

    public void Clear() {
      QHashCollection.Clear(_heap, &_map->_collection);
    }

    public Boolean TryGetValue(K key, out V val) {
      if (TryGetValuePointer(key, out var ptr)) {
        val = *ptr;
        return true;
      }
      val = default;
      return false;
    }

    public Boolean TryGetValuePointer(K key, out V* val) {
      var entry = QHashCollection.Find(_heap, &_map->_collection, key, Hash(key));
      // The returned pointer points into the entry itself, so writes through it change the stored
      // value without another lookup.
      val = entry == null ? null : (V*)GetValue(entry);
      return entry != null;
    }

    public void Add(K key, V value) {
      if (TryAdd(key, value) == false) {
        throw new ArgumentException("Key already added.");
      }
    }

    public Boolean TryAdd(K key, V value) {
      var hash = Hash(key);
      // Searching first means a duplicate key leaves the map untouched and just returns false; Add
      // turns that false into an exception.
      if (QHashCollection.Find(_heap, &_map->_collection, key, hash) != null) {
        return false;
      }
      var entry = QHashCollection.Add(_heap, &_map->_collection, key, hash);
      *(V*)GetValue(entry) = value;
      return true;
    }

    public Boolean Remove(K key) {
      return QHashCollection.Remove(_heap, &_map->_collection, key, Hash(key));
    }

    public QDictionaryIterator<K, V> GetEnumerator() {
      return new QDictionaryIterator<K, V>(_heap, _map);
    }

    [Obsolete("Use the overload that accepts an IFrameHeap instead and pass in the frame's TrackedHeap")]
    public static QEnumDictionary<K, V> Allocate(Heap* heap, Int32 capacity) {
      return Allocate(new HeapInterface(heap), capacity);
    }

    public static QEnumDictionary<K, V> Allocate<THeap>(THeap heap, Int32 capacity) where THeap : IFrameHeap {
      // The key and value sizes are passed so the internal map can lay out entries for these two
      // types.
      return new QEnumDictionary<K, V>(heap, QDictionaryInternal.Allocate(heap, capacity, sizeof(K), sizeof(V)));
    }

    /// <summary>
    /// One line per entry, "key: value"; the map is resolved through the printer's frame.
    /// </summary>
    public static void Print(Ptr ptr, FramePrinter printer) {
      // A default Ptr, which is also what the implicit conversion yields for a freed map, prints
      // as "null".
      if (ptr == default) {
        printer.AddLine("null");
        return;
      }
      // The pointer is resolved through the printer frame's TrackedHeap and wrapped in a temporary
      // dictionary only so it can be enumerated.
      var dictionary = new QEnumDictionary<K, V>(printer.Frame.TrackedHeap, (QDictionaryInternal*)printer.Frame.TrackedHeap.Void(ptr));
      printer.ScopeBegin();
      foreach (var pair in dictionary) {
        printer.AddLine($"{pair.Key}: {pair.Value}");
      }
      printer.ScopeEnd();
    }

    public static void PrintQDictionaryPtr(QDictionaryPtr<K, V> ptr, FramePrinter printer) {
      Print(ptr.Ptr, printer);
    }

    public static void Serialize(Ptr* ptr, FrameSerializer serializer, FrameSerializer.Delegate keySerializer, FrameSerializer.Delegate valSerializer) {
      QDictionaryInternal.Serialize(ptr, serializer, sizeof(K), sizeof(V), keySerializer, valSerializer);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void* GetValue(QHashCollection.Entry* entry) {
      // Example: with _valueOffset 16, the value of an entry at address A is read and written at A
      // + 16.
      return (byte*)entry + _map->_valueOffset;
    }

    /// <summary>
    /// The enum's own hash, i.e. that of its underlying value, so it is the same on every machine.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static UInt32 Hash(K key) => (UInt32)EqualityComparer<K>.Default.GetHashCode(key);

    public static implicit operator QDictionaryPtr<K, V>(QEnumDictionary<K, V> dict) {
      // A dictionary that was never allocated or has been freed converts to default, which Print
      // shows as "null".
      if (dict._heap == null || dict._map == null) {
        return default;
      }
      return new QDictionaryPtr<K, V>(dict._heap.Void(dict._map));
    }

    internal QEnumDictionary(IFrameHeap heap, QDictionaryInternal* map) {
      _heap = heap;
      _map  = map;
    }
  }
}
