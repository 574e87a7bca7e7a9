namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.Teams" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.Teams))]
  public sealed unsafe partial class Teams_Prototype : ComponentPrototype<global::Quantum.Teams> {
    /// <inheritdoc cref="Quantum.Teams.TeamIndex" />
    public Int32 TeamIndex;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.Teams result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Starts from default so any field not set below is zero, false or a null handle.
      global::Quantum.Teams component = default;
      Materialize((Frame)f, ref component, in context);
      // True only when Set reports a fresh add. Any other SetResult returns false, even though Set
      // has already run.
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.Teams result, in PrototypeMaterializationContext context) {
      // Copied as is. No range check is done on the index here.
      result.TeamIndex = this.TeamIndex;
      // Runs after the copy, so it can adjust or validate TeamIndex.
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
