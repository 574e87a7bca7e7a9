/*
 * Counts a match clock down by unscaled frame time while Active. When it reaches zero, it ends the
 * match through the game mode. Each active update raises a MatchTimerUpdate event with the
 * remaining time.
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
  public unsafe struct MatchTimer : Quantum.IComponent {
    [FieldOffset(0)]
    public QBoolean Active;
    [FieldOffset(8)]
    public FP CurrentTime;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 829;
        hashCode = hashCode * 31 + Active.GetHashCode();
        hashCode = hashCode * 31 + CurrentTime.GetHashCode();
        return hashCode;
      }
    }
    /// <summary>
    /// Returns the first MatchTimer the filter yields; false means no entity has one.
    /// </summary>
    public static bool TryFind(Frame frame, out MatchTimer* matchTimer) {
      var filter = frame.Filter<MatchTimer>();
      if (filter.NextUnsafe(out _, out matchTimer)) {
        return true;
      }
      return false;
    }
    public void Update(Frame frame) {
      if (Active) {
        CurrentTime -= GameTimeManager.UnscaledDeltaTime(frame);
        // Clamping to 0 and clearing Active means OnMatchEnd runs once per activation, and the
        // final event reports exactly 0.
        if (CurrentTime <= 0) {
          CurrentTime = 0;
          Active = false;
          if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode)) {
            gameMode.OnMatchEnd(frame);
          }
        }
        frame.Events.MatchTimerUpdate(CurrentTime);
      }
    }
  }
}
