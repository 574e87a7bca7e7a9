/*
 * Carries what materializing one entity from a prototype needs: the target entity, its map and
 * path index, the container and component index, and the entities created for map entity ids.
 * TryGetEntityRef resolves those ids through that array.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Quantum {
  using static LogStreamType;

  public readonly partial struct PrototypeMaterializationContext {
    internal PrototypeMaterializationContext(EntityRef entity, EntityPrototypeRef prototypeRef, 
      EntityPrototypeContainer container, int componentIndex, EntityRef[] entities) {
        this.Entity    = entity;
        this.MapId     = prototypeRef.MapId;
        this.PathIndex = prototypeRef.EntityPathIndex;
        this.Container = container;
        this.ComponentIndex = componentIndex;
        // The entity path is looked up only when a container is given, and in that case the entity
        // must be valid.
        if (this.Container != null) {
          Assert.Check(entity.IsValid);
          this.EntityPath = Container.GetEntityPath(prototypeRef.EntityPathIndex);
        }
        this.MappedEntities = entities;
    }

    /// <summary>
    /// A negative ComponentIndex yields a default ref.
    /// </summary>
    public ComponentPrototypeRef ComponentPrototypeRef =>
      (ComponentIndex >= 0) ? new ComponentPrototypeRef(Container, ComponentIndex) : default;

    /// <summary>
    /// Try to get entity ref for map entity id in given mapped entities array
    /// </summary>
    public bool TryGetEntityRef(MapEntityId id, out EntityRef entityRef) {
      entityRef = default;
      if (MappedEntities != null) {
        // Map entity ids are 1-based, so id 1 reads index 0 and an id equal to Length reads the
        // last element.
        if (id.IsValid && id.Id <= MappedEntities.Length) {
          entityRef = MappedEntities[id.Id - 1];
          return true;
        }
      }

      return false;
    }
  }
}
