/*
 * Holds a countdown for an initial wait: a state value and the frames still remaining, stored as a
 * fixed-point number.
 */
using System;
using Photon.Deterministic;
using System.Runtime.InteropServices;

// DO NOT MODIFY THIS FILE. IT IS AUTO-GENERATED.

#pragma warning disable CS1591
namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct InitialWaitTimer : IComponent {
    [FieldOffset(8)]
    public FP RemainingTimerFrames;
    [FieldOffset(0)]
    public InitialWaitTimerState State;
    /// <summary>
    /// Seed 773; the state enum is hashed as its integer value.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 773;
        hash = hash * 31 + RemainingTimerFrames.GetHashCode();
        hash = hash * 31 + (Int32)State;
        return hash;
      }
    }
  }
}
#pragma warning restore CS1591
