namespace Quantum {
  /// <summary>
  /// A helper class that lets you query for <see cref="MapEntityId"/> instances in the same scene.
  /// </summary>
  public class MapEntityLookup {
    /// <summary>
    /// Array of entities, indexed by scene ID.
    /// </summary>
    public readonly EntityRef[] Entities;

    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="capacity">The maximum number of map entities that are present in a scene.</param>
    public MapEntityLookup(int capacity) {
      Entities = new EntityRef[capacity];
    }

    /// <summary>
    /// Adds an map entity to the lookup. <see cref="TryGetValue(MapEntityId, out EntityRef)"/> will fail if the entities is not registered.
    /// </summary>
    public void Add(MapEntityId id, EntityRef entityRef) {
      // Slots are keyed directly by scene index, so adding a second entity with the same index
      // overwrites the first, and an index outside 0..capacity-1 throws from the array.
      Entities[id.SceneIndex] = entityRef;
    }

    /// <summary>
    /// Tries to return a map entity reference from the lookup.
    /// </summary>
    /// <param name="id">The <see cref="MapEntityId"/>.</param>
    /// <param name="entityRef">The <see cref="EntityRef"/> for the given Id.</param>
    /// <returns>Returns <c>true</c> if the Id was found in the lookup.</returns>
    public bool TryGetValue(MapEntityId id, out EntityRef entityRef) {
      var idx = id.SceneIndex;
      // Out-of-range indices, negative ones included, report not found instead of throwing.
      if (idx < 0 || idx >= Entities.Length) {
        entityRef = default;
        return false;
      }
      entityRef = Entities[id.SceneIndex];
      // A Version of zero marks an empty slot, since unset array entries hold default EntityRef
      // values.
      return entityRef.Version != 0;
    }
  }
}
