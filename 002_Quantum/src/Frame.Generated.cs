/*
 * Per-frame simulation state: a _globals_ block allocated from the context allocator holds engine
 * and game globals, including player inputs and the RNG, while the Frame class adds configs, a
 * managed player data array, event and signal dispatch, and helpers over the frame heap. The
 * constructor must run its steps in order: allocate the globals, initialize the base, create the
 * physics APIs, fill the globals, then build Events and Signals, which collect handlers from
 * SystemsAll once. Serialization writes the serialized part of the globals and then every live
 * entity's components. The same path feeds checksums, snapshots and Deserialize, so anything it
 * skips affects none of them.
 */
namespace Quantum {
  using System;
  using System.Linq;
  using Photon.Deterministic;
  using Quantum.Collections;
  using Quantum.Core;

  /// <summary>
  /// The frame's global state, allocated once per frame: engine state first, then the game's
  /// globals (Frame.Global).
  /// </summary>
  public unsafe struct _globals_ {
    /// <summary>
    /// Only Map.Id.Value is serialized, so restoring a frame restores which map is referenced, not
    /// the asset itself.
    /// </summary>
    public AssetRefMap Map;
    public FP DeltaTime;
    public NavMeshRegionMask NavMeshRegions;
    public PhysicsSceneSettings PhysicsSettings;
    public RNGSession RngSession;
    public FrameMetaData FrameMetaData;
    public PhysicsEngineState PhysicsState2D;
    public PhysicsEngineState PhysicsState3D;
    /// <summary>
    /// MAX_COUNT inputs of SIZE bytes each, laid out by player index; player 2's input starts at
    /// byte 2 * Input.SIZE.
    /// </summary>
    public fixed Byte input[Input.SIZE * Input.MAX_COUNT];
    public EntityRef ManagersEntity;
    public QBoolean LoadingFinished;
    public QBoolean FrameByFrameActive;

    /// <summary>
    /// Writes or reads the state that the simulation changes; PhysicsSettings is rebuilt from the
    /// SimulationConfig and FrameMetaData only holds this frame's pending removals.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      // Reading and writing share this one sequence of calls, so a field added here must appear in
      // the same position on both sides, or every later value is read from the wrong bytes.
      var p = (_globals_*)ptr;
      serializer.Stream.Serialize(&p->Map.Id.Value);
      FP.Serialize(&p->DeltaTime, serializer);
      // The region mask is written as one 64-bit word through a pointer cast.
      serializer.Stream.Serialize((UInt64*)&p->NavMeshRegions);
      RNGSession.Serialize(&p->RngSession, serializer);
      // Inputs are serialized one slot at a time for every slot up to MAX_COUNT, including slots
      // with no player.
      for (Int32 i = 0; i < Input.MAX_COUNT; ++i) {
        Input.Serialize((Input*)p->input + i, serializer);
      }
      // An EntityRef is written as its Index and then its Version.
      serializer.Stream.Serialize(&p->ManagersEntity.Index);
      serializer.Stream.Serialize(&p->ManagersEntity.Version);
      // QBoolean fields are written through an Int32 pointer cast, so each takes an Int32 in the
      // stream.
      serializer.Stream.Serialize((Int32*)&p->LoadingFinished);
      serializer.Stream.Serialize((Int32*)&p->FrameByFrameActive);
    }
  }

  public unsafe partial class Frame : FrameBase {
    /// <summary>
    /// Points into memory from Context.Allocator. Free releases it and sets the field to null,
    /// after which Global returns null.
    /// </summary>
    _globals_* _globals;
    /// <summary>
    /// Managed array that sits outside _globals_, so player data is neither serialized nor part of
    /// the checksum.
    /// </summary>
    RuntimePlayer[] _playerData = new RuntimePlayer[Input.MAX_COUNT];

    public SimulationConfig SimulationConfig;
    public RuntimeConfig RuntimeConfig;
    /// <summary>
    /// Order matters: signals and component callbacks call systems in this array's order.
    /// </summary>
    public readonly SystemBase[] SystemsAll;
    public readonly FrameEvents Events;
    public readonly FrameSignals Signals;
    /// <summary>
    /// Events raised during the simulation of this frame, in order; the host takes them out.
    /// </summary>
    public readonly EventList EventList = new EventList();

    static Frame() {
      InitStatic();
    }

    public Frame(FrameContextUser context, SystemBase[] systemsAll, DeterministicSessionConfig sessionConfig, RuntimeConfig runtimeConfig, SimulationConfig simulationConfig, FP deltaTime) : base(context) {
      // The configs are stored before anything else because Initialize and
      // InitPhysicsSceneSettings read them.
      SystemsAll       = systemsAll;
      SessionConfig    = sessionConfig;
      RuntimeConfig    = runtimeConfig;
      SimulationConfig = simulationConfig;

      // Globals come first: Initialize keeps its removal lists in FrameMetaData.
      _globals = (_globals_*)context.Allocator.AllocAndClear(sizeof(_globals_));
      Unsafe   = new FrameBaseUnsafe(this);
      Initialize(this, simulationConfig.Entities);
      // Both physics APIs are created after Initialize, with the task context's thread count.
      Physics2D = new Physics2D.PhysicsEngine2D.Api(this, context.TaskContext.ThreadCount);
      Physics3D = new Physics3D.PhysicsEngine3D.Api(this, context.TaskContext.ThreadCount);

      // The map and DeltaTime come from constructor arguments. The RNG is seeded from
      // runtimeConfig.Seed, so frames built with equal seeds draw equal sequences.
      _globals->Map            = runtimeConfig.Map;
      _globals->DeltaTime      = deltaTime;
      _globals->NavMeshRegions = Quantum.NavMeshRegionMask.Default;
      _globals->RngSession     = new RNGSession(runtimeConfig.Seed);
      InitPhysicsSceneSettings(simulationConfig.Physics);

      // Created last because FrameSignals and InitComponentSignals scan SystemsAll, and the events
      // capture this frame.
      Events  = new FrameEvents(this);
      Signals = new FrameSignals(this);
      InitComponentSignals();
    }

    public _globals_* Global => _globals;
    /// <summary>
    /// Points into the globals, so each draw advances RngSession in place. That state is serialized
    /// and so is included in checksums.
    /// </summary>
    public RNGSession* RNG => &_globals->RngSession;
    public Int32 UpdateRate => SessionConfig.UpdateFPS;

    public override CommitCommandsModes CommitCommandsMode => SimulationConfig.Entities.CommitCommandsMode;
    public override PhysicsSceneSettings* PhysicsSceneSettings => &_globals->PhysicsSettings;
    /// <summary>
    /// Looked up with FindAsset on every access rather than cached.
    /// </summary>
    public override Map Map => FindAsset<Map>(_globals->Map.Id);
    public override NavMeshRegionMask* NavMeshRegionMask => &_globals->NavMeshRegions;
    public override FrameMetaData* FrameMetaData => &_globals->FrameMetaData;
    protected override PhysicsEngineState* _physicsState2D => &_globals->PhysicsState2D;
    protected override PhysicsEngineState* _physicsState3D => &_globals->PhysicsState3D;
    public override FP DeltaTime => _globals->DeltaTime;

    public override void Free() {
      // The globals are released before base.Free runs.
      Context.Allocator.Free(_globals);
      _globals = null;
      base.Free();
    }

    void InitPhysicsSceneSettings(PhysicsCommon.Config config) {
      var s = &_globals->PhysicsSettings;
      s->SolverType               = config.SolverType;
      // Iteration counts are cast to UInt16 without a check, so a configured 70000 wraps to 4464.
      s->SolverIterations         = (UInt16)config.SolverIterations;
      s->PositionSolverIterations = (UInt16)config.PositionSolverIterations;
      // The layer matrix holds one collision mask per layer; missing layers collide with nothing.
      for (Int32 i = 0; config.LayerMatrix != null && i < config.LayerMatrix.Length && i < Quantum.PhysicsSceneSettings.LAYER_COUNT; ++i) {
        s->Layers[i] = config.LayerMatrix[i];
      }
      s->PenetrationAllowance       = config.PenetrationAllowance;
      s->PenetrationCorrection      = config.PenetrationCorrection;
      s->MinLinearIntegration       = config.MinLinearIntegration;
      s->MinAngularIntegration      = config.MinAngularIntegration;
      s->SleepTimeSec               = config.SleepTimeSec;
      s->LinearSleepTolerance       = config.LinearSleepTolerance;
      s->AngularSleepToleranceInRad = config.AngularSleepToleranceInRad;
      s->Gravity                    = config.Gravity;
      // GJK and CCD settings are built from the whole config rather than copied field by field.
      s->GJKSettings                = new GJKSettings(config);
      s->CCDSettings                = new CCDSettings(config);
      s->AllowSleeping              = config.AllowSleeping;
      s->UseVerticalTransform       = config.UseVerticalTransform;
      s->UseAngularVelocity         = config.UseAngularVelocity;
      s->UseJoints                  = config.UseJoints;
    }

    internal T AddEvent<T>(T ev) where T : EventBase {
      // Tick is stamped at raise time with this frame's Number.
      ev.Tick = Number;
      EventList.Add(ev);
      return ev;
    }

    // players

    public Input* GetPlayerInput(PlayerRef player) {
      var index = (Int32)player;
      // The unsigned cast makes negative indices fail the check too: -1 becomes 4294967295.
      Assert.Check((UInt32)index < Input.MAX_COUNT, "Player index out of range: {0}", index);
      return (Input*)_globals->input + index;
    }

    /// <summary>
    /// The host writes each player's decoded input here before the frame is simulated.
    /// </summary>
    public void SetPlayerInput(PlayerRef player, Input input) {
      *GetPlayerInput(player) = input;
    }

    public DeterministicCommand GetPlayerCommand(PlayerRef player) {
      return base.GetPlayerCommand((Int32)player);
    }

    /// <summary>
    /// An out-of-range index returns null instead of throwing, and so does a slot that was never
    /// set.
    /// </summary>
    public RuntimePlayer GetPlayerData(PlayerRef player) {
      var index = (Int32)player;
      return (UInt32)index < (UInt32)_playerData.Length ? _playerData[index] : null;
    }

    public void SetPlayerData(PlayerRef player, RuntimePlayer data) {
      // There is no range check here; an index past the array throws IndexOutOfRangeException. The
      // signal fires after the store, so handlers already see the new data through GetPlayerData.
      _playerData[(Int32)player] = data;
      Signals.OnPlayerDataSet(player);
    }

    // assets

    public Boolean TryFindAsset<T>(AssetGuid guid, out T asset) where T : AssetObject {
      // Returns false exactly when the lookup yields null.
      asset = FindAssetInternal<T>(guid, true);
      return asset != null;
    }

    /// <summary>
    /// Every asset reference struct holds its AssetGuid at offset 0.
    /// </summary>
    public Boolean TryFindAsset<TRef, T>(TRef assetRef, out T asset) where TRef : unmanaged, IAssetRef<T> where T : AssetObject {
      return TryFindAsset(*(AssetGuid*)&assetRef, out asset);
    }

    public Boolean TryFindAsset(AssetRefPhysicsData assetRef, out PhysicsData asset) {
      return TryFindAsset(assetRef.Id, out asset);
    }

    public Boolean TryFindAsset(AssetRefPhysicsMaterial assetRef, out PhysicsMaterial asset) {
      return TryFindAsset(assetRef.Id, out asset);
    }

    // collections on the frame heap

    public QList<T> AllocateList<T>(Int32 capacity = DefaultInitialCollectionCapacity) where T : unmanaged {
      return QList<T>.Allocate(TrackedHeap, capacity);
    }

    /// <summary>
    /// The handle is set from the new list through conversion, so both refer to the same
    /// allocation.
    /// </summary>
    public QList<T> AllocateList<T>(out QListPtr<T> ptr, Int32 capacity = DefaultInitialCollectionCapacity) where T : unmanaged {
      var list = AllocateList<T>(capacity);
      ptr = list;
      return list;
    }

    /// <summary>
    /// The handle passed in is the one the caller replaces with the returned list.
    /// </summary>
    public QList<T> AllocateList<T>(QListPtr<T> ptr, Int32 capacity = DefaultInitialCollectionCapacity) where T : unmanaged {
      // The ptr argument is not read and the list it referred to is not freed here; a fresh list
      // is allocated.
      return AllocateList<T>(capacity);
    }

    public QList<T> ResolveList<T>(QListPtr<T> ptr) where T : unmanaged {
      Assert.Check(ptr.Ptr != Ptr.Null, "List is not allocated");
      // The returned QList wraps the existing allocation and does not copy it.
      return new QList<T>(TrackedHeap, ResolveList(ptr.Ptr));
    }

    public Boolean TryResolveList<T>(QListPtr<T> ptr, out QList<T> list) where T : unmanaged {
      // A null handle returns false with a default list instead of tripping the assert in
      // ResolveList.
      if (ptr.Ptr == Ptr.Null) {
        list = default;
        return false;
      }
      list = ResolveList(ptr);
      return true;
    }

    public void FreeList<T>(QListPtr<T> ptr) where T : unmanaged {
      // The items buffer is freed before the list header that holds its pointer. The caller's
      // handle still holds the old pointer afterwards.
      var list = ResolveList(ptr.Ptr);
      if (list->_items.Ptr != Ptr.Null) {
        TrackedHeap.Free(list->_items.Ptr);
      }
      TrackedHeap.Free(ptr.Ptr);
    }

    public QDictionary<K, V> AllocateDictionary<K, V>(Int32 capacity = DefaultInitialCollectionCapacity) where K : unmanaged, IEquatable<K> where V : unmanaged {
      return QDictionary<K, V>.Allocate(TrackedHeap, capacity);
    }

    public QDictionary<K, V> AllocateDictionary<K, V>(out QDictionaryPtr<K, V> ptr, Int32 capacity = DefaultInitialCollectionCapacity) where K : unmanaged, IEquatable<K> where V : unmanaged {
      var dictionary = AllocateDictionary<K, V>(capacity);
      ptr = dictionary;
      return dictionary;
    }

    /// <summary>
    /// The handle passed in is the one the caller replaces with the returned dictionary.
    /// </summary>
    public QDictionary<K, V> AllocateDictionary<K, V>(QDictionaryPtr<K, V> ptr, Int32 capacity = DefaultInitialCollectionCapacity) where K : unmanaged, IEquatable<K> where V : unmanaged {
      return AllocateDictionary<K, V>(capacity);
    }

    public QDictionary<K, V> ResolveDictionary<K, V>(QDictionaryPtr<K, V> ptr) where K : unmanaged, IEquatable<K> where V : unmanaged {
      Assert.Check(ptr.Ptr != Ptr.Null, "Dictionary is not allocated");
      return new QDictionary<K, V>(TrackedHeap, ResolveDictionary(ptr.Ptr));
    }

    public Boolean TryResolveDictionary<K, V>(QDictionaryPtr<K, V> ptr, out QDictionary<K, V> dictionary) where K : unmanaged, IEquatable<K> where V : unmanaged {
      if (ptr.Ptr == Ptr.Null) {
        dictionary = default;
        return false;
      }
      dictionary = ResolveDictionary(ptr);
      return true;
    }

    public void FreeDictionary<K, V>(QDictionaryPtr<K, V> ptr) where K : unmanaged where V : unmanaged {
      var map = ResolveDictionary(ptr.Ptr);
      // The hash storage inside the header is released first, then the header itself.
      QHashCollection.Free<Quantum.Allocator.IFrameHeap>(TrackedHeap, &map->_collection);
      TrackedHeap.Free(ptr.Ptr);
    }

    public QHashSet<T> AllocateHashSet<T>(Int32 capacity = DefaultInitialCollectionCapacity) where T : unmanaged, IEquatable<T> {
      return QHashSet<T>.Allocate(TrackedHeap, capacity);
    }

    public QHashSet<T> AllocateHashSet<T>(out QHashSetPtr<T> ptr, Int32 capacity = DefaultInitialCollectionCapacity) where T : unmanaged, IEquatable<T> {
      var set = AllocateHashSet<T>(capacity);
      ptr = set;
      return set;
    }

    public QHashSet<T> ResolveHashSet<T>(QHashSetPtr<T> ptr) where T : unmanaged, IEquatable<T> {
      Assert.Check(ptr.Ptr != Ptr.Null, "HashSet is not allocated");
      return new QHashSet<T>(TrackedHeap, ResolveHashCollection(ptr.Ptr));
    }

    public Boolean TryResolveHashSet<T>(QHashSetPtr<T> ptr, out QHashSet<T> set) where T : unmanaged, IEquatable<T> {
      if (ptr.Ptr == Ptr.Null) {
        set = default;
        return false;
      }
      set = ResolveHashSet(ptr);
      return true;
    }

    public void FreeHashSet<T>(QHashSetPtr<T> ptr) where T : unmanaged, IEquatable<T> {
      // Goes through ResolveHashSet, so a null handle trips its assert.
      ResolveHashSet(ptr).Free();
    }

    // filters

    public ComponentFilter<T0> Filter<T0>(ComponentSet without = default, ComponentSet any = default) where T0 : unmanaged, IComponent {
      // The default without and any sets are empty, so they exclude and require nothing.
      ComponentSet with = default;
      with.Add<T0>();
      return new ComponentFilter<T0>(this, with, any, without);
    }

    public ComponentFilter<T0, T1> Filter<T0, T1>(ComponentSet without = default, ComponentSet any = default) where T0 : unmanaged, IComponent where T1 : unmanaged, IComponent {
      return new ComponentFilter<T0, T1>(this, ComponentSet.Create<T0, T1>(), any, without);
    }

    public ComponentFilter<T0, T1, T2> Filter<T0, T1, T2>(ComponentSet without = default, ComponentSet any = default) where T0 : unmanaged, IComponent where T1 : unmanaged, IComponent where T2 : unmanaged, IComponent {
      var with = ComponentSet.Create<T0, T1>();
      with.Add<T2>();
      return new ComponentFilter<T0, T1, T2>(this, with, any, without);
    }

    // signals

    T[] SystemsWith<T>() where T : class {
      // Keeps SystemsAll order and builds a new array on each call.
      return SystemsAll.OfType<T>().ToArray();
    }

    void InitComponentSignals() {
      _ComponentSignalsOnAdded   = new ComponentReactiveCallbackInvoker[ComponentTypeId.Type.Length];
      _ComponentSignalsOnRemoved = new ComponentReactiveCallbackInvoker[ComponentTypeId.Type.Length];
      // Finds the generic overload of this method by name. Single throws if there is not exactly
      // one match.
      var init = typeof(Frame).GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single(m => m.Name == nameof(InitComponentSignals) && m.IsGenericMethodDefinition);
      // Invokes the generic overload once for each registered component type; types with no
      // handlers leave their slot null.
      for (Int32 i = COMPONENT_START_INDEX; i < ComponentTypeId.Type.Length; ++i) {
        init.MakeGenericMethod(ComponentTypeId.Type[i]).Invoke(this, null);
      }
      var materialized = SystemsWith<ISignalOnEntityPrototypeMaterialized>();
      if (materialized.Length > 0) {
        // The closure captures the array found now, so systems are matched once, at frame
        // construction.
        _SignalOnEntityPrototypeMaterialized = (entity, prototype) => {
          foreach (var s in materialized) {
            s.OnEntityPrototypeMaterialized(this, entity, prototype);
          }
        };
      }
    }

    void InitComponentSignals<T>() where T : unmanaged, IComponent {
      var added = SystemsWith<ISignalOnComponentAdded<T>>();
      if (added.Length > 0) {
        // The engine passes the component as an untyped pointer, which is cast to T* for the
        // handler.
        _ComponentSignalsOnAdded[ComponentTypeId<T>.Id] = (entity, component) => {
          foreach (var s in added) {
            s.OnAdded(this, entity, (T*)component);
          }
        };
      }
      var removed = SystemsWith<ISignalOnComponentRemoved<T>>();
      if (removed.Length > 0) {
        _ComponentSignalsOnRemoved[ComponentTypeId<T>.Id] = (entity, component) => {
          foreach (var s in removed) {
            s.OnRemoved(this, entity, (T*)component);
          }
        };
      }
    }

    /// <summary>
    /// Calls each signal on every system of SystemsAll that implements it, in system order.
    /// </summary>
    public class FrameSignals {
      readonly Frame _f;
      readonly ISignalOnCollision2D[] _onCollision2D;
      readonly ISignalOnCollision3D[] _onCollision3D;
      readonly ISignalOnCollisionEnter2D[] _onCollisionEnter2D;
      readonly ISignalOnCollisionExit2D[] _onCollisionExit2D;
      readonly ISignalOnMapChanged[] _onMapChanged;
      readonly ISignalOnPlayerDataSet[] _onPlayerDataSet;
      readonly ISignalOnTrigger2D[] _onTrigger2D;
      readonly ISignalOnTrigger3D[] _onTrigger3D;
      readonly ISignalOnTriggerEnter2D[] _onTriggerEnter2D;
      readonly ISignalOnTriggerExit2D[] _onTriggerExit2D;

      /// <summary>
      /// Each handler array is collected once here; every call afterwards iterates the cached
      /// array.
      /// </summary>
      public FrameSignals(Frame f) {
        _f                  = f;
        _onCollision2D      = f.SystemsWith<ISignalOnCollision2D>();
        _onCollision3D      = f.SystemsWith<ISignalOnCollision3D>();
        _onCollisionEnter2D = f.SystemsWith<ISignalOnCollisionEnter2D>();
        _onCollisionExit2D  = f.SystemsWith<ISignalOnCollisionExit2D>();
        _onMapChanged       = f.SystemsWith<ISignalOnMapChanged>();
        _onPlayerDataSet    = f.SystemsWith<ISignalOnPlayerDataSet>();
        _onTrigger2D        = f.SystemsWith<ISignalOnTrigger2D>();
        _onTrigger3D        = f.SystemsWith<ISignalOnTrigger3D>();
        _onTriggerEnter2D   = f.SystemsWith<ISignalOnTriggerEnter2D>();
        _onTriggerExit2D    = f.SystemsWith<ISignalOnTriggerExit2D>();
      }

      public void OnCollision2D(CollisionInfo2D info) {
        foreach (var s in _onCollision2D) s.OnCollision2D(_f, info);
      }
      public void OnCollision3D(CollisionInfo3D info) {
        foreach (var s in _onCollision3D) s.OnCollision3D(_f, info);
      }
      public void OnCollisionEnter2D(CollisionInfo2D info) {
        foreach (var s in _onCollisionEnter2D) s.OnCollisionEnter2D(_f, info);
      }
      public void OnCollisionExit2D(ExitInfo2D info) {
        foreach (var s in _onCollisionExit2D) s.OnCollisionExit2D(_f, info);
      }
      public void OnMapChanged(AssetRefMap previousMap) {
        foreach (var s in _onMapChanged) s.OnMapChanged(_f, previousMap);
      }
      public void OnPlayerDataSet(PlayerRef player) {
        foreach (var s in _onPlayerDataSet) s.OnPlayerDataSet(_f, player);
      }
      public void OnTrigger2D(TriggerInfo2D info) {
        foreach (var s in _onTrigger2D) s.OnTrigger2D(_f, info);
      }
      public void OnTrigger3D(TriggerInfo3D info) {
        foreach (var s in _onTrigger3D) s.OnTrigger3D(_f, info);
      }
      public void OnTriggerEnter2D(TriggerInfo2D info) {
        foreach (var s in _onTriggerEnter2D) s.OnTriggerEnter2D(_f, info);
      }
      public void OnTriggerExit2D(ExitInfo2D info) {
        foreach (var s in _onTriggerExit2D) s.OnTriggerExit2D(_f, info);
      }
    }

    // serialization, checksum, dump

    /// <summary>
    /// Globals, then for every live entity its ref and the data of each component it has, in
    /// component id order.
    /// </summary>
    void Serialize(FrameSerializer serializer) {
      _globals_.Serialize(_globals, serializer);
      for (Int32 i = COMPONENT_START_INDEX; i < _capacity; ++i) {
        // A slot is live while the sign bit of its version is set.
        var entity = _info[i].Ref;
        // Slots whose version sign bit is clear are skipped, so free slots write nothing.
        if ((entity.Version & Int32.MinValue) == 0) {
          continue;
        }
        var index = entity.Index;
        var version = entity.Version;
        serializer.Stream.Serialize(&index);
        serializer.Stream.Serialize(&version);
        // When reading, the stream has just overwritten index and version with the stored values.
        // For example, data holding 5:3 where this frame has entity 5 at version 4 throws.
        if (serializer.Reading && (index != entity.Index || version != entity.Version)) {
          throw new InvalidOperationException($"Frame data holds {index}:{version} where this frame has {entity}");
        }
        // Components go in ascending type id order, and only those the entity has.
        for (Int32 c = COMPONENT_START_INDEX; c < ComponentTypeId.Type.Length; ++c) {
          if (Has(entity, c)) {
            ComponentTypeId.Callbacks[c].Serialize(GetDataBuffer(c)->GetDataPointer(entity), serializer);
          }
        }
      }
    }

    public UInt64 CalculateChecksum() {
      var stream = new FrameChecksumerBitStream();
      // Uses the same Serialize path as snapshots, so state it skips, such as _playerData, never
      // changes the checksum.
      Serialize(new FrameSerializer(DeterministicFrameSerializeMode.Serialize, this, stream) { Writing = true });
      return stream.Checksum;
    }

    public Byte[] Serialize(DeterministicFrameSerializeMode mode) {
      // The initial buffer is 1024 * 64, or 65536 bytes.
      var serializer = new FrameSerializer(mode, this, 1024 * 64) { Writing = true };
      Serialize(serializer);
      return serializer.ToArray();
    }

    /// <summary>
    /// Reads data written by Serialize back into this frame; it throws when the data's entities
    /// differ from this frame's.
    /// </summary>
    public void Deserialize(Byte[] data) {
      // Uses the Serialize mode with Reading set, so the shared Serialize path reads values into
      // this frame.
      var serializer = new FrameSerializer(DeterministicFrameSerializeMode.Serialize, this, data) { Reading = true };
      Serialize(serializer);
      serializer.VerifyNoUnresolvedPointers();
    }

    public String DumpFrame(Int32 dumpFlags = 0) {
      // The flags come in as an Int32. With 0, the dump holds only globals and entities, with no
      // header, footer or configs.
      var options = (FramePrinter.VerboseOptions)dumpFlags;
      var printer = new FramePrinter();
      if ((options & FramePrinter.VerboseOptions.Header) != 0) {
        printer.AddLine($"#### FRAME DUMP FOR {Number} ####");
      }
      printer.AddLine("# GLOBALS");
      printer.AddPointer("Global", _globals);
      printer.AddLine("# ENTITIES");
      Print(this, printer, (options & FramePrinter.VerboseOptions.CalculateChecksum) != 0);
      if ((options & FramePrinter.VerboseOptions.RuntimeConfig) != 0 && RuntimeConfig != null) {
        printer.AddLine("# RUNTIME CONFIG");
        printer.AddLine(Utils.ObjectToString<RuntimeConfig>(RuntimeConfig));
      }
      if ((options & FramePrinter.VerboseOptions.SimulationConfig) != 0 && SimulationConfig != null) {
        printer.AddLine("# SIMULATION CONFIG");
        printer.AddLine(Context.AssetSerializer.PrintAsset(SimulationConfig));
      }
      if ((options & FramePrinter.VerboseOptions.Footer) != 0) {
        printer.AddLine($"#### END OF FRAME DUMP FOR {Number} ####");
      }
      return printer.ToString();
    }
  }
}
