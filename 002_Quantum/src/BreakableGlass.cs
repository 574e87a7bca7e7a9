/*
 * Component with a glass's restore settings, a velocity threshold and a goal string, used as data;
 * its hash mixes all four fields from seed 503.
 */
using System;
using Photon.Deterministic;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct BreakableGlass : IComponent {
    [FieldOffset(0)]
    public Int32 FramesToRestore;
    [FieldOffset(16)]
    public QString64 GoalOnBreak;
    [FieldOffset(4)]
    public QBoolean IsRestorable;
    [FieldOffset(8)]
    public FP VelocityToBreak;

    public override int GetHashCode() {
      unchecked { 
        var hash = 503;
        hash = hash * 31 + FramesToRestore.GetHashCode();
        hash = hash * 31 + GoalOnBreak.GetHashCode();
        hash = hash * 31 + IsRestorable.GetHashCode();
        hash = hash * 31 + VelocityToBreak.GetHashCode();
        return hash;
      }
    }
  }
}
