/*
 * Component marking a respawn location with a RespawnDirection, an IsInitial flag and an
 * inspector-hidden EntityRef to another entity. The hash mixes the direction's integer value, the
 * flag and that reference, starting from seed 947.
 */
using System;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RespawnPoint : IComponent {
    [FieldOffset(4)]
    public RespawnDirection Direction;
    [FieldOffset(0)]
    public QBoolean IsInitial;
    [FieldOffset(8)]
    [Inspector.HideInInspector]
    public EntityRef NextCheckPoint;
    
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 947;
        hash = hash * 31 + (Int32) Direction;
        hash = hash * 31 + IsInitial.GetHashCode();
        hash = hash * 31 + NextCheckPoint.GetHashCode();
        return hash;
      }
    }
  }
}
