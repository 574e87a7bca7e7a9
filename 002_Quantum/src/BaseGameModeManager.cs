/*
 * Component holding one flag that marks the match as ended, hashed from seed 479.
 */
namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BaseGameModeManager : IComponent {
    [FieldOffset(0)]
    public QBoolean MatchEnded;

    public override int GetHashCode() {
      unchecked { 
        var hash = 479;
        hash = hash * 31 + MatchEnded.GetHashCode();
        return hash;
      }
    }
  }
}
