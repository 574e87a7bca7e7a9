/*
 * Runs a match from the command line and prints what happens in it. It parses the options and
 * loads every JSON asset in a directory. A new match builds its runtime and session configs from
 * the first SimulationConfig and Map assets and reads an optional script of stick and button
 * ranges and commands. Playback instead takes both configs and the input history from a replay
 * file. A DeterministicSession then steps one tick per loop: the poll-input callback supplies
 * script input, a queued start sequence sends one command per tick, and characters, objects, stage
 * elements and finally every game-mode manager are printed. Checksums are counted and, with
 * --verify, compared. Exit codes are 0 when nothing mismatches, 1 on any checksum mismatch and 2
 * for bad arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Photon.Deterministic;

namespace Quantum.Runner {
  /// <summary>
  /// The host's part of a match: loads the asset database, runs a local session on a QuantumGame,
  /// sends the commands a client sends, feeds scripted input, and prints what the view would show.
  /// </summary>
  static unsafe class Program {
    /// <summary>
    /// This usage text is printed by Fail after any argument error.
    /// </summary>
    const String Usage =
      "usage: runner --mode <GameModeID> [--players <n>] [--frames <n>] [--input <script>] [--seed <n>] [--rounds <n>]\n" +
      "              [--character <CharacterID>] [--spawn <SpawnPointID>] [--every <n>] [--assets <dir>]\n" +
      "              [--record <replay.json>] [--checksums <checksums.json>]\n" +
      "       runner --playback <replay.json> [--verify <checksums.json>] [--every <n>] [--assets <dir>]\n" +
      "  input script lines: <fromTick> <toTick> <player|*> <stickX> <stickY> [Jump|Slide|GrappleHook|UsePickup|Boost|Taunt ...]\n" +
      "                      <tick> <player> <CommandName> [Field=Value ...]  (any registered command; dotted fields for a field's\n" +
      "                      fields; values: numbers, true/false, enum names, x,y, E.00033.001, asset paths, text; a *Hash int takes a name)";

    /// <summary>
    /// Only these option names are accepted. Any other --name ends the run through Fail.
    /// </summary>
    static readonly String[] Keys = { "mode", "players", "frames", "input", "seed", "rounds", "character", "spawn", "every", "record", "checksums", "playback", "verify", "assets" };

    class Dispatcher : CallbackDispatcher {
      public Dispatcher() : base(GetBuiltInTypes()) {
      }
    }

    /// <summary>
    /// Exposes the project's JSON writer for replay and checksum files.
    /// </summary>
    class Serializer : JsonAssetSerializer {
      /// <summary>
      /// Turns the object into JSON text and encodes it with the serializer's Encoding.
      /// </summary>
      public Byte[] Write(Object obj) => Encoding.GetBytes(ToJson(obj));
    }

    /// <summary>
    /// A script input range. From and To are inclusive ticks, Player is -1 for "*" (every player),
    /// X and Y are stick values, and Flags holds the ORed buttons.
    /// </summary>
    struct ScriptLine {
      public Int32 From, To, Player;
      public SByte X, Y;
      public InputFlag Flags;
    }

    /// <summary>
    /// A scripted command, sent to Player right after the session update of tick Tick.
    /// </summary>
    struct CommandLine {
      public Int32 Tick, Player;
      public DeterministicCommand Command;
    }

    /// <summary>
    /// The static print state is reset first, so a second call in the same process does not compare
    /// against lines from the previous run.
    /// </summary>
    static Int32 Main(String[] args) {
      Shown.Clear();
      TimelineShown = FP._0;
      var opts = new Dictionary<String, String>();
      // Arguments are taken in pairs. The run fails at an argument that lacks "--", is not a known
      // key, has no value after it, or repeats a key. For example, "--frames 100 --frames 200"
      // fails at the second --frames.
      for (Int32 i = 0; i < args.Length; i += 2) {
        var key = args[i].StartsWith("--") ? args[i].Substring(2) : null;
        if (key == null || !Keys.Contains(key) || i + 1 >= args.Length || opts.ContainsKey(key)) {
          return Fail(args[i]);
        }
        opts[key] = args[i + 1];
      }
      var matchKeys = new[] { "mode", "players", "frames", "input", "seed", "rounds", "character", "spawn" };
      // A run needs --mode or --playback. Playback rejects every match option, because those come
      // from the replay. --verify is only allowed with --playback. For example, "--playback r.json
      // --seed 3" prints the usage and returns 2.
      if (!opts.ContainsKey("mode") && !opts.ContainsKey("playback") || opts.ContainsKey("playback") && matchKeys.Any(opts.ContainsKey) || opts.ContainsKey("verify") && !opts.ContainsKey("playback")) {
        return Fail(null);
      }
      // Returns the given default when the option is absent. Otherwise it parses the text as an
      // invariant integer and throws ArgumentException with the option and its text when parsing
      // fails or the value lies outside min..max inclusive.
      Int32 Num(String key, Int32 value, Int32 min, Int32 max) {
        if (opts.TryGetValue(key, out var text) && (!Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value < min || value > max)) {
          throw new ArgumentException("--" + key + " " + text);
        }
        return value;
      }

      Int32 every, players, frames, seed, rounds;
      var mode       = default(HashString);
      var script     = new List<ScriptLine>();
      var commands   = new List<CommandLine>();
      var serializer = new Serializer();
      ReplayFile   replay   = null;
      ChecksumFile expected = null;
      try {
        every   = Num("every", 30, 1, Int32.MaxValue);
        // The player count is bounded by Input.MAX_COUNT, the largest count the input layer
        // accepts.
        players = Num("players", 1, 1, Input.MAX_COUNT);
        frames  = Num("frames", 600, 1, Int32.MaxValue);
        seed    = Num("seed", 0, Int32.MinValue, Int32.MaxValue);
        rounds  = Num("rounds", 1, 1, 100);
        if (opts.TryGetValue("mode", out var modeName)) {
          // The mode name is matched case-insensitively against every listed game mode. A default
          // HashString, whose Value is null, means none matched.
          mode = GameModeID.GetAllGameModes().FirstOrDefault(m => String.Equals(m.Value, modeName, StringComparison.OrdinalIgnoreCase));
          if (mode.Value == null) {
            throw new ArgumentException("--mode " + modeName + " (one of " + String.Join(", ", GameModeID.GetAllGameModes().Select(m => m.Value)) + ")");
          }
        } else {
          replay = serializer.DeserializeReplay(File.ReadAllBytes(opts["playback"]));
          // In playback the number of ticks is the replay's length.
          frames = replay.Length;
          if (opts.TryGetValue("verify", out var verifyPath)) {
            expected = serializer.DeserializeChecksum(File.ReadAllBytes(verifyPath));
          }
        }
      } catch (Exception e) when (e is ArgumentException || e is IOException || e is UnauthorizedAccessException) {
        return Fail(e.Message);
      }

      var assetDir = opts.GetValueOrDefault("assets", "assets");
      // Files are read in ordinal path order, so the asset list, and which SimulationConfig and
      // Map come first below, is the same on every machine.
      var assets   = Directory.GetFiles(assetDir, "*.json").OrderBy(p => p, StringComparer.Ordinal).SelectMany(p => serializer.DeserializeAssets(File.ReadAllBytes(p))).ToList();
      Console.WriteLine($"assets: {assets.Count} from {assetDir}/*.json");

      RuntimeConfig runtimeConfig;
      DeterministicSessionConfig sessionConfig;
      // A replay carries both configs, so playback runs with the recorded seed, map, rules and
      // player count.
      if (replay != null) {
        runtimeConfig = replay.RuntimeConfig;
        sessionConfig = replay.DeterministicConfig;
      } else {
        var simulationConfig = assets.OfType<SimulationConfig>().First();
        var map              = assets.OfType<Map>().First();
        // The session computes a checksum every 10 ticks.
        sessionConfig = new DeterministicSessionConfig { PlayerCount = players, ChecksumInterval = 10 };
        runtimeConfig = new RuntimeConfig {
          Seed                   = seed,
          Map                    = new AssetRefMap { Id = map.Guid },
          SimulationConfig       = new AssetRefSimulationConfig { Id = simulationConfig.Guid },
          IntroAnimationDuration = FP._1,
          StageID                = map.Path,
          DefaultSpawnPointID    = opts.GetValueOrDefault("spawn", map.MapEntities.SelectMany(e => e.Components).OfType<Prototypes.SpawnPoint_Prototype>().FirstOrDefault(s => s.Order == 0)?.ID),
          MatchRules             = new MatchRules { GameMode = mode, RoundsAmount = rounds, MatchTimer = 60, KnockDownsDelay = 5 },
        };
        if (opts.TryGetValue("input", out var inputPath)) {
          try {
            // The factories are built from the same runtime config that game.Configure receives
            // later, so script command names resolve to the command types the game can unpack.
            var factories = DeterministicCommandSetup.GetCommandFactories(runtimeConfig, simulationConfig);
            script = ReadScript(inputPath, players, commands, factories, assets);
          } catch (Exception e) when (e is ArgumentException || e is IOException || e is UnauthorizedAccessException) {
            return Fail(e.Message);
          }
        }
      }

      var callbacks = new Dispatcher();
      var events    = new EventDispatcher();
      var game      = new QuantumGame(new ResourceManagerStatic(assets, new Native.HeapAllocator()), serializer, callbacks, events);
      game.Configure(runtimeConfig);
      // Session tick numbers are treated as offset by the rollback window. The runner subtracts it
      // for script ranges and printed t= values, and adds it to the tick of each recorded input
      // set.
      var rollback = sessionConfig.RollbackWindow;

      // Every script line matching the tick and player applies. Stick values come from the last
      // matching line, and flags accumulate. For example, "0 100 * 10 0 Jump" and "50 60 0 -5 0
      // Boost" give player 0 at tick 55 a stick of -5,0 with Jump and Boost set.
      callbacks.SubscribeManual<CallbackPollInput>(c => {
        var input = default(Input);
        foreach (var line in script) {
          if (c.Frame - rollback >= line.From && c.Frame - rollback <= line.To && (line.Player < 0 || line.Player == c.Player)) {
            input.LeftStickX = line.X;
            input.LeftStickY = line.Y;
            input.InputFlag |= line.Flags;
          }
        }
        c.SetInput(input, 0);
      });
      var checksums = new ChecksumFile();
      Int32 checksumCount = 0, mismatches = 0;
      // Every computed checksum is counted. When verifying, the expected entry is looked up by
      // frame, and a differing frame (no entry) or a different value, compared in the file's
      // signed form, counts as a mismatch.
      callbacks.SubscribeManual<CallbackChecksumComputed>(c => {
        ++checksumCount;
        if (expected != null) {
          var entry = expected.Checksums.FirstOrDefault(x => x.Frame == c.Frame);
          if (entry.Frame != c.Frame || entry.ChecksumAsLong != ChecksumFileHelper.UlongToLong(c.Checksum)) {
            ++mismatches;
          }
        }
      });
      // Every published event is printed at its offset-adjusted tick, with its type name minus the
      // first five characters and the public fields its own type declares.
      events.SubscribeManual<EventBase>(e => Console.WriteLine($"t={e.Tick - rollback} event {e.GetType().Name.Substring(5)}{Fields(e, e.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))}"));

      if (replay != null) {
        // With PlaybackInputs set, QuantumGame returns recorded input without publishing the
        // poll-input callback, so the script callback above is not used.
        game.PlaybackInputs = new InputProvider(replay.InputHistory);
      } else {
        // One input set is created per tick from 0 to frames inclusive, for example 601 sets for
        // 600 frames. Each set holds an empty input per player, and the provider that QuantumGame
        // hands every confirmed input to receives this history.
        replay = new ReplayFile { RuntimeConfig = runtimeConfig, DeterministicConfig = sessionConfig, Length = frames, InputHistory = new DeterministicTickInputSet[frames + 1] };
        for (Int32 i = 0; i <= frames; ++i) {
          replay.InputHistory[i] = new DeterministicTickInputSet { Tick = rollback + i, Inputs = Enumerable.Range(0, sessionConfig.PlayerCount).Select(p => new DeterministicTickInput()).ToArray() };
        }
        game.RecordInputs = new InputProvider(replay.InputHistory);
      }
      // When verifying, the game checks against the expected file. Otherwise it records into the
      // new checksums object written at the end.
      game.ChecksumFile    = expected ?? checksums;
      game.VerifyChecksums = expected != null;

      using (var session = new DeterministicSession(game, sessionConfig)) {
        session.Start();
        var frame = game.Frame;
        Console.WriteLine($"mode {runtimeConfig.MatchRules.GameMode.Value}, players {sessionConfig.PlayerCount}, frames {frames}, seed {runtimeConfig.Seed}, map {runtimeConfig.StageID}, spawn {runtimeConfig.DefaultSpawnPointID}{(game.PlaybackInputs != null ? ", playback" : "")}");

        // A client's start: player data, then per player the spawn, the loaded notice, then the
        // end of loading and the setup and dialogue commands the mode waits for.
        var start = new List<Action>();
        // The start sequence is only built for a new match. In playback, the game takes each
        // tick's rpc from the replay together with its input.
        if (game.PlaybackInputs == null) {
          var characters = game.Configurations.Simulation.Characters;
          // --character wins, otherwise the first listed character. An empty list throws
          // InvalidDataException, which nothing here catches.
          var characterID = opts.TryGetValue("character", out var characterName) ? new HashString(characterName) : characters.Length > 0 ? characters[0].CharacterID : throw new InvalidDataException("SimulationConfig lists no characters");
          for (Int32 p = 0; p < sessionConfig.PlayerCount; ++p) {
            // These are sent before the first Update. Each player's spawn order and team equal its
            // index.
            game.SendPlayerData(p, new RuntimePlayer { PlayerIndex = p });
            game.SendCommand(p, new CommandSpawnPlayerCharacter {
              PlayerRef          = p,
              CharacterSpawnData = new CharacterSpawnData { CharacterID = characterID, SpawnOrder = p, TeamIndex = p, Nickname = "P" + p },
            });
          }
          // Runs at the second tick. The filter is walked when the action runs, so it finds the
          // characters spawned by then, and only those owned by a valid player are notified.
          start.Add(() => {
            var filter = frame.Filter<StellarCharacter>();
            while (filter.NextUnsafe(out var entity, out var character)) {
              if (character->PlayerRef.IsValid) {
                game.SendCommand(character->PlayerRef, new CommandNotifyCharacterLoaded { CharacterEntity = entity, CharacterID = character->CharacterID });
              }
            }
          });
          start.Add(() => game.SendCommand(0, new CommandFinishCharacterLoading()));
          // A mode whose type has no case below, or no mode found, adds nothing after the loading
          // command.
          game.Configurations.Simulation.TryGetGameMode(frame, out var gameMode);
          switch (gameMode) {
            case RaceTutorialGameMode _:
              start.Add(() => game.SendCommand(0, new CommandSetupRaceTutorialInfo { IsInitialSection = true }));
              start.Add(() => game.SendCommand(0, new CommandDialogueFinished()));
              break;
            case MechanicTutorialGameMode _:
              start.Add(() => game.SendCommand(0, new CommandSetupMechanicTutorialSection { SectionIndex = 0 }));
              start.Add(() => game.SendCommand(0, new CommandDialogueFinished()));
              break;
            case CampaignRaceGameMode _:
              start.Add(() => game.SendCommand(0, new CommandSetupCampaignRaceLevelInfo { HasDialogue = true }));
              start.Add(() => game.SendCommand(0, new CommandCampaignDialogueFinished()));
              break;
            case EscapeRoomGameMode escapeRoom:
              // Uses the first course's ID, or null when the mode has no course list.
              start.Add(() => game.SendCommand(0, new CommandSetupEscapeRoomCourse { SectionID = escapeRoom.Courses?.FirstOrDefault().ID, HasDialogue = true }));
              start.Add(() => game.SendCommand(0, new CommandCampaignDialogueFinished()));
              break;
            case BossFightGameMode _:
              start.Add(() => game.SendCommand(0, new CommandSetupBossFightInfo { HasDialogue = true }));
              start.Add(() => game.SendCommand(0, new CommandCampaignDialogueFinished()));
              break;
          }
        }

        // Each tick of the start sequence runs one queued rpc per player, so step by one.
        for (Int32 tick = 1; tick <= frames; ++tick) {
          session.Update();
          // Action k runs after the update of tick k+2. For example, four queued actions run at
          // ticks 2, 3, 4 and 5, and an empty list runs nothing.
          if (tick <= start.Count + 1 && tick >= 2) {
            start[tick - 2]();
          }
          // A scripted command is sent after its tick's update, so the frame sees it on the next
          // tick. A tick below 1 or above frames is never sent.
          foreach (var line in commands.Where(c => c.Tick == tick)) {
            game.SendCommand(line.Player, line.Command);
          }
          // Prints every `every` ticks and always at the last tick. With every 30 and 100 frames,
          // that is ticks 30, 60, 90 and 100.
          if (tick % every == 0 || tick == frames) {
            PrintCharacters(frame, tick);
          }
        }
        PrintModeState(frame);

        if (expected != null) {
          Console.WriteLine($"checksums: {checksumCount - mismatches} of {checksumCount} equal to {opts["verify"]}");
        } else {
          // The last checksum's frame is shown with the rollback offset removed, like every other
          // t= value.
          Console.WriteLine($"checksums: {checksumCount} computed" + (checksumCount > 0 ? $", last {session.LastChecksum:x16} at t={session.LastChecksumFrame - rollback}" : ""));
        }
        if (opts.TryGetValue("record", out var recordPath)) {
          File.WriteAllBytes(recordPath, serializer.Write(replay));
          Console.WriteLine($"replay: {recordPath}");
        }
        if (opts.TryGetValue("checksums", out var checksumPath) && expected == null) {
          // Trimmed to the number of computed checksums before writing.
          Array.Resize(ref checksums.Checksums, checksumCount);
          File.WriteAllBytes(checksumPath, serializer.Write(checksums));
          Console.WriteLine($"checksums: {checksumPath}");
        }
      }
      // Without --verify, mismatches stays 0, so a completed run returns 0.
      return mismatches == 0 ? 0 : 1;
    }

    /// <summary>
    /// A null argument prints only the usage. Every failure returns 2.
    /// </summary>
    static Int32 Fail(String argument) {
      if (argument != null) {
        Console.Error.WriteLine("bad argument: " + argument);
      }
      Console.Error.WriteLine(Usage);
      return 2;
    }

    /// <summary>
    /// Text after '#' is dropped and the rest is split on whitespace. A line whose third token is
    /// neither "*" nor an integer is read as a command, and any other line as an input range. Any
    /// malformed line throws ArgumentException naming the path, line number and text.
    /// </summary>
    static List<ScriptLine> ReadScript(String path, Int32 players, List<CommandLine> commands, IDeterministicCommandFactory[] factories, List<AssetObject> assets) {
      var lines  = new List<ScriptLine>();
      var number = 0;
      foreach (var raw in File.ReadAllLines(path)) {
        ++number;
        var parts = raw.Split('#')[0].Split((Char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) {
          continue;
        }
        if (parts.Length >= 3 && parts[2] != "*" && !Int32.TryParse(parts[2], out _)) {
          var command = new CommandLine();
          // The command type's short name must match exactly, including case.
          var factory = factories.FirstOrDefault(f => f.CommandType.Name == parts[2]);
          if (factory == null || !Int32.TryParse(parts[0], out command.Tick) || !Int32.TryParse(parts[1], out command.Player) || command.Player < 0 || command.Player >= players) {
            throw new ArgumentException($"{path}:{number}: {raw.Trim()}");
          }
          command.Command = factory.GetCommandInstance();
          for (Int32 i = 3; i < parts.Length; ++i) {
            // Splits at the first '=' only, so a value may itself contain '='. A token without '='
            // throws FormatException and is reported with that token.
            var pair = parts[i].Split('=', 2);
            try {
              SetField(command.Command, pair[0].Split('.'), 0, pair.Length == 2 ? pair[1] : throw new FormatException(), assets);
            } catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException) {
              throw new ArgumentException($"{path}:{number}: {parts[i]} in {raw.Trim()}");
            }
          }
          commands.Add(command);
          continue;
        }
        var line = new ScriptLine { Player = -1 };
        // For example, "10 20 * 127 0 Jump Boost" gives ticks 10 to 20 for every player, stick
        // 127,0, and Jump plus Boost. Stick values must fit an SByte, from -128 to 127.
        var ok = parts.Length >= 5
          && Int32.TryParse(parts[0], out line.From) && Int32.TryParse(parts[1], out line.To)
          && (parts[2] == "*" || (Int32.TryParse(parts[2], out line.Player) && line.Player >= 0 && line.Player < players))
          && SByte.TryParse(parts[3], out line.X) && SByte.TryParse(parts[4], out line.Y);
        for (Int32 i = 5; ok && i < parts.Length; ++i) {
          // Flags are parsed case-insensitively, and None and Last are rejected. ok is checked on
          // each pass, so the first bad flag fails the line.
          ok = Enum.TryParse(parts[i], true, out InputFlag flag) && flag != InputFlag.None && flag != InputFlag.Last;
          line.Flags |= flag;
        }
        if (!ok) {
          throw new ArgumentException($"{path}:{number}: {raw.Trim()}");
        }
        lines.Add(line);
      }
      return lines;
    }

    /// <summary>
    /// Sets the field at the dotted path below obj (a missing class instance on the way is made)
    /// and returns obj, so a struct on the way is set back into its parent.
    /// </summary>
    static Object SetField(Object obj, String[] names, Int32 index, String text, List<AssetObject> assets) {
      // Only public instance fields are found. For "Spawn.Order=2", the call on the command sets
      // Spawn to the value returned by the call that sets Order on Spawn (a new instance when
      // Spawn is null).
      var field = obj.GetType().GetField(names[index], BindingFlags.Public | BindingFlags.Instance) ?? throw new ArgumentException(names[index]);
      field.SetValue(obj, index + 1 < names.Length
        ? SetField(field.GetValue(obj) ?? Activator.CreateInstance(field.FieldType), names, index + 1, text, assets)
        : Parse(field.FieldType, field.Name, text, assets));
      return obj;
    }

    static Object Parse(Type type, String name, String text, List<AssetObject> assets) {
      var culture = CultureInfo.InvariantCulture;
      if (type == typeof(Int32)) {
        // An Int32 whose field name ends in "Hash" takes a name, hashed with HashString, unless
        // the text is already an integer. "5" stays 5.
        return name.EndsWith("Hash") && !Int32.TryParse(text, NumberStyles.Integer, culture, out _) ? new HashString(text).Hash : Int32.Parse(text, culture);
      }
      if (type == typeof(Int64)) {
        return Int64.Parse(text, culture);
      }
      if (type == typeof(Boolean)) {
        return Boolean.Parse(text);
      }
      if (type == typeof(String)) {
        return text;
      }
      if (type == typeof(HashString)) {
        return new HashString(text);
      }
      if (type == typeof(PlayerRef)) {
        return (PlayerRef)Int32.Parse(text, culture);
      }
      if (type.IsEnum) {
        return Enum.Parse(type, text, true);
      }
      if (type == typeof(FP)) {
        // The decimal text is scaled by RAW_ONE and rounded with Math.Round's default to-even rule
        // for midpoints, so no double rounding enters the fixed-point value.
        return FP.FromRaw((Int64)Math.Round(Decimal.Parse(text, NumberStyles.Float, culture) * FP.RAW_ONE));
      }
      if (type == typeof(FPVector2)) {
        var xy = text.Split(',');
        // Needs exactly two comma-separated parts, each parsed as an FP.
        return xy.Length == 2 ? new FPVector2((FP)Parse(typeof(FP), name, xy[0], assets), (FP)Parse(typeof(FP), name, xy[1], assets)) : throw new FormatException();
      }
      if (type == typeof(EntityRef)) {
        // As EntityRef prints it: E.<index>.<version>, with a trailing "-" when the active flag is clear.
        var match = Regex.Match(text, @"^E\.(\d+)\.(\d+)(-?)$");
        return match.Success ? new EntityRef { Index = Int32.Parse(match.Groups[1].Value, culture), Version = Int32.Parse(match.Groups[2].Value, culture) | (match.Groups[3].Value == "-" ? 0 : Int32.MinValue) } : throw new FormatException();
      }
      // Any type with an AssetGuid field named Id is treated as an asset reference. The text must
      // equal an asset's Path exactly, otherwise ArgumentException names it.
      var id = type.GetField("Id");
      if (id != null && id.FieldType == typeof(AssetGuid)) {
        var asset = assets.FirstOrDefault(a => a.Path == text) ?? throw new ArgumentException(text);
        var assetRef = Activator.CreateInstance(type);
        id.SetValue(assetRef, asset.Guid);
        return assetRef;
      }
      // Any other field type is rejected with its name, and ReadScript reports the token.
      throw new ArgumentException(type.Name);
    }

    /// <summary>
    /// Keeps the last stage or animation line printed for each entity, so unchanged lines are
    /// skipped on later prints within the run.
    /// </summary>
    static readonly Dictionary<EntityRef, String> Shown = new Dictionary<EntityRef, String>();
    static FP TimelineShown;

    static void PrintCharacters(Frame frame, Int32 tick) {
      var filter = frame.Filter<StellarCharacter, Transform2D>();
      while (filter.NextUnsafe(out var entity, out var character, out var transform)) {
        var state = "-";
        // The state name is shown only when the entity has a state machine with a valid data id
        // and its current state resolves. Otherwise "-" is shown.
        if (frame.Unsafe.TryGetPointer(entity, out StateMachine* machine) && machine->StateMachineData.Id.IsValid
            && frame.FindAsset<StateMachineData>(machine->StateMachineData.Id).TryGetState(frame, machine->GetCurrentStateHash(), out var current)) {
          state = current.Name.Value;
        }
        var velocity = frame.Unsafe.TryGetPointer(entity, out PhysicsBody* body) ? " vel=" + body->GlobalVelocity : "";
        var stats    = frame.Unsafe.TryGetPointer(entity, out PlayerStats* playerStats) ? " roundsWon=" + playerStats->RoundsWon : "";
        // Experience events counted so far (e.g. by PlayerStat_Behaviour) and the hit lag freezing the character now.
        if (playerStats != null && frame.TryResolveList(playerStats->ExperienceEventDataList, out var events)) {
          for (Int32 i = 0; i < events.Count; ++i) {
            // Only experience entries with a non-zero count are appended.
            stats += events[i].Count > 0 ? $" {events[i].ID}={events[i].Count}" : "";
          }
        }
        stats += frame.Unsafe.TryGetPointer(entity, out Combat* combat) && combat->HitLagFrames > 0 ? " hitlag=" + combat->HitLagFrames : "";
        var runner   = frame.Unsafe.TryGetPointer(entity, out SpeedRunnersCharacter* speedRunner) ? $" rank={speedRunner->Rank} alive={speedRunner->Alive} laps={speedRunner->Laps} visible={frame.Get<GameEntity>(entity).Visible}{(speedRunner->FlyModeEnabled ? " fly=True" : "")}" : "";
        var focus    = frame.Unsafe.TryGetPointer(entity, out CameraTarget* cameraTarget) ? " focus=" + cameraTarget->FocusRect.Center : "";
        // Body and root (ground) rotation, when turned.
        var gameEntity = frame.Get<GameEntity>(entity);
        var rotation = (gameEntity.Rotation != 0 ? " rot=" + gameEntity.Rotation : "") + (gameEntity.RootRotation != 0 ? " rootRot=" + gameEntity.RootRotation : "");
        // Facing, when turned left (characters face right at the start).
        var facing   = gameEntity.FacingDirection != 1 ? " facing=" + gameEntity.FacingDirection : "";
        Console.WriteLine($"t={tick} {character->PlayerRef} {entity} pos={transform->Position}{velocity} state={state}{stats}{runner}{focus}{rotation}{facing}");
      }
      // Spawned objects the view draws: projectiles, hazards, treasures, grabbable items (crates, bombs).
      var objects = frame.Filter<GameEntity, Transform2D>();
      while (objects.NextUnsafe(out var entity, out var gameEntity, out var transform)) {
        // Items are listed only when they carry a Grab component.
        var grabbable = gameEntity->EntityType == GameEntityType.Item && frame.Has<Grab>(entity);
        // The entity's GameEntityData asset must be found, because its name heads the line.
        if ((gameEntity->EntityType == GameEntityType.Projectile || gameEntity->EntityType == GameEntityType.Hazard || frame.Has<CollectorTreasure>(entity) || grabbable) && frame.TryFindAsset<GameEntityData>(gameEntity->GameEntityData.Id, out var data)) {
          var velocity = frame.Unsafe.TryGetPointer(entity, out PhysicsBody* body) ? " vel=" + body->GlobalVelocity : "";
          var value    = frame.Unsafe.TryGetPointer(entity, out CollectorTreasure* treasure) ? " value=" + treasure->Value : "";
          var grab     = grabbable ? " grab=" + frame.Get<Grab>(entity).GrabState : "";
          var rotation = frame.Has<Laser>(entity) ? " rot=" + gameEntity->Rotation : "";
          Console.WriteLine($"t={tick} {data.EntityName.Value} {entity} pos={transform->Position}{velocity}{value}{grab}{rotation} visible={gameEntity->Visible}");
        }
      }
      // Stage elements and the runners' animation layers: each one's line (state, edge, motion,
      // AI volume, visibility; blend, weights, sub-animation, speeds, tints, shake, objects, slots)
      // is printed the first time and then only when it differs from the last line printed for it.
      var stage = frame.Filter<GameEntity, Transform2D>();
      while (stage.NextUnsafe(out var entity, out var gameEntity, out var transform)) {
        var text = "";
        if (gameEntity->EntityType == GameEntityType.Stage && frame.TryFindAsset<GameEntityData>(gameEntity->GameEntityData.Id, out var data)) {
          var state = frame.Unsafe.TryGetPointer(entity, out StateMachine* machine) && frame.FindAsset<StateMachineData>(machine->StateMachineData.Id).TryGetState(frame, machine->GetCurrentStateHash(), out var current) ? " state=" + current.Name.Value : "";
          var edge  = frame.Unsafe.TryGetPointer(entity, out StageEdge* stageEdge) ? " edge=" + stageEdge->Active : "";
          var anim  = frame.Unsafe.TryGetPointer(entity, out DynamicStageElement* element) ? " animation=" + element->Active : "";
          var ai    = frame.Unsafe.TryGetPointer(entity, out AIVolume* volume) ? " aiVolumeDisabled=" + volume->Disabled : "";
          text = $"{data.EntityName.Value} {entity} pos={transform->Position}{state}{edge}{anim}{ai} visible={gameEntity->Visible}";
        } else if (frame.Unsafe.TryGetPointer(entity, out CustomAnimator* animator) && frame.Has<StellarCharacter>(entity)) {
          var sub = "-";
          if (frame.TryResolveDictionary(animator->SubAnimatorClip, out var subClips)) {
            foreach (var clip in subClips) {
              sub = (sub == "-" ? "" : sub + ",") + clip.Value.ClipInfo.ClipIndex;
            }
          }
          // Copies every channel's current clip by value, so weights and speeds can be listed per
          // channel.
          var clips = Enumerable.Range(0, CustomAnimator.CHANNELS).Select(i => *animator->CurrentClips.GetPointer(i)).ToArray();
          // blendX is rounded to one decimal, and is 0 while the 1D blend is inactive.
          text = $"view {entity} blendX={(animator->Blend1DActive ? FPMath.Round(animator->CurrentBlendX * 10) / 10 : FP._0)} weights=({String.Join(", ", clips.Select(c => c.Weight))}) subClips={sub}";
          // Only when set: clip speeds (when one is not 1), tints (entity, gameplay, status, overall),
          // shake power while it lasts, shown or hidden objects and props in slots (by name hash).
          text += clips.Any(c => c.ClipIndex >= 0 && c.Speed != FP._1) ? $" speeds=({String.Join(", ", clips.Select(c => FPMath.Round(c.Speed * 10) / 10))})" : "";
          var tints = new[] { gameEntity->ActiveEntityTint, gameEntity->ActiveGameplayTint, gameEntity->ActiveStatusTint, gameEntity->ActiveOverallTint };
          text += tints.Any(t => t != 0) ? $" tints=({String.Join(", ", tints)})" : "";
          text += frame.Unsafe.TryGetPointer(entity, out VisualShake* shake) && shake->ShakeFrames > 0 ? " shake=" + shake->ShakePower : "";
          if (frame.TryResolveList(gameEntity->ObjectsVisibility, out var visibility) && visibility.Count > 0) {
            text += $" objects=({String.Join(", ", Enumerable.Range(0, visibility.Count).Select(i => visibility[i].ObjectIDHash + "=" + visibility[i].Visibility))})";
          }
          if (frame.TryResolveList(gameEntity->SlotAttachments, out var slots) && slots.Count > 0) {
            text += $" slots=({String.Join(", ", Enumerable.Range(0, slots.Count).Select(i => slots[i].PropIDHash + "@" + (Int32)slots[i].Slot))})";
          }
        }
        // A line is printed when the entity has none stored or its text changed, and then stored.
        if (text != "" && (!Shown.TryGetValue(entity, out var shown) || shown != text)) {
          Shown[entity] = text;
          Console.WriteLine($"t={tick} {text}");
        }
      }
      // The stage timeline only counts up, so a lower time than at the last print is a reset.
      if (StageTimeline.TryFind(frame, out var timeline)) {
        if (timeline->StageFrameTime < TimelineShown) {
          Console.WriteLine($"t={tick} timeline StageFrameTime={timeline->StageFrameTime} (was {TimelineShown})");
        }
        // Stored on every print, so only a drop since the previous print is reported.
        TimelineShown = timeline->StageFrameTime;
      }
      if (CameraManager.TryFind(frame, out var camera) && Blastzone.TryFind(frame, out var blastzone)) {
        // Both the camera and the blastzone must exist. Text prints a rect by its fields when its
        // type has no text of its own.
        Console.WriteLine($"t={tick} camera {Text(camera->CameraRect)} blastzone {(blastzone->TriggerEnabled ? "on" : "off")} {{TopLeft={blastzone->TopLeft} BottomRight={blastzone->BottomRight}}}");
      }
    }

    /// <summary>
    /// Prints every game-mode manager component (round state, countdowns, match end...).
    /// </summary>
    static void PrintModeState(Frame frame) {
      // PrintComponents is generic and constrained to unmanaged components, so each component type
      // found is bound to it with MakeGenericMethod at run time.
      var print = typeof(Program).GetMethod(nameof(PrintComponents), BindingFlags.NonPublic | BindingFlags.Static);
      // Covers value types in Frame's assembly that implement IComponent and whose names end in
      // "GameModeManager", sorted by name so the output order is stable.
      foreach (var type in typeof(Frame).Assembly.GetTypes().Where(t => t.IsValueType && t.Name.EndsWith("GameModeManager") && typeof(IComponent).IsAssignableFrom(t)).OrderBy(t => t.Name)) {
        print.MakeGenericMethod(type).Invoke(null, new Object[] { frame });
      }
    }

    static void PrintComponents<T>(Frame frame) where T : unmanaged, IComponent {
      var filter = frame.Filter<T>();
      while (filter.NextUnsafe(out var entity, out var component)) {
        Console.WriteLine($"mode {typeof(T).Name}{Fields(*component, typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))}");
      }
    }

    /// <summary>
    /// Pointer fields and Frame fields are skipped. Every other field is appended as " name=value".
    /// </summary>
    static String Fields(Object obj, FieldInfo[] fields) {
      var text = new StringBuilder();
      foreach (var field in fields) {
        if (field.FieldType.IsPointer || field.FieldType == typeof(Frame)) {
          continue;
        }
        text.Append(' ').Append(field.Name).Append('=').Append(Text(field.GetValue(obj)));
      }
      return text.ToString();
    }

    /// <summary>
    /// A value's own text, or its fields in braces when it has none (a plain struct).
    /// </summary>
    static String Text(Object value) {
      var text = value?.ToString();
      // A type without its own ToString returns its type name, which is how a plain struct is
      // detected. Its fields are then printed recursively, for example "{X=1 Y=2}". A null value
      // gives null, which prints as nothing.
      return value != null && text == value.GetType().ToString() ? "{" + Fields(value, value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)).TrimStart() + "}" : text;
    }
  }
}
