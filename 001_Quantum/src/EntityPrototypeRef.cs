namespace Quantum {
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Represents a runtime reference to an entity prototype. 
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct EntityPrototypeRef : IEquatable<EntityPrototypeRef> {
    /// <summary>
    /// An invalid <see cref="EntityPrototypeRef"/>.
    /// </summary>
    public static EntityPrototypeRef Invalid => default;

    /// <summary>
    /// Is <c>true</c> when properly initialized.
    /// </summary>
    public Boolean IsValid => Asset.Id.IsValid;
    /// <summary>
    /// A reference to the prototype asset.
    /// </summary>
    [FieldOffset(0)]
    public AssetRef           Asset;
    /// <summary>
    /// An internal index to the entity. Is -1 if the reference targets a prefab.
    /// </summary>
    [FieldOffset(8)]
    public int                InnerAssetId;
    /// <summary>
    /// Padding keeps the struct at 16 bytes with explicit offsets.
    /// </summary>
    [FieldOffset(12)]
    int                       _padding;

    /// <summary>
    /// Determines if a given instance is equal to this structure.
    /// </summary>
    /// <param name="other">Another <see cref="EntityPrototypeRef"/> to test.</param>
    public bool Equals(EntityPrototypeRef other) {
      // Two references are equal only when both the asset and the inner id match, so a prefab (-1)
      // and a map entity with the same asset differ.
      return Asset == other.Asset && InnerAssetId == other.InnerAssetId;
    }
    /// <inheritdoc cref="Equals(EntityPrototypeRef)"/>
    public override bool Equals(object obj) {
      // This calls the base ValueType.Equals instead of Equals(EntityPrototypeRef).
      return obj is EntityPrototypeRef && base.Equals((EntityPrototypeRef)obj);
    }

    public override Int32 GetHashCode() {
      // Hashes the same two fields that Equals compares.
      return HashCodeUtils.CombineHashCodes(Asset.GetHashCode(), InnerAssetId);
    }

    public override String ToString() {
      return $"[{nameof(EntityPrototypeRef)} {nameof(Asset)}: {Asset}, {nameof(InnerAssetId)}: {InnerAssetId}]";
    }

    /// <summary>
    /// Creates an <see cref="EntityPrototypeRef"/> for a prefab.
    /// </summary>
    /// <param name="prototype">The prefab.</param>
    /// <returns>A reference to the prefab.</returns>
    public static EntityPrototypeRef FromPrototypeAsset(EntityPrototype prototype) {
      // An inner id of -1 marks the reference as a standalone prefab, not an entity inside a map.
      return new EntityPrototypeRef() {
        Asset = new AssetRef() {
          Id = prototype.Guid,
        },
        InnerAssetId = -1,
      };
    }

    /// <inheritdoc cref="FromPrototypeAsset(EntityPrototype)"/>
    public static EntityPrototypeRef FromPrototypeAsset(AssetRefEntityPrototype prototype) {
      return new EntityPrototypeRef() {
        Asset = new AssetRef() {
          Id = prototype.Id,
        },
        InnerAssetId = -1,
      };
    }

    /// <summary>
    /// Creates an <see cref="EntityPrototypeRef"/> for an entity inside a map asset.
    /// </summary>
    /// <param name="asset">The map asset containing the target prototype.</param>
    /// <param name="internalAssetId">The target uid of the prototype.</param>
    /// <returns>A reference to the inner prototype.</returns>
    public static EntityPrototypeRef FromMasterAsset(Map asset, int internalAssetId) {
      // The map asset guid combined with the entity's inner id identifies one map entity
      // prototype.
      return new EntityPrototypeRef() {
        Asset = new AssetRef() {
          Id = asset.Guid,
        },
        InnerAssetId = internalAssetId,
      };
    }
  }
}
