// Stand-in for the deterministic library: FPCollision, 2D/3D geometric tests on FP.
using System;

namespace Photon.Deterministic {
  public static class FPCollision {
    public static FPVector2 ClosestPointOnSegment(FPVector2 point, FPVector2 a, FPVector2 b) {
      var ab = b - a;
      FP len2 = ab.SqrMagnitude;
      if (len2.RawValue == 0) return a;
      return a + ab * FPMath.Clamp01(FPVector2.Dot(point - a, ab) / len2);
    }

    /// <summary>
    /// Distance from point to the closest point of triangle (a, b, c), which is written to
    /// closestPoint; barycentric receives that point's weights for a, b and c.
    /// </summary>
    public static FP ClosestDistanceToTriangle(FPVector3 point, FPVector3 a, FPVector3 b, FPVector3 c, ref FPVector3 closestPoint, ref FPVector3 barycentric) {
      FPVector3 ab = b - a, ac = c - a, ap = point - a;
      FP d1 = FPVector3.Dot(ab, ap), d2 = FPVector3.Dot(ac, ap);
      if (d1 <= 0 && d2 <= 0) return Closest(point, a, FP._1, FP._0, FP._0, ref closestPoint, ref barycentric);
      FPVector3 bp = point - b;
      FP d3 = FPVector3.Dot(ab, bp), d4 = FPVector3.Dot(ac, bp);
      if (d3 >= 0 && d4 <= d3) return Closest(point, b, FP._0, FP._1, FP._0, ref closestPoint, ref barycentric);
      FP vc = d1 * d4 - d3 * d2;
      if (vc <= 0 && d1 >= 0 && d3 <= 0) {
        FP v = d1 / (d1 - d3);
        return Closest(point, a + ab * v, FP._1 - v, v, FP._0, ref closestPoint, ref barycentric);
      }
      FPVector3 cp = point - c;
      FP d5 = FPVector3.Dot(ab, cp), d6 = FPVector3.Dot(ac, cp);
      if (d6 >= 0 && d5 <= d6) return Closest(point, c, FP._0, FP._0, FP._1, ref closestPoint, ref barycentric);
      FP vb = d5 * d2 - d1 * d6;
      if (vb <= 0 && d2 >= 0 && d6 <= 0) {
        FP w = d2 / (d2 - d6);
        return Closest(point, a + ac * w, FP._1 - w, FP._0, w, ref closestPoint, ref barycentric);
      }
      FP va = d3 * d6 - d5 * d4;
      if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) {
        FP w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
        return Closest(point, b + (c - b) * w, FP._0, FP._1 - w, w, ref closestPoint, ref barycentric);
      }
      FP sum = va + vb + vc;
      if (sum.RawValue == 0) return Closest(point, a, FP._1, FP._0, FP._0, ref closestPoint, ref barycentric);
      FP bv = vb / sum, bw = vc / sum;
      return Closest(point, a + ab * bv + ac * bw, FP._1 - bv - bw, bv, bw, ref closestPoint, ref barycentric);
    }

    static FP Closest(FPVector3 point, FPVector3 closest, FP u, FP v, FP w, ref FPVector3 closestPoint, ref FPVector3 barycentric) {
      closestPoint = closest;
      barycentric = new FPVector3(u, v, w);
      return FPVector3.Distance(point, closest);
    }

    /// <summary>Whether the segment (isSegment) or the infinite line through p1 and p2 touches the circle.</summary>
    public static bool LineIntersectsCircle(FPVector2 p1, FPVector2 p2, FPVector2 center, FP radius, bool isSegment) {
      return LineIntersectsCircle(p1, p2, center, radius, out _, out _, isSegment);
    }

    /// <summary>
    /// First point where the segment (isSegment) or line from p1 towards p2 enters the circle, and
    /// its fraction t of p1 -> p2. A p1 inside the circle is the hit itself, with t = 0.
    /// </summary>
    public static bool LineIntersectsCircle(FPVector2 p1, FPVector2 p2, FPVector2 center, FP radius, out FPVector2 point, out FP t, bool isSegment) {
      var d = p2 - p1;
      var f = p1 - center;
      FP c = f.SqrMagnitude - radius * radius;
      if (c.RawValue <= 0) {
        point = p1;
        t = FP._0;
        return true;
      }
      FP a = d.SqrMagnitude, b = FPVector2.Dot(f, d);
      FP disc = b * b - a * c;
      if (a.RawValue == 0 || disc.RawValue < 0) {
        point = default;
        t = default;
        return false;
      }
      t = (-b - FPMath.Sqrt(disc)) / a;
      point = p1 + d * t;
      return !isSegment || (t.RawValue >= 0 && t.RawValue <= FP.RAW_ONE);
    }

    public static bool LineIntersectsLine(FPVector2 a1, FPVector2 a2, FPVector2 b1, FPVector2 b2, ref FPVector2 point) {
      if (!LineIntersectsLine(a1, a2, b1, b2, out var p, out FP _)) return false;
      point = p;
      return true;
    }

    /// <summary>Intersection of segments a1 -> a2 and b1 -> b2; t is the fraction along a1 -> a2.</summary>
    public static bool LineIntersectsLine(FPVector2 a1, FPVector2 a2, FPVector2 b1, FPVector2 b2, out FPVector2 point, out FP t) {
      var r = a2 - a1;
      var s = b2 - b1;
      var q = b1 - a1;
      Int128 denom = (Int128)r.X.RawValue * s.Y.RawValue - (Int128)r.Y.RawValue * s.X.RawValue;
      point = default;
      t = default;
      if (denom == 0) return false;
      Int128 tn = (Int128)q.X.RawValue * s.Y.RawValue - (Int128)q.Y.RawValue * s.X.RawValue;
      Int128 un = (Int128)q.X.RawValue * r.Y.RawValue - (Int128)q.Y.RawValue * r.X.RawValue;
      if (denom < 0) { denom = -denom; tn = -tn; un = -un; }
      if (tn < 0 || tn > denom || un < 0 || un > denom) return false;
      t.RawValue = (long)((tn << FP.FRACTIONAL_BITS) / denom);
      point.X.RawValue = a1.X.RawValue + (long)((Int128)r.X.RawValue * tn / denom);
      point.Y.RawValue = a1.Y.RawValue + (long)((Int128)r.Y.RawValue * tn / denom);
      return true;
    }

    /// <summary>As above, with distance the length from a1 to the point and t its fraction of a1 -> a2.</summary>
    public static bool LineIntersectsLine(FPVector2 a1, FPVector2 a2, FPVector2 b1, FPVector2 b2, out FPVector2 point, out FP distance, out FP t) {
      bool hit = LineIntersectsLine(a1, a2, b1, b2, out point, out t);
      distance = hit ? (point - a1).Magnitude : default;
      return hit;
    }

    // signed doubled areas of (p, v0, v1), (p, v1, v2), (p, v2, v0) on the X-Z plane
    static void EdgeSigns(FPVector3 p, FPVector3 v0, FPVector3 v1, FPVector3 v2, out int s0, out int s1, out int s2) {
      s0 = Int128.Sign(Edge(p, v0, v1));
      s1 = Int128.Sign(Edge(p, v1, v2));
      s2 = Int128.Sign(Edge(p, v2, v0));
    }

    static Int128 Edge(FPVector3 p, FPVector3 a, FPVector3 b) =>
      (Int128)(b.X.RawValue - a.X.RawValue) * (p.Z.RawValue - a.Z.RawValue) - (Int128)(b.Z.RawValue - a.Z.RawValue) * (p.X.RawValue - a.X.RawValue);

    /// <summary>Whether p lies inside triangle (v0, v1, v2) or on its border, on the X-Z plane.</summary>
    public static bool TriangleContainsPointInclusive(FPVector3 p, FPVector3 v0, FPVector3 v1, FPVector3 v2) {
      EdgeSigns(p, v0, v1, v2, out var s0, out var s1, out var s2);
      return (s0 >= 0 && s1 >= 0 && s2 >= 0) || (s0 <= 0 && s1 <= 0 && s2 <= 0);
    }

    /// <summary>Whether p lies strictly inside triangle (v0, v1, v2), on the X-Z plane.</summary>
    public static bool TriangleContainsPointExclusive(FPVector3 p, FPVector3 v0, FPVector3 v1, FPVector3 v2) {
      EdgeSigns(p, v0, v1, v2, out var s0, out var s1, out var s2);
      return (s0 > 0 && s1 > 0 && s2 > 0) || (s0 < 0 && s1 < 0 && s2 < 0);
    }
  }
}
