namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// A 4-byte boolean with a fixed layout, so frame data does not depend on the size of bool.
  /// Any non-zero value reads as true.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct QBoolean : IEquatable<QBoolean> {
    public const Int32 SIZE = 4;

    [FieldOffset(0)]
    public Int32 Value;

    public QBoolean(Boolean value) {
      Value = value ? 1 : 0;
    }

    public static implicit operator Boolean(QBoolean value) => value.Value != 0;
    public static implicit operator QBoolean(Boolean value) => new QBoolean(value);

    public Boolean Equals(QBoolean other) => (Value != 0) == (other.Value != 0);
    public override Boolean Equals(Object obj) => obj is QBoolean other && Equals(other);
    public override Int32 GetHashCode() => Value != 0 ? 1 : 0;
    public override String ToString() => (Value != 0).ToString();

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.Serialize(&((QBoolean*)ptr)->Value);
    }
  }
}
