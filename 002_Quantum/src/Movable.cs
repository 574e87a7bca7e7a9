/*
 * Component holding an entity's previous position and two teleport flags, with no methods beyond a
 * hash that folds all three fields into a fixed seed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.FramePrinter;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Movable : Quantum.IComponent {
    [FieldOffset(8)]
    public FPVector2 PreviousPosition;
    /// <summary>
    /// Teleported and TeleportedFlag are separate booleans at their own offsets; nothing here links
    /// or resets them.
    /// </summary>
    [FieldOffset(0)]
    public QBoolean Teleported;
    [FieldOffset(4)]
    public QBoolean TeleportedFlag;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 857;
        hashCode = hashCode * 31 + PreviousPosition.GetHashCode();
        hashCode = hashCode * 31 + Teleported.GetHashCode();
        hashCode = hashCode * 31 + TeleportedFlag.GetHashCode();
        return hashCode;
      }
    }
  }
}
