// Stand-in for the deterministic library: FPMath, deterministic math on FP using integer arithmetic only.
// Trigonometry, exp and log use power series evaluated in Q30 fixed point (long), then rounded to Q16.
using System;

namespace Photon.Deterministic {
  public static class FPMath {
    const long ONE30 = 1L << 30;
    const long PI30 = 3373259426L, HALF_PI30 = 1686629713L, TWO_PI30 = 6746518852L, PI_OVER_6_30 = 562209904L;
    const long TAN_PI_OVER_12_30 = 287705880L, SQRT3_30 = 1859775393L;
    const long LN2_30 = 744261118L, LOG10_2_30 = 323228497L;

    static long Q30ToRaw(long v) => (v + (1L << 13)) >> 14;

    public static FP Abs(FP v) { v.RawValue = v.RawValue < 0 ? -v.RawValue : v.RawValue; return v; }
    /// <summary>-1 for negative values, otherwise 1.</summary>
    public static FP Sign(FP v) => v.RawValue < 0 ? -FP._1 : FP._1;
    /// <summary>-1, 0 or 1.</summary>
    public static FP SignZero(FP v) => v.RawValue < 0 ? -FP._1 : v.RawValue > 0 ? FP._1 : FP._0;
    /// <summary>-1 for negative values, otherwise 1.</summary>
    public static int SignInt(FP v) => v.RawValue < 0 ? -1 : 1;

    static ulong ISqrt(ulong n) {
      ulong res = 0, bit = 1UL << 62;
      while (bit > n) bit >>= 2;
      while (bit != 0) {
        if (n >= res + bit) { n -= res + bit; res = (res >> 1) + bit; } else res >>= 1;
        bit >>= 2;
      }
      return res;
    }

    /// <summary>Square root of a Q16 raw value, as a Q16 raw value. Non-positive input gives 0.</summary>
    public static long SqrtRaw(long x) {
      if (x <= 0) return 0;
      return x < (1L << 47) ? (long)ISqrt((ulong)x << FP.FRACTIONAL_BITS) : (long)ISqrt((ulong)x) << 8;
    }

    public static FP Sqrt(FP v) => new FP { RawValue = SqrtRaw(v.RawValue) };

    /// <summary>Length of the raw vector (x, y, z), computed from the exact sum of squares.</summary>
    internal static long MagnitudeRaw(long x, long y, long z) {
      ulong ax = (ulong)Math.Abs(x), ay = (ulong)Math.Abs(y), az = (ulong)Math.Abs(z);
      int shift = 0;
      while ((ax | ay | az) >= (1UL << 31)) { ax >>= 1; ay >>= 1; az >>= 1; shift++; }
      return (long)ISqrt(ax * ax + ay * ay + az * az) << shift;
    }

    // sin and cos of r in [0, pi/2], Q30
    static long SinQ30(long r) {
      long x2 = r * r >> 30, t = ONE30;
      t = ONE30 - (x2 * t >> 30) / 210; t = ONE30 - (x2 * t >> 30) / 156; t = ONE30 - (x2 * t >> 30) / 110;
      t = ONE30 - (x2 * t >> 30) / 72; t = ONE30 - (x2 * t >> 30) / 42; t = ONE30 - (x2 * t >> 30) / 20;
      t = ONE30 - (x2 * t >> 30) / 6;
      return r * t >> 30;
    }

    static long CosQ30(long r) {
      long x2 = r * r >> 30, t = ONE30;
      t = ONE30 - (x2 * t >> 30) / 182; t = ONE30 - (x2 * t >> 30) / 132; t = ONE30 - (x2 * t >> 30) / 90;
      t = ONE30 - (x2 * t >> 30) / 56; t = ONE30 - (x2 * t >> 30) / 30; t = ONE30 - (x2 * t >> 30) / 12;
      t = ONE30 - (x2 * t >> 30) / 2;
      return t;
    }

    /// <summary>Sine and cosine of an angle in radians, as Q16 raw values.</summary>
    public static void SinCosRaw(FP radians, out long sin, out long cos) {
      long raw = radians.RawValue;
      if (raw >= (1L << 40) || raw <= -(1L << 40)) raw %= FP.PiTimes2.RawValue;
      long x = (raw << 14) % TWO_PI30;
      if (x < 0) x += TWO_PI30;
      int q = 0;
      while (x >= HALF_PI30 && q < 3) { x -= HALF_PI30; q++; }
      if (x > HALF_PI30) x = HALF_PI30;
      long s = Q30ToRaw(SinQ30(x)), c = Q30ToRaw(CosQ30(x));
      switch (q) {
        case 0: sin = s; cos = c; break;
        case 1: sin = c; cos = -s; break;
        case 2: sin = -s; cos = -c; break;
        default: sin = -c; cos = s; break;
      }
    }

    internal static void SinCos(FP radians, out FP sin, out FP cos) {
      SinCosRaw(radians, out var s, out var c);
      sin = FP.FromRaw(s);
      cos = FP.FromRaw(c);
    }

    public static FP Sin(FP radians) { SinCosRaw(radians, out var s, out _); return FP.FromRaw(s); }
    public static FP Cos(FP radians) { SinCosRaw(radians, out _, out var c); return FP.FromRaw(c); }

    public static FP Tan(FP radians) {
      SinCosRaw(radians, out var s, out var c);
      if (c == 0) return s >= 0 ? FP.UseableMax : FP.UseableMin;
      return FP.FromRaw((s << FP.FRACTIONAL_BITS) / c);
    }

    // atan of z in [0, 1], Q30
    static long AtanQ30(long z) {
      long offset = 0;
      if (z > TAN_PI_OVER_12_30) {
        z = (((z * SQRT3_30) >> 30) - ONE30 << 30) / (z + SQRT3_30);
        offset = PI_OVER_6_30;
      }
      long x2 = z * z >> 30, t = ONE30 / 19;
      for (int k = 17; k >= 1; k -= 2) t = ONE30 / k - (x2 * t >> 30);
      return offset + (z * t >> 30);
    }

    public static FP Atan(FP v) {
      long a = Math.Abs(v.RawValue), r;
      if (a <= FP.RAW_ONE) r = AtanQ30(a << 14);
      else r = HALF_PI30 - AtanQ30((1L << 46) / a);
      r = Q30ToRaw(r);
      return FP.FromRaw(v.RawValue < 0 ? -r : r);
    }

    public static FP Atan2(FP y, FP x) {
      long ax = Math.Abs(x.RawValue), ay = Math.Abs(y.RawValue);
      if (ax == 0 && ay == 0) return FP._0;
      while ((ax | ay) >= (1L << 32)) { ax >>= 1; ay >>= 1; }
      long r = ay <= ax ? AtanQ30((ay << 30) / ax) : HALF_PI30 - AtanQ30((ax << 30) / ay);
      if (x.RawValue < 0) r = PI30 - r;
      r = Q30ToRaw(r);
      return FP.FromRaw(y.RawValue < 0 ? -r : r);
    }

    // sqrt(1 - v*v) for |v| <= 1, from the exact Q32 square
    static FP CoSqrt(FP v) => FP.FromRaw((long)ISqrt((ulong)((1L << 32) - v.RawValue * v.RawValue)));

    public static FP Asin(FP v) {
      v = Clamp(v, -FP._1, FP._1);
      return Atan2(v, CoSqrt(v));
    }

    public static FP Acos(FP v) {
      v = Clamp(v, -FP._1, FP._1);
      return Atan2(CoSqrt(v), v);
    }

    public static FP Exp(FP v) {
      long raw = Math.Clamp(v.RawValue, -64L << FP.FRACTIONAL_BITS, 64L << FP.FRACTIONAL_BITS);
      long x = raw << 14;
      long k = x / LN2_30;
      if (x - k * LN2_30 < 0) k--;
      long r = x - k * LN2_30, t = ONE30;
      for (int n = 12; n >= 1; n--) t = ONE30 + (r * t >> 30) / n;
      // t is e^r in Q30, the result is t * 2^k in Q16
      long shift = k - 14;
      if (shift >= 0) return shift > 31 ? FP.MaxValue : FP.FromRaw(t << (int)shift);
      return -shift >= 62 ? FP._0 : FP.FromRaw((t + (1L << (int)(-shift - 1))) >> (int)-shift);
    }

    // log2 of a positive Q16 raw value, in Q24
    static long Log2Q24(long raw) {
      int p = 63 - System.Numerics.BitOperations.LeadingZeroCount((ulong)raw);
      long m = p >= 30 ? raw >> (p - 30) : raw << (30 - p);
      long frac = 0;
      for (int i = 23; i >= 0; i--) {
        m = m * m >> 30;
        if (m >= 2 * ONE30) { m >>= 1; frac |= 1L << i; }
      }
      return ((long)(p - FP.FRACTIONAL_BITS) << 24) + frac;
    }

    static FP Q24ToFP(long v) => FP.FromRaw((v + (1L << 7)) >> 8);

    /// <summary>Base 2 logarithm; non-positive input gives MinValue.</summary>
    public static FP Log2(FP v) => v.RawValue <= 0 ? FP.MinValue : Q24ToFP(Log2Q24(v.RawValue));
    /// <summary>Base 10 logarithm; non-positive input gives MinValue.</summary>
    public static FP Log10(FP v) => v.RawValue <= 0 ? FP.MinValue : Q24ToFP(Log2Q24(v.RawValue) * LOG10_2_30 >> 30);

    /// <summary>Logarithm of v in the given base; non-positive input gives MinValue.</summary>
    public static FP Log(FP v, FP newBase) {
      if (v.RawValue <= 0 || newBase.RawValue <= 0 || newBase.RawValue == FP.RAW_ONE) return FP.MinValue;
      return FP.FromRaw((Log2Q24(v.RawValue) << FP.FRACTIONAL_BITS) / Log2Q24(newBase.RawValue));
    }

    public static FP Floor(FP v) { v.RawValue &= ~(FP.RAW_ONE - 1); return v; }
    public static FP Ceiling(FP v) { v.RawValue = (v.RawValue + FP.RAW_ONE - 1) & ~(FP.RAW_ONE - 1); return v; }

    /// <summary>Rounds to the nearest integer, halves to even.</summary>
    public static FP Round(FP v) {
      long frac = v.RawValue & (FP.RAW_ONE - 1), floor = v.RawValue - frac;
      if (frac > FP.RAW_ONE / 2 || (frac == FP.RAW_ONE / 2 && (floor & FP.RAW_ONE) != 0)) floor += FP.RAW_ONE;
      return FP.FromRaw(floor);
    }

    public static int CeilToInt(FP v) => (int)(Ceiling(v).RawValue >> FP.FRACTIONAL_BITS);
    public static int RoundToInt(FP v) => (int)(Round(v).RawValue >> FP.FRACTIONAL_BITS);

    public static FP Clamp(FP v, FP min, FP max) => v.RawValue < min.RawValue ? min : v.RawValue > max.RawValue ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static long Clamp(long v, long min, long max) => v < min ? min : v > max ? max : v;
    public static FP Clamp01(FP v) => v.RawValue < 0 ? FP._0 : v.RawValue > FP.RAW_ONE ? FP._1 : v;
    public static FP ClampUseable(FP v) => Clamp(v, FP.UseableMin, FP.UseableMax);

    public static FP Lerp(FP a, FP b, FP t) => LerpUnclamped(a, b, Clamp01(t));
    public static FP LerpUnclamped(FP a, FP b, FP t) => a + (b - a) * t;

    /// <summary>Interpolates between two angles in radians along the shorter way round.</summary>
    public static FP LerpRadians(FP a, FP b, FP t) {
      FP diff = Repeat(b - a, FP.PiTimes2);
      if (diff > FP.Pi) diff -= FP.PiTimes2;
      return a + diff * Clamp01(t);
    }

    public static FP InverseLerp(FP a, FP b, FP v) => a == b ? FP._0 : Clamp01((v - a) / (b - a));
    public static FP InverseLerpUnclamped(FP a, FP b, FP v) => a == b ? FP._0 : (v - a) / (b - a);

    public static FP SmoothStep(FP from, FP to, FP t) {
      t = Clamp01(t);
      t = t * t * (FP._3 - FP._2 * t);
      return from + (to - from) * t;
    }

    /// <summary>Wraps v into [0, length).</summary>
    public static FP Repeat(FP v, FP length) => Clamp(v - Floor(v / length) * length, FP._0, length);

    /// <summary>v modulo m, with the result in [0, m) for positive m.</summary>
    public static FP ModuloClamped(FP v, FP m) {
      long r = v.RawValue % m.RawValue;
      if (r != 0 && (r < 0) != (m.RawValue < 0)) r += m.RawValue;
      return FP.FromRaw(r);
    }

    public static FP Min(FP a, FP b) => a.RawValue < b.RawValue ? a : b;
    public static FP Max(FP a, FP b) => a.RawValue > b.RawValue ? a : b;
    public static FP Min(FP a, FP b, FP c) => Min(Min(a, b), c);
    public static FP Max(FP a, FP b, FP c) => Max(Max(a, b), c);
    public static FP Min(FP a, FP b, FP c, FP d) => Min(Min(a, b), Min(c, d));

    /// <summary>Smallest power of two not below v (1 for v below 1).</summary>
    public static int NextPowerOfTwo(int v) {
      if (v <= 1) return 1;
      return (int)System.Numerics.BitOperations.RoundUpToPowerOf2((uint)v);
    }
  }
}
