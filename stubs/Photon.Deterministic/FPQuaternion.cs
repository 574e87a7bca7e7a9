// Stand-in for the deterministic library: FPQuaternion, a rotation quaternion of FP.
// Euler angles are in degrees and follow the Z, then X, then Y rotation order (q = qY * qX * qZ).
using System;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  /// <summary>
  /// Builds, combines and applies quaternion rotations. Euler converts degrees to radians with its
  /// own constant and passes them to CreateFromYawPitchRoll. Product is the Hamilton product, and
  /// the vector operator rotates with the two-cross-product form, which assumes a unit quaternion.
  /// Normalize and Inverse return Identity for a zero quaternion instead of dividing by zero.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 32)]
  public struct FPQuaternion : IEquatable<FPQuaternion> {
    [FieldOffset(0)] public FP X;
    [FieldOffset(8)] public FP Y;
    [FieldOffset(16)] public FP Z;
    [FieldOffset(24)] public FP W;

    public FPQuaternion(FP x, FP y, FP z, FP w) { X = x; Y = y; Z = z; W = w; }

    public static FPQuaternion Identity => new FPQuaternion(FP._0, FP._0, FP._0, FP._1);

    FP SqrMagnitude => new FP { RawValue = (X.RawValue * X.RawValue + Y.RawValue * Y.RawValue + Z.RawValue * Z.RawValue + W.RawValue * W.RawValue) >> FP.FRACTIONAL_BITS };
    public FPQuaternion Normalized => Normalize(this);
    public FPQuaternion Conjugated => new FPQuaternion(-X, -Y, -Z, W);
    public FPQuaternion Inverted => Inverse(this);

    // degrees to radians with pi/180 in Q32, finer than FP.Deg2Rad
    static FP DegToRad(FP d) => FP.FromRaw((long)((Int128)d.RawValue * 74961321 >> 32));

    public static unsafe void Serialize(void* ptr, IDeterministicFrameSerializer serializer) {
      var q = (FPQuaternion*)ptr;
      serializer.Stream.Serialize(ref q->X.RawValue);
      serializer.Stream.Serialize(ref q->Y.RawValue);
      serializer.Stream.Serialize(ref q->Z.RawValue);
      serializer.Stream.Serialize(ref q->W.RawValue);
    }

    public static FPQuaternion Normalize(FPQuaternion q) {
      long m = FPMath.SqrtRaw(q.SqrMagnitude.RawValue);
      if (m == 0) return Identity;
      q.X.RawValue = (q.X.RawValue << FP.FRACTIONAL_BITS) / m; q.Y.RawValue = (q.Y.RawValue << FP.FRACTIONAL_BITS) / m;
      q.Z.RawValue = (q.Z.RawValue << FP.FRACTIONAL_BITS) / m; q.W.RawValue = (q.W.RawValue << FP.FRACTIONAL_BITS) / m;
      return q;
    }

    public static FPQuaternion Inverse(FPQuaternion q) {
      FP n = q.SqrMagnitude;
      if (n.RawValue == 0) return Identity;
      return new FPQuaternion(-q.X / n, -q.Y / n, -q.Z / n, q.W / n);
    }

    public static bool IsIdentity(FPQuaternion q) => q.X.RawValue == 0 && q.Y.RawValue == 0 && q.Z.RawValue == 0 && q.W.RawValue == FP.RAW_ONE;

    /// <summary>Rotation of angle degrees about axis.</summary>
    public static FPQuaternion AngleAxis(FP angle, FPVector3 axis) {
      axis = FPVector3.Normalize(axis);
      FPMath.SinCos(DegToRad(angle) >> 1, out var s, out var c);
      return new FPQuaternion(axis.X * s, axis.Y * s, axis.Z * s, c);
    }

    /// <summary>Yaw about Y, pitch about X and roll about Z, in radians.</summary>
    public static FPQuaternion CreateFromYawPitchRoll(FP yaw, FP pitch, FP roll) {
      FPMath.SinCos(yaw * FP._0_50, out var sy, out var cy);
      FPMath.SinCos(pitch * FP._0_50, out var sp, out var cp);
      FPMath.SinCos(roll * FP._0_50, out var sr, out var cr);
      return new FPQuaternion(cy * sp * cr + sy * cp * sr, sy * cp * cr - cy * sp * sr, cy * cp * sr - sy * sp * cr, cy * cp * cr + sy * sp * sr);
    }

    public static FPQuaternion Euler(FP x, FP y, FP z) => CreateFromYawPitchRoll(DegToRad(y), DegToRad(x), DegToRad(z));
    public static FPQuaternion Euler(FPVector3 euler) => Euler(euler.X, euler.Y, euler.Z);

    public static FPQuaternion Product(FPQuaternion a, FPQuaternion b) => new FPQuaternion(
      a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
      a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
      a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
      a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

    public static FPQuaternion operator *(FPQuaternion a, FPQuaternion b) => Product(a, b);

    public static FPVector3 operator *(FPQuaternion q, FPVector3 v) {
      // v + 2w(u x v) + 2u x (u x v), u = (X, Y, Z)
      var u = new FPVector3(q.X, q.Y, q.Z);
      var t = FPVector3.Cross(u, v) * FP._2;
      return v + t * q.W + FPVector3.Cross(u, t);
    }

    public static bool operator ==(FPQuaternion a, FPQuaternion b) => a.X.RawValue == b.X.RawValue && a.Y.RawValue == b.Y.RawValue && a.Z.RawValue == b.Z.RawValue && a.W.RawValue == b.W.RawValue;
    public static bool operator !=(FPQuaternion a, FPQuaternion b) => !(a == b);

    public bool Equals(FPQuaternion other) => this == other;
    public override bool Equals(object obj) => obj is FPQuaternion other && this == other;
    public override int GetHashCode() => (((X.RawValue * 31 + Y.RawValue) * 31 + Z.RawValue) * 31 + W.RawValue).GetHashCode();
    public override string ToString() => $"({X}, {Y}, {Z}, {W})";
  }
}
