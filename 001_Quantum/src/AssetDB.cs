/*
 * Caches assets for one database in two maps, by guid and by path, and loads any missing asset
 * through an IResourceManager. FindAsset checks the guid map first; on a miss it asks the resource
 * manager and adds the result to both maps, and DisposeAsset takes the entry out of both again.
 * The maps use a nested hash table whose lookups take no lock, while adds and removes run one at a
 * time under a lock, so other threads can read while a write is in progress.
 */
using System;
using System.Collections.Generic;
using Quantum.Core;
using Photon.Deterministic;
using Quantum.Collections;
using System.Threading;

namespace Quantum {
  public class AssetDB {
    internal Quantum.Core.FrameContext _context;
    private  IResourceManager          _resourceManager;

    public IResourceManager ResourceManager => _resourceManager;

    /// <summary>
    /// An asset with a path sits in _byPath exactly when it sits in _byGuid; the asserts in
    /// DisposeAsset and AddAssetToCollection check this.
    /// </summary>
    private readonly AssetDictionary<AssetGuid, AssetObject> _byGuid = new AssetDictionary<AssetGuid, AssetObject>();
    private readonly AssetDictionary<string, AssetObject>    _byPath = new AssetDictionary<string, AssetObject>();
    
    public AssetDB(IResourceManager manager) {
      _resourceManager = manager;
    }

    public void Dispose() {
      _resourceManager = null;
      _context         = null;
    }

    /// <summary>
    /// Only the cached entry is removed, and the resource manager is not called. An unknown guid is
    /// ignored.
    /// </summary>
    public void DisposeAsset(AssetGuid guid, bool mainThread) {
      if (_byGuid.TryRemove(guid, out var asset)) {
        if (asset.HasPath) {
          var pathRemoved = _byPath.TryRemove(asset.Path, out var assetByPath);
          Assert.Always(pathRemoved);
          Assert.Always(asset == assetByPath);
        }
      }
    }

    public AssetObject FindAsset(AssetGuid guid, bool mainThread) {
      if (!guid.IsValid) {
        return null;
      }

      // A null result is not cached, so a later call asks the resource manager again. If another
      // thread cached the same guid first, TryAdd fails and this call still returns the instance
      // it fetched itself.
      if (!_byGuid.TryGet(guid, out var asset)) {
        asset = _resourceManager.GetAsset(guid, mainThread);

        if (asset != null) {
          Assert.Always(asset.Guid == guid);
          AddAssetToCollection(asset);
        }
      }
      return asset;
    }

    public T FindAsset<T>(AssetGuid guid, bool mainThread) where T : AssetObject {
      return FindAsset(guid, mainThread) as T;
    }

    /// <summary>
    /// Goes straight to the resource manager, so the cache is neither read nor filled.
    /// </summary>
    public IEnumerable<AssetObject> FindAllAssets(bool mainThread) {
      return _resourceManager.LoadAllAssets(mainThread);
    }

    private void AddAssetToCollection(AssetObject asset) {
      // The path is added only when the guid was new, so adding the same asset twice does not trip
      // the path assert.
      if (_byGuid.TryAdd(asset.Guid, asset)) {
        if (asset.HasPath) {
          var pathAdded = _byPath.TryAdd(asset.Path, asset);
          Assert.Always(pathAdded);
        }
      }
    }

    /// <summary>
    /// A chained hash table whose arrays and counters all live in one State object, and growth
    /// replaces that object as a whole. Index 0 marks the end of a chain, so Entries slot 0 is
    /// never used and Count starts at 1.
    /// </summary>
    private class AssetDictionary<K, V>
      where K : IEquatable<K>
      where V : class {
      private object _lock;
      private object _state;

      private class State {
        public int            FreeHead;
        public int            FreeCount;
        public int            Count;
        public int            Capacity;
        public int[]          Buckets;
        public Entry[]        Entries;
      }
      public AssetDictionary()
        : this(32) {
      }

      public AssetDictionary(int capacity) {
        capacity = QCollectionsUtils.GetNextPrime(capacity);

        _lock = new object();
        _state = new State {
          Count    = 1,
          Capacity = capacity,
          Buckets  = new int[capacity],
          Entries  = new Entry[capacity],
        };
      }

      /// <summary>
      /// The bucket is (uint)hash % Capacity; the uint cast keeps a negative hash code from giving
      /// a negative index, so -1 becomes 4294967295. If a chain ends with no match, _state and the
      /// bucket head are read again once: if neither changed, the miss is final; otherwise the new
      /// chain is walked and a second miss returns false.
      /// </summary>
      public Boolean TryGet(K key, out V value) {
        var    state         = (State)_state;
        var    hashCode      = (uint)key.GetHashCode();
        long   targetBucket  = hashCode % state.Capacity;
        int    i             = state.Buckets[targetBucket];
        Boolean secondChance = false;

        while (true) {
          while (i != 0) {
            if (((K)state.Entries[i].Key).Equals(key)) {
              value = state.Entries[i].Value;
              return true;
            }
            i = state.Entries[i].Next;
          }

          if (secondChance) {
            value = default(V);
            return false;
          }

          secondChance = true;

          // check if someone changed the state
          var nextState = Volatile.Read(ref _state);
          var nextI     = Volatile.Read(ref state.Buckets[targetBucket]);

          if (nextState == state && i == nextI) {
            break;
          }

          state = (State)nextState;
          i     = nextI;
        }

        value = default(V);
        return false;
      }

      public Boolean TryAdd(K key, V value) {
        return Add(key, value, true);
      }

      /// <summary>
      /// If the key already exists, the call returns false when attempt is set and throws
      /// otherwise. A new slot is taken from the free list of removed entries if that list has one,
      /// and otherwise from the end of Entries.
      /// </summary>
      private Boolean Add(K key, V value, Boolean attempt) {
        lock (_lock) {
          var state = (State)_state;

          if (TryExists(state, key)) {
            if (attempt) {
              return false;
            }

            throw new ArgumentException("Key already exists");
          }

          int index;

          // Pop a free slot or Expand if no free slot and no capacity
          if (state.FreeCount > 0) {
            Assert.Check(state.FreeHead != 0);
            index = state.FreeHead;
            state.FreeHead = state.Entries[index].Next;
            --state.FreeCount;
          } else {
            if (state.Count == state.Capacity) {
              Expand(state);
              // Expand installs a new State, so the local reference must be reloaded before any
              // slot is written.
              state = (State)_state;
            }
            index = state.Count;
            ++state.Count;
          }

          // Initialize the slot
          long targetBucket = (uint)key.GetHashCode() % state.Capacity;
          state.Entries[index].Hash = (uint)key.GetHashCode();
          state.Entries[index].Next = state.Buckets[targetBucket];
          state.Entries[index].Key  = key;
          state.Entries[index].Value = value;

          //  chain it into the bucket chain
          Interlocked.MemoryBarrier();
          // The barrier makes the entry's key, value and link visible before the bucket head
          // points at the entry, so a lock-free reader never reaches a half-written entry.
          Interlocked.Exchange(ref state.Buckets[targetBucket], index);
          return true;
        }
      }

      public Boolean TryRemove(K key, out V value) {
        lock (_lock) {
          var state = (State)_state;
          uint key_hashCode = (uint)key.GetHashCode();
          long targetBucket = key_hashCode % state.Capacity;
          int i = state.Buckets[targetBucket];
          int last = 0;
          while (i != 0) {
            if (((K)(state.Entries[i].Key)).Equals(key)) {
              if (last == 0) {
                state.Buckets[targetBucket] = state.Entries[i].Next;
              }
              else {
                state.Entries[last].Next = state.Entries[i].Next;
              }
              value = state.Entries[i].Value;

              // Clear the slot, chain free slot
              state.Entries[i] = default(Entry);
              // The cleared slot is pushed onto the free list, with its Next field holding the
              // previous free head.
              state.Entries[i].Next = state.FreeHead;
              ++state.FreeCount;
              state.FreeHead = i;
              return true;
            }
            last = i;
            i    = state.Entries[i].Next;
          }

          value = default(V);
          return false;
        }
      }

      private Boolean TryExists(State state, K key) {
        uint hashCode     = (uint)key.GetHashCode();
        long targetBucket = hashCode % state.Capacity;
        int  chainIndex   = Thread.VolatileRead(ref state.Buckets[targetBucket]);

        while (chainIndex != 0) {
          if (((K)(state.Entries[chainIndex].Key)).Equals(key)) {
            return true;
          }
          chainIndex = state.Entries[chainIndex].Next;
        }

        return false;
      }

      /// <summary>
      /// Runs only when FreeCount is zero and Count equals Capacity, so every slot from 1 to
      /// Count-1 holds a live entry. Each entry keeps its index; only the chains are rebuilt, using
      /// the stored Hash and the larger prime. Readers still holding the old State go on walking
      /// its arrays, which are not written again.
      /// </summary>
      private void Expand(State state) {
        var newCapacity = QCollectionsUtils.GetNextPrime(state.Capacity);
        Assert.Check(newCapacity > state.Capacity);

        int[] new_buckets = new int[newCapacity];
        Entry[] new_entries = new Entry[newCapacity];

        Array.Copy(state.Entries, 0, new_entries, 0, state.Capacity);

        for (int i = 1; i < state.Count; ++i) {
          long targetBucket = (long)new_entries[i].Hash % newCapacity;
          new_entries[i].Next   = new_buckets[targetBucket];
          new_buckets[targetBucket] = i;
        }

        Interlocked.MemoryBarrier();

        Interlocked.Exchange(ref _state, new State {
          Buckets   = new_buckets,
          Entries   = new_entries,
          Capacity  = newCapacity,
          Count     = state.Count
        });
      }

      private struct Entry {
        public K Key;
        public V Value;

        public UInt32 Hash;
        public Int32  Next;
      }
    }
  }
}
