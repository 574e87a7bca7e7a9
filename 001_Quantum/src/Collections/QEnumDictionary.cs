namespace Quantum.Collections {
  using System;
  using System.Runtime.CompilerServices;
  using Quantum.Allocator;

  /// <summary>
  /// Both key and value must be unmanaged because entries live in unmanaged frame heap memory
  /// reached through a raw pointer.
  /// </summary>
  public unsafe struct QEnumDictionary<K, V>
    where K : unmanaged, Enum
    where V : unmanaged {
    IFrameHeap _heap;
    QDictionaryInternal* _map;

    public Int32 Capacity => default;
    public Int32 Count => default;

    public V this[K key] {
      get => default;
      set  { }
    }

    /// <summary>
    /// Internal, so releasing the backing map is left to the owning code rather than callers.
    /// </summary>
    internal void Free() {
    }

    public Boolean ContainsKey(K key) {
      return default;
    }

    public void Clear() {
    }

    public Boolean TryGetValue(K key, out V val) {
      val = default;
      return default;
    }

    /// <summary>
    /// The returned pointer aims into heap memory, so it should be dropped before any later add can
    /// move the storage.
    /// </summary>
    public Boolean TryGetValuePointer(K key, out V* val) {
      val = default;
      return default;
    }

    public void Add(K key, V value) {
    }

    public Boolean TryAdd(K key, V value) {
      return default;
    }

    public Boolean Remove(K key) {
      return default;
    }

    public QDictionaryIterator<K, V> GetEnumerator() {
      return default;
    }

    /// <summary>
    /// Kept for older callers; passing the frame's TrackedHeap to the IFrameHeap overload is the
    /// preferred route.
    /// </summary>
    [Obsolete("Use the overload that accepts an IFrameHeap instead and pass in the frame's TrackedHeap")]
    public static QEnumDictionary<K, V> Allocate(Heap* heap, Int32 capacity) {
      return default;
    }

    /// <summary>
    /// Generic over THeap so a struct heap can be passed without boxing.
    /// </summary>
    public static QEnumDictionary<K, V> Allocate<THeap>(THeap heap, Int32 capacity) where THeap : IFrameHeap {
      return default;
    }

    public static void Print(Ptr ptr, FramePrinter printer) {
    }

    public static void PrintQDictionaryPtr(QDictionaryPtr<K, V> ptr, FramePrinter printer) {
    }

    public static void Serialize(Ptr* ptr, FrameSerializer serializer, FrameSerializer.Delegate keySerializer, FrameSerializer.Delegate valSerializer) {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void* GetValue(QHashCollection.Entry* entry) {
      return default;
    }

    /// <summary>
    /// Lets this dictionary be passed wherever a QDictionaryPtr of the same key and value types is
    /// expected.
    /// </summary>
    public static implicit operator QDictionaryPtr<K, V>(QEnumDictionary<K, V> dict) {
      return default;
    }

    internal QEnumDictionary(IFrameHeap heap, QDictionaryInternal* map) {
    }
  }
}
