// Stand-in for the deterministic library: axis-aligned bounds of FP (center and extents).
using System;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 32)]
  public struct FPBounds2 {
    [FieldOffset(0)] public FPVector2 Center;
    [FieldOffset(16)] public FPVector2 Extents;
  }

  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 48)]
  public struct FPBounds3 {
    [FieldOffset(0)] public FPVector3 Center;
    [FieldOffset(24)] public FPVector3 Extents;
  }
}
