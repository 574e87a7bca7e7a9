namespace Quantum.Collections {
  using System;
  using Allocator;

  public unsafe partial struct QDictionary<K, V> {
    /// <summary>
    /// The hash is GetHashCode cast to UInt32, the same as QHashSet uses.
    /// </summary>
    static UInt32 Hash(K key) => (UInt32)key.GetHashCode();

    public Int32 Count => _map->_collection.Count;

    /// <summary>
    /// Reading a missing key throws; writing adds the key or overwrites its value.
    /// </summary>
    public V this[K key] {
      get {
        if (TryGetValuePointer(key, out var value)) {
          return *value;
        }
        throw new System.Collections.Generic.KeyNotFoundException($"Key not found: {key}");
      }
      set {
        if (TryGetValuePointer(key, out var ptr)) {
          *ptr = value;
        } else {
          TryAdd(key, value);
        }
      }
    }

    public Boolean ContainsKey(K key) {
      return QHashCollection.Find(_heap, &_map->_collection, key, Hash(key)) != null;
    }

    public Boolean TryGetValue(K key, out V value) {
      if (TryGetValuePointer(key, out var ptr)) {
        value = *ptr;
        return true;
      }
      value = default;
      return false;
    }

    /// <summary>
    /// The pointer aims into heap memory, so it should be dropped before any later add can move
    /// the storage.
    /// </summary>
    public Boolean TryGetValuePointer(K key, out V* value) {
      var entry = QHashCollection.Find(_heap, &_map->_collection, key, Hash(key));
      value = entry == null ? null : (V*)GetValue(entry);
      return entry != null;
    }

    /// <summary>
    /// Returns false and leaves the stored value as it was when the key is already present.
    /// </summary>
    public Boolean TryAdd(K key, V value) {
      var hash = Hash(key);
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

    public void Clear() {
      QHashCollection.Clear(_heap, &_map->_collection);
    }
  }
}
