/*
 * Component that identifies one participant by an NPCID at offset 0, a PlayerRef at offset 4 and
 * an IsNPC flag at offset 8. The hash combines all three from seed 919.
 */
using Photon.Deterministic;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public partial struct PlayerManager : IComponent {
    [FieldOffset(8)]
    public QBoolean IsNPC;
    [FieldOffset(0)]
    public int NPCID;
    [FieldOffset(4)]
    public PlayerRef PlayerRef;
    
    public override int GetHashCode() {
      unchecked {
        var hash = 919;
        hash = hash * 31 + IsNPC.GetHashCode();
        hash = hash * 31 + NPCID.GetHashCode();
        hash = hash * 31 + PlayerRef.GetHashCode();
        return hash;
      }
    }
  }
}
