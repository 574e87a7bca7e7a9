/*
 * Stores a triangle's three corner vectors inline as the fields v_0, v_1 and v_2.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using Photon.Deterministic;
  using static Photon.Deterministic.Native;

  internal unsafe struct CustomVertexTriangle {
    public FPVector3 v_0;
    public FPVector3 v_1;
    public FPVector3 v_2;
  }
}
