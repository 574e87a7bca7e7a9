/*
 * Gives the simulation frame its table of game component types and builds, by reflection, the
 * byte-level serializer each component uses. InitStatic hands ComponentTypeId.Setup a list of Add
 * calls. Each call pairs a component type with a serializer and, for some types, the type's own
 * OnRemoved method. Most serializers are SerializeRaw<T>, which reads a delegate cached per type
 * in Collections<T>. That delegate comes from StructSerializer, which asks FindCollections for the
 * offsets of collection handles inside the struct, writes the bytes between them raw and hands
 * each handle to the list, hash set or dictionary serializer. Those serializers call
 * StructSerializer again for their element types, so collections nested inside elements are
 * written with their contents too.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Quantum.Collections;

  public unsafe partial class Frame {
    /// <summary>
    /// Registers the game's component types after the engine's built-in ones, in name order, so
    /// every peer gives each type the same id. Runs once per process; later calls wait for it.
    /// </summary>
    public static void InitStatic() {
      ComponentTypeId.Setup(() => {
        // The first ComponentCallbacks argument is the serializer. SerializeRaw<AIBlock> is passed
        // as a method group, so this Add does not touch Collections<AIBlock>; the reflection that
        // builds that type's struct serializer happens when Collections<AIBlock> is initialized,
        // not here.
        ComponentTypeId.Add<AIBlock>(new ComponentCallbacks(SerializeRaw<AIBlock>));
        // Here the second argument is null and the third is the component's own static OnRemoved
        // method. Every type below that registers an OnRemoved uses this same three-argument
        // shape.
        ComponentTypeId.Add<AIVolume>(new ComponentCallbacks(SerializeRaw<AIVolume>, null, AIVolume.OnRemoved));
        ComponentTypeId.Add<ArrowTrap>(new ComponentCallbacks(SerializeRaw<ArrowTrap>));
        ComponentTypeId.Add<BallSpawner>(new ComponentCallbacks(SerializeRaw<BallSpawner>));
        ComponentTypeId.Add<BaseGameModeManager>(new ComponentCallbacks(SerializeRaw<BaseGameModeManager>));
        ComponentTypeId.Add<Blastzone>(new ComponentCallbacks(SerializeRaw<Blastzone>));
        ComponentTypeId.Add<BlastzoneTrigger>(new ComponentCallbacks(SerializeRaw<BlastzoneTrigger>));
        ComponentTypeId.Add<BlockPhaseSpawner>(new ComponentCallbacks(SerializeRaw<BlockPhaseSpawner>));
        ComponentTypeId.Add<Bomb>(new ComponentCallbacks(SerializeRaw<Bomb>));
        ComponentTypeId.Add<BossFightGameModeManager>(new ComponentCallbacks(SerializeRaw<BossFightGameModeManager>));
        ComponentTypeId.Add<BotTrigger>(new ComponentCallbacks(SerializeRaw<BotTrigger>));
        ComponentTypeId.Add<BreakableGlass>(new ComponentCallbacks(SerializeRaw<BreakableGlass>));
        ComponentTypeId.Add<Bullet>(new ComponentCallbacks(SerializeRaw<Bullet>));
        ComponentTypeId.Add<CameraManager>(new ComponentCallbacks(SerializeRaw<CameraManager>));
        ComponentTypeId.Add<CameraTarget>(new ComponentCallbacks(SerializeRaw<CameraTarget>, null, CameraTarget.OnRemoved));
        ComponentTypeId.Add<CampaignBoss>(new ComponentCallbacks(SerializeRaw<CampaignBoss>));
        ComponentTypeId.Add<CampaignRaceGameModeManager>(new ComponentCallbacks(SerializeRaw<CampaignRaceGameModeManager>));
        ComponentTypeId.Add<Cannon>(new ComponentCallbacks(SerializeRaw<Cannon>));
        ComponentTypeId.Add<CaptureArea>(new ComponentCallbacks(SerializeRaw<CaptureArea>));
        ComponentTypeId.Add<Checkpoint>(new ComponentCallbacks(SerializeRaw<Checkpoint>));
        ComponentTypeId.Add<CheckpointManager>(new ComponentCallbacks(SerializeRaw<CheckpointManager>, null, CheckpointManager.OnRemoved));
        ComponentTypeId.Add<CollectorCharacter>(new ComponentCallbacks(SerializeRaw<CollectorCharacter>));
        ComponentTypeId.Add<CollectorTreasure>(new ComponentCallbacks(SerializeRaw<CollectorTreasure>));
        ComponentTypeId.Add<CollectorsGameModeManager>(new ComponentCallbacks(SerializeRaw<CollectorsGameModeManager>, null, CollectorsGameModeManager.OnRemoved));
        ComponentTypeId.Add<CollectorsTreasureSpawnArea>(new ComponentCallbacks(SerializeRaw<CollectorsTreasureSpawnArea>));
        ComponentTypeId.Add<Combat>(new ComponentCallbacks(SerializeRaw<Combat>));
        ComponentTypeId.Add<CombatArmor>(new ComponentCallbacks(SerializeRaw<CombatArmor>));
        ComponentTypeId.Add<CombatBlock>(new ComponentCallbacks(SerializeRaw<CombatBlock>));
        ComponentTypeId.Add<CombatCharge>(new ComponentCallbacks(SerializeRaw<CombatCharge>));
        ComponentTypeId.Add<CombatDI>(new ComponentCallbacks(SerializeRaw<CombatDI>));
        ComponentTypeId.Add<CombatDamage>(new ComponentCallbacks(SerializeRaw<CombatDamage>));
        ComponentTypeId.Add<CombatPoints>(new ComponentCallbacks(SerializeRaw<CombatPoints>));
        ComponentTypeId.Add<CombatStamina>(new ComponentCallbacks(SerializeRaw<CombatStamina>));
        ComponentTypeId.Add<CombatStocks>(new ComponentCallbacks(SerializeRaw<CombatStocks>));
        ComponentTypeId.Add<CombatTech>(new ComponentCallbacks(SerializeRaw<CombatTech>));
        ComponentTypeId.Add<ContinuousRotation>(new ComponentCallbacks(SerializeRaw<ContinuousRotation>));
        ComponentTypeId.Add<CustomAnimator>(new ComponentCallbacks(SerializeRaw<CustomAnimator>));
        ComponentTypeId.Add<DestroyEntitiesManager>(new ComponentCallbacks(SerializeRaw<DestroyEntitiesManager>, null, DestroyEntitiesManager.OnRemoved));
        ComponentTypeId.Add<DoorObstacle>(new ComponentCallbacks(SerializeRaw<DoorObstacle>));
        ComponentTypeId.Add<DynamicStageElement>(new ComponentCallbacks(SerializeRaw<DynamicStageElement>));
        ComponentTypeId.Add<DynamicSurface>(new ComponentCallbacks(SerializeRaw<DynamicSurface>));
        ComponentTypeId.Add<EdgeGrab>(new ComponentCallbacks(SerializeRaw<EdgeGrab>));
        ComponentTypeId.Add<EndlessGameModeManager>(new ComponentCallbacks(SerializeRaw<EndlessGameModeManager>, null, EndlessGameModeManager.OnRemoved));
        ComponentTypeId.Add<EnergyBar>(new ComponentCallbacks(SerializeRaw<EnergyBar>));
        ComponentTypeId.Add<EntityModifier>(new ComponentCallbacks(SerializeRaw<EntityModifier>));
        ComponentTypeId.Add<EntityModifierTarget>(new ComponentCallbacks(SerializeRaw<EntityModifierTarget>, null, EntityModifierTarget.OnRemoved));
        ComponentTypeId.Add<EntityReferencesHandler>(new ComponentCallbacks(SerializeRaw<EntityReferencesHandler>, null, EntityReferencesHandler.OnRemoved));
        ComponentTypeId.Add<EscapeRoomGameModeManager>(new ComponentCallbacks(SerializeRaw<EscapeRoomGameModeManager>));
        ComponentTypeId.Add<EscapeRoomGoalTrigger>(new ComponentCallbacks(SerializeRaw<EscapeRoomGoalTrigger>));
        ComponentTypeId.Add<FallGirl>(new ComponentCallbacks(SerializeRaw<FallGirl>));
        ComponentTypeId.Add<FallingPlatform>(new ComponentCallbacks(SerializeRaw<FallingPlatform>));
        ComponentTypeId.Add<FlippingObstacle>(new ComponentCallbacks(SerializeRaw<FlippingObstacle>));
        ComponentTypeId.Add<FollowObstacle>(new ComponentCallbacks(SerializeRaw<FollowObstacle>));
        ComponentTypeId.Add<Football>(new ComponentCallbacks(SerializeRaw<Football>));
        ComponentTypeId.Add<FootballGoal>(new ComponentCallbacks(SerializeRaw<FootballGoal>));
        ComponentTypeId.Add<ForceField>(new ComponentCallbacks(SerializeRaw<ForceField>));
        ComponentTypeId.Add<FrameByFrame>(new ComponentCallbacks(SerializeRaw<FrameByFrame>));
        ComponentTypeId.Add<FrogmanBossTongue>(new ComponentCallbacks(SerializeRaw<FrogmanBossTongue>));
        ComponentTypeId.Add<GameEntity>(new ComponentCallbacks(SerializeRaw<GameEntity>, null, GameEntity.OnRemoved));
        ComponentTypeId.Add<GameModeItemAutoTrigger>(new ComponentCallbacks(SerializeRaw<GameModeItemAutoTrigger>));
        ComponentTypeId.Add<GameTimeManager>(new ComponentCallbacks(SerializeRaw<GameTimeManager>, null, GameTimeManager.OnRemoved));
        ComponentTypeId.Add<GoldenHook>(new ComponentCallbacks(SerializeRaw<GoldenHook>));
        ComponentTypeId.Add<Grab>(new ComponentCallbacks(SerializeRaw<Grab>));
        ComponentTypeId.Add<HazardsRaceGameModeManager>(new ComponentCallbacks(SerializeRaw<HazardsRaceGameModeManager>, null, HazardsRaceGameModeManager.OnRemoved));
        ComponentTypeId.Add<HingeObstacle>(new ComponentCallbacks(SerializeRaw<HingeObstacle>));
        ComponentTypeId.Add<InitialWaitTimer>(new ComponentCallbacks(SerializeRaw<InitialWaitTimer>));
        ComponentTypeId.Add<InputBuffer>(new ComponentCallbacks(SerializeRaw<InputBuffer>));
        ComponentTypeId.Add<ItemAutoTrigger>(new ComponentCallbacks(SerializeRaw<ItemAutoTrigger>));
        ComponentTypeId.Add<ItemBox>(new ComponentCallbacks(SerializeRaw<ItemBox>));
        ComponentTypeId.Add<Jump>(new ComponentCallbacks(SerializeRaw<Jump>));
        ComponentTypeId.Add<KinematicBody>(new ComponentCallbacks(SerializeRaw<KinematicBody>));
        ComponentTypeId.Add<Laser>(new ComponentCallbacks(SerializeRaw<Laser>));
        ComponentTypeId.Add<LaserSpawner>(new ComponentCallbacks(SerializeRaw<LaserSpawner>));
        ComponentTypeId.Add<LayoutManager>(new ComponentCallbacks(SerializeRaw<LayoutManager>, null, LayoutManager.OnRemoved));
        ComponentTypeId.Add<MapEntityIndex>(new ComponentCallbacks(SerializeRaw<MapEntityIndex>));
        ComponentTypeId.Add<MatchTimer>(new ComponentCallbacks(SerializeRaw<MatchTimer>));
        ComponentTypeId.Add<MechanicTutorialGameModeManager>(new ComponentCallbacks(SerializeRaw<MechanicTutorialGameModeManager>, null, MechanicTutorialGameModeManager.OnRemoved));
        ComponentTypeId.Add<MechanicTutorialGoalTrigger>(new ComponentCallbacks(SerializeRaw<MechanicTutorialGoalTrigger>));
        ComponentTypeId.Add<Movable>(new ComponentCallbacks(SerializeRaw<Movable>));
        ComponentTypeId.Add<MovesetLimiter>(new ComponentCallbacks(SerializeRaw<MovesetLimiter>, null, MovesetLimiter.OnRemoved));
        ComponentTypeId.Add<MovingBlock>(new ComponentCallbacks(SerializeRaw<MovingBlock>));
        ComponentTypeId.Add<MovingObstacle>(new ComponentCallbacks(SerializeRaw<MovingObstacle>));
        ComponentTypeId.Add<NonDeterministicAnimation>(new ComponentCallbacks(SerializeRaw<NonDeterministicAnimation>));
        ComponentTypeId.Add<ParentObject>(new ComponentCallbacks(SerializeRaw<ParentObject>, null, ParentObject.OnRemoved));
        ComponentTypeId.Add<PartnersManager>(new ComponentCallbacks(SerializeRaw<PartnersManager>, null, PartnersManager.OnRemoved));
        ComponentTypeId.Add<PathMovingObstacle>(new ComponentCallbacks(SerializeRaw<PathMovingObstacle>));
        // PersistentEntity supplies its own Serialize instead of SerializeRaw, so none of the
        // raw-bytes-plus-collections logic below applies to it. SecretRoomTrigger and Static are
        // registered the same way.
        ComponentTypeId.Add<PersistentEntity>(new ComponentCallbacks(PersistentEntity.Serialize));
        ComponentTypeId.Add<PhysicsBody>(new ComponentCallbacks(SerializeRaw<PhysicsBody>));
        ComponentTypeId.Add<PhysicsModifier>(new ComponentCallbacks(SerializeRaw<PhysicsModifier>));
        ComponentTypeId.Add<PhysicsObstacle>(new ComponentCallbacks(SerializeRaw<PhysicsObstacle>));
        ComponentTypeId.Add<PlatformFightGameModeManager>(new ComponentCallbacks(SerializeRaw<PlatformFightGameModeManager>));
        ComponentTypeId.Add<PlayerManager>(new ComponentCallbacks(SerializeRaw<PlayerManager>));
        ComponentTypeId.Add<PlayerStats>(new ComponentCallbacks(SerializeRaw<PlayerStats>, null, PlayerStats.OnRemoved));
        ComponentTypeId.Add<Powerup>(new ComponentCallbacks(SerializeRaw<Powerup>));
        ComponentTypeId.Add<Pushable>(new ComponentCallbacks(SerializeRaw<Pushable>));
        ComponentTypeId.Add<RaceGameModeManager>(new ComponentCallbacks(SerializeRaw<RaceGameModeManager>));
        ComponentTypeId.Add<RaceTutorialGameModeManager>(new ComponentCallbacks(SerializeRaw<RaceTutorialGameModeManager>));
        ComponentTypeId.Add<RespawnPoint>(new ComponentCallbacks(SerializeRaw<RespawnPoint>));
        ComponentTypeId.Add<Rocket>(new ComponentCallbacks(SerializeRaw<Rocket>));
        ComponentTypeId.Add<RocketLauncher>(new ComponentCallbacks(SerializeRaw<RocketLauncher>));
        ComponentTypeId.Add<RocketTarget>(new ComponentCallbacks(SerializeRaw<RocketTarget>));
        ComponentTypeId.Add<RoomMember>(new ComponentCallbacks(SerializeRaw<RoomMember>));
        ComponentTypeId.Add<RotatingObstacle>(new ComponentCallbacks(SerializeRaw<RotatingObstacle>));
        ComponentTypeId.Add<SecretRoomTrigger>(new ComponentCallbacks(SecretRoomTrigger.Serialize));
        ComponentTypeId.Add<Ship>(new ComponentCallbacks(SerializeRaw<Ship>));
        ComponentTypeId.Add<Shockwave>(new ComponentCallbacks(SerializeRaw<Shockwave>));
        ComponentTypeId.Add<SimpleLineRenderer>(new ComponentCallbacks(SerializeRaw<SimpleLineRenderer>));
        ComponentTypeId.Add<SinkingPlatform>(new ComponentCallbacks(SerializeRaw<SinkingPlatform>));
        ComponentTypeId.Add<SpawnPoint>(new ComponentCallbacks(SerializeRaw<SpawnPoint>));
        ComponentTypeId.Add<SpeedRunnersBlastzone>(new ComponentCallbacks(SerializeRaw<SpeedRunnersBlastzone>));
        ComponentTypeId.Add<SpeedRunnersCharacter>(new ComponentCallbacks(SerializeRaw<SpeedRunnersCharacter>));
        ComponentTypeId.Add<SpeedRunnersItem>(new ComponentCallbacks(SerializeRaw<SpeedRunnersItem>));
        ComponentTypeId.Add<SpeedRunnersNPC>(new ComponentCallbacks(SerializeRaw<SpeedRunnersNPC>));
        ComponentTypeId.Add<Spike>(new ComponentCallbacks(SerializeRaw<Spike>));
        ComponentTypeId.Add<StageBounds>(new ComponentCallbacks(SerializeRaw<StageBounds>));
        ComponentTypeId.Add<StageEdge>(new ComponentCallbacks(SerializeRaw<StageEdge>));
        ComponentTypeId.Add<StageHazardSpawnArea>(new ComponentCallbacks(SerializeRaw<StageHazardSpawnArea>));
        ComponentTypeId.Add<StageSFX>(new ComponentCallbacks(SerializeRaw<StageSFX>));
        ComponentTypeId.Add<StageTimeline>(new ComponentCallbacks(SerializeRaw<StageTimeline>));
        ComponentTypeId.Add<StateMachine>(new ComponentCallbacks(SerializeRaw<StateMachine>, null, StateMachine.OnRemoved));
        ComponentTypeId.Add<Static>(new ComponentCallbacks(Static.Serialize));
        ComponentTypeId.Add<StaticRotation>(new ComponentCallbacks(SerializeRaw<StaticRotation>));
        ComponentTypeId.Add<StatusEffectsHolder>(new ComponentCallbacks(SerializeRaw<StatusEffectsHolder>, null, StatusEffectsHolder.OnRemoved));
        ComponentTypeId.Add<StatusEffectsModifiers>(new ComponentCallbacks(SerializeRaw<StatusEffectsModifiers>, null, StatusEffectsModifiers.OnRemoved));
        ComponentTypeId.Add<StellarCharacter>(new ComponentCallbacks(SerializeRaw<StellarCharacter>));
        ComponentTypeId.Add<StellarNPC>(new ComponentCallbacks(SerializeRaw<StellarNPC>));
        ComponentTypeId.Add<SteppingObstacle>(new ComponentCallbacks(SerializeRaw<SteppingObstacle>));
        ComponentTypeId.Add<SuperBoostVolume>(new ComponentCallbacks(SerializeRaw<SuperBoostVolume>));
        ComponentTypeId.Add<SwingingObstacle>(new ComponentCallbacks(SerializeRaw<SwingingObstacle>));
        ComponentTypeId.Add<Teams>(new ComponentCallbacks(SerializeRaw<Teams>));
        ComponentTypeId.Add<TournamentGameModeManager>(new ComponentCallbacks(SerializeRaw<TournamentGameModeManager>));
        ComponentTypeId.Add<TrainingGameModeManager>(new ComponentCallbacks(SerializeRaw<TrainingGameModeManager>));
        ComponentTypeId.Add<TrapDoor>(new ComponentCallbacks(SerializeRaw<TrapDoor>));
        ComponentTypeId.Add<TrapDoorSwitch>(new ComponentCallbacks(SerializeRaw<TrapDoorSwitch>));
        ComponentTypeId.Add<Trigger>(new ComponentCallbacks(SerializeRaw<Trigger>, null, Trigger.OnRemoved));
        ComponentTypeId.Add<TriggerPolygonShape>(new ComponentCallbacks(SerializeRaw<TriggerPolygonShape>, null, TriggerPolygonShape.OnRemoved));
        ComponentTypeId.Add<TriggerSphereShape>(new ComponentCallbacks(SerializeRaw<TriggerSphereShape>));
        ComponentTypeId.Add<VelocityModifier>(new ComponentCallbacks(SerializeRaw<VelocityModifier>, null, VelocityModifier.OnRemoved));
        ComponentTypeId.Add<VisibilitySource>(new ComponentCallbacks(SerializeRaw<VisibilitySource>));
        ComponentTypeId.Add<VisibilityTarget>(new ComponentCallbacks(SerializeRaw<VisibilityTarget>));
        ComponentTypeId.Add<VisualShake>(new ComponentCallbacks(SerializeRaw<VisualShake>));
      });
    }

    /// <summary>
    /// Serializes a component that has no Serialize of its own as its raw bytes, except that each
    /// frame-heap collection it holds goes through the pointer serializer, which writes the
    /// collection's contents (checksums see them, and reading allocates them in this frame).
    /// </summary>
    static void SerializeRaw<T>(void* ptr, FrameSerializer serializer) where T : unmanaged {
      // Uses the serializer cached once per T in Collections<T>, so the reflection in
      // StructSerializer runs once per component type rather than on every call.
      Collections<T>.Serialize(ptr, serializer);
    }

    /// <summary>
    /// A generic static class serves as a per-type cache. The runtime keeps one Serialize field for
    /// each closed T and runs its initializer once, under the runtime's thread-safe type
    /// initialization.
    /// </summary>
    static class Collections<T> where T : unmanaged {
      /// <summary>
      /// sizeof(T) is the unmanaged size of the struct and is the full span the returned delegate
      /// covers. For a struct with no collections, it becomes a single SerializeBuffer call over
      /// those bytes.
      /// </summary>
      public static readonly FrameSerializer.Delegate Serialize = StructSerializer(typeof(T), sizeof(T));
    }

    /// <summary>
    /// Raw bytes between the collection handles, each handle serialized with its contents. A
    /// collection is a Ptr field named after its QListPtr, QHashSetPtr or QDictionaryPtr property
    /// plus "Ptr"; structs nested in the type are searched too.
    /// </summary>
    static FrameSerializer.Delegate StructSerializer(Type type, Int32 size) {
      // Keyed by byte offset from the start of the struct. SortedList keeps its keys ascending,
      // which the loop below relies on to walk the struct front to back. Its Add throws
      // ArgumentException if two handles report the same offset.
      var handles = new SortedList<Int32, FrameSerializer.Delegate>();
      // Starting at offset 0 makes every key absolute within this struct, including keys for
      // handles found in nested structs.
      FindCollections(type, 0, handles);
      // With no collections the whole struct is copied as one buffer; a 16-byte struct, for
      // example, becomes one 16-byte SerializeBuffer.
      if (handles.Count == 0) {
        return (p, s) => s.Stream.SerializeBuffer((Byte*)p, size);
      }
      // Each handle splits the struct into a raw run before it and the handle's own contents.
      // Trace for a struct of size S with handles at offsets A and B: raw bytes [0, A), the handle
      // at A, raw bytes [A + Ptr.SIZE, B), the handle at B, then raw bytes [B + Ptr.SIZE, S).
      return (p, s) => {
        // done marks the first byte not yet written. Because the keys are strictly ascending, done
        // only moves forward.
        var done = 0;
        foreach (var handle in handles) {
          // When a handle sits exactly at done, this length is zero; that happens for a collection
          // at offset 0 or for two adjacent handles.
          s.Stream.SerializeBuffer((Byte*)p + done, handle.Key - done);
          // The handle's delegate gets a pointer to the handle field itself, and the collection
          // serializers below cast it to Ptr*.
          handle.Value((Byte*)p + handle.Key, s);
          // The handle counts as Ptr.SIZE bytes, so the next raw copy starts right after it.
          done = handle.Key + Ptr.SIZE;
        }
        // Writes the tail after the last handle. If the last handle ends the struct, this length
        // is zero.
        s.Stream.SerializeBuffer((Byte*)p + done, size - done);
      };
    }

    /// <summary>
    /// Walks the fields of type, adds an entry to handles for each collection handle it finds and
    /// recurses into other struct fields. offset is where type begins inside the outermost struct,
    /// so the keys stay absolute.
    /// </summary>
    static void FindCollections(Type type, Int32 offset, SortedList<Int32, FrameSerializer.Delegate> handles) {
      // Non-public fields are included, so a collection kept in a private field is still found.
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
      foreach (var field in type.GetFields(flags)) {
        var fieldType = field.FieldType;
        // Only struct fields can hold a handle, so primitives, enums, pointers and reference-typed
        // fields are skipped.
        if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType.IsPointer || fieldType.IsValueType == false) {
          continue;
        }
        // An explicit FieldOffset takes priority; otherwise Marshal.OffsetOf gives the field's
        // position in the type's layout. Adding offset turns this into a position in the outermost
        // struct: a handle at 4 inside a nested struct that starts at 12 gets key 16.
        var at = offset + (field.GetCustomAttribute<FieldOffsetAttribute>()?.Value ?? (Int32)Marshal.OffsetOf(type, field.Name));
        // A field typed as a collection struct is used as is. A bare Ptr counts only when its name
        // ends in Ptr and the type has a property named without that suffix, such as field
        // ItemsPtr paired with property Items of type QListPtr<Int32>. Any other Ptr gives null
        // and is left to the raw copy.
        var collection = fieldType != typeof(Ptr) ? fieldType : field.Name.EndsWith("Ptr") ? type.GetProperty(field.Name.Substring(0, field.Name.Length - 3), flags)?.PropertyType : null;
        // Reduces the type to its open generic definition, so the three collection kinds can be
        // compared whatever their type arguments are. Non-generic types give null.
        var kind = collection != null && collection.IsGenericType ? collection.GetGenericTypeDefinition() : null;
        // Maps each collection kind to the name of its factory method. Every other type, including
        // generic structs of other kinds, gives null.
        var name = kind == typeof(QListPtr<>) ? nameof(ListSerializer) : kind == typeof(QHashSetPtr<>) ? nameof(HashSetSerializer) : kind == typeof(QDictionaryPtr<,>) ? nameof(DictionarySerializer) : null;
        if (name != null) {
          // Finds the private static factory and closes it over the collection's type arguments:
          // one for a list or set, two (key, value) for a dictionary. Because the names come from
          // nameof, renaming a factory keeps this lookup in step.
          var make = typeof(Frame).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(collection.GetGenericArguments());
          // Invoking the factory builds the element serializers once, during this setup, and
          // stores the resulting delegate under the handle's offset.
          handles.Add(at, (FrameSerializer.Delegate)make.Invoke(null, null));
        } else if (fieldType != typeof(Ptr) && field.GetCustomAttribute<FixedBufferAttribute>() == null) {
          // Passing at makes the offsets of nested handles add up across every level of nesting.
          FindCollections(fieldType, at, handles);
        }
      }
    }

    /// <summary>
    /// Builds the per-element serializer once through StructSerializer, so list elements that
    /// contain collections of their own are also written with their contents.
    /// </summary>
    static FrameSerializer.Delegate ListSerializer<TItem>() where TItem : unmanaged {
      var item = StructSerializer(typeof(TItem), sizeof(TItem));
      // Passes the handle as Ptr*, the element size as the stride and the element serializer to
      // QListInternal.Serialize.
      return (p, s) => QListInternal.Serialize((Ptr*)p, s, sizeof(TItem), item);
    }

    static FrameSerializer.Delegate HashSetSerializer<TItem>() where TItem : unmanaged {
      var item = StructSerializer(typeof(TItem), sizeof(TItem));
      // Same shape as the list case, except that QHashCollection.Serialize receives the element
      // type as a generic argument instead of an element size.
      return (p, s) => QHashCollection.Serialize<TItem>((Ptr*)p, s, item);
    }

    static FrameSerializer.Delegate DictionarySerializer<K, V>() where K : unmanaged where V : unmanaged {
      // Keys and values each get their own StructSerializer, so a collection inside either one is
      // written with its contents.
      var key = StructSerializer(typeof(K), sizeof(K));
      var value = StructSerializer(typeof(V), sizeof(V));
      // Both byte sizes are passed together with their serializers, giving
      // QDictionaryInternal.Serialize the layout of keys and values separately.
      return (p, s) => QDictionaryInternal.Serialize((Ptr*)p, s, sizeof(K), sizeof(V), key, value);
    }
  }
}
