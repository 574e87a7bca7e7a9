/*
 * Describes a plane by a normal and a point on it, copied by the constructor; distance starts at
 * zero.
 */
namespace Quantum.Physics3D {
  using Photon.Deterministic;

  internal struct CustomPlane {
    public FPVector3 normal;
    public FP distance;
    public FPVector3 pointOnPlane;

    public CustomPlane(ref FPVector3 normal, ref FPVector3 pointOnPlane) {
      this.normal     = normal;
      this.pointOnPlane = pointOnPlane;
      this.distance   = 0;
    }
  }
}
