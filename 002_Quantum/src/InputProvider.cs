/*
 * Stores confirmed per-tick inputs for every player in one array indexed from a start frame, and
 * serves them back for replay. OnInputConfirmed writes each confirmed input and grows the array
 * when a frame lies past its end. CanSimulate, GetInput and GetRpc read the same slots, and
 * Allocate creates empty player input slots for each new tick. Clear and ImportFromList rebase or
 * replace the whole store.
 */
using System;
using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// Provides input replay and rpc replay in a tear down plugin setting.
  /// </summary>
  public class InputProvider : IDeterministicReplayProvider, IDeterministicRpcProvider, IDeterministicInputProvider {
    Int32                           _playerCount;
    Int32                           _growSize;
    Int32                           _startFrame;
    DeterministicTickInputSet[]     _inputs;
    /// <summary>
    /// Exclusive upper bound on the frames stored: start frame plus capacity.
    /// </summary>
    Int32 MaxFrame => _inputs.Length + _startFrame;

    /// <summary>
    /// With this constructor, storage begins at the session's rollback window frame, with one hour
    /// of 60 Hz ticks by default.
    /// </summary>
    public InputProvider(DeterministicSessionConfig config, Int32 capacity = 60 * 60, Int32 growSize = 0) : this(config.PlayerCount, config.RollbackWindow, capacity, growSize) {
    }
    public InputProvider(DeterministicTickInputSet[] inputList) {
      ImportFromList(inputList);
    }
    public InputProvider(Int32 playerCount, Int32 startFrame, Int32 capacity, Int32 growSize) {
      _playerCount = playerCount;
      _startFrame  = startFrame;
      _growSize    = growSize;

      if (capacity > 0) {
        Allocate(capacity);
      }
    }
    public void Clear(Int32 startFrame) {
      // Keeps the current capacity and only renumbers the ticks from the new start and empties
      // each player's input.
      _startFrame = startFrame;
      for (Int32 i = 0; i < _inputs.Length; ++i) {
        _inputs[i].Tick = i + _startFrame;
        for (Int32 p = 0; p < _playerCount; ++p) {
          _inputs[i].Inputs[p].Clear();
        }
      }
    }
    public void ImportFromList(DeterministicTickInputSet[] inputList) {
      // Takes over the given array without copying it. The start frame is the first entry's tick,
      // or 0 when the list is empty.
      _startFrame = inputList.Length == 0 ? 0 : inputList[0].Tick;
      _inputs     = inputList;
      for (Int32 i = 0; i < _inputs.Length; ++i) {
        for (Int32 p = 0; p < inputList[i].Inputs.Length; ++p) {
          // Every imported input is marked as already sent.
          inputList[i].Inputs[p].Sent = true;
        }
      }
    }

    public void OnInputConfirmed(QuantumGame game, DeterministicFrameInputTemp input) {
      // Inputs older than the start frame have no slot and are dropped.
      if (input.Frame < _startFrame) {
        return;
      }
      if (input.Frame >= MaxFrame) {
        // can only grow forward obviously
        Int32 incr = Math.Max(input.Frame - _startFrame, _inputs.Length);
        Int32 nextcap = _growSize > 0 ? incr + _growSize : incr * 2;
        Allocate(nextcap);
      }
      _inputs[ToIndex(input.Frame)].Inputs[input.Player].Set(input);
    }
    public void AddRpc(int player, byte[] data, bool command) {
    }
    public bool CanSimulate(int frame) {
      var index = ToIndex(frame);
      // A frame can be simulated only if it lies inside the stored range and its tick set reports
      // that it is complete.
      return index >= 0 && index < _inputs.Length && _inputs[index].IsComplete();
    }
    public QTuple<Byte[], Boolean> GetRpc(int frame, int player) {
      if (frame >= MaxFrame) {
        // Frames at or past MaxFrame give an empty tuple, with no data and command set to false.
        return default;
      }
      return QTuple.Create(_inputs[ToIndex(frame)].Inputs[player].Rpc, (_inputs[ToIndex(frame)].Inputs[player].Flags & DeterministicInputFlags.Command) == DeterministicInputFlags.Command);
    }
    public DeterministicFrameInputTemp GetInput(int frame, int player) {
      if (frame >= MaxFrame) {
        return default;
      }
      var input = _inputs[ToIndex(frame)].Inputs[player];
      // Returned as verified input for that frame and player. It points at the stored data array.
      return DeterministicFrameInputTemp.Verified(frame, player, null, input.DataArray, input.DataLength, input.Flags);
    }

    Int32 ToIndex(Int32 frame) => frame - _startFrame;

    void Allocate(Int32 size) {
      // Only slots added by this call are initialised. Existing slots keep their ticks and inputs.
      Int32 start = 0;
      if (_inputs == null) {
        _inputs = new DeterministicTickInputSet[size];
      }
      else {
        start = _inputs.Length;
        Array.Resize(ref _inputs, size);
      }
      
      for (Int32 i = start; i < _inputs.Length; ++i) {
        _inputs[i].Tick = i + _startFrame;
        _inputs[i].Inputs = new DeterministicTickInput[_playerCount];
        for (Int32 p = 0; p < _playerCount; ++p) {
          _inputs[i].Inputs[p] = new DeterministicTickInput();
        }
      }
    }
  }
}
