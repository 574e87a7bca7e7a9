using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// Links a prototype to the component type it creates.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
  public sealed class PrototypeAttribute : Attribute {
    /// <summary>
    /// The component type is stored as given; nothing here checks that it is a component.
    /// </summary>
    public PrototypeAttribute(Type componentType) {
      Type = componentType;
    }
    public Type Type { get; private set; }
  }
}
