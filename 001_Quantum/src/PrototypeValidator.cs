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

    /// <summary>
    /// Adds the entry; a duplicate key is not added and an error is printed instead of throwing.
    /// </summary>
    public static void AddToDictionary<K, V>(Collections.QDictionary<K, V> dictionary, K key, V value, in PrototypeMaterializationContext context) where K : unmanaged, System.IEquatable<K> where V : unmanaged {
      if (dictionary.TryAdd(key, value) == false) {
        Log.Error("Duplicate dictionary key {0} skipped ({1})", key, context.EntityPrototypeRef);
      }
    }

    /// <summary>
    /// Converts <paramref name="str"/> into a QString of <paramref name="size"/> bytes (the 2-byte
    /// count included); a string too long is cut off and an error is printed.
    /// </summary>
    public static void AssignQString<T>(string str, int size, in PrototypeMaterializationContext context, out T result) where T : unmanaged, IQString {
      if (QString.ConstructFromTruncated(str, size - sizeof(ushort), out result) == false) {
        Log.Error("String '{0}' does not fit in {1} bytes and was cut off ({2})", str, size, context.EntityPrototypeRef);
      }
    }

    /// <inheritdoc cref="AssignQString{T}(string, int, in PrototypeMaterializationContext, out T)"/>
    public static void AssignQString<T>(string str, int size, PrototypeMaterializationContext context, ref T result) where T : unmanaged, IQString {
      AssignQString(str, size, in context, out result);
    }

    /// <summary>
    /// Converts <paramref name="str"/> into a QStringUtf8 of <paramref name="size"/> bytes (the
    /// 2-byte count included); a string too long is cut off and an error is printed.
    /// </summary>
    public static void AssignQStringUtf8<T>(string str, int size, PrototypeMaterializationContext context, ref T result) where T : unmanaged, IQStringUtf8 {
      if (QStringUtf8.ConstructFromTruncated(str, size - sizeof(ushort), out result) == false) {
        Log.Error("String '{0}' does not fit in {1} bytes and was cut off ({2})", str, size, context.EntityPrototypeRef);
      }
    }
  }
}
