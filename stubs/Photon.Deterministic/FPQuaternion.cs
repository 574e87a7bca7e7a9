// Stand-in for the deterministic library: FPQuaternion, a rotation quaternion of FP.
// Euler angles are in degrees and follow the Z, then X, then Y rotation order (q = qY * qX * qZ).
using System;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 32)]
  public struct FPQuaternion : IEquatable<FPQuaternion> {
    [FieldOffset(0)] public FP X;
    [FieldOffset(8)] public FP Y;
    [FieldOffset(16)] public FP Z;
    [FieldOffset(24)] public FP W;

    public FPQuaternion(FP x, FP y, FP z, FP w) { X = x; Y = y; Z = z; W = w; }

    public static FPQuaternion Identity => new FPQuaternion(FP._0, FP._0, FP._0, FP._1);

    FP SqrMagnitude => new FP { RawValue = (X.RawValue * X.RawValue + Y.RawValue * Y.RawValue + Z.RawValue * Z.RawValue + W.RawValue * W.RawValue) >> 16 };
    public FPQuaternion Normalized => Normalize(this);
    public FPQuaternion Conjugated => new FPQuaternion(-X, -Y, -Z, W);
    public FPQuaternion Inverted => Inverse(this);

    /// <summary>Euler angles in degrees, each in [0, 360).</summary>
    public FPVector3 AsEuler {
      get {
        FP x2 = X * X, y2 = Y * Y, z2 = Z * Z;
        FP sinX = FPMath.Clamp(FP._2 * (W * X - Y * Z), -FP._1, FP._1);
        FP ex = FPMath.Asin(sinX), ey, ez;
        if (FPMath.Abs(sinX).RawValue >= FP.RAW_ONE - 16) {
          // gimbal lock: the Y and Z rotations share an axis, all of it goes to Y
          ey = FPMath.Atan2(-FP._2 * (X * Z - W * Y), FP._1 - FP._2 * (y2 + z2));
          ez = FP._0;
        } else {
          ey = FPMath.Atan2(FP._2 * (X * Z + W * Y), FP._1 - FP._2 * (x2 + y2));
          ez = FPMath.Atan2(FP._2 * (X * Y + W * Z), FP._1 - FP._2 * (x2 + z2));
        }
        return new FPVector3(WrapDegrees(ex * FP.Rad2Deg), WrapDegrees(ey * FP.Rad2Deg), WrapDegrees(ez * FP.Rad2Deg));
      }
    }

    static FP WrapDegrees(FP d) => FPMath.Repeat(d, 360);
    // degrees to radians with pi/180 in Q32, finer than FP.Deg2Rad
    static FP DegToRad(FP d) => FP.FromRaw((long)((Int128)d.RawValue * 74961321 >> 32));

    public static unsafe void Serialize(void* ptr, IDeterministicFrameSerializer serializer) {
      var q = (FPQuaternion*)ptr;
      serializer.Stream.Serialize(ref q->X.RawValue);
      serializer.Stream.Serialize(ref q->Y.RawValue);
      serializer.Stream.Serialize(ref q->Z.RawValue);
      serializer.Stream.Serialize(ref q->W.RawValue);
    }

    static FP Dot(FPQuaternion a, FPQuaternion b) =>
      new FP { RawValue = (a.X.RawValue * b.X.RawValue + a.Y.RawValue * b.Y.RawValue + a.Z.RawValue * b.Z.RawValue + a.W.RawValue * b.W.RawValue) >> 16 };

    public static FPQuaternion Normalize(FPQuaternion q) {
      long m = FPMath.SqrtRaw(q.SqrMagnitude.RawValue);
      if (m == 0) return Identity;
      q.X.RawValue = (q.X.RawValue << 16) / m; q.Y.RawValue = (q.Y.RawValue << 16) / m;
      q.Z.RawValue = (q.Z.RawValue << 16) / m; q.W.RawValue = (q.W.RawValue << 16) / m;
      return q;
    }

    public static FPQuaternion Inverse(FPQuaternion q) {
      FP n = q.SqrMagnitude;
      if (n.RawValue == 0) return Identity;
      return new FPQuaternion(-q.X / n, -q.Y / n, -q.Z / n, q.W / n);
    }

    public static bool IsIdentity(FPQuaternion q) => q.X.RawValue == 0 && q.Y.RawValue == 0 && q.Z.RawValue == 0 && q.W.RawValue == FP.RAW_ONE;

    /// <summary>Angle between two rotations, in radians.</summary>
    public static FP Angle(FPQuaternion a, FPQuaternion b) {
      FP d = FPMath.Min(FPMath.Abs(Dot(a, b)), FP._1);
      return FPMath.Acos(d) * FP._2;
    }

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

    public static FPQuaternion LookRotation(FPVector3 forward) => LookRotation(forward, FPVector3.Up, false);
    public static FPQuaternion LookRotation(FPVector3 forward, bool avoidParallelUp) => LookRotation(forward, FPVector3.Up, avoidParallelUp);

    /// <summary>
    /// Rotation whose Z axis is forward and whose Y axis lies in the plane of forward and up. A zero
    /// forward gives Identity. When forward is parallel to up, avoidParallelUp picks another up axis
    /// (otherwise the result is the plain rotation from Z to forward).
    /// </summary>
    public static FPQuaternion LookRotation(FPVector3 forward, FPVector3 up, bool avoidParallelUp) {
      var z = FPVector3.Normalize(forward);
      if (z == FPVector3.Zero) return Identity;
      var x = FPVector3.Normalize(FPVector3.Cross(up, z));
      if (x == FPVector3.Zero) {
        if (!avoidParallelUp) return FromToRotation(FPVector3.Forward, z);
        x = FPVector3.Normalize(FPVector3.Cross(FPMath.Abs(z.Z) < FP._0_50 ? FPVector3.Forward : FPVector3.Right, z));
      }
      var y = FPVector3.Cross(z, x);
      return FromAxes(x, y, z);
    }

    /// <summary>Shortest rotation that turns direction a into direction b.</summary>
    static FPQuaternion FromToRotation(FPVector3 a, FPVector3 b) {
      a = FPVector3.Normalize(a);
      b = FPVector3.Normalize(b);
      FP d = FPVector3.Dot(a, b);
      if (d.RawValue <= -FP.RAW_ONE + 16) {
        var axis = FPVector3.Cross(FPVector3.Right, a);
        if (axis.SqrMagnitude.RawValue < 16) axis = FPVector3.Cross(FPVector3.Up, a);
        axis = FPVector3.Normalize(axis);
        return new FPQuaternion(axis.X, axis.Y, axis.Z, FP._0);
      }
      var c = FPVector3.Cross(a, b);
      return Normalize(new FPQuaternion(c.X, c.Y, c.Z, FP._1 + d));
    }

    // rotation from the columns of an orthonormal basis
    static FPQuaternion FromAxes(FPVector3 x, FPVector3 y, FPVector3 z) {
      FP m00 = x.X, m11 = y.Y, m22 = z.Z, trace = m00 + m11 + m22;
      FPQuaternion q;
      if (trace > FP._0) {
        FP s = FPMath.Sqrt(trace + FP._1) * FP._2;
        q = new FPQuaternion((y.Z - z.Y) / s, (z.X - x.Z) / s, (x.Y - y.X) / s, s / FP._4);
      } else if (m00 >= m11 && m00 >= m22) {
        FP s = FPMath.Sqrt(FP._1 + m00 - m11 - m22) * FP._2;
        q = new FPQuaternion(s / FP._4, (x.Y + y.X) / s, (z.X + x.Z) / s, (y.Z - z.Y) / s);
      } else if (m11 > m22) {
        FP s = FPMath.Sqrt(FP._1 + m11 - m00 - m22) * FP._2;
        q = new FPQuaternion((x.Y + y.X) / s, s / FP._4, (y.Z + z.Y) / s, (z.X - x.Z) / s);
      } else {
        FP s = FPMath.Sqrt(FP._1 + m22 - m00 - m11) * FP._2;
        q = new FPQuaternion((z.X + x.Z) / s, (y.Z + z.Y) / s, s / FP._4, (x.Y - y.X) / s);
      }
      return Normalize(q);
    }

    public static FPQuaternion Product(FPQuaternion a, FPQuaternion b) => new FPQuaternion(
      a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
      a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
      a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
      a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

    /// <summary>Spherical interpolation along the shorter arc; t is clamped to [0, 1].</summary>
    public static FPQuaternion Slerp(FPQuaternion a, FPQuaternion b, FP t) {
      t = FPMath.Clamp01(t);
      FP d = Dot(a, b);
      if (d < FP._0) { b = new FPQuaternion(-b.X, -b.Y, -b.Z, -b.W); d = -d; }
      FP wa, wb;
      if (d.RawValue > FP.RAW_ONE - 64) {
        wa = FP._1 - t;
        wb = t;
      } else {
        FP theta = FPMath.Acos(d), sin = FPMath.Sin(theta);
        wa = FPMath.Sin((FP._1 - t) * theta) / sin;
        wb = FPMath.Sin(t * theta) / sin;
      }
      return Normalize(new FPQuaternion(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb));
    }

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
