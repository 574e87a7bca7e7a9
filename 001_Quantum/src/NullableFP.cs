namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// An FP that may be unset. SIZE 16: the 8-byte flag, then the value. The default is unset.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct NullableFP {
    public const Int32 SIZE = 16;

    [FieldOffset(0)]
    public Int64 _hasValue;
    [FieldOffset(8)]
    public FP _value;

    public Boolean HasValue => _hasValue != 0;

    public FP Value {
      get {
        if (_hasValue == 0) {
          throw new NullReferenceException();
        }
        return _value;
      }
    }

    public FP ValueOrDefault(FP defaultValue = default) => _hasValue != 0 ? _value : defaultValue;

    public static implicit operator NullableFP(FP value) => new NullableFP { _hasValue = 1, _value = value };
  }

  /// <summary>
  /// An FPVector2 that may be unset. SIZE 24: the 8-byte flag, then the value.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct NullableFPVector2 {
    public const Int32 SIZE = 24;

    [FieldOffset(0)]
    public Int64 _hasValue;
    [FieldOffset(8)]
    public FPVector2 _value;
  }

  /// <summary>
  /// An FPVector3 that may be unset. SIZE 32: the 8-byte flag, then the value.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct NullableFPVector3 {
    public const Int32 SIZE = 32;

    [FieldOffset(0)]
    public Int64 _hasValue;
    [FieldOffset(8)]
    public FPVector3 _value;

    public Boolean HasValue => _hasValue != 0;

    public FPVector3 Value {
      get {
        if (_hasValue == 0) {
          throw new NullReferenceException();
        }
        return _value;
      }
    }
  }

  /// <summary>
  /// A non-negative FP that may be unset, in 8 bytes: _value holds the raw value plus one, so 0
  /// (the default) is unset.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct NullableNonNegativeFP {
    public const Int32 SIZE = 8;

    [FieldOffset(0)]
    public Int64 _value;

    public Boolean HasValue => _value > 0;

    public FP ValueOrDefault(FP defaultValue = default) => _value > 0 ? FP.FromRaw(_value - 1) : defaultValue;

    public static implicit operator NullableNonNegativeFP(FP value) {
      if (value.RawValue < 0) {
        throw new ArgumentOutOfRangeException(nameof(value), value, "Value must be non-negative.");
      }
      return new NullableNonNegativeFP { _value = value.RawValue + 1 };
    }
  }
}
