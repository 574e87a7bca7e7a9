namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.VisibilitySource" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.VisibilitySource))]
  public sealed unsafe partial class VisibilitySource_Prototype : ComponentPrototype<global::Quantum.VisibilitySource> {
    /// <inheritdoc cref="Quantum.VisibilitySource.Entity" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.VisibilitySource.Active" />
    public QBoolean Active;
    /// <inheritdoc cref="Quantum.VisibilitySource.Bounds" />
    public SimpleAABB_Prototype Bounds;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.VisibilitySource result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start for bounds, entity and flag.
      global::Quantum.VisibilitySource component = default;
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
    public void Materialize(Frame frame, ref global::Quantum.VisibilitySource result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      // The nested AABB materializes straight into the component's field by ref, with no
      // intermediate copy.
      this.Bounds.Materialize(frame, ref result.Bounds, in context);
      // Resolves the map entity reference through the context's map entity lookup.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // Runs last and sees the bounds already filled.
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
