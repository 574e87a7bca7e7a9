namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Collections.Immutable;

  /// <summary>
  /// Map that is never changed in place: Add and TryRemove return a new map and leave this one as
  /// it was, so readers holding it need no lock. Keys are kept in sorted order (strings ordinal),
  /// so Values comes out the same on every peer.
  /// </summary>
  public sealed class PersistentMap<K, V> {
    static readonly IComparer<K> KeyComparer = typeof(K) == typeof(String) ? (IComparer<K>)StringComparer.Ordinal : Comparer<K>.Default;

    readonly ImmutableSortedDictionary<K, V> _map;

    PersistentMap(ImmutableSortedDictionary<K, V> map) {
      _map = map;
    }

    public PersistentMap() : this(ImmutableSortedDictionary.Create<K, V>(KeyComparer)) {
    }

    public Int32 Count => _map.Count;

    public IEnumerable<V> Values => _map.Values;

    /// <summary>
    /// Throws when the key is already present with another value.
    /// </summary>
    public PersistentMap<K, V> Add(K key, V value) {
      return new PersistentMap<K, V>(_map.Add(key, value));
    }

    /// <summary>
    /// Returns null when the key is not present.
    /// </summary>
    public PersistentMap<K, V> TryRemove(K key, out V value) {
      if (_map.TryGetValue(key, out value) == false) {
        return null;
      }
      return new PersistentMap<K, V>(_map.Remove(key));
    }

    public Boolean TryFind(K key, out V value) {
      return _map.TryGetValue(key, out value);
    }
  }
}
