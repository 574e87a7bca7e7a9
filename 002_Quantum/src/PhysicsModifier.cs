/*
 * Component that attaches a PhysicsModifierInfo value to an entity reference at fixed byte
 * offsets. Its hash folds both fields into seed 907 with multiplier 31.
 */
using Photon.Deterministic;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsModifier : IComponent {
    [FieldOffset(0)]
    public EntityRef Entity;
    [FieldOffset(8)]
    public PhysicsModifierInfo ModifierInfo;
    
    public override int GetHashCode() {
      unchecked {
        var hash = 907;
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + ModifierInfo.GetHashCode();
        return hash;
      }
    }
  }
}
