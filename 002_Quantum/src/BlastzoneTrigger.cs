/*
 * Component holding the entity used as a respawn point; its hash mixes only that reference into
 * seed 491.
 */
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BlastzoneTrigger : IComponent {
    [FieldOffset(0)]
    public EntityRef RespawnPoint;

    public override int GetHashCode() {
      unchecked { 
        var hash = 491;
        hash = hash * 31 + RespawnPoint.GetHashCode();
        return hash;
      }
    }
  }
}
