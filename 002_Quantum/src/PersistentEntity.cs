/*
 * Component that carries no data, so it serves as a marker: four padding bytes are its only field,
 * its hash is a constant seed, and Serialize writes nothing.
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
  public unsafe struct PersistentEntity : Quantum.IComponent {
    [FieldOffset(0)]
    private fixed Byte _alignment_padding_[4];
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 883;
        return hashCode;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
    }
  }
}
