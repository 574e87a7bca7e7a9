/*
 * Component holding one fixed-point rotation, hashed by folding it into the seed 1087 with the
 * multiply-by-31 step.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum 
{
  [StructLayout(LayoutKind.Explicit)]
  public struct StaticRotation : IComponent {
    [FieldOffset(0)]
    public FP Rotation;
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 1087;
        hash = hash * 31 + Rotation.GetHashCode();
        return hash;
      }
    }
  }
}
