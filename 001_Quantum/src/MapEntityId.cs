namespace Quantum {
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Names an entity of a map by its index in the map's prototype array. Value holds the index plus
  /// one, so the default value is the invalid id.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct MapEntityId : IEquatable<MapEntityId> {
    public const Int32 SIZE = 4;

    [FieldOffset(0)]
    public Int32 Value;

    public Int32 SceneIndex => Value - 1;
    public Boolean IsValid => Value > 0;

    public Boolean Equals(MapEntityId other) => Value == other.Value;
    public override Boolean Equals(Object obj) => obj is MapEntityId other && Equals(other);
    public override Int32 GetHashCode() => Value;
    public override String ToString() => IsValid ? $"[MapEntityId: {SceneIndex}]" : "[MapEntityId: Invalid]";
  }
}
