/*
 * Component that holds a fight mode's state enum at offset 0 and an FP countdown at offset 8. The
 * hash mixes the countdown with the enum's integer value, starting from seed 911.
 */
using Photon.Deterministic;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct PlatformFightGameModeManager : IComponent {
    [FieldOffset(8)]
    public FP CurrentCountdown;
    [FieldOffset(0)]
    public PlatformFightState CurrentState;
    
    public override int GetHashCode() {
      unchecked {
        var hash = 911;
        hash = hash * 31 + CurrentCountdown.GetHashCode();
        hash = hash * 31 + (int) CurrentState;
        return hash;
      }
    }
  }
}
