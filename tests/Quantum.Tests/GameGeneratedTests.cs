/*
 * Builds frames from hand-made assets shaped like the shipped runner and checks game code on them:
 * spawning through GameEntityData, the state machine's first state and a ChangeState behaviour,
 * event listing and dispatch, signals reaching systems, compound command packing, Transform
 * variables on an entity without a transform, and checksums with serialization. Runner gathers the
 * assets one character needs under fixed guids, and MakeState builds states for it. Spawn looks up
 * the GameEntityData by guid 2001, so it works only on a TestFrame loaded with Runner's assets.
 * RunnerFrame combines these with one player input for the checksum test.
 */
using System;
using System.Collections.Generic;
using Photon.Deterministic;
using Quantum;
using Quantum.Prototypes;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public unsafe class GameGeneratedTests {
    // A runner as the shipped character is built: a prototype with the map-side components, and a
    // GameEntityData naming the assets for the components it adds when the GameEntity arrives.
    static List<AssetObject> Runner(params State[] states) {
      // The guids tie the assets together: the costume is prototype 2002, the state machine 2009,
      // the animations pool 2008 and the combat data 2006, each matching the Guid of an asset
      // added to the list below.
      var entityData = new GameEntityData {
        Guid = new AssetGuid(2001), EntityName = new HashString("Runner"), EntityType = GameEntityType.Character,
        EntityPrototypeCostumes = new[] { new AssetRefEntityPrototype { Id = new AssetGuid(2002) } },
        HasStateMachine = true, StateMachineData = new AssetRefStateMachineData { Id = new AssetGuid(2009) },
        HasCustomAnimator = true, AnimationsPoolData = new AssetRefAnimationsPoolData { Id = new AssetGuid(2008) },
        HasCombat = true, CombatData = new AssetRefCombatData { Id = new AssetGuid(2006) },
      };
      var prototype = new EntityPrototype {
        Guid = new AssetGuid(2002),
        Container = new EntityPrototypeContainer {
          Components = new ComponentPrototype[] {
            new Transform2D_Prototype { Position = new FPVector2(3, 1) },
            new GameEntity_Prototype { GameEntityData = new AssetRefGameEntityData { Id = entityData.Guid }, Scale = 1 },
            new SpeedRunnersCharacter_Prototype { Alive = true },
          },
        },
      };
      // The first state given becomes the initial one, so callers pass at least one; states are
      // referenced by guid and appended to the list.
      var machine = new StateMachineData {
        Guid = new AssetGuid(2009), InitialState = states[0].Name,
        States = System.Array.ConvertAll(states, s => new AssetRefState { Id = s.Guid }),
      };
      var all = new List<AssetObject> {
        entityData, prototype, machine,
        new AnimationsPoolData { Guid = new AssetGuid(2008) },
        new CombatData { Guid = new AssetGuid(2006), Weight = 90 },
      };
      // Behaviours named by the states are not added here; a test that uses one adds it itself.
      all.AddRange(states);
      return all;
    }

    /// <summary>
    /// Name and MoveName are the same hash; default behaviours are referenced only by guid, and no
    /// groups are inherited.
    /// </summary>
    static State MakeState(long guid, string name, params StateBehaviour[] behaviours) {
      return new State {
        Guid = new AssetGuid(guid), Name = new HashString(name), MoveName = new HashString(name),
        LogicCacheData = new StateLogicChacheData {
          DefaultBehaviours = System.Array.ConvertAll(behaviours, b => new AssetRefStateBehaviour { Id = b.Guid }),
          StateInheritedGroups = new StateGroup[0],
        },
      };
    }

    static EntityRef Spawn(Frame f) {
      var data = f.FindAsset<GameEntityData>(new AssetGuid(2001));
      return data.Spawn(f);
    }

    [Fact]
    public void GameEntityDataSpawnsARunnerWithTheComponentsItsAssetsName() {
      // Beyond the prototype's three components, the components asserted below match the
      // GameEntityData's state machine, animator and combat flags.
      using var t = new TestFrame(Runner(MakeState(2100, "Idle")), new SystemBase[] { new InitObjectsSystem() });
      var f = t.Frame;
      var runner = Spawn(f);

      Assert.Equal(new FPVector2(3, 1), f.Get<Transform2D>(runner).Position);
      Assert.True(f.Get<SpeedRunnersCharacter>(runner).Alive);
      var entity = f.Get<GameEntity>(runner);
      Assert.Equal(GameEntityType.Character, entity.EntityType);
      // The entity ID is the hash of the EntityName.
      Assert.Equal(new HashString("Runner").Hash, entity.ID);
      Assert.Equal(runner, entity.Entity);
      Assert.Equal(runner, f.Get<StellarCharacter>(runner).Entity);
      Assert.True(f.Has<InputBuffer>(runner));
      Assert.Equal(new AssetGuid(2008), f.Get<CustomAnimator>(runner).AnimationsPool.Id);
      var combat = f.Get<Combat>(runner);
      Assert.Equal(new AssetGuid(2006), combat.CombatData.Id);
      // The CombatData Weight of 90 becomes the knockback weight, and the hit box list already
      // exists on the frame heap.
      Assert.Equal((FP)90, combat.WeightForKnockback);
      Assert.True(f.TryResolveList(combat.HitBoxes, out _));
      var machine = f.Get<StateMachine>(runner);
      Assert.True(machine.Active);
      Assert.Equal(new AssetGuid(2009), machine.StateMachineData.Id);
      // Idle is queued as the next state but is not yet current, because no state machine update
      // has run.
      Assert.Equal(new HashString("Idle").Hash, machine.NextStateHash);
    }
    [Fact]
    public void StateMachineEntersTheInitialStateAndAChangeStateBehaviourMovesItOnItsStartFrame() {
      // Moves its own entity to Run once Idle reaches the behaviour's frame 2.
      var toRun = new ChangeState_Behaviour {
        Guid = new AssetGuid(2300), StartFrame = 2, TargetEntity = BehaviourTargetEntity.Self,
        TargetState = new ChangeStateEvent(new HashString("Run"), 0),
      };
      var assets = Runner(MakeState(2100, "Idle", toRun), MakeState(2101, "Run"));
      assets.Add(toRun);
      using var t = new TestFrame(assets, new SystemBase[] { new InitObjectsSystem() });
      var f = t.Frame;
      // Gives the frame a managers entity and marks loading as finished before the spawn and the
      // updates.
      f.Global->ManagersEntity = f.Create();
      f.Global->LoadingFinished = true;
      var runner = Spawn(f);
      var system = new StateMachineSystem();
      var idle = new HashString("Idle").Hash;
      var run = new HashString("Run").Hash;

      // The first update enters Idle from the queued state, and the second is still in Idle. On
      // the third, StartFrame 2 is reached, so the machine enters Run, keeps Idle as the previous
      // state and clears the queued hash to 0.
      system.Update(f);
      Assert.Equal(idle, f.Get<StateMachine>(runner).CurrentStateHash);
      system.Update(f);
      Assert.Equal(idle, f.Get<StateMachine>(runner).CurrentStateHash);
      system.Update(f);
      var machine = f.Get<StateMachine>(runner);
      Assert.Equal(run, machine.CurrentStateHash);
      Assert.Equal(idle, machine.PreviousStateHash);
      Assert.Equal("Run", machine.CurrentStateName.ToString());
      Assert.Equal(0, machine.NextStateHash);
    }
    [Fact]
    public void EventsAreListedInOrderWithTheirTickAndPublishedToSubscribersOfTheirTypeAndOfEventBase() {
      using var t = new TestFrame();
      var f = t.Frame;
      // Events take their Tick from the frame Number, 12 here.
      f.Number = 12;
      var runner = f.Create();
      f.Events.CharacterBoostUpdated(runner, FP._0_50);
      f.Events.MatchTimerUpdate(30);

      // Both events are listed in the order they were raised, and PopHead returns the oldest
      // first.
      Assert.Equal(2, f.EventList.Count);
      var boost = (EventCharacterBoostUpdated)f.EventList.PopHead();
      var timer = (EventMatchTimerUpdate)f.EventList.PopHead();
      Assert.Equal(runner, boost.Entity);
      Assert.Equal(FP._0_50, boost.Boost);
      Assert.Equal(12, boost.Tick);
      Assert.Equal((FP)30, timer.CurrentTime);

      var dispatcher = new EventDispatcher();
      var boosts = new List<EventCharacterBoostUpdated>();
      var all = new List<EventBase>();
      dispatcher.Subscribe<EventCharacterBoostUpdated>(this, e => boosts.Add(e));
      // The EventBase subscriber receives both events; the typed subscriber receives only the
      // boost.
      dispatcher.Subscribe<EventBase>(this, e => all.Add(e));
      Assert.True(dispatcher.Publish(boost));
      Assert.True(dispatcher.Publish(timer));
      Assert.Equal(new[] { boost }, boosts);
      Assert.Equal(new EventBase[] { boost, timer }, all);
    }

    /// <summary>
    /// Records each signal it receives as text, so two instances show which signals arrive and in
    /// what order.
    /// </summary>
    sealed class Probe : SystemMainThread, ISignalOnPlayerDataSet, ISignalOnComponentAdded<Checkpoint>, ISignalOnComponentRemoved<Checkpoint>, ISignalOnEntityPrototypeMaterialized {
      public readonly List<string> Calls = new List<string>();
      public override void Update(Frame f) { }
      public void OnPlayerDataSet(Frame f, PlayerRef player) => Calls.Add($"player {(int)player}");
      public void OnAdded(Frame f, EntityRef entity, Checkpoint* component) => Calls.Add($"added {component->DistanceToFinish}");
      public void OnRemoved(Frame f, EntityRef entity, Checkpoint* component) => Calls.Add($"removed {component->DistanceToFinish}");
      public void OnEntityPrototypeMaterialized(Frame f, EntityRef entity, EntityPrototypeRef prototypeRef) => Calls.Add("materialized");
    }

    [Fact]
    public void SignalsReachEverySystemThatImplementsThemInSystemOrder() {
      var first = new Probe();
      var second = new Probe();
      // The probes sit before and after InitObjectsSystem in system order.
      using var t = new TestFrame(Runner(MakeState(2100, "Idle")), new SystemBase[] { first, new InitObjectsSystem(), second });
      var f = t.Frame;
      f.SetPlayerData(2, new RuntimePlayer());
      var e = f.Create();
      f.Add(e, new Checkpoint { DistanceToFinish = 5 });
      f.Remove<Checkpoint>(e);
      f.Unsafe.CommitAllCommands();
      Spawn(f);

      // Player data, the component add and remove, and the spawn's prototype materialization
      // arrive in the order the frame performed them, and the second probe gets the same list.
      Assert.Equal(new[] { "player 2", "added 5", "removed 5", "materialized" }, first.Calls);
      Assert.Equal(first.Calls, second.Calls);
    }

    [Fact]
    public void ACompoundCommandKeepsItsCommandsInOrderThroughPackAndUnpack() {
      using var t = new TestFrame();
      var f = t.Frame;
      // The serializer is built from the command factories of the frame's configs and set on
      // CompoundCommand before a compound is packed.
      var serializer = new DeterministicCommandSerializer(DeterministicCommandSetup.GetCommandFactories(f.RuntimeConfig, f.SimulationConfig));
      CompoundCommand.CommandSerializer = serializer;
      var sent = new CompoundCommand();
      sent.Commands.Add(new CommandApplyPosition { EntityRef = f.Create(), Position = new FPVector2(4, -2), Direction = -1 });
      sent.Commands.Add(new CommandTogglePause());

      // Pack, then unpack: the result must be a CompoundCommand with the two commands in their
      // sent order and with their fields intact.
      var got = Assert.IsType<CompoundCommand>(serializer.UnpackCommand(serializer.PackCommand(sent)));
      Assert.Equal(2, got.Commands.Count);
      var position = Assert.IsType<CommandApplyPosition>(got.Commands[0]);
      Assert.Equal(((CommandApplyPosition)sent.Commands[0]).EntityRef, position.EntityRef);
      Assert.Equal(new FPVector2(4, -2), position.Position);
      Assert.Equal(-1, position.Direction);
      Assert.IsType<CommandTogglePause>(got.Commands[1]);
    }

    /// <summary>
    /// A Transform variable whose target has no Transform2D reads as 0, and setting it neither
    /// throws nor adds a transform, for a position and a rotation field alike.
    /// </summary>
    [Fact]
    public void SettingATransformVariableOnAnEntityWithoutATransformLeavesItUnchanged() {
      using var t = new TestFrame();
      var f = t.Frame;
      // A bare entity with no Transform2D.
      var data = CachedEntityData.Create(f, f.Create());
      foreach (var field in new[] { TransformVariable.PositionX, TransformVariable.RotationDegrees }) {
        var variable = new EntityVariable { TargetEntity = BehaviourTargetEntity.Self, Source = (Int32)ComponentSource.Transform, SourceVariableIndex = (Int32)field };
        // Setting 7 reads back as 0 and adds no Transform2D, for both the position field and the
        // rotation field.
        variable.SetValue(f, data, 7);
        Assert.Equal(FP._0, variable.GetValue(f, data));
        Assert.False(f.Has<Transform2D>(data.Entity));
      }
    }

    /// <summary>
    /// The caller owns and disposes the returned TestFrame; the runner is spawned, and player 0
    /// gets a left stick X of 20 with Slide.
    /// </summary>
    static TestFrame RunnerFrame() {
      var t = new TestFrame(Runner(MakeState(2100, "Idle")), new SystemBase[] { new InitObjectsSystem() });
      Spawn(t.Frame);
      t.Frame.SetPlayerInput(0, new Input { LeftStickX = 20, InputFlag = InputFlag.Slide });
      return t;
    }

    [Fact]
    public void FramesBuiltFromTheSameInputHaveEqualChecksumsAndDeserializeRestoresOneIntoTheOther() {
      using var a = RunnerFrame();
      using var b = RunnerFrame();
      // The one runner entity; b uses the same reference because both frames are built alike.
      a.Frame.Filter<SpeedRunnersCharacter>().Next(out var entity, out _);
      Assert.Equal(a.Frame.CalculateChecksum(), b.Frame.CalculateChecksum());

      // Clearing player 0's input is enough on its own to change the checksum.
      b.Frame.SetPlayerInput(0, default);
      var unset = b.Frame.CalculateChecksum();
      Assert.NotEqual(a.Frame.CalculateChecksum(), unset);
      // Contents of frame-heap collections count as well as the components holding them.
      b.Frame.ResolveList(b.Frame.Get<Combat>(entity).EntitiesHit).Add(entity);
      Assert.NotEqual(unset, b.Frame.CalculateChecksum());

      // Restoring a into b brings back the Slide input and the empty EntitiesHit list.
      b.Frame.Deserialize(a.Frame.Serialize(DeterministicFrameSerializeMode.Serialize));
      Assert.Equal(a.Frame.CalculateChecksum(), b.Frame.CalculateChecksum());
      Assert.Equal(InputFlag.Slide, b.Frame.GetPlayerInput(0)->InputFlag);
      Assert.Equal(0, b.Frame.ResolveList(b.Frame.Get<Combat>(entity).EntitiesHit).Count);
    }
  }
}
