/*
 * Attaches a MapEntityIndex component carrying one integer Index. The Index is not shown for
 * editing in the inspector, and Materialize copies its serialized value across unchanged, zero if
 * never set.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.MapEntityIndex))]
  public sealed unsafe class MapEntityIndex_Prototype : ComponentPrototype<Quantum.MapEntityIndex> {
    [HideInInspector()]
    public Int32 Index;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.MapEntityIndex();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Re-reads the component, runs the empty remap and stores it again, returning true only if Set
    /// reports ComponentAdded.
    /// </summary>
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.MapEntityIndex>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.MapEntityIndex result, in PrototypeMaterializationContext context) {
      result.Index = Index;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.MapEntityIndex result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
