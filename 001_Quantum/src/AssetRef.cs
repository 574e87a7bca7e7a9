namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  using IO = System.IO;


  /// <summary>
  /// Aggregates an asset reference with it's globally unique identifier <see cref="AssetGuid"/>
  /// and implicit asset conversion from a <see cref="AssetObject"/>.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRef : IEquatable<AssetRef> {
    /// <summary>
    /// The only field sits at offset 0 and SIZE is 8, so AssetGuid is expected to fill exactly
    /// those 8 bytes.
    /// </summary>
    public const int SIZE = 8;

    [FieldOffset(0)] public AssetGuid Id;

    /// <summary>
    /// Converts a asset into a asset ref.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static implicit operator AssetRef(AssetObject value) {
      // A null asset gives the default ref, with a default Id.
      AssetRef result = default;
      if (value != null) {
        result.Id = value.Guid;
      }
      return result;
    }

    /// <summary>
    /// Debug output string.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return ToString(Id);
    }

    public static string ToString(AssetGuid Id) {
      return $"Id: {Id}";
    }

    /// <summary>
    /// Hash and typed equality both depend on Id alone.
    /// </summary>
    public override int GetHashCode() {
      return Id.GetHashCode();
    }

    public static bool operator ==(AssetRef a, AssetRef b) {
      return a.Equals(b);
    }

    public static bool operator !=(AssetRef a, AssetRef b) {
      return !a.Equals(b);
    }

    /// <inheritdoc />
    public bool Equals(AssetRef other) {
      return Id == other.Id;
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return obj is AssetRef other && base.Equals(other);
    }
  }
}
