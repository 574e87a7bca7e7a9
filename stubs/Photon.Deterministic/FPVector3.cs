// Stand-in for the deterministic library: 3D vector of FP.
using System;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  /// <summary>
  /// Stores three FP components with the same raw-value arithmetic as FPVector2. Magnitude and
  /// Normalize use FPMath.MagnitudeRaw, and Normalize yields the zero vector and magnitude 0 for
  /// zero input. Angle returns 0 when either vector has zero length and clamps the cosine before
  /// Acos.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 24)]
  public struct FPVector3 : IEquatable<FPVector3> {
    [FieldOffset(0)] public FP X;
    [FieldOffset(8)] public FP Y;
    [FieldOffset(16)] public FP Z;

    public FPVector3(FP x, FP y, FP z) { X = x; Y = y; Z = z; }

    public static FPVector3 Zero => default;
    public static FPVector3 One => new FPVector3(FP._1, FP._1, FP._1);
    public static FPVector3 Up => new FPVector3(FP._0, FP._1, FP._0);
    public static FPVector3 Down => new FPVector3(FP._0, -FP._1, FP._0);
    public static FPVector3 Left => new FPVector3(-FP._1, FP._0, FP._0);
    public static FPVector3 Right => new FPVector3(FP._1, FP._0, FP._0);
    public static FPVector3 Forward => new FPVector3(FP._0, FP._0, FP._1);
    public static FPVector3 Back => new FPVector3(FP._0, FP._0, -FP._1);

    public FP SqrMagnitude => new FP { RawValue = (X.RawValue * X.RawValue + Y.RawValue * Y.RawValue + Z.RawValue * Z.RawValue) >> FP.FRACTIONAL_BITS };
    public FP Magnitude => new FP { RawValue = FPMath.MagnitudeRaw(X.RawValue, Y.RawValue, Z.RawValue) };
    public FPVector3 Normalized => Normalize(this);
    public FPVector2 XY => new FPVector2(X, Y);
    public FPVector2 XZ => new FPVector2(X, Z);

    public static unsafe void Serialize(void* ptr, IDeterministicFrameSerializer serializer) {
      var v = (FPVector3*)ptr;
      serializer.Stream.Serialize(ref v->X.RawValue);
      serializer.Stream.Serialize(ref v->Y.RawValue);
      serializer.Stream.Serialize(ref v->Z.RawValue);
    }

    public static FP Dot(FPVector3 a, FPVector3 b) => new FP { RawValue = (a.X.RawValue * b.X.RawValue + a.Y.RawValue * b.Y.RawValue + a.Z.RawValue * b.Z.RawValue) >> FP.FRACTIONAL_BITS };

    public static FPVector3 Cross(FPVector3 a, FPVector3 b) {
      FPVector3 r;
      r.X.RawValue = (a.Y.RawValue * b.Z.RawValue - a.Z.RawValue * b.Y.RawValue) >> FP.FRACTIONAL_BITS;
      r.Y.RawValue = (a.Z.RawValue * b.X.RawValue - a.X.RawValue * b.Z.RawValue) >> FP.FRACTIONAL_BITS;
      r.Z.RawValue = (a.X.RawValue * b.Y.RawValue - a.Y.RawValue * b.X.RawValue) >> FP.FRACTIONAL_BITS;
      return r;
    }

    /// <summary>Angle between a and b in degrees.</summary>
    public static FP Angle(FPVector3 a, FPVector3 b) {
      var m = a.Magnitude * b.Magnitude;
      if (m.RawValue == 0) return FP._0;
      return FPMath.Acos(FPMath.Clamp(Dot(a, b) / m, -FP._1, FP._1)) * FP.Rad2Deg;
    }

    public static FP Distance(FPVector3 a, FPVector3 b) => (a - b).Magnitude;
    public static FPVector3 Lerp(FPVector3 a, FPVector3 b, FP t) => a + (b - a) * FPMath.Clamp01(t);
    public static FPVector3 Min(FPVector3 a, FPVector3 b) => new FPVector3(FPMath.Min(a.X, b.X), FPMath.Min(a.Y, b.Y), FPMath.Min(a.Z, b.Z));
    public static FPVector3 Max(FPVector3 a, FPVector3 b) => new FPVector3(FPMath.Max(a.X, b.X), FPMath.Max(a.Y, b.Y), FPMath.Max(a.Z, b.Z));
    public static FPVector3 Normalize(FPVector3 v) => Normalize(v, out _);

    public static FPVector3 Normalize(FPVector3 v, out FP magnitude) {
      magnitude.RawValue = FPMath.MagnitudeRaw(v.X.RawValue, v.Y.RawValue, v.Z.RawValue);
      if (magnitude.RawValue == 0) return default;
      v.X.RawValue = (v.X.RawValue << FP.FRACTIONAL_BITS) / magnitude.RawValue;
      v.Y.RawValue = (v.Y.RawValue << FP.FRACTIONAL_BITS) / magnitude.RawValue;
      v.Z.RawValue = (v.Z.RawValue << FP.FRACTIONAL_BITS) / magnitude.RawValue;
      return v;
    }

    public static FPVector3 operator +(FPVector3 a, FPVector3 b) { a.X.RawValue += b.X.RawValue; a.Y.RawValue += b.Y.RawValue; a.Z.RawValue += b.Z.RawValue; return a; }
    public static FPVector3 operator -(FPVector3 a, FPVector3 b) { a.X.RawValue -= b.X.RawValue; a.Y.RawValue -= b.Y.RawValue; a.Z.RawValue -= b.Z.RawValue; return a; }
    public static FPVector3 operator -(FPVector3 a) { a.X.RawValue = -a.X.RawValue; a.Y.RawValue = -a.Y.RawValue; a.Z.RawValue = -a.Z.RawValue; return a; }
    public static FPVector3 operator *(FPVector3 a, FP b) {
      a.X.RawValue = a.X.RawValue * b.RawValue >> FP.FRACTIONAL_BITS; a.Y.RawValue = a.Y.RawValue * b.RawValue >> FP.FRACTIONAL_BITS; a.Z.RawValue = a.Z.RawValue * b.RawValue >> FP.FRACTIONAL_BITS;
      return a;
    }
    public static FPVector3 operator *(FP b, FPVector3 a) => a * b;
    public static FPVector3 operator /(FPVector3 a, FP b) {
      a.X.RawValue = (a.X.RawValue << FP.FRACTIONAL_BITS) / b.RawValue; a.Y.RawValue = (a.Y.RawValue << FP.FRACTIONAL_BITS) / b.RawValue; a.Z.RawValue = (a.Z.RawValue << FP.FRACTIONAL_BITS) / b.RawValue;
      return a;
    }
    public static bool operator ==(FPVector3 a, FPVector3 b) => a.X.RawValue == b.X.RawValue && a.Y.RawValue == b.Y.RawValue && a.Z.RawValue == b.Z.RawValue;
    public static bool operator !=(FPVector3 a, FPVector3 b) => !(a == b);

    public bool Equals(FPVector3 other) => this == other;
    public override bool Equals(object obj) => obj is FPVector3 other && this == other;
    public override int GetHashCode() => ((X.RawValue * 31 + Y.RawValue) * 31 + Z.RawValue).GetHashCode();
    public override string ToString() => $"({X}, {Y}, {Z})";
  }
}
