/*
 * Defines the simulation callback payloads. Each is a sealed subclass of QuantumGame.CallbackBase
 * and passes a distinct constant ID, from 0 to 12, to the base constructor. Most only carry public
 * fields. CallbackChecksumError turns its raw deterministic frames into Frame objects lazily.
 * CallbackChecksumErrorFrameDump decodes a received frame dump on demand: Init gives it a live
 * frame, the Frame getter temporarily loads the dump data and the dump's configs into that frame,
 * FrameDump renders text from the result, and Clear restores the frame's own state and drops every
 * cached result.
 */
using System;
using System.Text;
using Photon.Deterministic;

namespace Quantum {
  public sealed unsafe class CallbackPollInput : QuantumGame.CallbackBase {
    public const Int32 ID = 0;
    public Int32 Frame;
    public Int32 Player;

    internal CallbackPollInput(QuantumGame game) : base(CallbackPollInput.ID, game) {
    }

    Boolean _isFirstInThisUpdate;

    /// <summary>
    /// Storing an input also sets IsInputSet, so a reader can tell whether this poll received input
    /// at all.
    /// </summary>
    public void SetInput(Input input, DeterministicInputFlags flags) {
      IsInputSet = true;
      this.Input = input;
      this.Flags = flags;
    }

    internal Boolean IsFirstInThisUpdate { set { _isFirstInThisUpdate = value; } }

    /// <summary>
    /// Only SetInput sets this to true. The internal setter means that only code in this assembly
    /// can reset it.
    /// </summary>
    public Boolean IsInputSet { get; internal set; }
    public Input Input { get; private set; }
    public DeterministicInputFlags Flags { get; private set; }
  }
}


namespace Quantum {
  public sealed unsafe class CallbackGameStarted : QuantumGame.CallbackBase {
    public const Int32 ID = 1;

    internal CallbackGameStarted(QuantumGame game) : base(CallbackGameStarted.ID, game) {
    }
  }
}


namespace Quantum {
  public sealed unsafe class CallbackGameResynced : QuantumGame.CallbackBase {
    public const Int32 ID = 2;

    internal CallbackGameResynced(QuantumGame game) : base(CallbackGameResynced.ID, game) {
    }
  }

  public sealed unsafe class CallbackGameDestroyed : QuantumGame.CallbackBase {
    public const Int32 ID = 3;

    internal CallbackGameDestroyed(QuantumGame game) : base(CallbackGameDestroyed.ID, game) {
    }
  }

  public sealed unsafe class CallbackUpdateView : QuantumGame.CallbackBase {
    public const Int32 ID = 4;

    internal CallbackUpdateView(QuantumGame game) : base(CallbackUpdateView.ID, game) {
    }
  }

  public sealed unsafe class CallbackSimulateFinished : QuantumGame.CallbackBase {
    public const Int32 ID = 5;

    public Frame Frame;
    /// <summary>
    /// For internal usage only
    /// </summary>
    internal CallbackSimulateFinished(QuantumGame game) : base(CallbackSimulateFinished.ID, game) { }
  }
  


}

namespace Quantum {
  public sealed unsafe class CallbackEventCanceled : QuantumGame.CallbackBase {
    public const Int32 ID = 6;

    public EventKey EventKey;
    /// <summary>
    /// For internal usage only
    /// </summary>
    internal CallbackEventCanceled(QuantumGame game) : base(CallbackEventCanceled.ID, game) { }
  }

  public sealed unsafe class CallbackEventConfirmed : QuantumGame.CallbackBase {
    public const Int32 ID = 7;

    public EventKey EventKey;
    /// <summary>
    /// For internal usage only
    /// </summary>
    internal CallbackEventConfirmed(QuantumGame game) : base(CallbackEventConfirmed.ID, game) { }
  }
}

namespace Quantum {
  public sealed unsafe class CallbackChecksumError : QuantumGame.CallbackBase {
    public const Int32 ID = 8;

    public DeterministicTickChecksumError Error;
    /// <summary>
    /// Must be assigned before Frames is first read, because the getter sizes its result from this
    /// array.
    /// </summary>
    internal DeterministicFrame[]      _rawFrames;
    internal Frame[]                   _convertedFrame;

    internal CallbackChecksumError(QuantumGame game) : base(CallbackChecksumError.ID, game) { }
    public Frame[] Frames {
      get {
        // Each raw frame is cast once and the result is cached, so later reads return the same
        // array until _convertedFrame is reset.
        if (_convertedFrame == null) {
          _convertedFrame = new Frame[_rawFrames.Length];
          for (int i = 0; i < _rawFrames.Length; i++) {
            _convertedFrame[i] = (Frame)_rawFrames[i];
          }
        }
        return _convertedFrame;
      }
    }
  }

  /// <summary>
  /// Carries one actor's frame snapshot and config bytes from a checksum error. Its getters decode
  /// them on first use and cache the result.
  /// </summary>
  public sealed unsafe class CallbackChecksumErrorFrameDump : QuantumGame.CallbackBase {
    public const Int32 ID = 9;

    public Int32       ActorId;
    public Int32       FrameNumber;
    
    public Byte[]      FrameData;
    public Byte[]      RuntimeConfigBytes;
    public Byte[]      ExtraBytes;

    public DeterministicSessionConfig SessionConfig;

    /// <summary>
    /// Holds the live frame given by Init, plus the state and configs it had before the dump was
    /// loaded into it, so that Clear can put them back.
    /// </summary>
    Frame                         _frameToOverride;
    Byte[]                        _overridenFrameData;
    SimulationConfig              _overridenSimulationConfig;
    DeterministicSessionConfig    _overridenSessionConfig;
    RuntimeConfig                 _overridenRuntimeConfig;

    /// <summary>
    /// In each cache, Item0 marks that the value was already computed. A null Item1 is therefore
    /// cached too, and a failed decode is not retried.
    /// </summary>
    QTuple<Boolean, String>                   _frameDump;
    QTuple<Boolean, Frame>                    _frame;
    QTuple<Boolean, RuntimeConfig>            _runtimeConfig;
    QTuple<Boolean, ChecksumErrorFrameDumpContext> _context;

    internal CallbackChecksumErrorFrameDump(QuantumGame game) : base(CallbackChecksumErrorFrameDump.ID, game) { }
    
    /// <summary>
    /// Restores the overridden frame to its earlier configs and data, then resets every cache, so
    /// the next read decodes afresh.
    /// </summary>
    internal void Clear() {
      try {
        if (_overridenRuntimeConfig != null) {
          _frameToOverride.RuntimeConfig = _overridenRuntimeConfig;
        }
        if (_overridenSessionConfig != null) {
          _frameToOverride.SessionConfig = _overridenSessionConfig;
        }
        if (_overridenSimulationConfig != null) {
          _frameToOverride.SimulationConfig = _overridenSimulationConfig;
        }
        // Frame data is restored after the configs, and only if the dump was loaded successfully,
        // because only then is _overridenFrameData set.
        if (_overridenFrameData != null) {
          _frameToOverride.Deserialize(_overridenFrameData);
        }
      } finally {
        // Runs even if restoring throws, so that no stale frame or cache survives into the next
        // use.
        _frameToOverride = null;
        _overridenFrameData = null;
        _overridenSimulationConfig = null;
        _overridenSessionConfig = null;
        _overridenRuntimeConfig = null;

        _runtimeConfig = default;
        _context       = default;
        _frame         = default;
        _frameDump     = default;
        SessionConfig  = null;
      }
    }

    public Frame Frame {
      get {
        if (_frame.Item0 == false) {
          // Marks the value as computed before trying anything, so that without a frame from Init,
          // or after a failed load, Frame stays null on later reads.
          _frame = QTuple.Create(true, (Frame)null);
          if (_frameToOverride != null) {
            // Snapshot of the live frame's current state, taken so it can be rolled back on
            // failure or restored later by Clear.
            var prevFrameData = _frameToOverride.Serialize(DeterministicFrameSerializeMode.Serialize);
            try {
              _frameToOverride.Deserialize(FrameData);
              _frame = QTuple.Create(true, _frameToOverride);

              // Saved only on success. On failure the frame is rolled back right away and nothing
              // remains to restore.
              _overridenFrameData = prevFrameData;
            } catch (Exception exn) {
              Log.Warn($"Failed to deserilize dump frame. The snapshot will appear as raw data.\n{exn}");
              // Puts the live frame back as it was. Frame stays null, and FrameDump then falls
              // back to a hex dump.
              _frameToOverride.Deserialize(prevFrameData);
            }

            // The configs are captured and swapped whether or not deserialization worked, so Clear
            // always has the originals to put back.
            _overridenRuntimeConfig     = _frameToOverride.RuntimeConfig;
            _overridenSessionConfig     = _frameToOverride.SessionConfig;
            _overridenSimulationConfig  = _frameToOverride.SimulationConfig;

            // The session config is always replaced, even by null. Runtime and simulation configs
            // are replaced only when the dump supplied one that could be decoded.
            _frameToOverride.SessionConfig = SessionConfig;
            if (RuntimeConfig != null) {
              _frameToOverride.RuntimeConfig = RuntimeConfig;
            }
            if (SimulationConfig != null) {
              _frameToOverride.SimulationConfig = SimulationConfig;
            }
          }
        }
        return _frame.Item1;
      }
    }

    public String FrameDump {
      get {
        if (_frameDump.Item0 == false) {
          // Reading Frame here triggers the override load if it has not happened yet.
          if (Frame != null) {
            var flags   = (Int32)
                            (FramePrinter.VerboseOptions.Header |
                             FramePrinter.VerboseOptions.Footer |
                             FramePrinter.VerboseOptions.Heap);
            // When the dump brought no config of its own, the frame keeps its original one, and
            // the printout includes that config section.
            if (RuntimeConfig == null) {
              flags |= (Int32)FramePrinter.VerboseOptions.RuntimeConfig;
            }
            if (SimulationConfig == null) {
              flags |= (Int32)FramePrinter.VerboseOptions.SimulationConfig;
            }

            // Dump options passed by the simulation config
            var simConfigFlags = Game.Configurations.Simulation.ChecksumErrorDumpOptions;
            // Extra dump detail is taken from the running game's simulation config, not from the
            // config carried in the dump.
            if (simConfigFlags.HasFlag(SimulationConfigChecksumErrorDumpOptions.ReadableDynamicDB)) {
              flags |= (Int32)FramePrinter.VerboseOptions.ReadableDynamicDB;
            }
            if (simConfigFlags.HasFlag(SimulationConfigChecksumErrorDumpOptions.RawFPValues)) {
              flags |= (Int32)FramePrinter.VerboseOptions.RawFPValues;
            }
            if (simConfigFlags.HasFlag(SimulationConfigChecksumErrorDumpOptions.ComponentChecksums)) {
              flags |= (Int32)FramePrinter.VerboseOptions.CalculateChecksum;
            }

            _frameDump = QTuple.Create(true, Frame.DumpFrame(flags));

            // Asset database checksums received in the context are appended after the frame text,
            // one line per entry with the key and checksum separated by a colon.
            var assetdbChecksums = this.Context?.AssetDBChecksums;
            if (assetdbChecksums != null) {
              var assetdbChecksumString = new StringBuilder();
              assetdbChecksumString.Append(_frameDump.Item1);
              assetdbChecksumString.AppendLine();
              assetdbChecksumString.AppendLine("# RECEIVED ASSETDB CHECKSUMS");
              foreach (var checksumEntry in this.Context.AssetDBChecksums) {
                assetdbChecksumString.Append(checksumEntry.Item0).Append(": ").Append(checksumEntry.Item1).AppendLine();
              }

              _frameDump = QTuple.Create(true, assetdbChecksumString.ToString());
            }
          } else {
            // Fallback when no frame could be built: the bytes are gunzipped if possible, and
            // otherwise the raw FrameData is printed as is.
            var compressedBytes = FrameData;
            var isCompressed    = false;
            try {
              // Any decompression failure is ignored. isCompressed then stays false, and
              // compressedBytes keeps the undecoded FrameData.
              compressedBytes = ByteUtils.GZipDecompressBytes(FrameData);
              isCompressed    = true;
            } catch {
              // nop
            }

            fixed(Byte* ptr = compressedBytes) {
              var printer = new FramePrinter();
              printer.AddLine($"#### RAW FRAME DUMP (was compressed: {isCompressed}) ####");
              printer.ScopeBegin();
              // Prints the bytes as hexadecimal, 32 bytes per row, inside one scope of the
              // printer.
              UnmanagedUtils.PrintBytesHex(ptr, compressedBytes.Length, 32, printer);
              printer.ScopeEnd();

              _frameDump = QTuple.Create(true, printer.ToString());
            }
          }
        }
        return _frameDump.Item1;
      }
    }

    public RuntimeConfig RuntimeConfig {
      get {
        if (_runtimeConfig.Item0 == false) {
          try {
            // Decoded from RuntimeConfigBytes once. The Frame getter reads this to decide whether
            // to replace the live frame's runtime config.
            _runtimeConfig = QTuple.Create(true, Quantum.RuntimeConfig.FromByteArray(RuntimeConfigBytes));
          } catch (Exception exn) {
            Log.Exception(exn);
            // A decoding error is logged and cached as null, so RuntimeConfig stays null and the
            // frame keeps its own runtime config.
            _runtimeConfig = QTuple.Create<Boolean, RuntimeConfig>(true, null);
          }
        }

        return _runtimeConfig.Item1;
      }
    }
    public SimulationConfig SimulationConfig {
      get {
        // Comes only from the decoded context, so it is null whenever ExtraBytes cannot be
        // deserialized.
        return Context?.SimulationConfig;
      }
    }

    /// <summary>
    /// Must be called before Frame is first read. Otherwise Frame caches null and stays null until
    /// Clear.
    /// </summary>
    internal void Init(Frame frame) {
      _frameToOverride = frame;
    }
    
    public ChecksumErrorFrameDumpContext Context { get {
      if (_context.Item0 == false) {
        try {
          // ExtraBytes are read as a binary stream. The deserializer also receives the game.
          using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(ExtraBytes))) {
            _context = QTuple.Create(true, ChecksumErrorFrameDumpContext.Deserialize(Game, reader));
          }
        } catch (Exception exn) {
          Log.Exception(exn);
          // Any failure, including missing ExtraBytes, is logged and cached as null.
          // SimulationConfig and the asset database checksums then drop out.
          _context = QTuple.Create<Boolean, ChecksumErrorFrameDumpContext>(true, null);
        }
      }

      return _context.Item1;
    } }
  }
}

namespace Quantum {
  public sealed unsafe class CallbackInputConfirmed : QuantumGame.CallbackBase {
    public const Int32 ID = 10;

    public DeterministicFrameInputTemp Input;
    internal CallbackInputConfirmed(QuantumGame game) : base(CallbackInputConfirmed.ID, game) {
    }
  }
}


namespace Quantum {
  public sealed unsafe class CallbackChecksumComputed : QuantumGame.CallbackBase {
    public const Int32 ID = 11;

    public Int32  Frame;
    public UInt64 Checksum;
    internal CallbackChecksumComputed(QuantumGame game) : base(CallbackChecksumComputed.ID, game) {
    }
  }
}

namespace Quantum {
  public sealed unsafe class CallbackPluginDisconnect : QuantumGame.CallbackBase {
    public const Int32 ID = 12;

    public String Reason;
    internal CallbackPluginDisconnect(QuantumGame game) : base(CallbackPluginDisconnect.ID, game) {
    }
  }
}
