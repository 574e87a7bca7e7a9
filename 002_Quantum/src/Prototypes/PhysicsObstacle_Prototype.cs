/*
 * Builds a PhysicsObstacle component holding a single StunTimer. AddToEntity creates a default
 * component, copies StunTimer in Materialize and stores it with f.Set; SetEntityRefs reads it
 * back, runs the empty remap and writes it unchanged.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.PhysicsObstacle))]
  public sealed unsafe class PhysicsObstacle_Prototype : ComponentPrototype<Quantum.PhysicsObstacle> {
    public Photon.Deterministic.FP StunTimer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.PhysicsObstacle();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Returns true only when Set reports ComponentAdded; any other SetResult gives false.
    /// </summary>
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.PhysicsObstacle>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.PhysicsObstacle result, in PrototypeMaterializationContext context) {
      // Copied as a fixed-point value with no clamping.
      result.StunTimer = StunTimer;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.PhysicsObstacle result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
