/*
 * Identifies a component prototype by an asset reference, an inner asset id and a component type
 * index, laid out explicitly at byte offsets 0, 8 and 12.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public struct ComponentPrototypeRef : IEquatable<ComponentPrototypeRef> {
    [FieldOffset(0)] internal AssetRef Asset;
    [FieldOffset(8)] internal Int32 InnerAssetId;
    [FieldOffset(12)] internal Int32 ComponentTypeIndex;

    /// <summary>
    /// Two refs are equal only when all three fields match. GetHashCode combines the same three
    /// fields, so equal refs hash alike.
    /// </summary>
    public bool Equals(ComponentPrototypeRef other) {
      return Asset == other.Asset && InnerAssetId == other.InnerAssetId && ComponentTypeIndex == other.ComponentTypeIndex;
    }

    public override bool Equals(object obj) {
      return obj is ComponentPrototypeRef other && Equals(other);
    }

    public override int GetHashCode() {
      return HashCodeUtils.CombineHashCodes(HashCodeUtils.CombineHashCodes(Asset.GetHashCode(), InnerAssetId), ComponentTypeIndex);
    }

    public override string ToString() {
      return $"[{nameof(ComponentPrototypeRef)} {nameof(Asset)}: {Asset}, {nameof(InnerAssetId)}: {InnerAssetId}, {nameof(ComponentTypeIndex)}: {ComponentTypeIndex}]";
    }
  }
}
