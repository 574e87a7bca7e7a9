/*
 * Component holding one QString64 field, ForcedItem, with no behavior beyond a hash that folds
 * that field into a fixed seed using the multiply-by-31 pattern.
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
  public unsafe struct ItemBox : Quantum.IComponent {
    [FieldOffset(0)]
    public QString64 ForcedItem;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 809;
        hashCode = hashCode * 31 + ForcedItem.GetHashCode();
        return hashCode;
      }
    }
  }
}
