// Stand-in for the deterministic library: the host session, here a plain local one (no network,
// no rollback). Every player is local and every input is confirmed at once, so every frame is
// verified.
using System;
using System.Collections.Generic;

namespace Photon.Deterministic {
  /// <summary>
  /// What a game gives the session. The session calls, in this order:
  /// <list type="number">
  /// <item>OnSessionStart(session), from the session constructor, before anything else;</item>
  /// <item>CreateFrame() once, for the frame it keeps (it then sets SessionConfig, Number =
  /// RollbackWindow and IsVerified on it), and OnGameStart(frame) with that frame, from Start();</item>
  /// <item>per tick, after raising the frame's Number by one: for every player
  /// OnLocalInput(frame number, player) (the poll: Data, DataLength, Flags and, when the player has
  /// no queued rpc, Rpc are used), then the session adds the player's queued rpc (with the Command
  /// flag when it is a command) and stores the confirmed input on the
  /// frame (SetRawInput) and passes it to OnInputConfirmed; then OnSimulate(frame) (the game
  /// decodes rpc bytes into commands with SetPlayerCommand and runs its systems),
  /// OnSimulateFinished(frame), and CalculateChecksum(frame) on frames whose Number is a multiple
  /// of ChecksumInterval;</item>
  /// <item>OnUpdateDone() after each Update (the view update);</item>
  /// <item>OnDestroy() from Dispose, after the frame is freed.</item>
  /// </list>
  /// </summary>
  public interface IDeterministicGame {
    void OnSessionStart(DeterministicSession session);
    DeterministicFrame CreateFrame();
    void OnGameStart(DeterministicFrame frame);
    DeterministicFrameInputTemp OnLocalInput(Int32 frame, Int32 player);
    void OnInputConfirmed(DeterministicFrameInputTemp input);
    void OnSimulate(DeterministicFrame frame);
    void OnSimulateFinished(DeterministicFrame frame);
    UInt64 CalculateChecksum(DeterministicFrame frame);
    void OnUpdateDone();
    void OnDestroy();
  }

  /// <summary>
  /// Local single-threaded session driving one IDeterministicGame with one frame that is simulated
  /// in place, one tick per step.
  /// </summary>
  public class DeterministicSession : IDisposable {
    readonly Queue<QTuple<Byte[], Boolean>>[] _rpcs;
    DeterministicFrame       _frame;

    public IDeterministicGame         Game          { get; }
    public DeterministicSessionConfig SessionConfig { get; }
    public DeterministicPlatformInfo  PlatformInfo  { get; }
    /// <summary>
    /// The current frame: verified, and the one the view shows.
    /// </summary>
    public DeterministicFrame         Frame         => _frame;
    /// <summary>
    /// The checksum of the latest checksummed frame (see ChecksumInterval) and that frame's number.
    /// </summary>
    public UInt64                     LastChecksum      { get; private set; }
    public Int32                      LastChecksumFrame { get; private set; }

    public DeterministicSession(IDeterministicGame game, DeterministicSessionConfig config, DeterministicPlatformInfo platformInfo = null) {
      Game          = game;
      SessionConfig = config;
      PlatformInfo  = platformInfo ?? new DeterministicPlatformInfo();
      _rpcs         = new Queue<QTuple<Byte[], Boolean>>[config.PlayerCount];
      for (Int32 i = 0; i < _rpcs.Length; ++i) {
        _rpcs[i] = new Queue<QTuple<Byte[], Boolean>>();
      }
      Game.OnSessionStart(this);
    }

    /// <summary>
    /// Creates the frame and starts the game on it.
    /// </summary>
    public void Start() {
      _frame               = Game.CreateFrame();
      _frame.SessionConfig = SessionConfig;
      _frame.Number        = SessionConfig.RollbackWindow;
      _frame.IsVerified    = true;
      Game.OnGameStart(_frame);
    }

    /// <summary>
    /// Queues rpc bytes of a player (a command, or other data such as the player's settings); each
    /// tick takes at most one per player, in order.
    /// </summary>
    public void SendRpc(Int32 player, Byte[] rpc, Boolean command) {
      _rpcs[player].Enqueue(QTuple.Create(rpc, command));
    }

    /// <summary>
    /// Simulates the given number of ticks, then updates the view once.
    /// </summary>
    public void Update(Int32 ticks = 1) {
      for (Int32 i = 0; i < ticks; ++i) {
        Tick();
      }
      Game.OnUpdateDone();
    }

    void Tick() {
      Int32 number = _frame.Number + 1;
      _frame.Number = number;
      for (Int32 player = 0; player < SessionConfig.PlayerCount; ++player) {
        var    polled = Game.OnLocalInput(number, player);
        var    rpc    = polled.Rpc;
        var    flags  = polled.Flags;
        if (_rpcs[player].Count > 0) {
          var queued = _rpcs[player].Dequeue();
          rpc   = queued.Item0;
          flags = queued.Item1 ? flags | DeterministicInputFlags.Command : flags & ~DeterministicInputFlags.Command;
        }
        var    input  = DeterministicFrameInputTemp.Verified(number, player, rpc, polled.Data, polled.DataLength, flags);
        _frame.SetRawInput(input);
        Game.OnInputConfirmed(input);
      }
      Game.OnSimulate(_frame);
      Game.OnSimulateFinished(_frame);
      if (SessionConfig.ChecksumInterval > 0 && number % SessionConfig.ChecksumInterval == 0) {
        LastChecksum      = Game.CalculateChecksum(_frame);
        LastChecksumFrame = number;
      }
    }

    public void Dispose() {
      if (_frame != null) {
        _frame.Free();
        _frame = null;
      }
      Game.OnDestroy();
    }
  }
}
