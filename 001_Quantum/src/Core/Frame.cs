/*
 * Stores the entities and components of one simulation frame in unmanaged memory and runs the
 * per-frame bookkeeping around them. Each entity slot has an EntityInfo, a ComponentSet mask and a
 * culled bit. Each component type owns a ComponentDataBuffer that reaches its data through a slice
 * of the shared _sparse table, and all of these arrays are sized by _capacity and are resized
 * together by ChangeCapacity. Create hands out slots, and Set and Add write components and fire
 * the added callbacks. Remove only marks a component pending and queues it in FrameMetaData until
 * CommitAllCommands runs at simulation begin or end, as CommitCommandsMode selects. Initialize
 * allocates the arrays, so it has to run before entities are created, and Copy mirrors one frame
 * into another with the same component layout.
 */
namespace Quantum.Core {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Collections;
  public unsafe abstract partial class FrameBase : DeterministicFrame {
    /// <summary>
    /// Read by OnFrameSimulateBegin and OnFrameSimulateEnd to decide at which of the two points
    /// CommitAllCommands runs.
    /// </summary>
    public abstract CommitCommandsModes CommitCommandsMode { get; }
    public abstract PhysicsSceneSettings* PhysicsSceneSettings { get; }
    public abstract Map Map { get; }
    public abstract NavMeshRegionMask* NavMeshRegionMask { get; }
    public abstract FrameMetaData* FrameMetaData { get; }
    protected abstract PhysicsEngineState* _physicsState2D { get; }
      /// <summary>
      /// Exposes the protected abstract 2D physics state to code in the same assembly; the 3D
      /// member below does the same for 3D.
      /// </summary>
      internal PhysicsEngineState* _physicsStateInternal2D => _physicsState2D;
    public Quantum.Physics2D.PhysicsEngine2D.Api Physics2D;
    protected abstract PhysicsEngineState* _physicsState3D { get; }
      internal PhysicsEngineState* _physicsStateInternal3D => _physicsState3D;
    public Quantum.Physics3D.PhysicsEngine3D.Api Physics3D;
    public abstract FP DeltaTime { get; }
    /// <summary>
    /// Forwards to the FrameContext on each access instead of holding its own reference.
    /// </summary>
    public Quantum.Navigation Navigation => _context.Navigation;
  }
}
namespace Quantum.Core {
  using System;
  using Photon.Deterministic;
  using Quantum;
  public unsafe abstract partial class FrameBase : DeterministicFrame {
    /// <summary>
    /// Per-frame store for assets with dynamic guids; FindAssetInternal looks here instead of the
    /// context's AssetDB for such guids.
    /// </summary>
    protected internal readonly DynamicAssetDB _dynamicAssetDB = new DynamicAssetDB();
    /// <summary>
    /// Takes a heap from the context and wraps it in a tracked heap with a disabled allocation
    /// tracker. It seeds the dynamic asset store from the context's initial dynamic assets when
    /// there are any, then links the store to the static resource manager. Entity and component
    /// arrays are not allocated here; that is left to Initialize.
    /// </summary>
    protected FrameBase(FrameContext context) {
      Assert.Check(context != null);
      _context = context;
      _heap = context.ReserveHeap();
      InitTrackedHeap(new global::Quantum.Allocator.DisabledHeapAllocTracker());
      if (context.InitialDynamicAssets != null) {
        _dynamicAssetDB.CopyFrom(context.InitialDynamicAssets);
      }
      _dynamicAssetDB.StaticResourceManager = context.AssetDB.ResourceManager;
    }
    /// <summary>
    /// Gives back what the frame holds: the heap goes back to the context, and the entity-wide
    /// arrays and each component buffer from COMPONENT_START_INDEX on are freed through the
    /// allocator. The Unsafe accessor's lock is disposed last.
    /// </summary>
    public override void Free() {
      Context.ReleaseHeap(_heap);
      _trackedHeap = null;
      Context.Allocator.Free(_info);
      Context.Allocator.Free(_culled);
      Context.Allocator.Free(_sparse);
      Context.Allocator.Free(_componentMasks);
      for (int i = FrameBase.COMPONENT_START_INDEX; i < _componentBuffersLength; i++) {
        ComponentDataBuffer.Free(Context.Allocator, _componentBuffers + i);
      }
      Context.Allocator.Free(_componentBuffers);
      Unsafe.Dispose();
    }
    /// <summary>
    /// Snapshot returned by GetMemoryStats.
    /// </summary>
    public struct Stats {
      public global::Quantum.Allocator.Heap.Stats HeapStats;
      public Int32 EntityCount;
      public Int32 EntityTotalMemory;
    }
    /// <summary>
    /// Lower-level accessor exposed as the frame's Unsafe field. Most members forward straight to
    /// the frame, while FilterStruct caches per-type filter metadata behind a reader-writer lock so
    /// several threads can build filters at once.
    /// </summary>
    public struct FrameBaseUnsafe : System.IDisposable {
      FrameBase _f;
      System.Threading.ReaderWriterLockSlim _rwLock;
      /// <summary>
      /// Filled lazily by FilterStruct with one ComponentFilterStructMeta per struct type and kept
      /// for the accessor's lifetime.
      /// </summary>
      System.Collections.Generic.Dictionary<System.Type, ComponentFilterStructMeta> _filterStructMetaLookup;
      public FrameBaseUnsafe(FrameBase frame) {
        _f = frame;
        _rwLock = new System.Threading.ReaderWriterLockSlim();
        _filterStructMetaLookup = new System.Collections.Generic.Dictionary<System.Type, ComponentFilterStructMeta>();
      }
      public ComponentBlockIterator<T> GetComponentBlockIterator<T>() where T : unmanaged, IComponent {
        return _f.GetComponentBlockIterator<T>();
      }
      public ComponentFilterStruct<T> FilterStruct<T>(
        ComponentSet without = default,
        ComponentSet any = default,
        System.Nullable<Int32> offset = default,
        System.Nullable<Int32> count = default
      ) where T : unmanaged {
        // Fast path: once a type's metadata is cached, lookups need only the shared read lock.
        _rwLock.EnterReadLock();
        bool found;
        ComponentFilterStructMeta meta;
        try {
          found = _filterStructMetaLookup.TryGetValue(typeof(T), out meta);
        } finally {
          _rwLock.ExitReadLock();
        }
        if (found == false) {
          // Not found under the read lock, so the exclusive lock is taken. The lookup is repeated
          // because another thread may have inserted the same type between releasing the read lock
          // and acquiring this one, and Dictionary.Add would throw on a duplicate key.
          _rwLock.EnterWriteLock();
          try {
            if (_filterStructMetaLookup.TryGetValue(typeof(T), out meta) == false) {
              _filterStructMetaLookup.Add(typeof(T), meta = ComponentFilterStructMeta.Create<T>());
            }
          } finally {
            _rwLock.ExitWriteLock();
          }
        }
        // The without, any, offset and count arguments go straight to the filter; only the
        // per-type metadata is shared.
        return new ComponentFilterStruct<T>(_f, meta, without, any, offset, count);
      }
      /// <summary>
      /// Unlike FilterStruct, this builds fresh metadata on every call and does not use the cache.
      /// </summary>
      public ComponentGetter<T> ComponentGetter<T>() where T : unmanaged {
        return new ComponentGetter<T>(ComponentFilterStructMeta.Create<T>());
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public T* GetPointer<T>(EntityRef entityRef) where T : unmanaged, IComponent {
        return _f.GetPointer<T>(entityRef);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public Boolean TryGetPointer<T>(EntityRef entityRef, out T* value) where T : unmanaged, IComponent {
        return _f.TryGetPointer<T>(entityRef, out value);
      }
      public void CommitAllCommands() {
        _f.CommitAllCommands();
      }
      /// <summary>
      /// Nulling the lock after disposal turns a second Dispose into a no-op through the
      /// null-conditional call.
      /// </summary>
      public void Dispose() {
        _rwLock?.Dispose();
        _rwLock = null;
      }
    }
    [System.SerializableAttribute()]
    public class EntitiesConfig {
      [Quantum.Inspector.Tooltip("Allows overriding config values on a per-component level.")]
      public ComponentBufferConfig[] ComponentTypeConfiguration;
      /// <summary>
      /// Looks up a per-component override by the type's simple Name and takes the first matching
      /// entry. With no override array or no match it falls back to DefaultComponentBlockCapacity.
      /// Every path clamps the result to at least 1, so a configured 0 or negative value yields 1.
      /// </summary>
      public Int32 GetComponentBlockCapacity(Type type) {
        if (ComponentTypeConfiguration == null) {
          return System.Math.Max(1, DefaultComponentBlockCapacity);
        }
        var componentConfig = System.Linq.Enumerable.FirstOrDefault(ComponentTypeConfiguration, x => x.Name == type.Name);
        // FirstOrDefault on a struct array yields a default ComponentBufferConfig when nothing
        // matches, and its null Name marks that case.
        if (componentConfig.Name == null) {
          return System.Math.Max(1, DefaultComponentBlockCapacity);
        }
        return System.Math.Max(1, componentConfig.ComponentBlockCapacity);
      }
      [Quantum.Inspector.Tooltip("When remove-component and destroy-entity commands should be committed, effectively cleaning and freeing the data from components buffers.\nBoth commands still take immediate effect from a semantic perspective, e.g.: checking if the entity exists will return false as soon as the destroy-entity method is called.\nCommiting commands on OnFrameSimulationBegin will ensure that performing Physics Queries is safe, even after the frame simulation ends (from Unity), but might result in a larger total amount of memory reserved in case many entities are destroyed AND created in the same frame (analogous for component-removal).")]
      public CommitCommandsModes CommitCommandsMode = CommitCommandsModes.OnFrameSimulationBegin;
      [Quantum.Inspector.Tooltip("The starting capacity of internal entity and component buffers.\nDefault is 1024.")]
      public Int32 DefaultEntityCapacity = 1024;
      [Quantum.Inspector.Tooltip("Default value for how many components are stored together in a continuous block of memory.\nDefault is 128.")]
      public Int32 DefaultComponentBlockCapacity = 128;
      [System.SerializableAttribute()]
      public struct ComponentBufferConfig {
        /// <summary>
        /// Compared with the component type's simple Name, not its full name, by
        /// GetComponentBlockCapacity.
        /// </summary>
        public String Name;
        public Int32 ComponentBlockCapacity;
      }
    }
    /// <summary>
    /// Evaluates to 8; the shift by zero leaves the value unchanged.
    /// </summary>
    public const Int32 DefaultInitialCollectionCapacity = 8 << 0;
  }
}
namespace Quantum.Core {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Collections;
  public unsafe abstract partial class FrameBase : DeterministicFrame {
    /// <summary>
    /// Component type index 0 is never a real component: buffer setup, sparse slices, freeing and
    /// every component loop start at 1.
    /// </summary>
    internal const int COMPONENT_START_INDEX = 1;
    /// <summary>
    /// Culling state is a bitset of Int64 words, so each word is 8 bytes and covers 64 entity
    /// slots.
    /// </summary>
    internal const int CULLED_WORD_BYTE_SIZE = 8;
    internal const int CULLED_WORD_BIT_SIZE = CULLED_WORD_BYTE_SIZE * 8;
    /// <summary>
    /// Sets the floor for entity capacity in Initialize: 4-byte words give 32 bits.
    /// </summary>
    internal const int COMPONENT_MASK_WORD_BYTESIZE = 4;
    internal const int COMPONENT_MASK_WORD_BITSIZE = COMPONENT_MASK_WORD_BYTESIZE * 8;

    /// <summary>
    /// Next never-used slot index. Slot 0 is reserved, so it starts at 1; reused slots come from
    /// the free list instead.
    /// </summary>
    private Int32 _usedCount;
    private Int32 _freeCount;
    /// <summary>
    /// Head of the free-slot list, which is chained through each free slot's Ref.Index. A value of
    /// 0 means the list is empty, which works because slot 0 is never handed out.
    /// </summary>
    private Int32 _freeHead;
    /// <summary>
    /// Number of entity slots the arrays are currently laid out for; every index check compares
    /// against this.
    /// </summary>
    internal Int32 _capacity;
    /// <summary>
    /// Number of slots actually allocated. It stays above _capacity after a shrink, so a later grow
    /// up to this size reuses the memory.
    /// </summary>
    private Int32 _capacityActual;
    /// <summary>
    /// Per-slot entity record; Ref.Version carries the active flag in its sign bit and a 31-bit
    /// counter below it.
    /// </summary>
    internal EntityInfo* _info;
    /// <summary>
    /// Holds one bit per entity slot; the whole bitset is cleared at every simulation begin.
    /// </summary>
    internal Int64* _culled;
    /// <summary>
    /// Holds one UInt16 per slot per component type, laid out component-major. The slice for type i
    /// starts at i * _capacity, so the slice offsets move whenever _capacity changes.
    /// </summary>
    private UInt16* _sparse;
    /// <summary>
    /// Per-slot set of the component indices present on that entity; Has and Set decide presence
    /// from this, not from the buffers.
    /// </summary>
    internal ComponentSet* _componentMasks;
    private ComponentDataBuffer* _componentBuffers;
    private Int32 _componentBuffersLength;
    private FrameContext _context;
    /// <summary>
    /// Indexed by component type index; a non-null entry runs in Set after the type's own OnAdded
    /// callback.
    /// </summary>
    protected internal ComponentReactiveCallbackInvoker[] _ComponentSignalsOnAdded;
    /// <summary>
    /// Indexed by component type index; a non-null entry runs before the type's own OnRemoved
    /// callback when a component is removed.
    /// </summary>
    protected internal ComponentReactiveCallbackInvoker[] _ComponentSignalsOnRemoved;
    protected internal EntityPrototypeMaterializedCallbackInvoker _SignalOnEntityPrototypeMaterialized;
    public delegate void ComponentReactiveCallbackInvoker(Quantum.EntityRef entity, void* componentData);
    public delegate void EntityPrototypeMaterializedCallbackInvoker(Quantum.EntityRef entity, Quantum.EntityPrototypeRef entityPrototype);
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    protected Quantum.Allocator.Heap* _heap;
    /// <summary>
    /// Allocator wrapper over _heap, used for the destroy and removal lists and by the ResolveList,
    /// ResolveDictionary and ResolveHashCollection lookups.
    /// </summary>
    Quantum.Allocator.FrameHeap _trackedHeap;
    public FrameBaseUnsafe Unsafe;


    
    /// <summary>
    /// Writes a nested dump of every slot below _usedCount, including reserved slot 0, and lists
    /// the components of each active slot. With printComponentsChecksum set, each component is
    /// serialized on its own into a checksum stream, and the resulting checksum is printed beneath
    /// it.
    /// </summary>
    public static void Print(FrameBase r, FramePrinter printer, bool printComponentsChecksum = false) {
      printer.ScopeBegin();
      FrameChecksumerBitStream csb = null;
      FrameSerializer ss = null;
      if (printComponentsChecksum) {
        csb  = new FrameChecksumerBitStream();
        ss = new FrameSerializer(DeterministicFrameSerializeMode.Serialize, r, csb) { Writing = true };
      }

      for (int i = 0; i < r._usedCount; i += 1) {
        var info = r._info + i;
        // The sign bit of Version is the active flag. Slot 0 holds Int32.MaxValue, whose sign bit
        // is clear, so it prints as inactive.
        bool isActive =   (info->Ref.Version & Int32.MinValue) == Int32.MinValue;
        printer.LineBegin($"Entity #{i}");

        if (isActive) {
          printer.LineEnd();
        } else {
          printer.LineEnd(" <INACTIVE>");
        }

        printer.ScopeBegin();
        printer.AddPointer($"Info", r._info + i);

        if (isActive) {
          // components
          printer.AddLine("Components: ");
          printer.ScopeBegin();
          for (Int32 cindex = COMPONENT_START_INDEX; cindex < r._componentBuffersLength; cindex++) {
            if (r.Has(info->Ref, cindex)) {
              void* ptr = r._componentBuffers[cindex].GetDataPointer(info->Ref);
              printer.AddPointer(ComponentTypeId.Type[cindex].Name, ptr, ComponentTypeId.Type[cindex]);

              if (printComponentsChecksum) {
                // Resetting the checksum and the serializer before each component limits every
                // printed checksum to that one component.
                csb.Checksum = 0;
                ss.Reset();
                ComponentTypeId.Callbacks[cindex].Serialize(ptr, ss);

                printer.ScopeBegin();
                  printer.AddLine($"<Checksum>: {csb.Checksum}");
                printer.ScopeEnd();
              }
            }
          }
          printer.ScopeEnd();
        }
        printer.ScopeEnd();
      }

      printer.ScopeEnd();
    }

    /// <summary>
    /// Makes to a copy of from in four steps: capacities are matched first, then the entity arrays
    /// and the sparse table are copied as raw bytes. Next each component buffer is copied through
    /// to's allocator, and finally the slot counters are taken over. Both frames need the same
    /// component type count, since the sparse layout depends on it.
    /// </summary>
    public static void Copy(FrameBase to, FrameBase from) {
      Assert.Check(from._componentBuffersLength == to._componentBuffersLength);

      Profiling.HostProfiler.Start("Copy Entity Info");
      // ChangeCapacity may grow or shrink here, so the raw copies below move exactly
      // from._capacity slots.
      if (to._capacity != from._capacity) {
        to.ChangeCapacity(from._capacity);
      }
      Assert.Check(to._capacity == from._capacity);

      Native.Utils.Copy(to._info, from._info, sizeof(EntityInfo) * from._capacity);
      Native.Utils.Copy(to._componentMasks, from._componentMasks, sizeof(ComponentSet) * from._capacity);
      // Sparse entries are UInt16, hence 2 bytes per slot per component type; 1024 slots and 10
      // types copy 20480 bytes.
      Native.Utils.Copy(to._sparse, from._sparse, 2 * from._capacity * from._componentBuffersLength);
      Profiling.HostProfiler.End();

      Profiling.HostProfiler.Start("Copy Component Data");
      for (int i = 1; i < to._componentBuffersLength; ++i) {
        ComponentDataBuffer.Copy(to.Context.Allocator, to._componentBuffers + i, from._componentBuffers + i);
      }
      Profiling.HostProfiler.End();


      // Copied last so that the counters match the arrays just copied, including the free list
      // chained through _info.
      to._usedCount = from._usedCount;
      to._freeCount = from._freeCount;
      to._freeHead = from._freeHead;
    }

    /// <summary>
    /// Allocates and zeroes all per-slot arrays at the configured capacity and creates one
    /// ComponentDataBuffer per component type. Slot 0 is reserved, so _usedCount starts at 1 and
    /// the free list starts empty.
    /// </summary>
    protected static void Initialize(FrameBase f, EntitiesConfig config) {
      f._usedCount = 1;
      f._freeCount = 0;
      f._freeHead = 0;
      // Floored at 32 so at least one full mask word is covered; a DefaultEntityCapacity of 1024
      // is kept as is.
      f._capacity = Math.Max(COMPONENT_MASK_WORD_BITSIZE, config.DefaultEntityCapacity);
      f._capacityActual = f._capacity;


      f._componentMasks = (ComponentSet*)f.Context.Allocator.AllocAndClear(sizeof(ComponentSet) * f._capacity);

      // The pending destroy and component-removal lists start at a quarter of the capacity: 256
      // for 1024 slots.
      f.FrameMetaData->_entityDestroyList.Allocate<EntityRef, global::Quantum.Allocator.FrameHeap>(f._trackedHeap, f._capacity >> 2, 4);
      f.FrameMetaData->_componentRemovalList.Allocate<ComponentReference, global::Quantum.Allocator.FrameHeap>(f._trackedHeap, f._capacity >> 2, 4);

      // The byte size is rounded up to whole 64-bit words, so 1024 slots take 128 bytes and 100
      // slots take 16.
      f._culled = (Int64*)f.Context.Allocator.AllocAndClear(RoundToCulledByteSize(f._capacity));


      f._info = (EntityInfo*)f.Context.Allocator.AllocAndClear(sizeof(EntityInfo) * f._capacity);
      // Slot 0 gets Int32.MaxValue as its version. That value has the active bit clear and differs
      // from version 0, so a default EntityRef (index 0, version 0) fails Exists.
      f._info[0].Ref.Version = Int32.MaxValue;

      // The component type count comes from the static ComponentTypeId table, so every frame
      // initialized from that table gets the same layout.
      f._componentBuffersLength = ComponentTypeId.Type.Length;
      f._componentBuffers = (ComponentDataBuffer*)f.Context.Allocator.AllocAndClear(sizeof(ComponentDataBuffer) * f._componentBuffersLength);
      for (var index = COMPONENT_START_INDEX; index < f._componentBuffersLength; index++) {
        f._componentBuffers[index] = ComponentDataBuffer.Create(f.Context.Allocator, config, ComponentTypeId.Type[index], ComponentTypeId.Size[index], ComponentTypeId.Flags[index]);
      }

      // The slice for index 0 is allocated too but left unused, since buffers start at
      // COMPONENT_START_INDEX.
      var sparseSize = sizeof(UInt16) * f._capacity * f._componentBuffersLength;
      f._sparse = (UInt16*)f.Context.Allocator.AllocAndClear(sparseSize);

      for (Int32 i = COMPONENT_START_INDEX; i < f._componentBuffersLength; ++i) {
        // Each buffer holds a pointer into the shared sparse table and the slice length.
        // ChangeCapacity passes new slices to the buffers through ChangeEntityCapacity whenever
        // the layout moves.
        f._componentBuffers[i]._sparse = f._sparse + (i * f._capacity);
        f._componentBuffers[i]._sparseCapacity = f._capacity;
      }
    }
    /// <summary>
    /// Zeroes the whole culled bitset, rounded up to full words.
    /// </summary>
    public void ClearCulledState() {
      Native.Utils.Clear(_culled, RoundToCulledByteSize(_capacity));
    }
    /// <summary>
    /// Returns the entity's culled bit, treating an entity that fails Exists as culled. For index
    /// 70 the bit is bit 6 of word 1.
    /// </summary>
    public Boolean IsCulled(EntityRef entityRef) {
      if (Exists(entityRef)) {
        return (_culled[entityRef.Index / CULLED_WORD_BIT_SIZE] & (1L << (entityRef.Index % CULLED_WORD_BIT_SIZE))) != 0;
      }
      else {
        return true; // an entity that does not exist is considered culled
      }
    }


    /// <summary>
    /// Casting to UInt32 folds the negative-index check into the upper bound, because a negative
    /// Index becomes a huge unsigned value. Versions must match in full, active bit included, so a
    /// ref carrying an older version of the slot fails.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Boolean Exists(EntityRef entityRef) {
      return (UInt32)entityRef.Index < (UInt32)_capacity && _info[entityRef.Index].Ref.Version == entityRef.Version;
    }

    /// <summary>
    /// The stride assertion catches a T whose size differs from the size registered for its
    /// component id.
    /// </summary>
    public ComponentIterator<T> GetComponentIterator<T>() where T : unmanaged, IComponent {
      var componentBuffer = _componentBuffers + ComponentTypeId<T>.Id;
      Assert.Check(componentBuffer->Stride == sizeof(T));
      return new ComponentIterator<T>(this, componentBuffer);
    }

    internal ComponentBlockIterator<T> GetComponentBlockIterator<T>() where T : unmanaged, IComponent {
      var componentBuffer = _componentBuffers + ComponentTypeId<T>.Id;
      Assert.Check(componentBuffer->Stride == sizeof(T));
      return new ComponentBlockIterator<T>(this, componentBuffer);
    }
    
    /// <summary>
    /// Leaves an existing component untouched and reports ComponentAlreadyExists. Otherwise it
    /// writes through Set, so the added callbacks fire as usual.
    /// </summary>
    public AddResult Add<T>(EntityRef entity, T value) where T : unmanaged, IComponent {
      if ((UInt32)entity.Index < (UInt32)_capacity && _info[entity.Index].Ref.Version == entity.Version) {
        if (Has(entity, ComponentTypeId<T>.Id)) {
          return AddResult.ComponentAlreadyExists;
        }

        Set(entity, value);
        return AddResult.ComponentAdded;
      }

      return AddResult.EntityDoesNotExist;
    }

    /// <summary>
    /// Writes the value into the buffer first and only then updates the mask, so the added callback
    /// and the signal both read the new data through the buffer pointer. Setting a component that
    /// is already present just overwrites it and returns ComponentUpdated without any callbacks.
    /// </summary>
    public SetResult Set<T>(EntityRef entity, T value) where T : unmanaged, IComponent {
      if (!Exists(entity)) {
        return SetResult.EntityDoesNotExist;
      }

      int cindex = ComponentTypeId<T>.Id;
      var dataBuffer = _componentBuffers + cindex;
      var mask = _componentMasks + entity.Index;

      bool addedNew = false;

      dataBuffer->Set(Context.Allocator, entity, value);

      // The assignment records whether the bit was missing before; only a first insertion fires
      // OnAdded and then the per-frame signal.
      if (addedNew = !mask->IsSet(cindex)) {
        mask->Add(cindex);
        // handle callback
        if (ComponentTypeId.Callbacks[cindex].OnAdded != null) {
          ComponentTypeId.Callbacks[cindex].OnAdded(this, entity, dataBuffer->GetDataPointer(entity));
        }
        if (_ComponentSignalsOnAdded[cindex] != null) {
          _ComponentSignalsOnAdded[cindex](entity, dataBuffer->GetDataPointer(entity));
        }
      } else {
        Assert.Check(_componentMasks[entity.Index].IsSet(cindex));
      }

      return addedNew ? SetResult.ComponentAdded : SetResult.ComponentUpdated;
    }

    /// <summary>
    /// Throws InvalidOperationException for a missing entity. It checks only the entity, leaving
    /// the component's presence to the buffer's GetDataPointer.
    /// </summary>
    internal T* GetPointer<T>(EntityRef entityRef) where T : unmanaged, IComponent {
      CheckExistsAndThrowIfNot(entityRef);
      return (T*)_componentBuffers[ComponentTypeId<T>.Id].GetDataPointer(entityRef);
    }

    /// <summary>
    /// Returns true only when the entity exists and its mask holds the bit. The index has to be a
    /// real component index from 1 up, as the assertion requires.
    /// </summary>
    public Boolean Has(EntityRef entityRef, Int32 componentIndex) {
      Assert.Check(componentIndex > 0 && componentIndex < ComponentTypeId.Type.Length);
      if ((UInt32)entityRef.Index < (UInt32)_capacity && _info[entityRef.Index].Ref.Version == entityRef.Version) {
        if (_componentMasks[entityRef.Index].IsSet(componentIndex)) {
          return true;
        }
      }

      return false;
    }

    public Boolean Has<T>(EntityRef entityRef) where T : unmanaged, IComponent {
      return Has(entityRef, ComponentTypeId<T>.Id);
    }

    /// <summary>
    /// Removal is two-phase. The buffer marks the data pending, the removal signals run with a
    /// pointer to it, and the mask bit is cleared so Has reports false at once. The reference is
    /// then queued in the frame's removal list for CommitAllCommands. If the entity or component is
    /// absent, it returns false without callbacks.
    /// </summary>
    internal Boolean RemoveComponentIndexUnchecked(EntityRef entityRef, Int32 componentIndex) {
      Assert.Check(componentIndex > 0 && componentIndex < ComponentTypeId.Type.Length);
      if (Has(entityRef, componentIndex)) {
        _componentBuffers[componentIndex].RemovalPending(entityRef);

        // manual callback on remove
        ComponentRemoveSignals(entityRef, componentIndex);

        _componentMasks[entityRef.Index].Remove(componentIndex);
        var componentRemovePending = new ComponentReference(entityRef, componentIndex);
        // The removal list is a hash collection keyed by the reference's hash code.
        QHashCollection.Add(_trackedHeap, FrameMetaData->_componentRemovalList.GetCurrentQHashCollection<ComponentReference, global::Quantum.Allocator.FrameHeap>(_trackedHeap), componentRemovePending, (UInt32)componentRemovePending.GetHashCode());

        return true;
      }
      return false;
    }

    /// <summary>
    /// Remove&lt;T&gt; and the Type overload both go through RemoveComponentIndexUnchecked and
    /// differ only in how the index is found.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Boolean Remove<T>(EntityRef entityRef) where T : unmanaged, IComponent {
      return RemoveComponentIndexUnchecked(entityRef, ComponentTypeId<T>.Id);
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Boolean Remove(EntityRef entityRef, Type componentType) {
      return RemoveComponentIndexUnchecked(entityRef, ComponentTypeId.GetComponentIndex(componentType));
    }

    /// <summary>
    /// Pending component removals are committed before pending entity destructions.
    /// </summary>
    internal void CommitAllCommands() {
      CommitRemoves();
      CommitDestroys();
    }

    /// <summary>
    /// Re-lays all per-slot storage for a new capacity, with three cases. Growing within
    /// _capacityActual reuses memory left over from an earlier shrink, and growing beyond it
    /// reallocates. Shrinking keeps the allocation, narrows the sparse stride and clears the
    /// cut-off tail. An equal capacity does nothing.
    /// </summary>
    void ChangeCapacity(Int32 newCapacity) {
      // if its attempting to change capacity, then it's possible there is room to expand
      if (_capacity < newCapacity) {
        // After a shrink, memory for up to _capacityActual slots is still present, so only the
        // sparse slices need a wider stride.
        if (_capacityActual >= newCapacity) {
          Assert.Check(_capacityActual > 0);
          Assert.Check(_capacity != _capacityActual);

          var oldCapacity = _capacity;

          // changeCapacity can be called mupltiple times before an Add()
          // so need to backup capacity before it
          // here, we want to change the capacity but retain the original sparse positions
          // so that data that was already assigned does not move

          UInt16* origSparseBackup = (UInt16*)Context.TempAllocate(2 * oldCapacity * _componentBuffersLength, 8);
          // Old and new slices share the same _sparse array, so the old entries are first backed
          // up to temporary memory. With 3 types growing from 64 to 128 slots, type 1's new slice
          // at 128 covers type 2's old slice at 128 to 192 before type 2 has been read.
          Native.Utils.Copy(origSparseBackup, _sparse, 2 * oldCapacity * _componentBuffersLength);

          _capacity = newCapacity;

          for (int i = COMPONENT_START_INDEX; i < _componentBuffersLength; i++) {
            _componentBuffers[i].ChangeEntityCapacity(origSparseBackup + (i * oldCapacity), oldCapacity, _sparse + (i * newCapacity), newCapacity);
          }
        }
        else {
          // Here the allocated size equals the laid-out size, so each per-slot array has to be
          // reallocated.
          Assert.Check(_capacity == _capacityActual);

          var oldCapacity = _capacity;

          // The culled bits are copied into a fresh zeroed block, so the bits for the new slots
          // start clear.
          Int64* culledNew = (Int64*)Context.Allocator.AllocAndClear(RoundToCulledByteSize(newCapacity));
          Native.Utils.Copy(culledNew, _culled, RoundToCulledByteSize(_capacity));

          // Info and masks are grown through the allocator's Expand with their old and new byte
          // sizes, and the pointers are reassigned from its result.
          _info = (EntityInfo*)Context.Allocator.Expand(_info, sizeof(EntityInfo) * _capacity, sizeof(EntityInfo) * newCapacity);
          _componentMasks = (ComponentSet*)Context.Allocator.Expand(_componentMasks, sizeof(ComponentSet) * _capacity, sizeof(ComponentSet) * newCapacity);

          _capacity = newCapacity;
          _capacityActual = newCapacity;

          // The sparse table moves to a fresh block; each buffer carries its slice from the old
          // stride to the new one.
          var newSparseSize = sizeof(UInt16) * _capacity * _componentBuffersLength;
          var newSparse = (UInt16*)Context.Allocator.AllocAndClear(newSparseSize);
          for (int i = COMPONENT_START_INDEX; i < _componentBuffersLength; i++) {
            _componentBuffers[i].ChangeEntityCapacity(_sparse + (i * oldCapacity), oldCapacity, newSparse + (i * newCapacity), newCapacity);
          }

          // The old blocks are freed only after every buffer has moved its entries out of them.
          Context.Allocator.Free(_culled);
          _culled = culledNew;

          Context.Allocator.Free(_sparse);
          _sparse = newSparse;
        }
      }
      else if (_capacity > newCapacity) {
        // shrinking is easier - nothing has to be moved or expanded
        var originalCapacity = _capacity;
        // Slots from newCapacity up to the old capacity are cut off. Going from 1024 to 512 leaves
        // 512 slots whose info records, culled bits, sparse tail and masks are zeroed below.
        var overhangCapacity = originalCapacity - newCapacity;

        // ChangeCapacity does not change origSparse, only updates the stride
        _capacity = newCapacity;
        // Each new slice ends at or before the start of the next type's old slice, because (i+1) *
        // newCapacity is at most (i+1) * originalCapacity. Processing types in ascending order
        // therefore never overwrites a slice still to be read.
        int i = COMPONENT_START_INDEX;
        for (; i < _componentBuffersLength; i++) {
          _componentBuffers[i].ChangeEntityCapacity(_sparse + (i * originalCapacity), originalCapacity, _sparse + (i * newCapacity), newCapacity);
        }

        Native.Utils.Clear(_info + _capacity, (sizeof(EntityInfo) * overhangCapacity));

        var oldLength = RoundToCulledByteSize(originalCapacity);
        var newLength = RoundToCulledByteSize(newCapacity);
        // Culled bytes are cleared from the rounded new length to the rounded old length; going
        // from 1024 to 512 slots clears bytes 64 up to 128.
        Native.Utils.Clear((Byte*)_culled + newLength, oldLength - newLength);

        // also remove the now outside of the valid capacity marked as free sparse area.
        Native.Utils.Clear(_sparse + _capacity * _componentBuffersLength, 2 * overhangCapacity * _componentBuffersLength);

        // also clear out the bitset in change capacity to keep the non-existing entities from
        // counting as actual entities
        Native.Utils.Clear(_componentMasks + _capacity, sizeof(ComponentSet) * overhangCapacity);
      }
    }

    /// <summary>
    /// Creates an entity and fills its components from the prototype's container. It then runs the
    /// container's materialized listeners and finally the frame-wide materialized signal, in that
    /// order.
    /// </summary>
    public EntityRef Create(EntityPrototype prototype) {
      var entityRef = Create();
      var prototypeRef = EntityPrototypeRef.FromPrototypeAsset(prototype);
      MaterializePrototypeInternal(entityRef, prototype.Container, prototypeRef, null, null);
      // If any listeners are registered: invoke them:
      if (prototype.Container.HasAnyListeners) {
        // Separate function is easier to inline and can cache the listeners.
        InvokeEntityPrototypeMaterializedListeners(entityRef, prototype.Container, prototypeRef);
      }
      _SignalOnEntityPrototypeMaterialized?.Invoke(entityRef, prototypeRef);
      return entityRef;
    }


    /// <summary>
    /// Creates one entity per container up front, so that materializing any of them can link to any
    /// other through entityRefs. Each entity then gets a MapEntityLink holding its array position.
    /// Listeners run only after every entity is materialized, and the frame signal follows for each
    /// entity in array order.
    /// </summary>
    public void Create(EntityPrototypeContainer[] prototypes, Map parentAsset) {
      // Preallocate refs to all entities; new entities may point to other entities if they are linked.
      // Could do a proper resolve on mapRef.Index and mapRef.ComponentIndex instead.
      var entityRefs = new EntityRef[prototypes.Length];
      for (int i = 0; i < prototypes.Length; ++i) {
        entityRefs[i] = Create();
      }
      // Collects whether any container has listeners, so the listener pass is skipped entirely
      // when none do.
      bool invokeListeners = false;
      for (int i = 0; i < prototypes.Length; ++i) {
        MaterializePrototypeInternal(entityRefs[i], prototypes[i], EntityPrototypeRef.FromMasterAsset(parentAsset, i), entityRefs, null);
        // Added after materializing and through Add, so a MapEntityLink already set by the
        // prototype is kept rather than replaced.
        Add(entityRefs[i], new MapEntityLink { Index = i });
        invokeListeners |= prototypes[i].HasAnyListeners;
      }
      // No need to go over all prototypes and check HasAnyListeners again,
      // That check is done inside InvokeEntityPrototypeMaterializedListeners.
      // Easier to inline and can cache the listeners.
      if (invokeListeners) {
        for (int i = 0; i < prototypes.Length; ++i) {
          if (prototypes[i].HasAnyListeners) {
            InvokeEntityPrototypeMaterializedListeners(entityRefs[i], prototypes[i], EntityPrototypeRef.FromMasterAsset(parentAsset, i));
          }
        }
      }

      if (_SignalOnEntityPrototypeMaterialized != null) {
        for (int i = 0; i < prototypes.Length; ++i) {
          _SignalOnEntityPrototypeMaterialized(entityRefs[i], EntityPrototypeRef.FromMasterAsset(parentAsset, i));
        }
      }
    }

    /// <summary>
    /// Overwrites all components of the Entity to have the values as defined by the prototype. Removes components that are not defined in the prototype (if present).
    /// </summary>
    public SetResult Set(EntityRef entity, EntityPrototype prototype, out ComponentSet overwrittenComponents) {
      // A missing entity gets EntityDoesNotExist and an empty overwritten set, with no listeners
      // or signal. Otherwise the caller receives the set the materializer writes through the
      // pointer, and the result is ComponentAdded when the materializer returns true.
      if (Exists(entity) == false) {
        overwrittenComponents = default;
        return SetResult.EntityDoesNotExist;
      }

      var prototypeRef = EntityPrototypeRef.FromPrototypeAsset(prototype);

      ComponentSet overwritten = default;
      var addedNew = MaterializePrototypeInternal(entity, prototype.Container, prototypeRef, null, &overwritten);
      overwrittenComponents = overwritten;

      // If any listeners are registered: invoke them:
      if (prototype.Container.HasAnyListeners) {
        // Separate function is easier to inline and can cache the listeners.
        InvokeEntityPrototypeMaterializedListeners(entity, prototype.Container, prototypeRef);
      }

      _SignalOnEntityPrototypeMaterialized?.Invoke(entity, prototypeRef);


      return addedNew ? SetResult.ComponentAdded : SetResult.ComponentUpdated;
    }

    /// <summary>
    /// Calls OnEntityPrototypeMaterialized on each prototype component that implements the listener
    /// interface, in the container's component order.
    /// </summary>
    private void InvokeEntityPrototypeMaterializedListeners(EntityRef entity, EntityPrototypeContainer container, EntityPrototypeRef prototypeRef) {
      Assert.Check(container.HasAnyListeners);
      var components = container.Components;
      for (int i = 0; i < components.Length; ++i) {
        var listener = components[i] as IEntityPrototypeMaterializedListener;
        if (listener != null) {
          listener.OnEntityPrototypeMaterialized(this, entity, prototypeRef);
        }
      }
    }

    /// <summary>
    /// Pops a slot from the free list when one exists; otherwise it takes the next never-used slot,
    /// doubling capacity when all slots are in use, for example from 1024 to 2048. Either way the
    /// version counter is bumped and the active bit set, so refs to an earlier occupant of the slot
    /// stop matching until the 31-bit counter wraps.
    /// </summary>
    public EntityRef Create() {
      Int32 index;
      EntityInfo* entityInfo;

      // attempt to reclaim a dead slot
      if (_freeHead != 0) {
        index = _freeHead;
        entityInfo = _info + index;

        // reset usedSlot to the next free slot
        _freeHead = entityInfo->Ref.Index;
        // While a slot is free, its Ref.Index holds the next free slot, so this advances the list
        // head.
        _freeCount--;

      }
      // otherwise, bump the entity tail, and expand if needed
      else {
        if (_usedCount == _capacity) {
          int newCap = _capacity * 2;
          ChangeCapacity(newCap);
        }

        Assert.Check(_usedCount < _capacity);
        index = _usedCount++;
        entityInfo = _info + index;
        Assert.Check(index < _capacity);
      }

      // write new index, and flip the active bit.
      entityInfo->Ref.Index = index;
      // A slot being handed out must not still carry the active flag, which would make Version
      // negative.
      Assert.Check(entityInfo->Ref.Version >= 0);
      // The counter is incremented within 31 bits, and the sign bit then marks the slot active. A
      // fresh slot with version 0 becomes 1 | Int32.MinValue, and a version of Int32.MaxValue
      // wraps to 0 before the flag is added.
      entityInfo->Ref.Version = (entityInfo->Ref.Version + 1) & Int32.MaxValue;
      entityInfo->Ref.Version |= Int32.MinValue;

      // A reused slot must have had its mask emptied before it went onto the free list.
      Assert.Check(_componentMasks[index].IsEmpty);

      // return a reference to the entity
      return entityInfo->Ref;
    }

    /// <summary>
    /// Invokes the frame's removal signal before the type's OnRemoved callback, the reverse of the
    /// order Set uses for additions; both receive the component's data pointer.
    /// </summary>
    void ComponentRemoveSignals(EntityRef entity, int componentIndex) {
      if (_ComponentSignalsOnRemoved[componentIndex] != null) {
        _ComponentSignalsOnRemoved[componentIndex](entity, _componentBuffers[componentIndex].GetDataPointer(entity));
      }
      if (ComponentTypeId.Callbacks[componentIndex].OnRemoved != null) {
        ComponentTypeId.Callbacks[componentIndex].OnRemoved(this, entity, _componentBuffers[componentIndex].GetDataPointer(entity));
      }

    }

    /// <summary>
    /// Same test as Exists, inlined here; on failure it throws an InvalidOperationException naming
    /// the ref.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    void CheckExistsAndThrowIfNot(EntityRef entityRef) {
      if ((UInt32)entityRef.Index >= (UInt32)_capacity || _info[entityRef.Index].Ref.Version != entityRef.Version) {
        throw new InvalidOperationException($"{entityRef} does not exist");
      }
    }
    /// <summary>
    /// For internal use only.
    /// </summary>
    internal ComponentDataBuffer* GetDataBuffer<T>() where T : unmanaged, IComponent {
      // Returns the buffer for T; the stride assertion catches a T whose size differs from the
      // registered component.
      var result = _componentBuffers + ComponentTypeId<T>.Id;
      Assert.Check(result->Stride == sizeof(T));
      return result;
    }


    /// <summary>
    /// For internal use only.
    /// </summary>
    internal ComponentDataBuffer* GetDataBuffer(int index) {
      // The unsigned comparison rejects negative indices as well as those past the buffer count;
      // index 0 passes even though its buffer holds no component.
      Assert.Check((UInt64)index < (UInt64)_componentBuffersLength);
      return _componentBuffers + index;
    }

    /// <summary>
    /// Bytes needed for a culled bitset of size bits, in whole 8-byte words.
    /// </summary>
    static Int32 RoundToCulledByteSize(Int32 size) {
      return RoundToCulledWordCount(size) * CULLED_WORD_BYTE_SIZE;
    }

    /// <summary>
    /// Ceiling division by 64: a size of 64 gives 1 word and 65 gives 2.
    /// </summary>
    static Int32 RoundToCulledWordCount(Int32 size) {
      return (size + CULLED_WORD_BIT_SIZE - 1) / CULLED_WORD_BIT_SIZE;
    }

    public FrameContext Context {
      get {
        return _context;
      }
    }

    public global::Quantum.Allocator.Heap* Heap {
      get {
        return _heap;
      }
    }

    public global::Quantum.Allocator.FrameHeap TrackedHeap {
      get {
        return _trackedHeap;
      }
    }

 

    /// <summary>
    /// Component memory counts whole blocks times block capacity times stride, so partly used
    /// blocks count in full. Entity memory adds the info array, 2 bytes per slot and the rounded
    /// culled bitset. EntityCount is the slots ever handed out minus the slots on the free list.
    /// </summary>
    public Stats GetMemoryStats() {
      var componentMemory = 0;

      for (int i = COMPONENT_START_INDEX; i < _componentBuffersLength; ++i) {
        var buf = _componentBuffers + i;
        componentMemory += buf->_blocksListCount * buf->_blockCapacity * buf->_stride;
      }

      var entityMemory = componentMemory + _capacity * sizeof(EntityInfo);
      // Counts 2 bytes per slot, matching a single UInt16 entry per slot.
      entityMemory += _capacity * 2; // entity guards
      entityMemory += RoundToCulledByteSize(_capacity);

      return new Stats {
        HeapStats = Quantum.Allocator.Heap.GetStats(_heap),
        EntityCount = _usedCount - _freeCount,
        EntityTotalMemory = entityMemory,
      };
    }
    /// <summary>
    /// Turns a heap Ptr into a collection header through the tracked heap; the three resolvers
    /// differ only in the cast.
    /// </summary>
    internal QListInternal* ResolveList(Ptr ptr) {
      return (global::Quantum.Collections.QListInternal*)_trackedHeap.Void(ptr);
    }
    internal QDictionaryInternal* ResolveDictionary(Ptr ptr) {
      return (global::Quantum.Collections.QDictionaryInternal*)_trackedHeap.Void(ptr);
    }
    internal QHashCollection* ResolveHashCollection(Ptr ptr) {
      return (global::Quantum.Collections.QHashCollection*)_trackedHeap.Void(ptr);
    }

    /// <summary>
    /// Start-of-simulation order: first the tracked heap is checked to belong to this frame, then
    /// the context's temporary allocations are reset and the tracked per-frame allocations freed.
    /// Pending removes and destroys are committed when the mode says so, culling is cleared, and
    /// both physics engines begin. Any commit here happens before the physics begin calls.
    /// </summary>
    public void OnFrameSimulateBegin() {
      _trackedHeap.AssertTrackingFrameHeap(this);
      Context.TempReset();
      FrameMetaData->FreeAllTrackedInternal(this);
      if (CommitCommandsMode == CommitCommandsModes.OnFrameSimulationBegin) {
        CommitAllCommands();
      }
      ClearCulledState();
      Context.Physics2D.OnFrameSimulationBegin(this);
      Context.Physics3D.OnFrameSimulationBegin(this);
    }

    /// <summary>
    /// Commits pending commands only when the mode is OnFrameSimulationEnd, and does so before both
    /// physics engines end their frame.
    /// </summary>
    public void OnFrameSimulateEnd() {
      if (CommitCommandsMode == CommitCommandsModes.OnFrameSimulationEnd) {
        CommitAllCommands();
      }
      Context.Physics2D.OnFrameSimulationEnd();
      Context.Physics3D.OnFrameSimulationEnd();
    }

    /// <summary>
    /// Adds T with its default value and returns the same results as the two-argument Add.
    /// </summary>
    public AddResult Add<T>(EntityRef entity) where T : unmanaged, IComponent {
      return Add<T>(entity, default);
    }

    /// <summary>
    /// Shortcut for FindAssetInternal(guid, true)
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public T FindAsset<T>(AssetGuid guid) where T : AssetObject {
      return FindAssetInternal<T>(guid, true);
    }
    /// <summary>
    /// Finds an AssetObject in the dynamic or static asset database and returns it if it is of the expected type.
    /// Logs a warning and returns null if the asset is missing or of another type.
    /// </summary>
    /// <param name="guid">Guid of the asset to find</param>
    /// <param name="isMainThread">true if called from main thread (i.e. commands); false if called from other threads (i.e. Init system)</param>
    internal T FindAssetInternal<T>(AssetGuid guid, bool isMainThread) where T : AssetObject {

      // An invalid guid returns null without logging, unlike a guid that is not found or has the
      // wrong type.
      if (guid.IsValid == false) {
        return null;
      }

      // Find the asset in the dynamic or static database
      AssetObject assetObject;
      // Dynamic guids are looked up only in this frame's dynamic store; other guids go only to the
      // shared AssetDB, with the thread flag passed through.
      if (guid.IsDynamic) {
        assetObject = _dynamicAssetDB.FindAsset(guid);
      } else {
        assetObject = Context.AssetDB.FindAsset(guid, isMainThread);
      }

      if (assetObject == null) {
        LogAssetNotFound(guid, typeof(T));
        return null;
      }
      // The object must be instantiable to the expected type
      // expected type is always provided explicitly as generic argument, instead of implicitly with "is" or "as", to support
      // returning "INTERFACE"-typed assets
      var expectedAssetObject = assetObject as T;
      if (expectedAssetObject != null) {
        return expectedAssetObject;
      }

      LogAssetTypeMismatch(guid, typeof(T), assetObject.GetType());
      return null;
    }

    static void LogAssetNotFound(AssetGuid guid, Type assetType) {
      Log.Warn($"Unable to find asset {guid} ({assetType.FullName})");
    }

    static void LogAssetTypeMismatch(AssetGuid guid, Type expectedType, Type assetType) {
      Log.Warn($"Asset {guid} type mismatch: expected {expectedType.FullName}, got {assetType.FullName}");
    }
    /// <summary>
    /// Replaces the tracked heap with a new wrapper over the same _heap using the given tracker;
    /// the constructor starts with a disabled tracker.
    /// </summary>
    internal void InitTrackedHeap(Quantum.Allocator.IHeapAllocationTracker tracker) {
      _trackedHeap = new global::Quantum.Allocator.FrameHeap(_heap, tracker);
    }
  }
}
namespace Quantum.Core {
  using System;
  using Photon.Deterministic;
  using Quantum;
  public unsafe abstract partial class FrameBase : DeterministicFrame {
    public partial class Culling {
      /// <summary>
      /// Handles filled in by RegisterDelegate for the 2D and 3D culling delegates.
      /// </summary>
      Task.TaskDelegateHandle _cull2DTask;
      Task.TaskDelegateHandle _cull3DTask;
      /// <summary>
      /// Allocated zeroed from the context's allocator, so both slice indexers start at zero;
      /// Dispose frees it.
      /// </summary>
      CullingData*       _data;
      /// <summary>
      /// Registers the two culling delegates with the context's task system under their names,
      /// storing the handles in the fields above.
      /// </summary>
      internal Culling(FrameContext context) {
        _data = context.Allocator.AllocAndClear<CullingData>();
        context.TaskContext.RegisterDelegate(Task_CullTransform2D, "PredictionCulling.2D", ref _cull2DTask);
        context.TaskContext.RegisterDelegate(Task_CullTransform3D, "PredictionCulling.3D", ref _cull3DTask);
      }
      /// <summary>
      /// Frees the culling data through the context allocator passed in and nulls the pointer.
      /// </summary>
      internal void Dispose(FrameContext context) {
        context.Allocator.Free(_data);
        _data = null;
      }
      /// <summary>
      /// Holds one atomic counter each for the 2D and the 3D transform slices.
      /// </summary>
      private struct CullingData {
        public Task.AtomicInt Transform2DSliceIndexer;
        public Task.AtomicInt Transform3DSliceIndexer;
      }
    }
  }
}
