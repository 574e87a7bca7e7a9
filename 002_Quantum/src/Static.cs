/*
 * Data-less marker component: four bytes of padding give it a size, its hash is the constant 1069,
 * and serialization writes nothing.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum 
{
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Static : IComponent {
    [FieldOffset(0)]
    private fixed Byte _alignment_padding_[4];
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 1069;
        return hash;
      }
    }
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
    }
  }
}
