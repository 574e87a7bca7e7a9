/*
 * Component delegates and flags, plus a builder that reflects over a filter struct. The builder
 * records the byte offset of its EntityRef field and of each component pointer field, the
 * component index each pointer names, and a set of those indices. Any other field kind, more than
 * eight pointers, or no pointer at all makes Create throw InvalidOperationException.
 */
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

  public unsafe struct ComponentFilterStructMeta {
    /// <summary>
    /// Caps the component pointer fields per filter struct. Both fixed arrays are sized to it, and
    /// Create throws on a ninth pointer field.
    /// </summary>
    public const Int32 MAX_COMPONENT_TYPES = 8;

    public ComponentSet Set;
    public Int32 EntityOffset;
    public Int32 ComponentCount;
    public fixed Int32 ComponentOffsets[MAX_COMPONENT_TYPES];
    public fixed Int32 ComponentTypes[MAX_COMPONENT_TYPES];

    /// <summary>
    /// Reads the layout of the filter struct T: an EntityRef field (EntityOffset is -1 without
    /// one) and one pointer field per component type, in field order.
    /// </summary>
    public static ComponentFilterStructMeta Create<T>() where T : unmanaged {
      ComponentFilterStructMeta meta = default;
      // -1 marks that no EntityRef field exists; with several EntityRef fields, the last one
      // visited wins.
      meta.EntityOffset = -1;
      // Private fields are included, so every instance field must be an EntityRef or a pointer.
      // Slots follow the order GetFields returns.
      foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)) {
        var offset = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(T), field.Name).ToInt32();
        if (field.FieldType == typeof(EntityRef)) {
          meta.EntityOffset = offset;
        } else if (field.FieldType.IsPointer) {
          if (meta.ComponentCount == MAX_COMPONENT_TYPES) {
            throw new InvalidOperationException($"Filter struct {typeof(T).FullName} has more than {MAX_COMPONENT_TYPES} component pointers");
          }
          // The pointer's element type selects the component, so a Transform2D* field maps to
          // Transform2D's index.
          var id = ComponentTypeId.GetComponentIndex(field.FieldType.GetElementType());
          meta.ComponentOffsets[meta.ComponentCount] = offset;
          meta.ComponentTypes[meta.ComponentCount]   = id;
          meta.ComponentCount++;
          // Slots and Set are filled together, so ComponentCount equals the number of pointer
          // fields.
          meta.Set.Add(id);
        } else {
          throw new InvalidOperationException($"Filter struct {typeof(T).FullName} field {field.Name} is neither an EntityRef nor a component pointer");
        }
      }
      // Rejects a struct with only an EntityRef field or with no fields at all.
      if (meta.ComponentCount == 0) {
        throw new InvalidOperationException($"Filter struct {typeof(T).FullName} has no component pointer");
      }
      return meta;
    }
  }
}
