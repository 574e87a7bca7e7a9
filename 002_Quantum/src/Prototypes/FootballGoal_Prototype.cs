/*
 * Builds a FootballGoal component for an entity from its single authored TeamID. AddToEntity
 * creates a default component, copies TeamID through Materialize and stores it with f.Set,
 * returning whether Set reported ComponentAdded. SetEntityRefs re-reads the stored component, runs
 * an empty remap and writes it back.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.FootballGoal))]
  public sealed unsafe class FootballGoal_Prototype : ComponentPrototype<Quantum.FootballGoal> {
    public Int32 TeamID;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.FootballGoal();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.FootballGoal>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.FootballGoal result, in PrototypeMaterializationContext context) {
      result.TeamID = TeamID;
    }
    /// <summary>
    /// Has no EntityRef field to resolve, so the stored component comes back unchanged.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref Quantum.FootballGoal result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
