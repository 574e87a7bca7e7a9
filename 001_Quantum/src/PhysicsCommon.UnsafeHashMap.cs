/*
 * Stores int values under 64-bit keys in two parallel arrays from a caller-supplied allocator. Set
 * doubles the arrays and rehashes before inserting, and both Set and TryGetValue find slots
 * through Find's linear probing. Clear empties the map in place, and Free releases both arrays and
 * the struct.
 */
namespace Quantum {
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;

  public static partial class PhysicsCommon {
    /// <summary>
    /// Open addressing map from a non-zero 64-bit key (an entity's raw ref) to an int. Key 0 marks a
    /// free slot. Capacity is a power of two and stays at most half full.
    /// </summary>
    internal unsafe struct UnsafeHashMap {
      ulong* _keys;
      int*   _values;
      int    _capacity;
      int    _count;

      public static UnsafeHashMap* Allocate(Native.Allocator allocator, int capacity) {
        var map = (UnsafeHashMap*)allocator.AllocAndClear(sizeof(UnsafeHashMap));
        // Requests below 8 are raised to 8 before rounding to a power of two, which Find's mask
        // relies on.
        map->Alloc(allocator, Utils.GetNextPowerOfTwo(capacity < 8 ? 8 : capacity));
        return map;
      }

      public static void Free(Native.Allocator allocator, UnsafeHashMap* map) {
        if (map == null)
          return;
        allocator.Free(map->_keys);
        allocator.Free(map->_values);
        allocator.Free(map);
      }

      void Alloc(Native.Allocator allocator, int capacity) {
        _capacity = capacity;
        _count    = 0;
        _keys     = (ulong*)allocator.AllocAndClear(sizeof(ulong) * capacity);
        _values   = (int*)allocator.AllocAndClear(sizeof(int) * capacity);
      }

      public void Clear() {
        Native.Utils.Clear(_keys, sizeof(ulong) * _capacity);
        _count = 0;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int Find(ulong key) {
        var mask = _capacity - 1;
        var i = (int)((key * 0x9E3779B97F4A7C15ul) >> 32) & mask;
        // The half-full limit guarantees a free slot, so probing stops at either the key's own
        // slot or the first empty one.
        while (_keys[i] != 0 && _keys[i] != key) {
          i = (i + 1) & mask;
        }
        return i;
      }

      public void Set(Native.Allocator allocator, ulong key, int value) {
        Assert.Check(key != 0);
        // Growth happens before the insert. For example, capacity 8 holding 4 keys doubles to 16,
        // because (4 + 1) * 2 = 10 > 8.
        if ((_count + 1) * 2 > _capacity) {
          var oldKeys = _keys;
          var oldValues = _values;
          var oldCapacity = _capacity;
          // Alloc resets _count, so the loop below counts the keys again.
          Alloc(allocator, oldCapacity * 2);
          for (int i = 0; i < oldCapacity; ++i) {
            if (oldKeys[i] != 0) {
              var slot = Find(oldKeys[i]);
              _keys[slot] = oldKeys[i];
              _values[slot] = oldValues[i];
              _count++;
            }
          }
          allocator.Free(oldKeys);
          allocator.Free(oldValues);
        }

        var s = Find(key);
        if (_keys[s] == 0) {
          _keys[s] = key;
          _count++;
        }
        _values[s] = value;
      }

      public bool TryGetValue(ulong key, out int value) {
        var s = Find(key);
        // Find on key 0 lands on a free slot whose stored 0 would match, so key 0 is rejected
        // here.
        if (key != 0 && _keys[s] == key) {
          value = _values[s];
          return true;
        }
        value = default;
        return false;
      }
    }
  }
}
