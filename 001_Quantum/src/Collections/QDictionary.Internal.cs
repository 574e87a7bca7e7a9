/*
 * Dictionary storage on the frame heap. A small header holds the value offset and an embedded hash
 * collection whose entries each store a key followed by its value. Allocate, Free and Serialize
 * all take the header pointer, and Free releases the collection before the header itself.
 */
namespace Quantum.Collections {
  using System.Runtime.InteropServices;
  using Allocator;

  [StructLayout(LayoutKind.Explicit)]
  unsafe struct QDictionaryInternal {
    /// <summary>
    /// 4 bytes for _valueOffset plus the embedded collection at offset 4, matching the explicit
    /// field offsets.
    /// </summary>
    public const int SIZE = 4 + QHashCollection.SIZE;

    [FieldOffset(0)]  public int _valueOffset;
    [FieldOffset(4)]  public QHashCollection _collection;

    /// <summary>
    /// Entries hold the key at the collection's KeyOffset and the value 8-byte aligned after it.
    /// </summary>
    public static QDictionaryInternal* Allocate<THeap>(THeap heap, int capacity, int keySize, int valueSize) where THeap : IFrameHeap {
      var map = (QDictionaryInternal*)heap.AllocateAndClear(sizeof(QDictionaryInternal));
      // Rounds the key size up to a multiple of 8: a 4-byte key becomes 8, 12 becomes 16, and 8
      // stays 8.
      var keyBytes = (keySize + 7) & ~7;
      QHashCollection.Allocate(heap, &map->_collection, capacity, keyBytes + valueSize);
      // For example, a KeyOffset of 8 and a 12-byte key give a value offset of 24.
      map->_valueOffset = map->_collection.KeyOffset + keyBytes;
      return map;
    }

    public static void Free<THeap>(THeap heap, QDictionaryInternal* map) where THeap : IFrameHeap {
      QHashCollection.Free(heap, &map->_collection);
      heap.Free(map);
    }

    public static void Serialize(Ptr* ptr, FrameSerializer serializer, int keySize, int valueSize, FrameSerializer.Delegate keySerializer, FrameSerializer.Delegate valueSerializer) {
      // When PointerSerialize returns false, the header and collection are left untouched.
      if (serializer.PointerSerialize(ptr, out var key) == false) {
        return;
      }
      var map = (QDictionaryInternal*)serializer.PointerResolve(key, sizeof(QDictionaryInternal));
      // _valueOffset is handled before the collection because the collection serializer receives
      // it to locate each value, so on read it must already be set.
      serializer.Stream.Serialize(&map->_valueOffset);
      QHashCollection.Serialize(&map->_collection, serializer, keySize, keySerializer, map->_valueOffset, valueSerializer);
    }
  }
}
