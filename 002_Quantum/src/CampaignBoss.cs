/*
 * Component holding the identifier of a campaign boss, hashed from seed 523.
 */
using System;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CampaignBoss : IComponent {
    [FieldOffset(0)]
    public QString64 BossID;

    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 523;
        hash = hash * 31 + BossID.GetHashCode();
        return hash;
      }
    }
  }
}
