/*
 * Builds a MovingBlock component from six authored values: two integers, a vertical offset, a
 * movement vector and two QBoolean switches. AddToEntity makes a default component, Materialize
 * copies the six values over, and f.Set stores it, reporting whether the component was newly
 * added.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.MovingBlock))]
  public sealed unsafe class MovingBlock_Prototype : ComponentPrototype<Quantum.MovingBlock> {
    public Int32 State;
    public Int32 ColorID;
    public Photon.Deterministic.FP OffsetY;
    /// <summary>
    /// QBoolean is Quantum's simulation boolean type and is copied as is, like IsSpike.
    /// </summary>
    public Quantum.QBoolean CanBreak;
    public Photon.Deterministic.FPVector3 MoveAmount;
    public Quantum.QBoolean IsSpike;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.MovingBlock();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.MovingBlock>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Assignment order has no effect here, since each line writes a distinct field from a
    /// prototype value and none reads another.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.MovingBlock result, in PrototypeMaterializationContext context) {
      result.CanBreak = CanBreak;
      result.ColorID = ColorID;
      result.IsSpike = IsSpike;
      result.MoveAmount = MoveAmount;
      result.OffsetY = OffsetY;
      result.State = State;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.MovingBlock result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
