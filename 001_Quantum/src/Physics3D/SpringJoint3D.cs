namespace Quantum.Physics3D {
  using Photon.Deterministic;

  public partial struct SpringJoint3D {
    /// <summary>
    /// Spring and damper for an oscillation of the given frequency (Hz) and damping ratio, using
    /// the reduced mass of the two bodies (a missing or kinematic body counts as infinite mass):
    /// spring = m * w^2 and damper = 2 * m * ratio * w, with w = 2 * pi * frequency.
    /// </summary>
    public static unsafe void ComputeStiffness(FP frequency, FP dampingRatio, PhysicsBody3D* jointBody, PhysicsBody3D* connectedBody, out FP spring, out FP damper) {
      FP massInverse = FP._0;
      if (jointBody != null && jointBody->IsKinematic == false) massInverse += FP.FromRaw(jointBody->_massInverseRawInt);
      if (connectedBody != null && connectedBody->IsKinematic == false) massInverse += FP.FromRaw(connectedBody->_massInverseRawInt);

      if (massInverse.RawValue <= 0) {
        spring = FP._0;
        damper = FP._0;
        return;
      }

      FP mass = FP._1 / massInverse;
      FP omega = FP.PiTimes2 * frequency;
      spring = mass * omega * omega;
      damper = FP._2 * mass * dampingRatio * omega;
    }
  }
}
