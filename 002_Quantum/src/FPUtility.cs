/*
 * Extension helpers for deterministic fixed-point values. They convert between 2D and 3D vectors
 * (z dropped, or set to 0), treat any nonzero FP as true, and compare values or vector components
 * within a fixed tolerance.
 */
using Photon.Deterministic;

namespace Quantum {
  public static class VectorUtility {
    public static FPVector2 ToFPVector2(this FPVector3 vector3) {
      return new FPVector2(vector3.X, vector3.Y);
    }
    public static bool Approximately(this FPVector2 vectorA, FPVector2 vectorB) {
      return vectorA.X.Approximately(vectorB.X) && vectorA.Y.Approximately(vectorB.Y);
    }
    public static FPVector3 ToFPVector3(this FPVector2 vector2) {
      return new FPVector3(vector2.X, vector2.Y, 0);
    }
  }
  public static class FPUtility {
    static FP fpUncertainty = 5 * FP._0_10 * FP._0_01; // 0.005
    public static bool ToBoolean(this FP fp) {
      return fp != 0;
    }
    public static bool Approximately(this FP a, FP b) {
      // The bound is inclusive: a difference exactly equal to the tolerance still counts as equal.
      FP diff = FPMath.Abs(a - b);
      return diff <= fpUncertainty;
    }
  }
}
