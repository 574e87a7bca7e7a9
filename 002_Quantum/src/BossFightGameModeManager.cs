/*
 * Boss-fight match state as a component: current phase, countdown and match timers, dialogue
 * flags, a started-timer flag and the player's stamina before a hit.
 */
using Photon.Deterministic;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  /// <summary>
  /// The four-byte fields sit at offsets 0 to 12 and the fixed-point values at 16, 24 and 32, so
  /// the layout stays eight-byte aligned for FP.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BossFightGameModeManager : IComponent {
    [FieldOffset(16)]
    public FP CurrentCountdown;
    [FieldOffset(24)]
    public FP CurrentMatchTimer;
    [FieldOffset(0)]
    public BossFightState CurrentState;
    [FieldOffset(4)]
    public QBoolean HasDialogue;
    [FieldOffset(8)]
    public QBoolean IsDialogue;
    [FieldOffset(32)]
    public FP PlayerStaminaBeforeHit;
    [FieldOffset(12)]
    public QBoolean StartedTimer;

    public override int GetHashCode() {
      unchecked { 
        var hash = 499;
        hash = hash * 31 + CurrentCountdown.GetHashCode();
        hash = hash * 31 + CurrentMatchTimer.GetHashCode();
        hash = hash * 31 + (int) CurrentState;
        hash = hash * 31 + HasDialogue.GetHashCode();
        hash = hash * 31 + IsDialogue.GetHashCode();
        hash = hash * 31 + PlayerStaminaBeforeHit.GetHashCode();
        hash = hash * 31 + StartedTimer.GetHashCode();
        return hash;
      }
    }
  }
}
