// Stand-in for the deterministic library: the base of every simulation frame, with the frame
// number, verification state and the players' raw input that the session stores on it.
using System;

namespace Photon.Deterministic {
  public abstract class DeterministicFrame {
    DeterministicFrameInputTemp[] _inputs   = Array.Empty<DeterministicFrameInputTemp>();
    DeterministicCommand[]        _commands = Array.Empty<DeterministicCommand>();

    public Int32                      Number        { get; set; }
    /// <summary>
    /// Verified frames have confirmed input from every player; a local session verifies all.
    /// </summary>
    public Boolean                    IsVerified    { get; set; }
    public Boolean                    IsPredicted   => IsVerified == false;
    public DeterministicSessionConfig SessionConfig { get; set; }
    public Int32                      PlayerCount   => SessionConfig.PlayerCount;

    /// <summary>
    /// Drops the stored inputs; derived frames free their own memory and call this.
    /// </summary>
    public virtual void Free() {
      _inputs   = Array.Empty<DeterministicFrameInputTemp>();
      _commands = Array.Empty<DeterministicCommand>();
    }

    /// <summary>
    /// Stores a player's input for this frame (input bytes, rpc bytes, flags) and clears the
    /// player's decoded command.
    /// </summary>
    public void SetRawInput(DeterministicFrameInputTemp input) {
      if (_inputs.Length < PlayerCount) {
        Array.Resize(ref _inputs, PlayerCount);
        Array.Resize(ref _commands, PlayerCount);
      }
      _inputs[input.Player]   = input;
      _commands[input.Player] = null;
    }

    /// <summary>
    /// The stored input of a player; default when none was stored.
    /// </summary>
    public DeterministicFrameInputTemp GetRawInput(Int32 player) {
      return player >= 0 && player < _inputs.Length ? _inputs[player] : default;
    }

    /// <summary>
    /// The game decodes a player's rpc bytes and hands the command in here.
    /// </summary>
    public void SetPlayerCommand(Int32 player, DeterministicCommand command) {
      _commands[player] = command;
    }

    /// <summary>
    /// The player's command for this frame, or null.
    /// </summary>
    public DeterministicCommand GetPlayerCommand(Int32 player) {
      return player >= 0 && player < _commands.Length ? _commands[player] : null;
    }
  }
}
