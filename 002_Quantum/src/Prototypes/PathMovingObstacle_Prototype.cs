/*
 * Builds a PathMovingObstacle component whose path lives in an eight-slot point buffer.
 * Materialize copies the scalar settings directly and copies Points slot by slot through a pointer
 * into the component's fixed array.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.PathMovingObstacle))]
  public sealed unsafe class PathMovingObstacle_Prototype : ComponentPrototype<Quantum.PathMovingObstacle> {
    /// <summary>
    /// The managed array is sized to match the component's eight-slot buffer, the same length
    /// FixedArray(8) gives.
    /// </summary>
    [Quantum.Core.FixedArray(8)]
    public FPVector3[] Points = new FPVector3[8];
    /// <summary>
    /// Copied separately from the points; the copy loop below does not consult PointCount.
    /// </summary>
    public Int32 PointCount;
    public Photon.Deterministic.FP T;
    public Int32 CurrentIndex;
    public Photon.Deterministic.FPVector3 MoveAmount;
    public Int32 Direction;
    public Photon.Deterministic.FP Speed;
    public Int32 MoveType;
    public Quantum.QBoolean Randomize;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.PathMovingObstacle();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.PathMovingObstacle>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.PathMovingObstacle result, in PrototypeMaterializationContext context) {
      result.CurrentIndex = CurrentIndex;
      result.Direction = Direction;
      result.MoveAmount = MoveAmount;
      result.MoveType = MoveType;
      result.PointCount = PointCount;
      // The loop bound comes from PrototypeValidator.CheckLength against the eight-slot limit, and
      // each point is written through GetPointer(i) into the component's buffer, slot i to slot i.
      for (int i = 0, count = PrototypeValidator.CheckLength(Points, 8); i < count; ++i) {
        *result.Points.GetPointer(i) = Points[i];
      }
      result.Randomize = Randomize;
      result.Speed = Speed;
      result.T = T;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.PathMovingObstacle result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
