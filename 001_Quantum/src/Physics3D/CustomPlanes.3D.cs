/*
 * Stores the six planes of a box inline as the separate fields p_0 to p_5, with no array
 * allocation.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using Photon.Deterministic;
  using static Photon.Deterministic.Native;

  internal unsafe struct CustomPlanesBox {
    public CustomPlane p_0;
    public CustomPlane p_1;
    public CustomPlane p_2;
    public CustomPlane p_3;
    public CustomPlane p_4;
    public CustomPlane p_5;
  }
}
