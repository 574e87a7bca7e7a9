/*
 * Declares base types for struct and component prototypes. A component prototype reports its
 * component type, adds that component to an entity in a frame, and dispatches itself to a visitor.
 */
namespace Quantum {
  using System;
  using System.Reflection;
  using Prototypes;

  [Serializable]
  public abstract class StructPrototype : IPrototype { }

  [Serializable]
  public abstract class ComponentPrototype : IPrototype {
    [NonSerialized] int _componentTypeId;

    public abstract Type ComponentType           { get; }
    /// <summary>
    /// The index is resolved on first read and cached, with zero meaning not yet resolved. The
    /// assert requires the resolved index to be positive.
    /// </summary>
    public          int  ComponentTypeId { get { if (_componentTypeId == 0) { _componentTypeId = Quantum.ComponentTypeId.GetComponentIndex(ComponentType); } Assert.Always(_componentTypeId > 0); return _componentTypeId; } }

    public abstract bool AddToEntity(Quantum.Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context);

    public abstract void Dispatch(ComponentPrototypeVisitorBase visitor);

    /// <summary>
    /// Reads the component type from the PrototypeAttribute. Throws for null, for types not derived
    /// from ComponentPrototype, and for types without the attribute.
    /// </summary>
    public static Type PrototypeTypeToComponentType(Type prototypeType) {
      if (prototypeType == null) {
        throw new ArgumentNullException(nameof(prototypeType));
      }
      if (prototypeType.IsSubclassOf(typeof(ComponentPrototype)) == false) {
        throw new ArgumentException($"Type {prototypeType} is not a subclass of {typeof(ComponentPrototype)}", nameof(prototypeType));
      }
      var attribute = prototypeType.GetCustomAttribute<PrototypeAttribute>();
      if (attribute == null) {
        throw new ArgumentException($"Type {prototypeType} is does not have an attribute of type {typeof(PrototypeAttribute)}", nameof(prototypeType));
      }
      return attribute.Type;
    }
  }

  public abstract class ComponentPrototype<T> : ComponentPrototype where T : IComponent {
    public override Type ComponentType => typeof(T);
  }
}
