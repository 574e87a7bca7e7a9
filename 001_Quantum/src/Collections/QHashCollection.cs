namespace Quantum.Collections {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Allocator;

  /// <summary>
  /// Chained hash storage on the frame heap, under QHashSet, QDictionary and the frame's pending
  /// removal lists. Buckets hold entry index + 1 (0 ends a chain). Entries are fixed-size records:
  /// a 16-byte header, the key at KeyOffset and, for dictionaries, the value after it. Freed
  /// entries are kept on a free list and reused. The table grows (doubling to the next prime) when
  /// every entry is in use.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct QHashCollection {
    public const Int32 SIZE = 36;
    const Int32 ENTRY_HEADER_SIZE = 16;

    [StructLayout(LayoutKind.Explicit)]
    public struct Entry {
      [FieldOffset(0)]  public Int32  Next;
      [FieldOffset(4)]  public UInt32 Hash;
      [FieldOffset(8)]  public Int32  Used;
      [FieldOffset(12)] public Int32  NextFree;
    }

    [FieldOffset(0)]  public Ptr     Buckets;
    [FieldOffset(4)]  public Int32   BucketsCount;
    [FieldOffset(8)]  public QBuffer Entries;
    [FieldOffset(20)] public Int32   UsedCount;
    [FieldOffset(24)] public Int32   FreeCount;
    [FieldOffset(28)] public Int32   FreeHead;
    [FieldOffset(32)] public Int32   KeyOffset;

    public Int32 Count => UsedCount - FreeCount;

    public static QHashCollection* Allocate<T, THeap>(THeap heap, Int32 capacity) where T : unmanaged where THeap : IFrameHeap {
      var collection = (QHashCollection*)heap.AllocateAndClear(sizeof(QHashCollection));
      Allocate<T, THeap>(heap, collection, capacity);
      return collection;
    }

    public static void Allocate<T, THeap>(THeap heap, QHashCollection* collection, Int32 capacity) where T : unmanaged where THeap : IFrameHeap {
      Allocate(heap, collection, capacity, sizeof(T));
    }

    /// <summary>
    /// Sets up the storage of a collection whose entries carry entrySize bytes after the header.
    /// </summary>
    internal static void Allocate<THeap>(THeap heap, QHashCollection* collection, Int32 capacity, Int32 entrySize) where THeap : IFrameHeap {
      capacity = QCollectionsUtils.GetNextPrimeGreaterThanOrEqual(Math.Max(capacity, 3));
      collection->KeyOffset    = ENTRY_HEADER_SIZE;
      collection->BucketsCount = capacity;
      collection->Buckets      = heap.AllocateAndClearPtr(sizeof(Int32) * capacity);
      collection->Entries      = QBuffer.Allocate(heap, capacity, Native8(ENTRY_HEADER_SIZE + entrySize));
      collection->UsedCount    = 0;
      collection->FreeCount    = 0;
      collection->FreeHead     = 0;
    }

    /// <summary>
    /// Frees the buckets and entries; the collection struct itself is left to its owner.
    /// </summary>
    public static void Free<THeap>(THeap heap, QHashCollection* collection) where THeap : IFrameHeap {
      heap.Free(collection->Buckets);
      heap.Free(collection->Entries.Ptr);
      collection->Buckets = default;
      collection->Entries = default;
      collection->UsedCount = 0;
      collection->FreeCount = 0;
      collection->FreeHead = 0;
    }

    public static void Clear<THeap>(THeap heap, QHashCollection* collection) where THeap : IFrameHeap {
      Photon.Deterministic.Native.Utils.Clear(heap.Void(collection->Buckets), sizeof(Int32) * collection->BucketsCount);
      collection->UsedCount = 0;
      collection->FreeCount = 0;
      collection->FreeHead  = 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Entry* GetEntry<THeap>(THeap heap, QHashCollection* collection, Int32 index) where THeap : IFrameHeap {
      return (Entry*)QBuffer.Element(heap.Void(collection->Entries.Ptr), index, collection->Entries.Stride);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void* GetKey(QHashCollection* collection, Entry* entry) {
      return (Byte*)entry + collection->KeyOffset;
    }

    /// <summary>
    /// Keys are compared with EqualityComparer, so enum keys (no IEquatable) work too.
    /// </summary>
    public static Entry* Find<T, THeap>(THeap heap, QHashCollection* collection, T value, UInt32 hash) where T : unmanaged where THeap : IFrameHeap {
      if (collection->Buckets.Offset == 0) {
        return null;
      }
      var buckets = heap.Void<Int32>(collection->Buckets);
      var index   = buckets[hash % (UInt32)collection->BucketsCount] - 1;
      while (index >= 0) {
        var entry = GetEntry(heap, collection, index);
        if (entry->Hash == hash && EqualityComparer<T>.Default.Equals(*(T*)GetKey(collection, entry), value)) {
          return entry;
        }
        index = entry->Next - 1;
      }
      return null;
    }

    /// <summary>
    /// Adds the value without looking for a duplicate.
    /// </summary>
    public static Entry* Add<T, THeap>(THeap heap, QHashCollection* collection, T value, UInt32 hash) where T : unmanaged where THeap : IFrameHeap {
      var entry = InsertEntry(heap, collection, hash);
      *(T*)GetKey(collection, entry) = value;
      return entry;
    }

    public static Entry* Insert<T, THeap>(THeap heap, QHashCollection* collection, T value, UInt32 hash) where T : unmanaged where THeap : IFrameHeap {
      return Add(heap, collection, value, hash);
    }

    /// <summary>
    /// Links a new entry with the given hash into its bucket; key and value bytes are left cleared.
    /// </summary>
    internal static Entry* InsertEntry<THeap>(THeap heap, QHashCollection* collection, UInt32 hash) where THeap : IFrameHeap {
      Int32 index;
      if (collection->FreeCount > 0) {
        index = collection->FreeHead - 1;
        collection->FreeHead = GetEntry(heap, collection, index)->NextFree;
        collection->FreeCount--;
      } else {
        if (collection->UsedCount == collection->Entries.Length) {
          Resize(heap, collection, QCollectionsUtils.GetNextPrime(collection->Entries.Length));
        }
        index = collection->UsedCount++;
      }
      var entry = GetEntry(heap, collection, index);
      Photon.Deterministic.Native.Utils.Clear(entry, collection->Entries.Stride);
      var bucket = heap.Void<Int32>(collection->Buckets) + (hash % (UInt32)collection->BucketsCount);
      entry->Hash = hash;
      entry->Used = 1;
      entry->Next = *bucket;
      *bucket     = index + 1;
      return entry;
    }

    public static Boolean Remove<T, THeap>(THeap heap, QHashCollection* collection, T value, UInt32 hash) where T : unmanaged where THeap : IFrameHeap {
      if (collection->Buckets.Offset == 0) {
        return false;
      }
      var link  = heap.Void<Int32>(collection->Buckets) + (hash % (UInt32)collection->BucketsCount);
      var index = *link - 1;
      while (index >= 0) {
        var entry = GetEntry(heap, collection, index);
        if (entry->Hash == hash && EqualityComparer<T>.Default.Equals(*(T*)GetKey(collection, entry), value)) {
          *link = entry->Next;
          entry->Used     = 0;
          entry->Next     = 0;
          entry->NextFree = collection->FreeHead;
          collection->FreeHead = index + 1;
          collection->FreeCount++;
          return true;
        }
        link  = &entry->Next;
        index = entry->Next - 1;
      }
      return false;
    }

    /// <summary>
    /// Moves the entries into a table of the new capacity and rebuilds the chains; entry indices
    /// stay the same.
    /// </summary>
    static void Resize<THeap>(THeap heap, QHashCollection* collection, Int32 capacity) where THeap : IFrameHeap {
      var oldEntries = collection->Entries;
      var entries    = QBuffer.Allocate(heap, capacity, oldEntries.Stride);
      Photon.Deterministic.Native.Utils.Copy(heap.Void(entries.Ptr), heap.Void(oldEntries.Ptr), oldEntries.Stride * collection->UsedCount);
      heap.Free(oldEntries.Ptr);
      heap.Free(collection->Buckets);
      collection->Entries      = entries;
      collection->BucketsCount = capacity;
      collection->Buckets      = heap.AllocateAndClearPtr(sizeof(Int32) * capacity);
      var buckets = heap.Void<Int32>(collection->Buckets);
      for (Int32 i = 0; i < collection->UsedCount; ++i) {
        var entry = GetEntry(heap, collection, i);
        if (entry->Used != 0) {
          var bucket = buckets + (entry->Hash % (UInt32)capacity);
          entry->Next = *bucket;
          *bucket     = i + 1;
        }
      }
    }

    /// <summary>
    /// Serializes the collection behind ptr: sizes, then every used entry's key (and value when
    /// valueSerializer is given). Reading rebuilds the collection entry by entry.
    /// </summary>
    internal static void Serialize(QHashCollection* collection, FrameSerializer serializer, Int32 keySize, FrameSerializer.Delegate keySerializer, Int32 valueOffset, FrameSerializer.Delegate valueSerializer) {
      var heap  = serializer.Frame.TrackedHeap;
      var count = collection->Count;
      var capacity = collection->Entries.Length;
      var stride = collection->Entries.Stride;
      serializer.Stream.Serialize(&count);
      serializer.Stream.Serialize(&capacity);
      serializer.Stream.Serialize(&stride);
      if (serializer.Writing) {
        for (Int32 i = 0; i < collection->UsedCount; ++i) {
          var entry = GetEntry(heap, collection, i);
          if (entry->Used == 0) {
            continue;
          }
          serializer.Stream.Serialize(&entry->Hash);
          keySerializer(GetKey(collection, entry), serializer);
          valueSerializer?.Invoke((Byte*)entry + valueOffset, serializer);
        }
      } else {
        Allocate(heap, collection, capacity, stride - ENTRY_HEADER_SIZE);
        for (Int32 i = 0; i < count; ++i) {
          UInt32 hash = 0;
          serializer.Stream.Serialize(&hash);
          var entry = InsertEntry(heap, collection, hash);
          keySerializer(GetKey(collection, entry), serializer);
          valueSerializer?.Invoke((Byte*)entry + valueOffset, serializer);
        }
      }
    }

    public static void Serialize<T>(Ptr* ptr, FrameSerializer serializer, FrameSerializer.Delegate valueSerializer) where T : unmanaged {
      if (serializer.PointerSerialize(ptr, out var key)) {
        var collection = (QHashCollection*)serializer.PointerResolve(key, sizeof(QHashCollection));
        Serialize(collection, serializer, sizeof(T), valueSerializer, 0, null);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static Int32 Native8(Int32 size) => (size + 7) & ~7;
  }
}
