/*
 * Builds a ForceField component from nine authored values, four of them hidden from the inspector.
 * Materialize copies them one to one, so the hidden OldState, CurrentForce, ForceTarget and
 * SwitchTimer enter the simulation with whatever serialized values they carry, zero if never set.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.ForceField))]
  public sealed unsafe class ForceField_Prototype : ComponentPrototype<Quantum.ForceField> {
    public Int32 Mode;
    [HideInInspector()]
    public Int32 OldState;
    public Int32 Randomize;
    public Photon.Deterministic.FP ForceAmount;
    [HideInInspector()]
    public Photon.Deterministic.FP CurrentForce;
    [HideInInspector()]
    public Photon.Deterministic.FP ForceTarget;
    /// <summary>
    /// Copied independently of MaxSwitchTime, with no ordering check between the two.
    /// </summary>
    public Photon.Deterministic.FP MinSwitchTime;
    public Photon.Deterministic.FP MaxSwitchTime;
    [HideInInspector()]
    public Photon.Deterministic.FP SwitchTimer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.ForceField();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Reads the stored ForceField, passes it by ref to the empty overload and sets it back, so the
    /// component keeps its values; the return is true only if Set reports ComponentAdded.
    /// </summary>
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.ForceField>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.ForceField result, in PrototypeMaterializationContext context) {
      result.CurrentForce = CurrentForce;
      result.ForceAmount = ForceAmount;
      result.ForceTarget = ForceTarget;
      result.MaxSwitchTime = MaxSwitchTime;
      result.MinSwitchTime = MinSwitchTime;
      result.Mode = Mode;
      result.OldState = OldState;
      result.Randomize = Randomize;
      result.SwitchTimer = SwitchTimer;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.ForceField result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
