namespace Quantum {
  using System;
  using Core;

  public unsafe delegate void ComponentChangedDelegate(FrameBase frame, EntityRef entity, void* component);
  public unsafe delegate void ComponentSerializeDelegate(void* component, FrameSerializer serializer);

  [Flags]
  public enum ComponentFlags {
    None      = 0,
    Singleton = 1 << 0,
  }

  /// <summary>
  /// Describes a filter struct by byte offsets: where the EntityRef sits and where each component
  /// pointer sits. ComponentCount must not exceed 8, the size of the fixed arrays.
  /// </summary>
  public unsafe struct ComponentFilterStructMeta {
    public const Int32 MAX_COMPONENT_TYPES = 8;

    public ComponentSet Set;
    public Int32 EntityOffset;
    public Int32 ComponentCount;
    public fixed Int32 ComponentOffsets[MAX_COMPONENT_TYPES];
    public fixed Int32 ComponentTypes[MAX_COMPONENT_TYPES];
  }
}
