// Stand-in for the deterministic library: FP, a 16.16 fixed-point number held in a long.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Photon.Deterministic {
  [Serializable]
  [StructLayout(LayoutKind.Explicit, Size = 8)]
  public struct FP : IEquatable<FP>, IComparable<FP> {
    public const int FRACTIONAL_BITS = 16;
    public const long RAW_ONE = 1L << FRACTIONAL_BITS;

    [FieldOffset(0)] public long RawValue;

    static FP R(long raw) => new FP { RawValue = raw };
    public static readonly FP _0 = R(0), _1 = R(RAW_ONE), _2 = R(2 * RAW_ONE), _3 = R(3 * RAW_ONE), _4 = R(4 * RAW_ONE),
      _5 = R(5 * RAW_ONE), _6 = R(6 * RAW_ONE), _10 = R(10 * RAW_ONE), _100 = R(100 * RAW_ONE), _1000 = R(1000 * RAW_ONE);
    public static readonly FP _0_01 = R(655), _0_02 = R(1311), _0_05 = R(3277), _0_10 = R(6554),
      _0_20 = R(13107), _0_25 = R(16384), _0_33 = R(21627), _0_50 = R(32768), _0_75 = R(49152), _1_20 = R(78643), _1_50 = R(98304);
    public static readonly FP EN1 = R(6554), EN2 = R(655), EN3 = R(66), EN4 = R(7), Epsilon = R(1);
    public static readonly FP MaxValue = R(long.MaxValue), MinValue = R(long.MinValue);
    /// <summary>Range whose products still fit in the raw long.</summary>
    public static readonly FP UseableMax = R(int.MaxValue), UseableMin = R(int.MinValue);
    public static readonly FP Pi = R(205887), PiTimes2 = R(411775), Deg2Rad = R(1144), Rad2Deg = R(3754936);

    public static FP FromRaw(long value) => new FP { RawValue = value };
    public static FP FromFloat_UNSAFE(float value) => new FP { RawValue = (long)Math.Round((double)value * RAW_ONE) };
    /// <summary>Product with the fractional bits cut off instead of rounded.</summary>
    public static FP MulTruncate(FP a, FP b) => new FP { RawValue = (a.RawValue * b.RawValue) >> FRACTIONAL_BITS };

    public int AsInt => (int)(RawValue >> FRACTIONAL_BITS);

    public static unsafe void Serialize(void* ptr, IDeterministicFrameSerializer serializer) {
      serializer.Stream.Serialize(ref ((FP*)ptr)->RawValue);
    }

    public static implicit operator FP(int value) => new FP { RawValue = (long)value << FRACTIONAL_BITS };
    public static explicit operator FP(long value) => new FP { RawValue = value << FRACTIONAL_BITS };
    public static explicit operator int(FP value) => (int)(value.RawValue >> FRACTIONAL_BITS);
    public static explicit operator long(FP value) => value.RawValue >> FRACTIONAL_BITS;

    public static FP operator +(FP a, FP b) => new FP { RawValue = a.RawValue + b.RawValue };
    public static FP operator -(FP a, FP b) => new FP { RawValue = a.RawValue - b.RawValue };
    public static FP operator -(FP a) => new FP { RawValue = -a.RawValue };
    public static FP operator *(FP a, FP b) => new FP { RawValue = (a.RawValue * b.RawValue + (RAW_ONE >> 1)) >> FRACTIONAL_BITS };
    public static FP operator /(FP a, FP b) => new FP { RawValue = (a.RawValue << FRACTIONAL_BITS) / b.RawValue };
    public static FP operator %(FP a, FP b) => new FP { RawValue = a.RawValue % b.RawValue };
    public static FP operator >>(FP a, int shift) => new FP { RawValue = a.RawValue >> shift };
    public static bool operator <(FP a, FP b) => a.RawValue < b.RawValue;
    public static bool operator >(FP a, FP b) => a.RawValue > b.RawValue;
    public static bool operator <=(FP a, FP b) => a.RawValue <= b.RawValue;
    public static bool operator >=(FP a, FP b) => a.RawValue >= b.RawValue;
    public static bool operator ==(FP a, FP b) => a.RawValue == b.RawValue;
    public static bool operator !=(FP a, FP b) => a.RawValue != b.RawValue;

    public int CompareTo(FP other) => RawValue.CompareTo(other.RawValue);
    public bool Equals(FP other) => RawValue == other.RawValue;
    public override bool Equals(object obj) => obj is FP other && other.RawValue == RawValue;
    public override int GetHashCode() => RawValue.GetHashCode();
    public override string ToString() => ((decimal)RawValue / RAW_ONE).ToString("0.#####", CultureInfo.InvariantCulture);
  }
}
