/*
 * Tracks how many uses each move has left in a frame-heap dictionary keyed by move hash, with
 * per-move setup taken from a MovesetLimiterData asset. Reset refills the moves the asset lists,
 * UpdateMoveUses overwrites one count, and GetMoveUses reads one. A move missing from the
 * dictionary is skipped by all three.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.FramePrinter;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct MovesetLimiter : Quantum.IComponent {
    /// <summary>
    /// Only the pointer lives in the component; AvailableMoves wraps it, and
    /// frame.TryResolveDictionary turns it into a usable dictionary.
    /// </summary>
    [FieldOffset(0)]
    [HideInInspector()]
    [PtrQDictionary(typeof(int), typeof(MoveLimit))]
    private Ptr AvailableMovesPtr;
    [FieldOffset(8)]
    public AssetRefMovesetLimiterData MovesetLimiterData;
    public QDictionaryPtr<int, MoveLimit> AvailableMoves { 
      get {
        return new QDictionaryPtr<int, MoveLimit>(AvailableMovesPtr);
      }
      set {
        this.AvailableMovesPtr = value.Ptr;
      }
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 859;
        hashCode = hashCode * 31 + AvailableMovesPtr.GetHashCode();
        hashCode = hashCode * 31 + MovesetLimiterData.GetHashCode();
        return hashCode;
      }
    }
    public void ClearPointers(Frame f, EntityRef entity) {
      AvailableMovesPtr = default;
    }
    public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var component = (MovesetLimiter*) ptr;
      component->ClearPointers((Frame) frame, entity);
    }
    /// <summary>
    /// Only moves named in the asset's CustomMovesetLimiters that are already in the dictionary are
    /// refilled to MaxUses. A FromHurt reset skips limits whose ResetOnHurt is false, while every
    /// other context, including the default FromLand, refills them all.
    /// </summary>
    public void Reset(Frame frame, MovesetLimiterResetContext resetContext = MovesetLimiterResetContext.FromLand) {
      if (frame.TryFindAsset<AssetRefMovesetLimiterData, MovesetLimiterData>(MovesetLimiterData, out var movesetLimiterData) && frame.TryResolveDictionary(AvailableMoves, out var availableMoves)) {
        for (int i = 0; i < movesetLimiterData.CustomMovesetLimiters.Length; i++) {
          if (availableMoves.TryGetValuePointer(movesetLimiterData.CustomMovesetLimiters[i].MoveName.Hash, out var moveLimit)) {
            if (resetContext != MovesetLimiterResetContext.FromHurt || moveLimit->ResetOnHurt) {
              moveLimit->UsesAvailable = moveLimit->MaxUses;
            }
          }
        }
      }
    }
    /// <summary>
    /// Writes value directly, with no clamp to zero or to MaxUses.
    /// </summary>
    public void UpdateMoveUses(Frame frame, int moveHash, int value) {
      if (frame.TryResolveDictionary(AvailableMoves, out var availableMoves) && availableMoves.TryGetValuePointer(moveHash, out var moveLimit)) {
        moveLimit->UsesAvailable = value;
      }
    }
    /// <summary>
    /// Returns 0 both for a move with no uses left and for a move that is not tracked, so the two
    /// cases read the same.
    /// </summary>
    public int GetMoveUses(Frame frame, int moveHash) {
      if (frame.TryResolveDictionary(AvailableMoves, out var availableMoves) && availableMoves.TryGetValuePointer(moveHash, out var moveLimit)) {
        return moveLimit->UsesAvailable;
      }
      return 0;
    }
  }
}
