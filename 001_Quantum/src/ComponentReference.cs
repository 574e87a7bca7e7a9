namespace Quantum {
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// A convenient strong struct for a component Id and an entity.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct ComponentReference : IEquatable<ComponentReference> {
    [FieldOffset(0)] public EntityRef Entity;
    [FieldOffset(8)] public int Component;
    /// <summary>
    /// Pads the struct to 16 bytes. It is zeroed in the constructor so raw-byte hashing is
    /// reproducible, and Equals and GetHashCode ignore it.
    /// </summary>
    [FieldOffset(12)] int _padding;

    /// <summary>
    /// Creates a componet reference. Sets padding to zero for reproducable hashing!
    /// </summary>
    public ComponentReference(EntityRef entity, int component) {
      Entity    = entity;
      Component = component;
      _padding  = 0;
    }
    
    /// <inheritdoc cref="IEquatable{T}"/>
    public bool Equals(ComponentReference other) {
      return Entity.Equals(other.Entity) && Component == other.Component;
    }

    /// <inheritdoc/>
    public override bool Equals(object obj) {
      return obj is ComponentReference other && Equals(other);
    }

    /// <inheritdoc/>
    public override int GetHashCode() {
      // Combines the entity hash, multiplied by 397, with the component id.
      return (Entity.GetHashCode() * 397) ^ Component;
    }
  }
}
