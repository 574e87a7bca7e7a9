namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.VisualShake" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.VisualShake))]
  public sealed unsafe partial class VisualShake_Prototype : ComponentPrototype<global::Quantum.VisualShake> {
    /// <inheritdoc cref="Quantum.VisualShake.Entity" />
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.VisualShake.ShakeFrames" />
    public FP ShakeFrames;
    /// <inheritdoc cref="Quantum.VisualShake.ShakePower" />
    public FP ShakePower;
    /// <inheritdoc cref="Quantum.VisualShake.ShakeHorizontally" />
    public QBoolean ShakeHorizontally;
    /// <inheritdoc cref="Quantum.VisualShake.ShakeVertically" />
    public QBoolean ShakeVertically;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.VisualShake result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start: zero frames, zero power, no axes.
      global::Quantum.VisualShake component = default;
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
    public void Materialize(Frame frame, ref global::Quantum.VisualShake result, in PrototypeMaterializationContext context) {
      // Resolves the map entity reference through the context's map entity lookup.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // Frames and power are FP for determinism and copied without clamping.
      result.ShakeFrames = this.ShakeFrames;
      result.ShakeHorizontally = this.ShakeHorizontally;
      result.ShakePower = this.ShakePower;
      result.ShakeVertically = this.ShakeVertically;
      // Runs last, after every field is set.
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
