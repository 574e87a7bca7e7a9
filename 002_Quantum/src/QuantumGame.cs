using System;
using System.Linq;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum {
  /// <summary>
  /// The game a deterministic session drives: it creates the frame context and the frame, runs the
  /// systems of <see cref="SystemSetup"/> each tick, turns the players' rpc bytes into commands
  /// (through the factories of <see cref="DeterministicCommandSetup"/>) and player data, and
  /// publishes callbacks and the frame's events to the view.
  /// </summary>
  public unsafe class QuantumGame : IDeterministicGame {
    /// <summary>
    /// Base of the game's callbacks: the game that raised it is a QuantumGame.
    /// </summary>
    public abstract class CallbackBase : Quantum.CallbackBase {
      public new QuantumGame Game => (QuantumGame)base.Game;

      protected CallbackBase(Int32 id, QuantumGame game) : base(id, game) {
      }
    }

    public class ConfigurationsData {
      public RuntimeConfig    Runtime;
      public SimulationConfig Simulation;
    }

    public readonly ConfigurationsData Configurations = new ConfigurationsData();
    public readonly IAssetSerializer   AssetSerializer;
    public readonly IResourceManager   ResourceManager;
    public readonly AssetDB            AssetDB;
    public readonly CallbackDispatcher CallbackDispatcher;
    public readonly EventDispatcher    EventDispatcher;

    /// <summary>
    /// When set, the confirmed input of every tick is recorded here (a replay).
    /// </summary>
    public InputProvider RecordInputs;
    /// <summary>
    /// When set, every tick's input is taken from here instead of being polled (replay playback).
    /// </summary>
    public InputProvider PlaybackInputs;
    /// <summary>
    /// When set, computed checksums are recorded here, or checked against it when Verify is set.
    /// </summary>
    public ChecksumFile ChecksumFile;
    public Boolean      VerifyChecksums;

    public DeterministicSession Session { get; private set; }
    public Frame                Frame   => (Frame)Session?.Frame;

    FrameContextUser               _context;
    SystemBase[]                   _systems;
    DeterministicCommandSerializer _commandSerializer;

    readonly CallbackPollInput        _callbackPollInput;
    readonly CallbackGameStarted      _callbackGameStarted;
    readonly CallbackGameDestroyed    _callbackGameDestroyed;
    readonly CallbackUpdateView       _callbackUpdateView;
    readonly CallbackSimulateFinished _callbackSimulateFinished;
    readonly CallbackInputConfirmed   _callbackInputConfirmed;
    readonly CallbackChecksumComputed _callbackChecksumComputed;
    readonly CallbackEventConfirmed   _callbackEventConfirmed;

    public QuantumGame(IResourceManager resourceManager, IAssetSerializer assetSerializer, CallbackDispatcher callbackDispatcher, EventDispatcher eventDispatcher) {
      ResourceManager    = resourceManager;
      AssetDB            = new AssetDB(resourceManager);
      AssetSerializer    = assetSerializer;
      CallbackDispatcher = callbackDispatcher;
      EventDispatcher    = eventDispatcher;

      _callbackPollInput        = new CallbackPollInput(this);
      _callbackGameStarted      = new CallbackGameStarted(this);
      _callbackGameDestroyed    = new CallbackGameDestroyed(this);
      _callbackUpdateView       = new CallbackUpdateView(this);
      _callbackSimulateFinished = new CallbackSimulateFinished(this);
      _callbackInputConfirmed   = new CallbackInputConfirmed(this);
      _callbackChecksumComputed = new CallbackChecksumComputed(this);
      _callbackEventConfirmed   = new CallbackEventConfirmed(this);
    }

    /// <summary>
    /// Sets the configs the frame is created with; call before the session starts.
    /// </summary>
    public void Configure(RuntimeConfig runtimeConfig) {
      Configurations.Runtime    = runtimeConfig;
      Configurations.Simulation = AssetDB.FindAsset<SimulationConfig>(runtimeConfig.SimulationConfig.Id, true);
      _commandSerializer        = new DeterministicCommandSerializer(DeterministicCommandSetup.GetCommandFactories(runtimeConfig, Configurations.Simulation));
      CompoundCommand.CommandSerializer = _commandSerializer;
    }

    /// <summary>
    /// Sends a command of a player; it reaches the frame on the next tick.
    /// </summary>
    public void SendCommand(Int32 player, DeterministicCommand command) {
      Session.SendRpc(player, _commandSerializer.PackCommand(command), true);
    }

    /// <summary>
    /// Sends a player's data; on the next tick the frame stores it and signals OnPlayerDataSet.
    /// </summary>
    public void SendPlayerData(Int32 player, RuntimePlayer data) {
      Session.SendRpc(player, RuntimePlayer.ToByteArray(data), false);
    }

    public void OnSessionStart(DeterministicSession session) {
      Session = session;
    }

    public DeterministicFrame CreateFrame() {
      Frame.InitStatic();
      _context = new FrameContextUser(new FrameContext.Args {
        AssetDB          = AssetDB,
        AssetSerializer  = AssetSerializer,
        SimulationConfig = Configurations.Simulation,
        PlatformInfo     = Session.PlatformInfo,
      });
      _systems = SystemSetup.CreateSystems(Configurations.Runtime, Configurations.Simulation).SelectMany(s => s.Hierarchy).ToArray();
      for (Int32 i = 0; i < _systems.Length; ++i) {
        _systems[i].RuntimeIndex = i;
      }
      var config = Session.SessionConfig;
      return new Frame(_context, _systems, config, Configurations.Runtime, Configurations.Simulation, FP._1 / config.UpdateFPS);
    }

    public void OnGameStart(DeterministicFrame frame) {
      var f = (Frame)frame;
      foreach (var system in _systems) {
        system.OnInit(f);
      }
      foreach (var system in _systems) {
        if (system.StartEnabled) {
          system.OnEnabled(f);
        }
      }
      CallbackDispatcher.Publish(_callbackGameStarted);
    }

    public DeterministicFrameInputTemp OnLocalInput(Int32 frame, Int32 player) {
      if (PlaybackInputs != null) {
        var recorded = PlaybackInputs.GetInput(frame, player);
        var rpc      = PlaybackInputs.GetRpc(frame, player);
        return DeterministicFrameInputTemp.Verified(frame, player, rpc.Item0, recorded.Data, recorded.DataLength, recorded.Flags);
      }
      _callbackPollInput.Frame      = frame;
      _callbackPollInput.Player     = player;
      _callbackPollInput.IsInputSet = false;
      CallbackDispatcher.Publish(_callbackPollInput);
      var input = _callbackPollInput.IsInputSet ? _callbackPollInput.Input : default;
      var data  = new Byte[Input.SIZE];
      fixed (Byte* ptr = data) {
        *(Input*)ptr = input;
      }
      return DeterministicFrameInputTemp.Verified(frame, player, null, data, data.Length, _callbackPollInput.Flags);
    }

    public void OnInputConfirmed(DeterministicFrameInputTemp input) {
      RecordInputs?.OnInputConfirmed(this, input);
      _callbackInputConfirmed.Input = input;
      CallbackDispatcher.Publish(_callbackInputConfirmed);
    }

    public void OnSimulate(DeterministicFrame frame) {
      var f = (Frame)frame;
      for (Int32 player = 0; player < f.PlayerCount; ++player) {
        var raw   = f.GetRawInput(player);
        var input = default(Input);
        if (raw.Data != null && raw.DataLength >= Input.SIZE) {
          fixed (Byte* ptr = raw.Data) {
            input = *(Input*)ptr;
          }
        }
        f.SetPlayerInput(player, input);
        if (raw.Rpc == null) {
          continue;
        }
        if ((raw.Flags & DeterministicInputFlags.Command) == DeterministicInputFlags.Command) {
          f.SetPlayerCommand(player, _commandSerializer.UnpackCommand(raw.Rpc));
        } else {
          f.SetPlayerData(player, RuntimePlayer.FromByteArray(raw.Rpc));
        }
      }

      var tasks = _context.TaskContext;
      f.OnFrameSimulateBegin();
      tasks.BeginFrame(f);
      var handle = tasks.AddRootTask();
      foreach (var system in _systems) {
        handle = system.OnSchedule(f, handle);
      }
      tasks.EndFrame();
      f.OnFrameSimulateEnd();
      tasks.SimulationEnd();

      for (Int32 player = 0; player < f.PlayerCount; ++player) {
        var command = f.GetPlayerCommand(player);
        if (command != null) {
          _commandSerializer.DisposeCommand(command);
        }
      }
    }

    public void OnSimulateFinished(DeterministicFrame frame) {
      var f = (Frame)frame;
      _callbackSimulateFinished.Frame = f;
      CallbackDispatcher.Publish(_callbackSimulateFinished);
      // Every frame of the local session is verified, so each event is published and confirmed at once.
      while (f.EventList.Count > 0) {
        var e = f.EventList.PopHead();
        e.Game = this;
        EventDispatcher.Publish(e);
        _callbackEventConfirmed.EventKey = new EventKey(e.Tick, e.Id, e.GetHashCode());
        CallbackDispatcher.Publish(_callbackEventConfirmed);
      }
    }

    public UInt64 CalculateChecksum(DeterministicFrame frame) {
      var checksum = ((Frame)frame).CalculateChecksum();
      if (ChecksumFile != null) {
        if (VerifyChecksums) {
          ChecksumFile.VerifyChecksum(this, frame.Number, checksum);
        } else {
          ChecksumFile.RecordChecksum(this, frame.Number, checksum);
        }
      }
      _callbackChecksumComputed.Frame    = frame.Number;
      _callbackChecksumComputed.Checksum = checksum;
      CallbackDispatcher.Publish(_callbackChecksumComputed);
      return checksum;
    }

    public void OnUpdateDone() {
      CallbackDispatcher.Publish(_callbackUpdateView);
    }

    public void OnDestroy() {
      CallbackDispatcher.Publish(_callbackGameDestroyed);
      _context?.Dispose();
      _context = null;
    }
  }
}
