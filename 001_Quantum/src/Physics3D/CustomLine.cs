/*
 * Stores a segment's two fixed-point endpoints; the constructor copies them from ref arguments.
 */
namespace Quantum.Physics3D {
  using Photon.Deterministic;

  internal struct CustomLine {
    public FPVector3 start;
    public FPVector3 end;

    public CustomLine(ref FPVector3 start, ref FPVector3 end) {
      this.start = start;
      this.end = end;
    }
  }
}
