namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TriggerSphereShape" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TriggerSphereShape))]
  public sealed unsafe partial class TriggerSphereShape_Prototype : ComponentPrototype<global::Quantum.TriggerSphereShape> {
    /// <inheritdoc cref="Quantum.TriggerSphereShape.Center" />
    public FPVector2 Center;
    /// <inheritdoc cref="Quantum.TriggerSphereShape.Radius" />
    public FP Radius;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TriggerSphereShape result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start: zero center and zero radius.
      global::Quantum.TriggerSphereShape component = default;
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
    public void Materialize(Frame frame, ref global::Quantum.TriggerSphereShape result, in PrototypeMaterializationContext context) {
      result.Center = this.Center;
      // Copied verbatim. A zero or negative radius is not rejected here.
      result.Radius = this.Radius;
      // Runs after center and radius are set.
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
