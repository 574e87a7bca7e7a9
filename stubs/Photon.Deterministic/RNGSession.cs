// Stand-in for the deterministic library: the frame's random number generator, a PCG32 generator
// (64-bit state, 64-bit odd stream increment, xorshift-rotate output). Integer-only, so every
// peer draws the same numbers from the same seed.
using System;

namespace Photon.Deterministic {
  public unsafe struct RNGSession {
    const UInt64 Multiplier = 6364136223846793005UL;

    UInt64 _state;
    UInt64 _inc;

    public RNGSession(Int32 seed) {
      _state = 0;
      _inc   = ((UInt64)(UInt32)seed << 1) | 1UL;
      NextUInt32();
      _state += 0x853C49E6748FEA9BUL ^ (UInt32)seed;
      NextUInt32();
    }

    public UInt32 NextUInt32() {
      UInt64 old = _state;
      _state = old * Multiplier + _inc;
      UInt32 xorshifted = (UInt32)(((old >> 18) ^ old) >> 27);
      Int32 rot = (Int32)(old >> 59);
      return (xorshifted >> rot) | (xorshifted << ((-rot) & 31));
    }

    UInt64 NextUInt64() => ((UInt64)NextUInt32() << 32) | NextUInt32();

    /// <summary>
    /// Uniform in [0, count), by the high half of a 128-bit product.
    /// </summary>
    UInt64 NextBelow(UInt64 count) => Math.BigMul(NextUInt64(), count, out _);

    /// <summary>
    /// A number in [0, 1): 16 random fractional bits.
    /// </summary>
    public FP Next() => FP.FromRaw(NextUInt32() >> (32 - FP.FRACTIONAL_BITS));

    /// <summary>
    /// An int in [min, max); min when the range is empty.
    /// </summary>
    public Int32 Next(Int32 min, Int32 max) {
      if (max <= min) {
        return min;
      }
      return (Int32)(min + (Int64)NextBelow((UInt64)((Int64)max - min)));
    }

    /// <summary>
    /// An int in [min, max].
    /// </summary>
    public Int32 NextInclusive(Int32 min, Int32 max) {
      if (max <= min) {
        return min;
      }
      return (Int32)(min + (Int64)NextBelow((UInt64)((Int64)max - min + 1)));
    }

    /// <summary>
    /// An FP in [min, max], any raw value between them.
    /// </summary>
    public FP NextInclusive(FP min, FP max) {
      if (max.RawValue <= min.RawValue) {
        return min;
      }
      return FP.FromRaw(min.RawValue + (Int64)NextBelow((UInt64)(max.RawValue - min.RawValue) + 1));
    }

    public static void Serialize(void* ptr, IDeterministicFrameSerializer serializer) {
      var rng = (RNGSession*)ptr;
      serializer.Stream.Serialize(&rng->_state);
      serializer.Stream.Serialize(&rng->_inc);
    }

    public override String ToString() => $"[RNGSession state:{_state} inc:{_inc}]";
  }
}
