namespace Quantum {

using System;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// The global Quantum dispatcher for <b>callbacks</b>. It triggers registered callbacks.
/// <para>Access to this dispatcher via <see cref="Game.Dispatcher"/>.</para>
/// <para>Further documentation at <see href="https://doc.photonengine.com/en-us/quantum/current/reference/callbacks">Quantum API - Callbacks</see>.</para>
/// </summary>
public class CallbackDispatcher : DispatcherBase, ICallbackDispatcher {
  // Gets registered callbacks IDs with their types.
  // Meta IDs are reversed to make sure the 'upper-level' callbacks like Game.CallbackGameStarted are called 
  // after low level game callbacks like Game.CallbackUpdateView.
  protected static System.Collections.Generic.Dictionary<System.Type,Int32> GetBuiltInTypes() {
    // These IDs are fixed numbers and do not follow the listing order: PollInput is 0 and
    // PluginDisconnect is 12. Every type needs a distinct ID.
    return new System.Collections.Generic.Dictionary<System.Type, Int32> {
      { typeof(Quantum.CallbackChecksumComputed            ),  11 },
      { typeof(Quantum.CallbackChecksumError               ),  8 },
      { typeof(Quantum.CallbackChecksumErrorFrameDump      ),  9 },
      { typeof(Quantum.CallbackEventCanceled               ),  6 },
      { typeof(Quantum.CallbackEventConfirmed              ),  7 },
      { typeof(Quantum.CallbackGameDestroyed               ),  3 },
      { typeof(Quantum.CallbackGameStarted                 ),  1 },
      { typeof(Quantum.CallbackGameResynced                ),  2 },
      { typeof(Quantum.CallbackInputConfirmed              ),  10 },
      { typeof(Quantum.CallbackPollInput                   ),  0 },
      { typeof(Quantum.CallbackSimulateFinished            ),  5 },
      { typeof(Quantum.CallbackUpdateView                  ),  4 },
	  { typeof(Quantum.CallbackPluginDisconnect            ),  12 },
    };
  }
  
  protected CallbackDispatcher(System.Collections.Generic.Dictionary<System.Type, Int32> callbackTypes) : base(callbackTypes) {
  }


  /// <inheritdoc cref="ICallbackDispatcher.Publish"/>
  public Boolean Publish(CallbackBase e) {
    // Dispatch uses the callback's own ID, which is looked up in the table the dispatcher was
    // built with.
    return InvokeMeta(e.ID, e);
  }
}

/// <summary>
/// Extra data attached to a checksum-error dump: the simulation config and, optionally, one
/// checksum per asset.
/// </summary>
public class ChecksumErrorFrameDumpContext {
  public Quantum.SimulationConfig SimulationConfig;
  public Photon.Deterministic.QTuple<AssetGuid, UInt64>[] AssetDBChecksums;

  /// <summary>
  /// Used only by Deserialize. Both fields stay null until it reads them.
  /// </summary>
  private ChecksumErrorFrameDumpContext() {
  }

  public unsafe ChecksumErrorFrameDumpContext(QuantumGame game, Frame frame) {
    var flags = game.Configurations.Simulation.ChecksumErrorDumpOptions;

    SimulationConfig = game.Configurations.Simulation;

    // Checksums are computed only when SendAssetDBChecksums is set. Otherwise AssetDBChecksums
    // stays null and Serialize writes a count of 0.
    if ((flags & SimulationConfigChecksumErrorDumpOptions.SendAssetDBChecksums) == SimulationConfigChecksumErrorDumpOptions.SendAssetDBChecksums) {
      var assets = frame.Context.AssetDB.FindAllAssets(true).ToList();

      AssetDBChecksums = new Photon.Deterministic.QTuple<AssetGuid, UInt64>[assets.Count];
      // Sorting by GUID gives every peer the same entry order, so dumps can be compared index by
      // index.
      assets.Sort((a, b) => a.Guid.CompareTo(b.Guid));

      // This one-element array is reused so each asset is serialized on its own, which yields a
      // separate checksum per asset.
      var tmp = new Quantum.AssetObject[1];
      for (int i = 0; i < assets.Count; i++) {
        tmp[0] = assets[i];
        var bytes = frame.Context.AssetSerializer.SerializeAssets(tmp);
        fixed (byte* arrayPtr = bytes) {
          // CRC64 with an initial value of 0, computed over that asset's serialized bytes.
          ulong checksum = Photon.Deterministic.CRC64.Calculate(0, arrayPtr, bytes.Length);
          AssetDBChecksums[i] = Photon.Deterministic.QTuple.Create(assets[i].Guid, checksum);
        }
      }
    }
  }

  public void Serialize(QuantumGame game, System.IO.BinaryWriter writer) {
    // Layout: an int32 count, then an int64 GUID and a uint64 checksum for each entry, then an
    // int32 length followed by the config bytes. Deserialize reads in exactly this order.
    writer.Write((AssetDBChecksums?.Length) ?? 0);

    if (AssetDBChecksums != null) {
      foreach (var entry in AssetDBChecksums) {
        writer.Write(entry.Item0.Value);
        writer.Write(entry.Item1);
      }
    }
    if (SimulationConfig != null) {
      var binaryData = game.AssetSerializer.SerializeAssets(new[] { SimulationConfig });
      writer.Write((int)binaryData.Length);
      writer.Write(binaryData);
    } else {
      // A length of 0 marks a missing config, and Deserialize then leaves SimulationConfig null.
      writer.Write(0);
    }
  }

  public static ChecksumErrorFrameDumpContext Deserialize(QuantumGame game, System.IO.BinaryReader reader) {
    var ctx = new ChecksumErrorFrameDumpContext();

    var checksums_count = reader.ReadInt32();
    // A count of zero or less leaves AssetDBChecksums null rather than creating an empty array.
    if (checksums_count > 0) {
      ctx.AssetDBChecksums = new Photon.Deterministic.QTuple<AssetGuid, UInt64>[checksums_count];
      for (int i = 0; i < checksums_count; ++i) {
        var asset_guid = reader.ReadInt64();
        var checksum = reader.ReadUInt64();
        ctx.AssetDBChecksums[i] = Photon.Deterministic.QTuple.Create(new AssetGuid(asset_guid), checksum);
      }
    }

    var data_len = reader.ReadInt32();
    if (data_len > 0) {
      var binaryData = reader.ReadBytes(data_len);
      // Single() throws unless the data holds exactly one asset.
      ctx.SimulationConfig = (Quantum.SimulationConfig)game.AssetSerializer.DeserializeAssets(binaryData).Single();
    }

    return ctx;
  }
}

/// <summary>
/// The global Quantum dispatcher for <b>events</b>. It triggers the corresponding registered event subscriptions.
/// <para>Access to this dispatcher via <see cref="Game.Dispatcher"/>.</para>
/// <para>Further documentation at <see href="https://doc.photonengine.com/en-us/quantum/current/reference/events">Quantum API - Events</see>.</para>
/// </summary>
public class EventDispatcher : DispatcherBase, IEventDispatcher {
  // Gets the event types with generated event IDs (based on the original declaration order, starts with 0).
  // Warning: old events could decode values when a new event is inserted in between already existing events.
  static System.Collections.Generic.Dictionary<System.Type,Int32> GetEventTypes() {
    // EventBase takes ID 0, and the event at index i takes ID i + 1.
    var result = new System.Collections.Generic.Dictionary <System.Type, Int32> {
      { typeof(Quantum.EventBase), 0 },
    };

    // The bound is inclusive, so indices 0 to 100 register 101 event types.
    for (int i = 0; i <= 100; ++i) {
      result.Add(Frame.FrameEvents.GetEventType(i), i + 1);
    }

    return result;
  }


  /// <inheritdoc cref="IEventDispatcher()"/>
  public EventDispatcher() : base(GetEventTypes()) {
  }


  /// <inheritdoc cref="IEventDispatcher.Publish"/>
  public unsafe Boolean Publish(EventBase e) {
    // Counts the chain from this event up to its root, stopping at the first negative parent ID.
    var callChainLen = 0;

    // Count the depth
    for (var faseSearchId_1 = e.Id; faseSearchId_1 >= 0; faseSearchId_1 = Frame.FrameEvents.GetParentEventID(faseSearchId_1)) {
      callChainLen++;
    }
    
    // Reserve stack space and find the ids again
    var meta = stackalloc Int32[callChainLen];
    // meta[0] holds the event's own ID and the last slot holds its root ancestor.
    var faseSearchId_2 = e.Id;
    var reversePtr     = 0;
    while (faseSearchId_2 >= 0) {
      meta[reversePtr] = faseSearchId_2;
      faseSearchId_2   = Frame.FrameEvents.GetParentEventID(faseSearchId_2);
      reversePtr++;
    }

    var result = false;
    var postadd = 0;
    while (true) {
      // EventBase subscribers (ID 0) run first, then each level from the root down to the event's
      // own type. Example: chain [5, 2] invokes IDs 0, 3, 6.
      result |= InvokeMeta(postadd, e);
     
      if (--callChainLen < 0) {
        break;
      }
      // The parent invoke must happens after child invoke for backwards compatibilty.
      postadd = (meta[callChainLen] + 1);
    }

    // Returns true if any level's invocation returned true.
    return result;
  }
}
}
#region Assets/Quantum/Runtime/Generated/Assets.cs

namespace Quantum {
  using System;
  using Photon.Deterministic;

  [System.SerializableAttribute()]
  public struct InstantReplaySettings {
    public Int32     SnapshotsPerSecond;
    public FP        LenghtSeconds;

    /// <summary>
    /// By default, snapshots are taken once per second over 3 seconds.
    /// </summary>
    public static InstantReplaySettings Default {
      get {
        return new InstantReplaySettings {
          LenghtSeconds = 3,
          SnapshotsPerSecond = 1,
        };
      }
    }

    public override string ToString() => $"({nameof(SnapshotsPerSecond)}: {SnapshotsPerSecond}, {nameof(LenghtSeconds)}: {LenghtSeconds})";
  }
}
#endregion
