/*
 * Serializes frame data through a bit stream and turns heap pointers into integer keys, so shared
 * pointer graphs survive a round trip. When writing, PointerSerialize gives each distinct Ptr a
 * key the first time it sees it and writes only that key. When reading, it reads the key and
 * either copies the already resolved Ptr or records the slot as pending. PointerResolve binds each
 * key to memory exactly once and patches all pending slots, and VerifyNoUnresolvedPointers checks
 * at the end that none remain.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Core;
  using Photon.Deterministic;

  public class FrameSerializer : IDeterministicFrameSerializer {
    /// <summary>
    /// Key -1 is reserved for the null pointer; every Reset maps it to Ptr.Null and marks it
    /// resolved, while key 0 is never issued and marks an invalid key.
    /// </summary>
    const int NULL_PTR_KEY = -1;
    const int NULL_PTR_OFFSET = 0;
    
    public struct PtrKey : IEquatable<PtrKey> {
      public readonly Int32 Key;
      public Boolean      IsNull  => Key == NULL_PTR_KEY;
      public Boolean      IsValid => Key != 0;

      public PtrKey(Int32 key) {
        Key = key;
      }

      public Boolean Equals(PtrKey other) {
        return Key == other.Key;
      }
      public override Int32 GetHashCode() {
        return Key;
      }
      public override Boolean Equals(Object obj) {
        return (obj is PtrKey && Equals((PtrKey)obj));
      }
      public override String ToString() => $"[PointerKey:{Key}]";
    }


    /// <summary>
    /// Holds the address of a Ptr field that is waiting for its key, so the field can be patched in
    /// place later.
    /// </summary>
    struct PtrLocation {
      public readonly unsafe Ptr* Target;
      public unsafe PtrLocation(Ptr* p) { this.Target = p; }
    }

    public unsafe delegate void Delegate(void* ptr, FrameSerializer serializer);

    Boolean _inputMode;
    Boolean _checksum;
    FrameBase _frame;

    readonly PtrKeyMapping _mapping;

    public readonly IBitStream Stream;
    public readonly DeterministicFrameSerializeMode Mode;

    public FrameBase Frame {
      get {
        return _frame;
      }
      set {
        _frame = value;
      }
    }

    public Boolean Writing {
      get {
        return Stream.Writing;
      }
      set {
        Stream.Writing = value;
      }
    }

    public Boolean Reading {
      get {
        return Stream.Reading;
      }
      set {
        Stream.Reading = value;
      }
    }

    public Boolean InputMode {
      get {
        return _inputMode;
      }
      set {
        _inputMode = value;
      }
    }

    public void VerifyNoUnresolvedPointers() {
      _mapping.VerifyAllKeysResolved();
    }

    private FrameSerializer() {
      _mapping = new PtrKeyMapping();
      Mode     = default;
    }

    public FrameSerializer(DeterministicFrameSerializeMode mode, Core.FrameBase frame, byte[] data) : this() {
      _frame = frame;
      Mode   = mode;
      Stream = new BitStream(data);
    }

    public FrameSerializer(DeterministicFrameSerializeMode mode, Core.FrameBase frame, Int32 size) : this() {
      _frame = frame;
      Mode   = mode;
      Stream = new BitStream(size);
    }

    public FrameSerializer(DeterministicFrameSerializeMode mode, Core.FrameBase frame, IBitStream stream) : this() {
      _frame    = frame;
      _checksum = (stream as FrameChecksumerBitStream) != null;
      Mode      = mode;
      Stream    = stream;
    }

    public void CopyFromArray(Byte[] data) {
      Stream.CopyFromArray(data);
    }

    public Byte[] ToArray() {
      return Stream.ToArray();
    }

    /// <summary>
    /// Clears the stream and all mappings, so key numbering restarts at 1 and only the null key
    /// stays registered.
    /// </summary>
    public void Reset() {
      Stream.Reset();
      _mapping.Reset();
    }

    /// <summary>
    /// Throws for an invalid key, the null key or an already resolved key, so each key returned by
    /// PointerSerialize is bound exactly once.
    /// </summary>
    public unsafe void* PointerResolve(PtrKey key, Int32 size) {
      if (!key.IsValid) {
        throw new InvalidOperationException($"{key} is not valid");
      }

      if (key.IsNull) {
        throw new InvalidOperationException($"{key} is null key");
      }

      if (_mapping.IsKeyResolved(key)) {
        throw new InvalidOperationException($"{key} has already been resolved");
      }

      if (Writing) {
        // When writing, PointerSerialize already mapped the key, so this call only marks it
        // resolved and returns the existing memory.
        return _frame.TrackedHeap.Void(_mapping.ResolveKey(key));
      } else {
        // When reading, zeroed memory of the given size is allocated and mapped, and resolving the
        // key patches every slot that read it earlier.
        var ptr = this.Frame.TrackedHeap.AllocateAndClearPtr(size);
        _mapping.AddMapping(key, ptr);
        return _frame.TrackedHeap.Void(_mapping.ResolveKey(key));
      }
    }

    /// <summary>
    /// Runs the same checks but binds the key to memory the caller already has instead of
    /// allocating.
    /// </summary>
    public unsafe void* PointerResolve(PtrKey key, Ptr ptr) {
      if (!key.IsValid) {
        throw new InvalidOperationException($"{key} is not valid");
      }

      if (key.IsNull) {
        throw new InvalidOperationException($"{key} is null key");
      }

      if (_mapping.IsKeyResolved(key)) {
        throw new InvalidOperationException($"{key} has already been resolved");
      }

      if (Writing) {
        _mapping.ResolveKey(key);
        return _frame.TrackedHeap.Void(ptr);
      } else {
        _mapping.AddMapping(key, ptr);
        return _frame.TrackedHeap.Void(_mapping.ResolveKey(key));
      }
    }
    
    /// <summary>
    /// Returns true while the key is still unresolved, which tells the caller to serialize the
    /// pointee and call PointerResolve; it returns false once the key is resolved, and the null key
    /// always counts as resolved.
    /// </summary>
    public unsafe bool PointerSerialize(Ptr* p, out PtrKey key) {
      if (Writing) {
        if (_mapping.TryGetKey(*p, out key) == false) {
          // A pointer seen for the first time gets the next key in sequence: 1, 2, 3 and so on.
          _mapping.AddMapping(key = _mapping.NextKey(), *p);
        }

        Stream.WriteInt(key.Key);
      } else {
        key = new PtrKey(Stream.ReadInt());
        // Reading maps and resolves a key in the same PointerResolve call, so a mapped key that is
        // not resolved makes this check throw.
        if (_mapping.TryGetPtr(key, out Ptr ptr)) {
          _mapping.VerifyKeyResolved(key);
        
          *p = ptr;
        } else {
          // For a forward reference, the offset is set to -1 and the slot address is stored, so
          // ResolveKey can overwrite the offset once the key is bound.
          p->Offset = -1;
          _mapping.AddUnresolved(key, p);
        }
      }
      
      Assert.Check(key.IsValid);

      return !_mapping.IsKeyResolved(key);
    }
    
    public unsafe PtrKey PointerSerialize(Ptr* p) {
      PointerSerialize(p, out PtrKey key);
      return key;
    }

    /// <summary>
    /// On the first unresolved sight of the pointer, binds the key to that same pointer and returns
    /// true so the caller serializes the pointee.
    /// </summary>
    public unsafe bool PointerSerializeVoid(void* ptr) {
      Ptr p = _frame.TrackedHeap.Void(ptr);
      if (PointerSerialize(&p, out PtrKey key)) {
        PointerResolve(key, _frame.TrackedHeap.Void(ptr));
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the live key view of the pointer-to-key dictionary, which also contains Ptr.Null.
    /// </summary>
    public ICollection<Ptr> GetSerializedPtrs() {
      return _mapping.GetMappedPtrs();
    }

    Boolean IDeterministicFrameSerializer.Writing => Writing;

    Boolean IDeterministicFrameSerializer.Reading => Reading;

    IBitStream IDeterministicFrameSerializer.Stream => Stream;

    class PtrKeyMapping {
      int                                             _keyCounter;
      readonly Dictionary<Ptr, PtrKey>                _ptrToKey;
      readonly Dictionary<PtrKey, Ptr>                _keyToPtr;
      readonly HashSet<PtrKey>                        _keysResolved;
      readonly Dictionary<PtrKey, List<PtrLocation>>  _keysUnresolved;

      public PtrKeyMapping() {
        _keyToPtr = new  Dictionary<PtrKey, Ptr>();
        _ptrToKey = new  Dictionary<Ptr, PtrKey>();
        _keysResolved = new HashSet<PtrKey>();
        _keysUnresolved = new Dictionary<PtrKey, List<PtrLocation>>();
        Reset();
      }

      public void VerifyAllKeysResolved() {
        if (_keysUnresolved.Count != 0) {
          throw new Exception($"Unresolved Pointers: {_keysUnresolved.Count} = {string.Join(", ", _keysUnresolved.Select(x => x.Key).ToArray())}");
        }
      }

      public PtrKey NextKey() => new PtrKey(++_keyCounter);

      public void AddMapping(PtrKey key, Ptr ptr) {
        // Dictionary.Add throws if either the key or the pointer is already mapped, so each
        // pointer has exactly one key.
        _keyToPtr.Add(key, ptr);
        _ptrToKey.Add(ptr, key);
      }

      public Boolean TryGetPtr(PtrKey key, out Ptr ptr) => _keyToPtr.TryGetValue(key, out ptr);

      public Boolean TryGetKey(Ptr ptr, out PtrKey key) => _ptrToKey.TryGetValue(ptr, out key);

      public ICollection<Ptr> GetMappedPtrs() {
        return _ptrToKey.Keys;
      }

      public void Reset() {
        _keyCounter = 0;
        _keyToPtr.Clear();
        _ptrToKey.Clear();
        _keysResolved.Clear();
        _keysUnresolved.Clear();
        // Pre-registers null, so key -1 reads back as Ptr.Null without any PointerResolve call.
        AddMapping(new PtrKey(NULL_PTR_KEY), Ptr.Null);
        ResolveKey(new PtrKey(NULL_PTR_KEY));
      }

      public void VerifyKeyResolved(PtrKey key) {
        if (_keysResolved.Contains(key) == false) {
          throw new InvalidOperationException($"Key {key} is not resolved");
        }
      }

      /// <summary>
      /// Requires the key to be unresolved and both dictionaries to agree on its pointer, then
      /// marks the key resolved and patches any waiting slots.
      /// </summary>
      public unsafe Ptr ResolveKey(PtrKey key) {
        if (_keysResolved.Contains(key)) {
          throw new InvalidOperationException($"Key {key} was already resolved once");
        }
        
        if (_keyToPtr.TryGetValue(key, out Ptr ptr) == false) {
          throw new InvalidOperationException($"Key {key} without mapping can't be marked resolved");
        }

        if (_ptrToKey.ContainsKey(ptr) == false) {
          throw new InvalidOperationException($"Key {key} did not have a mapping for {ptr}");
        }
        
        if (_ptrToKey[ptr].Equals(key) == false) {
          throw new InvalidOperationException($"Key {key} pointed to {ptr}, but {ptr} points to {_ptrToKey[ptr]}");
        }

        _keysResolved.Add(key);

        if (_keysUnresolved.TryGetValue(key, out var list)) {
          for (var i = 0; i < list.Count; ++i) {
            // Only the offset is copied into each pending slot, replacing the -1 placeholder.
            list[i].Target->Offset = ptr.Offset;
          }
          
          _keysUnresolved.Remove(key);
        }

        return ptr;
      }

      public Boolean IsKeyResolved(PtrKey key)
      {
        return _keysResolved.Contains(key);
      }

      public unsafe void AddUnresolved(PtrKey key, Ptr* location) {
        // Several slots can wait on one key, for example two fields that both read key 5 before it
        // is resolved.
        if (_keysUnresolved.TryGetValue(key, out List<PtrLocation> list) == false) {
          _keysUnresolved.Add(key, list = new  List<PtrLocation>( ));
        }

        list.Add(new PtrLocation(location));
      }
    }
  }
}
