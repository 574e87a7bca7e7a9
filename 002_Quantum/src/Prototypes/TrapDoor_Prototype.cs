namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TrapDoor" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TrapDoor))]
  public sealed unsafe partial class TrapDoor_Prototype : ComponentPrototype<global::Quantum.TrapDoor> {
    /// <inheritdoc cref="Quantum.TrapDoor.Entity" />
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.TrapDoor.SwitchIDToReact" />
    public QString64 SwitchIDToReact;
    /// <inheritdoc cref="Quantum.TrapDoor.SwitchIDToReactHash" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public Int32 SwitchIDToReactHash;
    /// <inheritdoc cref="Quantum.TrapDoor.IsOn" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public QBoolean IsOn;
    /// <inheritdoc cref="Quantum.TrapDoor.OffRotation" />
    public FP OffRotation;
    /// <inheritdoc cref="Quantum.TrapDoor.OnRotation" />
    public FP OnRotation;
    /// <inheritdoc cref="Quantum.TrapDoor.RotationSpeed" />
    public FP RotationSpeed;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TrapDoor result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start, so an unresolved entity stays a default EntityRef unless FindMapEntity
      // writes one.
      global::Quantum.TrapDoor component = default;
      Materialize((Frame)f, ref component, in context);
      // False means Set did not report a fresh add.
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.TrapDoor result, in PrototypeMaterializationContext context) {
      // Turns the editor-side MapEntityId into a runtime EntityRef through the context's map
      // entity lookup.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.IsOn = this.IsOn;
      result.OffRotation = this.OffRotation;
      result.OnRotation = this.OnRotation;
      result.RotationSpeed = this.RotationSpeed;
      // The string and its hash are copied separately. The hash is not recomputed from the string
      // here, so both must be kept consistent wherever they are set.
      result.SwitchIDToReact = this.SwitchIDToReact;
      result.SwitchIDToReactHash = this.SwitchIDToReactHash;
      // Runs last, so it can derive or fix the hash from the materialized string.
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
