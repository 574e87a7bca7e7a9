/*
 * Turns the editor-side FollowObstacle description into a live FollowObstacle component on an
 * entity. AddToEntity starts from a default component, lets Materialize copy the seven authored
 * values across, and stores it with f.Set. SetEntityRefs reads the stored component back, runs the
 * empty per-component pass and writes it again. Dispatch hands the prototype to a
 * ComponentPrototypeVisitor.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.FollowObstacle))]
  public sealed unsafe class FollowObstacle_Prototype : ComponentPrototype<Quantum.FollowObstacle> {
    /// <summary>
    /// Hidden from the inspector but still serialized, and Materialize copies it into the component
    /// like the visible fields.
    /// </summary>
    [HideInInspector()]
    public Int32 MapEntityIndex;
    public Quantum.QBoolean TrackPosition;
    public Quantum.QBoolean TrackRotation;
    [HideInInspector()]
    public Photon.Deterministic.FPVector3 origPos;
    public Photon.Deterministic.FPVector3 PositionOffset;
    public Int32 SpecialMode;
    public Photon.Deterministic.FP Value;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.FollowObstacle();
      Materialize((Frame)f, ref result, in context);
      // Returns true only when Set reports ComponentAdded; any other SetResult gives false.
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.FollowObstacle>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.FollowObstacle result, in PrototypeMaterializationContext context) {
      result.MapEntityIndex = this.MapEntityIndex;
      result.PositionOffset = PositionOffset;
      result.SpecialMode = SpecialMode;
      result.TrackPosition = TrackPosition;
      result.TrackRotation = TrackRotation;
      result.Value = Value;
      result.origPos = origPos;
    }
    /// <summary>
    /// Empty because none of the fields copied here are EntityRefs, so there is nothing to look up
    /// in mapEntities.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref Quantum.FollowObstacle result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
