/*
 * Builds a Powerup component from a spawn timer and a Collected flag. Materialize copies both as
 * authored, so a prototype with Collected set produces a component that starts already marked
 * collected.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.Powerup))]
  public sealed unsafe class Powerup_Prototype : ComponentPrototype<Quantum.Powerup> {
    /// <summary>
    /// Lower-case name used as it stands; Materialize writes it to the component's spawnTimer.
    /// </summary>
    public Photon.Deterministic.FP spawnTimer;
    public Quantum.QBoolean Collected;
    /// <summary>
    /// Starts from a default Powerup and returns true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.Powerup();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.Powerup>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.Powerup result, in PrototypeMaterializationContext context) {
      result.Collected = Collected;
      result.spawnTimer = spawnTimer;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.Powerup result, MapEntityLookup mapEntities) {
    }
    /// <summary>
    /// Casts to ComponentPrototypeVisitor, so any other visitor subtype throws.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
