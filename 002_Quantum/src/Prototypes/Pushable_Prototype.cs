/*
 * Builds a Pushable component from a UseLifeTime switch, a LifeTime value and an integer Type.
 * Materialize copies all three unchanged; LifeTime is copied even when UseLifeTime is false, so
 * the component carries both regardless of the switch.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.Pushable))]
  public sealed unsafe class Pushable_Prototype : ComponentPrototype<Quantum.Pushable> {
    public Quantum.QBoolean UseLifeTime;
    public Photon.Deterministic.FP LifeTime;
    /// <summary>
    /// Plain integer copied without range checks.
    /// </summary>
    public Int32 Type;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.Pushable();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Reads the stored Pushable, runs the empty overload, which touches nothing, and sets it back;
    /// the return is true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.Pushable>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.Pushable result, in PrototypeMaterializationContext context) {
      result.LifeTime = LifeTime;
      result.Type = Type;
      result.UseLifeTime = UseLifeTime;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.Pushable result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
