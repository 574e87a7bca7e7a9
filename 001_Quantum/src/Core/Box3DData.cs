/*
 * Models an oriented box as its eight corner points. Set lays out the corners around the origin
 * from half-extents. Rotate then turns them about the origin, and Translate moves them into place,
 * so that call order matters. The MinX to MaxZ methods scan all eight corners to give axis-aligned
 * bounds.
 */
using Photon.Deterministic;

namespace Quantum.Core {
  public struct Box3DData {
    public FPVector3 ULR;
    public FPVector3 LLR;
    public FPVector3 ULF;
    public FPVector3 LLF;
    public FPVector3 URR;
    public FPVector3 LRR;
    public FPVector3 URF;
    public FPVector3 LRF;

    /// <summary>
    /// Returns a fixed corner, so it is the true minimum only while the box is unrotated. After
    /// Rotate, use MinX, MinY and MinZ instead.
    /// </summary>
    public FPVector3 Min => LLR;
    public FPVector3 Max => URF;

    /// <summary>
    /// For extents (1,2,3) this gives LLR (-1,-2,-3), LLF (-1,-2,3), URF (1,2,3), URR (1,2,-3), LRR
    /// (1,-2,-3), LRF (1,-2,3), ULF (-1,2,3) and ULR (-1,2,-3). Each corner flips the sign of
    /// selected axes from either nExtents or extents.
    /// </summary>
    public void Set(FPVector3 extents) {
      var nExtents = new FPVector3 {
        X = -extents.X,
        Y = -extents.Y,
        Z = -extents.Z
      };

      LLF = LLR = nExtents;
      LLF.Z = extents.Z;

      URF = URR = extents;
      URR.Z = -URR.Z;

      LRR = LRF = nExtents;
      LRR.X = -LRR.X;
      LRF.Z = -LRF.Z;
      LRF.X = -LRF.X;

      ULR = ULF = extents;
      ULF.X = -ULF.X;

      ULR.X = -ULR.X;
      ULR.Z = -ULR.Z;
    }

    /// <summary>
    /// Rotates about the origin, not about the box centre, so call it before Translate.
    /// </summary>
    public void Rotate(FPQuaternion rotation) {
      ULR = rotation * ULR;
      LLR = rotation * LLR;
      ULF = rotation * ULF;
      LLF = rotation * LLF;
      URR = rotation * URR;
      LRR = rotation * LRR;
      URF = rotation * URF;
      LRF = rotation * LRF;
    }

    public void Translate(FPVector3 offset) {
      ULR += offset;
      LLR += offset;
      ULF += offset;
      LLF += offset;
      URR += offset;
      LRR += offset;
      URF += offset;
      LRF += offset;
    }

    /// <summary>
    /// Takes the pairwise minimum over all eight corners, so the result holds for any rotation.
    /// </summary>
    public FP MinX() {
      return FPMath.Min(
        FPMath.Min(FPMath.Min(ULR.X, LLR.X), FPMath.Min(ULF.X, LLF.X)),
        FPMath.Min(FPMath.Min(URR.X, LRR.X), FPMath.Min(URF.X, LRF.X)));
    }
    public FP MinY() {
      return FPMath.Min(
        FPMath.Min(FPMath.Min(ULR.Y, LLR.Y), FPMath.Min(ULF.Y, LLF.Y)),
        FPMath.Min(FPMath.Min(URR.Y, LRR.Y), FPMath.Min(URF.Y, LRF.Y)));
    }
    public FP MinZ() {
      return FPMath.Min(
        FPMath.Min(FPMath.Min(ULR.Z, LLR.Z), FPMath.Min(ULF.Z, LLF.Z)),
        FPMath.Min(FPMath.Min(URR.Z, LRR.Z), FPMath.Min(URF.Z, LRF.Z)));
    }
    public FP MaxX() {
      return FPMath.Max(
        FPMath.Max(FPMath.Max(ULR.X, LLR.X), FPMath.Max(ULF.X, LLF.X)),
        FPMath.Max(FPMath.Max(URR.X, LRR.X), FPMath.Max(URF.X, LRF.X)));
    }
    public FP MaxY() {
      return FPMath.Max(
        FPMath.Max(FPMath.Max(ULR.Y, LLR.Y), FPMath.Max(ULF.Y, LLF.Y)),
        FPMath.Max(FPMath.Max(URR.Y, LRR.Y), FPMath.Max(URF.Y, LRF.Y)));
    }
    public FP MaxZ() {
      return FPMath.Max(
        FPMath.Max(FPMath.Max(ULR.Z, LLR.Z), FPMath.Max(ULF.Z, LLF.Z)),
        FPMath.Max(FPMath.Max(URR.Z, LRR.Z), FPMath.Max(URF.Z, LRF.Z)));
    }
  }
}
