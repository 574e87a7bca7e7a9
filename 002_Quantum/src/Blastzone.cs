/*
 * Component describing a rectangle by its top-left and bottom-right corners, plus a hidden trigger
 * flag, with a helper that looks up an instance in the frame.
 */
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Blastzone : IComponent {
    [FieldOffset(0)]
    [HideInInspector]
    public QBoolean TriggerEnabled;
    [FieldOffset(8)]
    public FPVector2 BottomRight;
    [FieldOffset(24)]
    public FPVector2 TopLeft;

    public override int GetHashCode() {
      unchecked { 
        var hash = 487;
        hash = hash * 31 + BottomRight.GetHashCode();
        hash = hash * 31 + TopLeft.GetHashCode();
        hash = hash * 31 + TriggerEnabled.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// Returns the first Blastzone the filter yields and discards its entity; false when the frame
    /// has none.
    /// </summary>
    public static bool TryFind(Frame frame, out Blastzone* blastzone) {
      var filter = frame.Filter<Blastzone>();
      return filter.NextUnsafe(out var _, out blastzone);
    }
  }
}
