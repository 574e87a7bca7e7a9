/*
 * Component holding a laser's initial rotation and a LaserDirection value, with a hash that
 * combines the fixed-point rotation and the enum's integer value.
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
  public unsafe struct Laser : Quantum.IComponent {
    [FieldOffset(8)]
    public FP InitialRotation;
    [FieldOffset(0)]
    public LaserDirection RotationDirection;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 823;
        hashCode = hashCode * 31 + InitialRotation.GetHashCode();
        hashCode = hashCode * 31 + (Int32) RotationDirection;
        return hashCode;
      }
    }
  }
}
