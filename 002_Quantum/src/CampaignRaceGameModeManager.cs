/*
 * Component with campaign race state: dialogue, match-completed and timer-started flags, and the
 * running match timer as a fixed-point value.
 */
using Photon.Deterministic;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CampaignRaceGameModeManager : IComponent {
    [FieldOffset(16)]
    public FP CurrentMatchTimer;
    [FieldOffset(0)]
    public QBoolean HasDialogue;
    [FieldOffset(4)]
    public QBoolean MatchCompleted;
    [FieldOffset(8)]
    public QBoolean StartedTimer;

    public override int GetHashCode() {
      unchecked { 
        var hash = 541;
        hash = hash * 31 + CurrentMatchTimer.GetHashCode();
        hash = hash * 31 + HasDialogue.GetHashCode();
        hash = hash * 31 + MatchCompleted.GetHashCode();
        hash = hash * 31 + StartedTimer.GetHashCode();
        return hash;
      }
    }
  }
}
