/*
 * Stores a player index shifted up by one, so a zeroed struct means no player. The int conversions
 * apply and undo that shift, and equality and hashing compare the stored value.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// A player slot. _index holds the player index plus one, so the default value is None.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct PlayerRef : IEquatable<PlayerRef> {
    public const Int32 SIZE = 4;

    [FieldOffset(0)]
    public Int32 _index;

    public static PlayerRef None => default;

    public Boolean IsValid => _index > 0;

    /// <summary>
    /// None converts to -1.
    /// </summary>
    public static implicit operator Int32(PlayerRef value) => value._index - 1;
    /// <summary>
    /// Index 0 stores 1 and is valid; -1 stores 0, which equals None.
    /// </summary>
    public static implicit operator PlayerRef(Int32 value) => new PlayerRef { _index = value + 1 };

    public static Boolean operator ==(PlayerRef a, PlayerRef b) => a._index == b._index;
    public static Boolean operator !=(PlayerRef a, PlayerRef b) => a._index != b._index;

    public Boolean Equals(PlayerRef other) => _index == other._index;
    public override Boolean Equals(Object obj) => obj is PlayerRef other && Equals(other);
    public override Int32 GetHashCode() => _index;
    public override String ToString() => IsValid ? $"[Player: {_index - 1}]" : "[Player: None]";
  }
}
