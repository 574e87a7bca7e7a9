namespace Quantum {
  /// <summary>
  /// Provides some builtin error handling functionality for implementing entity prototypes.
  /// </summary>
  public static class PrototypeValidator {

    /// <summary>
    /// Prints an error that a component was overwritten on a target <paramref name="entity"/>.
    /// </summary>
    /// <param name="entity">The target entity.</param>
    /// <param name="componentPrototype">The prototype leading to the error.</param>
    /// <param name="context">The context the logging occurs in.</param>
    public static void ComponentOverwritten(EntityRef entity, ComponentPrototype componentPrototype, in PrototypeMaterializationContext context) {
      Log.Error("Entity {0} already had a component that {1} materialized, data was overwritten ({2})", entity, componentPrototype?.GetType(), context.EntityPrototypeRef);
    }

    /// <summary>
    /// Tries to find an <see cref="EntityRef"/> for a given <see cref="MapEntityId"/> using the <see cref="PrototypeMaterializationContext.TryGetEntityRef"/> call.
    /// </summary>
    /// <param name="link">The id to find.</param>
    /// <param name="context">The prototype materialization context.</param>
    /// <param name="result">The target entity reference.</param>
    public static void FindMapEntity(MapEntityId link, in PrototypeMaterializationContext context, out EntityRef result) {
      if (!link.IsValid) {
        result = default;
      } else if (!context.TryGetEntityRef(link, out result)) {
        Log.Error("Map entity not found: {0} ({1})", link, context.EntityPrototypeRef);
      }
    }
  }
}
