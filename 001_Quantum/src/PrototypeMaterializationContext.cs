namespace Quantum {
  using System;

  /// <summary>
  /// Contains information about an entity prototype being materialized on an <see cref="EntityRef">entity handle</see>.
  /// </summary>
  public readonly struct PrototypeMaterializationContext {
    /// <summary>
    /// The target entity.
    /// </summary>
    public readonly EntityRef Entity;
    /// <summary>
    /// The reference to the prototype asset.
    /// </summary>
    public readonly EntityPrototypeRef EntityPrototypeRef;
    /// <summary>
    /// The current index of the component prototype being materialized.
    /// </summary>
    public readonly Int32 ComponentTypeIndex;
    /// <summary>
    /// The container for all component prototypes in the entity prototype.
    /// </summary>
    public readonly EntityPrototypeContainer EntityPrototypeContainer;

    /// <summary>
    /// Scene-indexed map entity handles. When this is null, only scene index 0 resolves, and it
    /// resolves to Entity itself.
    /// </summary>
    readonly EntityRef[] _entities;

    internal PrototypeMaterializationContext(EntityRef entity, EntityPrototypeRef prototypeRef, EntityPrototypeContainer container, int componentIndex, EntityRef[] entities) {
      Entity = entity;
      EntityPrototypeRef = prototypeRef;
      EntityPrototypeContainer = container;
      ComponentTypeIndex = componentIndex;
      _entities = entities;
    }

    /// <summary>
    /// Tries to get the <see cref="EntityRef"/> for a given <see cref="MapEntityId"/>.
    /// </summary>
    /// <param name="id">The <see cref="MapEntityId"/> of the target entity.</param>
    /// <param name="entityRef">The <see cref="EntityRef"/> of the resolved entity.</param>
    public bool TryGetEntityRef(MapEntityId id, out EntityRef entityRef) {
      var sceneIndex = id.SceneIndex;
      if (_entities == null) {
        if (sceneIndex != 0) {
          entityRef = default;
          return false;
        }

        entityRef = Entity;
      } else {
        // An index outside the array yields false instead of throwing.
        if (sceneIndex < 0 || sceneIndex >= _entities.Length) {
          entityRef = default;
          return false;
        }

        entityRef = _entities[sceneIndex];
      }

      // A slot inside range but holding an invalid handle still returns false, with that default
      // handle in the out value.
      return entityRef.IsValid;
    }
  }
}
