// Stand-in for the deterministic library: row-major FP matrices (2x2, 3x3, 4x4).
using System;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  /// <summary>
  /// Fixed-size FP matrices with explicit 8-byte field offsets. Only the 4x4 builds a transform:
  /// TRS writes a unit quaternion's rotation matrix, scales each column by the matching scale
  /// component, and puts the position in the last column, which MultiplyPoint3x4 then adds.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 32)]
  public struct FPMatrix2x2 {
    [FieldOffset(0)] public FP M00;
    [FieldOffset(8)] public FP M01;
    [FieldOffset(16)] public FP M10;
    [FieldOffset(24)] public FP M11;

    public static FPMatrix2x2 Zero => default;
    public FP Determinant => M00 * M11 - M01 * M10;
  }

  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 72)]
  public struct FPMatrix3x3 {
    [FieldOffset(0)] public FP M00;
    [FieldOffset(8)] public FP M01;
    [FieldOffset(16)] public FP M02;
    [FieldOffset(24)] public FP M10;
    [FieldOffset(32)] public FP M11;
    [FieldOffset(40)] public FP M12;
    [FieldOffset(48)] public FP M20;
    [FieldOffset(56)] public FP M21;
    [FieldOffset(64)] public FP M22;

    public static FPMatrix3x3 Zero => default;
  }

  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 128)]
  public struct FPMatrix4x4 {
    [FieldOffset(0)] public FP M00;
    [FieldOffset(8)] public FP M01;
    [FieldOffset(16)] public FP M02;
    [FieldOffset(24)] public FP M03;
    [FieldOffset(32)] public FP M10;
    [FieldOffset(40)] public FP M11;
    [FieldOffset(48)] public FP M12;
    [FieldOffset(56)] public FP M13;
    [FieldOffset(64)] public FP M20;
    [FieldOffset(72)] public FP M21;
    [FieldOffset(80)] public FP M22;
    [FieldOffset(88)] public FP M23;
    [FieldOffset(96)] public FP M30;
    [FieldOffset(104)] public FP M31;
    [FieldOffset(112)] public FP M32;
    [FieldOffset(120)] public FP M33;

    /// <summary>Translation * rotation * scale.</summary>
    public static FPMatrix4x4 TRS(FPVector3 position, FPQuaternion rotation, FPVector3 scale) {
      FP x = rotation.X, y = rotation.Y, z = rotation.Z, w = rotation.W;
      FP xx = x * x, yy = y * y, zz = z * z, xy = x * y, xz = x * z, yz = y * z, wx = w * x, wy = w * y, wz = w * z;
      FPMatrix4x4 m = default;
      m.M00 = (FP._1 - FP._2 * (yy + zz)) * scale.X; m.M01 = FP._2 * (xy - wz) * scale.Y; m.M02 = FP._2 * (xz + wy) * scale.Z;
      m.M10 = FP._2 * (xy + wz) * scale.X; m.M11 = (FP._1 - FP._2 * (xx + zz)) * scale.Y; m.M12 = FP._2 * (yz - wx) * scale.Z;
      m.M20 = FP._2 * (xz - wy) * scale.X; m.M21 = FP._2 * (yz + wx) * scale.Y; m.M22 = (FP._1 - FP._2 * (xx + yy)) * scale.Z;
      m.M03 = position.X; m.M13 = position.Y; m.M23 = position.Z;
      m.M33 = FP._1;
      return m;
    }

    /// <summary>Transforms a point by the affine (upper 3x4) part of the matrix.</summary>
    public FPVector3 MultiplyPoint3x4(FPVector3 p) => new FPVector3(
      M00 * p.X + M01 * p.Y + M02 * p.Z + M03,
      M10 * p.X + M11 * p.Y + M12 * p.Z + M13,
      M20 * p.X + M21 * p.Y + M22 * p.Z + M23);
  }
}
