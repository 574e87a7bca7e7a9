/*
 * Component for a race mode that holds its state enum at offset 0, an FP countdown at 8 and an FP
 * match timer at 16. The hash folds in the two timers and then the enum's integer value, starting
 * from seed 937.
 */
using Photon.Deterministic;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RaceGameModeManager : IComponent {
    [FieldOffset(8)]
    public FP CurrentCountdown;
    [FieldOffset(16)]
    public FP CurrentMatchTimer;
    [FieldOffset(0)]
    public RaceState CurrentState;
    
    public override int GetHashCode() {
      unchecked {
        var hash = 937;
        hash = hash * 31 + CurrentCountdown.GetHashCode();
        hash = hash * 31 + CurrentMatchTimer.GetHashCode();
        hash = hash * 31 + (int) CurrentState;
        return hash;
      }
    }
  }
}
