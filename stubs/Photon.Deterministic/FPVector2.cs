// Stand-in for the deterministic library: 2D vector of FP, with the polygon helpers the physics uses.
using System;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  /// <summary>
  /// Stores two FP components and works on raw values, shifting each 64-bit product right by
  /// FRACTIONAL_BITS and each dividend left before dividing. Normalize returns the zero vector for
  /// zero length. Most polygon helpers walk the edges starting from the last vertex with the
  /// shoelace cross product. SignedAreaRaw drives CalculatePolygonArea and MakeCounterClockWise.
  /// CalculatePolygonInertiaFactor measures about the point from CalculatePolygonCentroid, which
  /// falls back to the vertex mean when the doubled area is zero.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = SIZE)]
  public struct FPVector2 : IEquatable<FPVector2> {
    public const int SIZE = 16;
    [FieldOffset(0)] public FP X;
    [FieldOffset(8)] public FP Y;

    public FPVector2(FP x, FP y) { X = x; Y = y; }

    public static FPVector2 Zero => default;
    public static FPVector2 One => new FPVector2(FP._1, FP._1);
    public static FPVector2 Up => new FPVector2(FP._0, FP._1);
    public static FPVector2 Down => new FPVector2(FP._0, -FP._1);
    public static FPVector2 Left => new FPVector2(-FP._1, FP._0);
    public static FPVector2 Right => new FPVector2(FP._1, FP._0);
    public static FPVector2 MaxValue => new FPVector2(FP.MaxValue, FP.MaxValue);
    public static FPVector2 MinValue => new FPVector2(FP.MinValue, FP.MinValue);

    public FP SqrMagnitude => new FP { RawValue = (X.RawValue * X.RawValue + Y.RawValue * Y.RawValue) >> FP.FRACTIONAL_BITS };
    public FP Magnitude => new FP { RawValue = FPMath.MagnitudeRaw(X.RawValue, Y.RawValue, 0) };
    public FPVector2 Normalized => Normalize(this);
    public FPVector3 XOY => new FPVector3(X, FP._0, Y);

    public static unsafe void Serialize(void* ptr, IDeterministicFrameSerializer serializer) {
      var v = (FPVector2*)ptr;
      serializer.Stream.Serialize(ref v->X.RawValue);
      serializer.Stream.Serialize(ref v->Y.RawValue);
    }

    /// <summary>Rotates v counter-clockwise by the angle whose sine and cosine are given.</summary>
    public static FPVector2 Rotate(FPVector2 v, FP sin, FP cos) {
      FPVector2 r;
      r.X.RawValue = (v.X.RawValue * cos.RawValue >> FP.FRACTIONAL_BITS) - (v.Y.RawValue * sin.RawValue >> FP.FRACTIONAL_BITS);
      r.Y.RawValue = (v.X.RawValue * sin.RawValue >> FP.FRACTIONAL_BITS) + (v.Y.RawValue * cos.RawValue >> FP.FRACTIONAL_BITS);
      return r;
    }

    public static FPVector2 Rotate(FPVector2 v, FP radians) {
      FPMath.SinCosRaw(radians, out var sin, out var cos);
      return Rotate(v, FP.FromRaw(sin), FP.FromRaw(cos));
    }

    public static FP Dot(FPVector2 a, FPVector2 b) => new FP { RawValue = (a.X.RawValue * b.X.RawValue + a.Y.RawValue * b.Y.RawValue) >> FP.FRACTIONAL_BITS };
    /// <summary>Z of the 3D cross product, a.X*b.Y - a.Y*b.X.</summary>
    public static FP Cross(FPVector2 a, FPVector2 b) => new FP { RawValue = (a.X.RawValue * b.Y.RawValue - a.Y.RawValue * b.X.RawValue) >> FP.FRACTIONAL_BITS };
    public static FP Determinant(FPVector2 a, FPVector2 b) => Cross(a, b);
    public static FP Distance(FPVector2 a, FPVector2 b) => (a - b).Magnitude;
    public static FP DistanceSquared(FPVector2 a, FPVector2 b) => (a - b).SqrMagnitude;
    public static FPVector2 Lerp(FPVector2 a, FPVector2 b, FP t) => a + (b - a) * FPMath.Clamp01(t);
    public static FPVector2 Min(FPVector2 a, FPVector2 b) => new FPVector2(FPMath.Min(a.X, b.X), FPMath.Min(a.Y, b.Y));
    public static FPVector2 Max(FPVector2 a, FPVector2 b) => new FPVector2(FPMath.Max(a.X, b.X), FPMath.Max(a.Y, b.Y));
    public static FPVector2 Clamp(FPVector2 v, FPVector2 min, FPVector2 max) => new FPVector2(FPMath.Clamp(v.X, min.X, max.X), FPMath.Clamp(v.Y, min.Y, max.Y));
    public static FPVector2 Reflect(FPVector2 v, FPVector2 normal) => v - normal * (Dot(v, normal) * 2);
    public static FPVector2 Normalize(FPVector2 v) => Normalize(v, out _);

    public static FPVector2 Normalize(FPVector2 v, out FP magnitude) {
      magnitude.RawValue = FPMath.MagnitudeRaw(v.X.RawValue, v.Y.RawValue, 0);
      if (magnitude.RawValue == 0) return default;
      v.X.RawValue = (v.X.RawValue << FP.FRACTIONAL_BITS) / magnitude.RawValue;
      v.Y.RawValue = (v.Y.RawValue << FP.FRACTIONAL_BITS) / magnitude.RawValue;
      return v;
    }

    /// <summary>Signed area, positive for counter-clockwise winding.</summary>
    static long SignedAreaRaw(FPVector2[] v) {
      long sum = 0;
      for (int i = 0, j = v.Length - 1; i < v.Length; j = i++) {
        sum += (v[j].X.RawValue * v[i].Y.RawValue - v[i].X.RawValue * v[j].Y.RawValue) >> FP.FRACTIONAL_BITS;
      }
      return sum / 2;
    }

    public static FP CalculatePolygonArea(FPVector2[] vertices) => new FP { RawValue = Math.Abs(SignedAreaRaw(vertices)) };

    public static FPVector2 CalculatePolygonCentroid(FPVector2[] vertices) {
      long cx = 0, cy = 0, area2 = 0;
      for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++) {
        var a = vertices[j];
        var b = vertices[i];
        long cross = (a.X.RawValue * b.Y.RawValue - b.X.RawValue * a.Y.RawValue) >> FP.FRACTIONAL_BITS;
        area2 += cross;
        cx += (a.X.RawValue + b.X.RawValue) * cross >> FP.FRACTIONAL_BITS;
        cy += (a.Y.RawValue + b.Y.RawValue) * cross >> FP.FRACTIONAL_BITS;
      }
      if (area2 == 0) {
        // degenerate polygon: the mean of the vertices
        for (int i = 0; i < vertices.Length; ++i) { cx += vertices[i].X.RawValue; cy += vertices[i].Y.RawValue; }
        return new FPVector2(FP.FromRaw(cx / Math.Max(1, vertices.Length)), FP.FromRaw(cy / Math.Max(1, vertices.Length)));
      }
      // centroid = sum / (6 * area) = sum / (3 * area2)
      return new FPVector2(FP.FromRaw((cx << FP.FRACTIONAL_BITS) / (3 * area2)), FP.FromRaw((cy << FP.FRACTIONAL_BITS) / (3 * area2)));
    }

    /// <summary>
    /// Moment of inertia per unit mass of the polygon (uniform density) about its centroid.
    /// </summary>
    public static FP CalculatePolygonInertiaFactor(FPVector2[] vertices) {
      var c = CalculatePolygonCentroid(vertices);
      long num = 0, den = 0;
      for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++) {
        var a = vertices[j] - c;
        var b = vertices[i] - c;
        long cross = Math.Abs((a.X.RawValue * b.Y.RawValue - b.X.RawValue * a.Y.RawValue) >> FP.FRACTIONAL_BITS);
        long dots = (a.X.RawValue * a.X.RawValue + a.X.RawValue * b.X.RawValue + b.X.RawValue * b.X.RawValue
                   + a.Y.RawValue * a.Y.RawValue + a.Y.RawValue * b.Y.RawValue + b.Y.RawValue * b.Y.RawValue) >> FP.FRACTIONAL_BITS;
        num += cross * dots >> FP.FRACTIONAL_BITS;
        den += cross;
      }
      // I/m = sum(cross * dots) / (6 * sum(cross))
      return den == 0 ? FP._0 : new FP { RawValue = (num << FP.FRACTIONAL_BITS) / (6 * den) };
    }

    /// <summary>The vertex farthest along direction.</summary>
    public static unsafe FPVector2 CalculatePolygonLocalSupport(FPVector2* vertices, int count, ref FPVector2 direction) {
      int best = 0;
      long bestDot = long.MinValue;
      for (int i = 0; i < count; ++i) {
        long d = vertices[i].X.RawValue * direction.X.RawValue + vertices[i].Y.RawValue * direction.Y.RawValue;
        if (d > bestDot) { bestDot = d; best = i; }
      }
      return vertices[best];
    }

    /// <summary>Outward unit normal of each edge i -> i+1, for counter-clockwise vertices.</summary>
    public static FPVector2[] CalculatePolygonNormals(FPVector2[] vertices) {
      var normals = new FPVector2[vertices.Length];
      for (int i = 0; i < vertices.Length; ++i) {
        var e = vertices[(i + 1) % vertices.Length] - vertices[i];
        normals[i] = Normalize(new FPVector2(e.Y, -e.X));
      }
      return normals;
    }

    /// <summary>Distance from the origin to the farthest vertex.</summary>
    public static FP CalculatePolygonRadius(FPVector2[] vertices) {
      FP r = FP._0;
      for (int i = 0; i < vertices.Length; ++i) r = FPMath.Max(r, vertices[i].Magnitude);
      return r;
    }

    /// <summary>Reverses the vertex order in place when the polygon winds clockwise.</summary>
    public static void MakeCounterClockWise(FPVector2[] vertices) {
      if (vertices != null && SignedAreaRaw(vertices) < 0) Array.Reverse(vertices);
    }

    public static FPVector2 operator +(FPVector2 a, FPVector2 b) { a.X.RawValue += b.X.RawValue; a.Y.RawValue += b.Y.RawValue; return a; }
    public static FPVector2 operator -(FPVector2 a, FPVector2 b) { a.X.RawValue -= b.X.RawValue; a.Y.RawValue -= b.Y.RawValue; return a; }
    public static FPVector2 operator -(FPVector2 a) { a.X.RawValue = -a.X.RawValue; a.Y.RawValue = -a.Y.RawValue; return a; }
    public static FPVector2 operator *(FPVector2 a, FP b) { a.X.RawValue = a.X.RawValue * b.RawValue >> FP.FRACTIONAL_BITS; a.Y.RawValue = a.Y.RawValue * b.RawValue >> FP.FRACTIONAL_BITS; return a; }
    public static FPVector2 operator *(FP b, FPVector2 a) => a * b;
    public static FPVector2 operator /(FPVector2 a, FP b) { a.X.RawValue = (a.X.RawValue << FP.FRACTIONAL_BITS) / b.RawValue; a.Y.RawValue = (a.Y.RawValue << FP.FRACTIONAL_BITS) / b.RawValue; return a; }
    public static bool operator ==(FPVector2 a, FPVector2 b) => a.X.RawValue == b.X.RawValue && a.Y.RawValue == b.Y.RawValue;
    public static bool operator !=(FPVector2 a, FPVector2 b) => !(a == b);

    public bool Equals(FPVector2 other) => this == other;
    public override bool Equals(object obj) => obj is FPVector2 other && this == other;
    public override int GetHashCode() => (X.RawValue * 31 + Y.RawValue).GetHashCode();
    public override string ToString() => $"({X}, {Y})";
  }
}
