/*
 * Builds a Football component from an authored KickTimer and PlayerID. Materialize copies both
 * values straight across with no range checks, so whatever PlayerID and KickTimer the editor
 * holds, including zero or negative ones, reach the simulation as they are.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.Football))]
  public sealed unsafe class Football_Prototype : ComponentPrototype<Quantum.Football> {
    public Photon.Deterministic.FP KickTimer;
    public Int32 PlayerID;
    /// <summary>
    /// Casts the generic FrameBase to the game's Frame before materializing; a frame of any other
    /// type would throw InvalidCastException here.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.Football();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.Football>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.Football result, in PrototypeMaterializationContext context) {
      result.KickTimer = KickTimer;
      result.PlayerID = PlayerID;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.Football result, MapEntityLookup mapEntities) {
    }
    /// <summary>
    /// The cast assumes the visitor is a ComponentPrototypeVisitor; any other subtype throws
    /// InvalidCastException.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
