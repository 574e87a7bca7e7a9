/*
 * Builds a MovingObstacle component from its authored movement settings. PointA and PointB are
 * hidden in the inspector but still copied, so the component starts with their serialized values;
 * MoveAmount, Direction, Speed, MoveType, Timer and the Randomize and SpeedUp switches come
 * straight from the editor. AddToEntity and SetEntityRefs both end in f.Set and return whether it
 * added the component.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.MovingObstacle))]
  public sealed unsafe class MovingObstacle_Prototype : ComponentPrototype<Quantum.MovingObstacle> {
    [HideInInspector()]
    public Photon.Deterministic.FPVector3 PointA;
    [HideInInspector()]
    public Photon.Deterministic.FPVector3 PointB;
    /// <summary>
    /// Copied alongside PointA and PointB, neither derived from them nor used to compute them here.
    /// </summary>
    public Photon.Deterministic.FPVector3 MoveAmount;
    /// <summary>
    /// Direction and MoveType are plain integers copied without range checks.
    /// </summary>
    public Int32 Direction;
    public Photon.Deterministic.FP Speed;
    public Int32 MoveType;
    public Photon.Deterministic.FP Timer;
    public Quantum.QBoolean Randomize;
    public Quantum.QBoolean SpeedUp;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.MovingObstacle();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.MovingObstacle>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.MovingObstacle result, in PrototypeMaterializationContext context) {
      result.Direction = Direction;
      result.MoveAmount = MoveAmount;
      result.MoveType = MoveType;
      result.PointA = PointA;
      result.PointB = PointB;
      result.Randomize = Randomize;
      result.Speed = Speed;
      result.SpeedUp = SpeedUp;
      result.Timer = Timer;
    }
    /// <summary>
    /// No EntityRef fields, so mapEntities is not used.
    /// </summary>
    public void SetEntityRefs(Frame frame, ref Quantum.MovingObstacle result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
