using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// Annotates a class that should be treated as the equivalent of a <see cref="Photon.Deterministic.DeterministicComponent"/>, but as a prototype instead
  /// of the component itself.
  /// </summary>
  /// <example>
  /// [ComponentPrototype(typeof(Transform2DVertical))]
  /// public class Transform2DVerticalPrototype {
  ///
  ///   public Int32  ParentId;
  ///   public FPVector3 PositionOffset;
  /// }
  /// </example>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ComponentPrototypeAttribute : Attribute {
    /// <summary>
    /// Creates a new <see cref="ComponentPrototypeAttribute"/> instance.
    /// </summary>
    /// <param name="componentType">The type of the deterministic component this prototype represents.</param>
    public ComponentPrototypeAttribute(Type componentType) {
      // The constructor stores the argument as given, with no check for null or for a component
      // type; readers of Type must handle both.
      Type = componentType;
    }

    /// <summary>
    /// Get the deterministic component type for this prototype.
    /// </summary>
    public Type Type {
      get;
      // Private setter keeps Type fixed after construction, so every reader sees the component
      // type named on the attribute.
      private set;
    }
  }
}
