/*
 * Builds a QuantumGame from the JSON assets in the repository's assets folder and drives a
 * one-player DeterministicSession tick by tick, checking the race start, replay determinism and
 * the asset database round trip. NewReplay derives a ReplayFile from the first map and simulation
 * config it finds. Run either records the polled input into that replay or plays the replay back,
 * and collects every computed checksum through a manual subscription. The start commands follow a
 * fixed order: player data and spawn right after Start, the loaded notice after the second update,
 * and the end of loading after the third. The PlatformFight test reads text output from
 * RunnerTests.Run instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Deterministic;
using Quantum;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// The host's part on the shipped assets: a Race started on the local session as a client starts
  /// it, replays and the asset database.
  /// </summary>
  public unsafe class GameHostTests {
    class Serializer : JsonAssetSerializer {
      /// <summary>
      /// Turns any object, here a replay, into JSON bytes with the serializer's own Encoding, so
      /// the replay test can read it back through DeserializeReplay.
      /// </summary>
      public Byte[] Write(Object obj) => Encoding.GetBytes(ToJson(obj));
    }

    class Dispatcher : CallbackDispatcher {
      /// <summary>
      /// Registers the built-in callback types, which are the ones Run subscribes to through
      /// SubscribeManual.
      /// </summary>
      public Dispatcher() : base(GetBuiltInTypes()) {
      }
    }

    static List<AssetObject> LoadShippedAssets(Serializer serializer) {
      // Directory.GetFiles has no guaranteed order, so the paths are sorted ordinally to load the
      // assets in the same order everywhere. SelectMany flattens the files, each of which may hold
      // several assets.
      return Directory.GetFiles(Path.Combine(RunnerTests.RepositoryRoot(), "assets"), "*.json").OrderBy(p => p, StringComparer.Ordinal)
        .SelectMany(p => serializer.DeserializeAssets(File.ReadAllBytes(p))).ToList();
    }

    /// <summary>
    /// Runs one player for the given ticks holding the stick right; when recording it sends the
    /// start commands (player data and spawn, then loaded notice, then end of loading) and records
    /// the input into the replay, else it plays the replay back. Returns the checksums computed
    /// (also recorded into the given checksum file).
    /// </summary>
    static List<ChecksumFile.ChecksumEntry> Run(ReplayFile replay, Boolean record, Int32 ticks, Action<QuantumGame, Int32> onTick = null, ChecksumFile file = null) {
      var serializer = new Serializer();
      var assets     = LoadShippedAssets(serializer);
      // Each run gets a fresh game and resource manager, so a recording and its playback share no
      // state apart from the replay.
      var game       = new QuantumGame(new ResourceManagerStatic(assets, new Native.HeapAllocator()), serializer, new Dispatcher(), new EventDispatcher());
      game.Configure(replay.RuntimeConfig);
      game.ChecksumFile = file;
      var checksums = new List<ChecksumFile.ChecksumEntry>();
      // Checksums are stored as signed longs through UlongToLong, matching ChecksumEntry, so the
      // recorded and played lists compare entry by entry.
      game.CallbackDispatcher.SubscribeManual<CallbackChecksumComputed>(c => checksums.Add(new ChecksumFile.ChecksumEntry { Frame = c.Frame, ChecksumAsLong = ChecksumFileHelper.UlongToLong(c.Checksum) }));
      // Each poll sets slot 0's stick fully right (127).
      game.CallbackDispatcher.SubscribeManual<CallbackPollInput>(c => c.SetInput(new Input { LeftStickX = 127 }, 0));
      if (record) {
        game.RecordInputs = new InputProvider(replay.InputHistory);
      } else {
        game.PlaybackInputs = new InputProvider(replay.InputHistory);
      }
      using (var session = new DeterministicSession(game, replay.DeterministicConfig)) {
        session.Start();
        if (record) {
          // Sent after Start and before the first Update, so they are part of the first recorded
          // ticks.
          game.SendPlayerData(0, new RuntimePlayer { PlayerIndex = 0 });
          game.SendCommand(0, new CommandSpawnPlayerCharacter { PlayerRef = 0, CharacterSpawnData = new CharacterSpawnData { CharacterID = game.Configurations.Simulation.Characters[0].CharacterID } });
        }
        // Ticks count from 1, so tick == 2 means the second Update has just run.
        for (Int32 tick = 1; tick <= ticks; ++tick) {
          session.Update();
          if (record && tick == 2) {
            var filter = game.Frame.Filter<StellarCharacter>();
            // Every StellarCharacter in the frame gets a loaded notice carrying its own
            // CharacterID.
            while (filter.NextUnsafe(out var entity, out var character)) {
              game.SendCommand(0, new CommandNotifyCharacterLoaded { CharacterEntity = entity, CharacterID = character->CharacterID });
            }
          } else if (record && tick == 3) {
            game.SendCommand(0, new CommandFinishCharacterLoading());
          }
          // Runs after the tick's Update and commands, so the callback sees the frame as that tick
          // left it.
          onTick?.Invoke(game, tick);
        }
      }
      return checksums;
    }

    static ReplayFile NewReplay(Int32 ticks) {
      // With ChecksumInterval 10, a 200-tick run yields 200 / 10 = 20 checksums, the count the
      // replay test asserts.
      var session = new DeterministicSessionConfig { PlayerCount = 1, ChecksumInterval = 10 };
      var assets  = LoadShippedAssets(new Serializer());
      var map     = assets.OfType<Map>().First();
      return new ReplayFile {
        DeterministicConfig = session,
        Length              = ticks,
        InputHistory        = Enumerable.Range(0, ticks + 1).Select(i => new DeterministicTickInputSet { Tick = session.RollbackWindow + i, Inputs = new[] { new DeterministicTickInput() } }).ToArray(),
        RuntimeConfig       = new RuntimeConfig {
          Map                    = new AssetRefMap { Id = map.Guid },
          SimulationConfig       = new AssetRefSimulationConfig { Id = assets.OfType<SimulationConfig>().First().Guid },
          IntroAnimationDuration = FP._1,
          StageID                = map.Path,
          DefaultSpawnPointID    = map.MapEntities.SelectMany(e => e.Components).OfType<Prototypes.SpawnPoint_Prototype>().First(s => s.Order == 0).ID,
          MatchRules             = new MatchRules { GameMode = GameModeID.Race, RoundsAmount = 1, MatchTimer = 60, KnockDownsDelay = 5 },
        },
      };
    }

    [Fact]
    public void RaceStartsAndCharacterRunsRightUnderHeldStick() {
      var positions = new List<FPVector2>();
      Run(NewReplay(200), true, 200, (game, tick) => {
        // Each Update advances exactly one frame past the rollback window.
        Assert.Equal(game.Session.SessionConfig.RollbackWindow + tick, game.Frame.Number);
        var filter = game.Frame.Filter<StellarCharacter, Transform2D>();
        while (filter.NextUnsafe(out var entity, out var character, out var transform)) {
          Assert.Equal((PlayerRef)0, character->PlayerRef);
          positions.Add(transform->Position);
        }
      });
      // Spawned by the command of tick 2, placed at tick 3, held still by the race countdown.
      Assert.Equal(199, positions.Count);
      // By the end the held stick must have carried the character more than 5 units right of where
      // it stood at index 100.
      Assert.True(positions[^1].X > positions[100].X + 5, $"{positions[100]} -> {positions[^1]}");
    }

    /// <summary>
    /// PlatformFight with one runner, which runs off the view and is knocked out: nobody is left, so
    /// the round has no winner; it still ends and the next round starts (assets/inputs/run-right.txt).
    /// </summary>
    [Fact]
    public void PlatformFightRoundWithNobodyLeftEndsAndTheNextStarts() {
      var output = RunnerTests.Run("--mode", "PlatformFight", "--frames", "300", "--every", "300", "--input", "assets/inputs/run-right.txt");
      Assert.DoesNotContain("EXCEPTION", output);
      Assert.Contains("t=168 event ShowRaceRoundEndMessage WinnerEntity=E.00000.000- RoundsWon=0", output);
      Assert.Contains("t=288 event OnResetRaceRound", output);
    }

    [Fact]
    public void RecordedRunPlayedBackFromItsJsonGivesTheSameChecksums() {
      const Int32 ticks = 200;
      var replay = NewReplay(ticks);
      var file = new ChecksumFile();
      var recorded = Run(replay, true, ticks, null, file);
      var serializer = new Serializer();
      var played = Run(serializer.DeserializeReplay(serializer.Write(replay)), false, ticks);
      // 200 ticks at interval 10 give 20 entries.
      Assert.Equal(ticks / 10, recorded.Count);
      Assert.Equal(recorded, played);
      // The checksum file must hold the recorded entries first. The entry right after them still
      // has Frame 0, so nothing beyond them was written.
      Assert.Equal(recorded, file.Checksums.Take(recorded.Count));
      Assert.Equal(0, file.Checksums[recorded.Count].Frame);
    }

    [Fact]
    public void ShippedDatabaseLinksMapConfigAndCharacterAndRoundTrips() {
      var serializer = new Serializer();
      var assets     = LoadShippedAssets(serializer);
      var config     = assets.OfType<SimulationConfig>().Single();
      Assert.NotEmpty(assets.OfType<Map>().Single().MapEntities);
      var character = assets.OfType<GameEntityData>().Single(a => a.Guid == config.Characters[0].Data.Id);
      Assert.True(config.GameModes.Any(m => m.GameModeID == GameModeID.Race));
      Assert.Contains(assets, a => a.Guid == character.StateMachineData.Id);

      // ToDictionary throws on a duplicate Guid, so this also shows that each asset keeps a
      // distinct Guid through serialization. PrintAsset then compares each asset with its copy.
      var again = serializer.DeserializeAssets(serializer.SerializeAssets(assets)).ToDictionary(a => a.Guid);
      Assert.Equal(assets.Count, again.Count);
      foreach (var asset in assets) {
        Assert.Equal(serializer.PrintAsset(asset), serializer.PrintAsset(again[asset.Guid]));
      }
    }
  }
}
