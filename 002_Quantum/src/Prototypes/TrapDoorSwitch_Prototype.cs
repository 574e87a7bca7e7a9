namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TrapDoorSwitch" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TrapDoorSwitch))]
  public sealed unsafe partial class TrapDoorSwitch_Prototype : ComponentPrototype<global::Quantum.TrapDoorSwitch> {
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.Entity" />
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.IsOn" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public QBoolean IsOn;
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.SwitchID" />
    public QString64 SwitchID;
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.SwitchIDHash" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public Int32 SwitchIDHash;
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.ActivationMode" />
    public TrapDoorSwitchActivationMode_Prototype ActivationMode;
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.FramesToDeactivate" />
    public FP FramesToDeactivate;
    /// <inheritdoc cref="Quantum.TrapDoorSwitch.RuntimeFramesToDeactivate" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public FP RuntimeFramesToDeactivate;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TrapDoorSwitch result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start for every field not written below.
      global::Quantum.TrapDoorSwitch component = default;
      Materialize((Frame)f, ref component, in context);
      // True only on a fresh add.
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.TrapDoorSwitch result, in PrototypeMaterializationContext context) {
      // A direct enum cast, so both enums must share underlying values.
      result.ActivationMode = (global::Quantum.TrapDoorSwitchActivationMode)this.ActivationMode;
      // Resolves the map entity reference through the context's map entity lookup.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // Both frame counters are FP and copied verbatim. The runtime counter is not reset to the
      // configured value here.
      result.FramesToDeactivate = this.FramesToDeactivate;
      result.IsOn = this.IsOn;
      result.RuntimeFramesToDeactivate = this.RuntimeFramesToDeactivate;
      result.SwitchID = this.SwitchID;
      // Copied as is and not recomputed from SwitchID. It must agree with the TrapDoor's
      // SwitchIDToReactHash wherever those are compared.
      result.SwitchIDHash = this.SwitchIDHash;
      // Runs last and sees all fields already set.
      this.MaterializeUser(frame, ref result, in context);
    }
    /// <summary>
    /// The dispatch function.
    /// </summary>
    /// <param name="visitor">The prototype dispatcher.</param>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
