/*
 * Builds a RocketTarget component from a team, a score, an integer state and a timer. AddToEntity
 * starts from a default component, Materialize copies the four values, and f.Set stores the
 * result, returning whether the component was newly added; SetEntityRefs re-reads and re-stores it
 * without change.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.RocketTarget))]
  public sealed unsafe class RocketTarget_Prototype : ComponentPrototype<Quantum.RocketTarget> {
    public Int32 TeamID;
    /// <summary>
    /// Score, State and TeamID are integers copied as authored, so a prototype may start a target
    /// with a nonzero score.
    /// </summary>
    public Int32 Score;
    public Int32 State;
    public Photon.Deterministic.FP Timer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.RocketTarget();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.RocketTarget>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.RocketTarget result, in PrototypeMaterializationContext context) {
      result.Score = Score;
      result.State = State;
      result.TeamID = TeamID;
      result.Timer = Timer;
    }
    /// <summary>
    /// Empty because there are no EntityRef fields to resolve.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref Quantum.RocketTarget result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
