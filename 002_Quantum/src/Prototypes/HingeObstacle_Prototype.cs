/*
 * Builds a HingeObstacle component from seven authored values. Position, OriginalRotation and
 * RestoreTimer are hidden in the inspector, yet Materialize still copies them, so they enter the
 * simulation with their serialized values; RestoreRotation, LockRotation and the angular speed
 * pair are editable. AddToEntity and SetEntityRefs both finish with f.Set and report whether it
 * added the component.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.HingeObstacle))]
  public sealed unsafe class HingeObstacle_Prototype : ComponentPrototype<Quantum.HingeObstacle> {
    public Quantum.QBoolean RestoreRotation;
    [HideInInspector()]
    public Photon.Deterministic.FP RestoreTimer;
    [HideInInspector()]
    public Photon.Deterministic.FPVector3 Position;
    /// <summary>
    /// An FPVector3, so it holds three fixed-point components rather than a single flag.
    /// </summary>
    public Photon.Deterministic.FPVector3 LockRotation;
    public Quantum.QBoolean LimitAngularSpeed;
    /// <summary>
    /// Copied regardless of LimitAngularSpeed; nothing here ties the two together.
    /// </summary>
    public Photon.Deterministic.FP AngularSpeedLimit;
    [HideInInspector()]
    public Photon.Deterministic.FPVector3 OriginalRotation;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.HingeObstacle();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.HingeObstacle>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.HingeObstacle result, in PrototypeMaterializationContext context) {
      result.AngularSpeedLimit = AngularSpeedLimit;
      result.LimitAngularSpeed = LimitAngularSpeed;
      result.LockRotation = LockRotation;
      result.OriginalRotation = OriginalRotation;
      result.Position = Position;
      result.RestoreRotation = RestoreRotation;
      result.RestoreTimer = RestoreTimer;
    }
    /// <summary>
    /// No EntityRef fields, so nothing is looked up in mapEntities.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref Quantum.HingeObstacle result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
