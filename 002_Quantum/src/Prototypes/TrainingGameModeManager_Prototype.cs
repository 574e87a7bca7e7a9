namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TrainingGameModeManager" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TrainingGameModeManager))]
  public sealed unsafe partial class TrainingGameModeManager_Prototype : ComponentPrototype<global::Quantum.TrainingGameModeManager> {
    /// <inheritdoc cref="Quantum.TrainingGameModeManager.StartedFirstLap" />
    public QBoolean StartedFirstLap;
    /// <inheritdoc cref="Quantum.TrainingGameModeManager.HighestLap" />
    public Int32 HighestLap;
    /// <inheritdoc cref="Quantum.TrainingGameModeManager.LapTime" />
    public FP LapTime;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TrainingGameModeManager result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start: lap count zero, lap time zero, flag false.
      global::Quantum.TrainingGameModeManager component = default;
      Materialize((Frame)f, ref component, in context);
      // True only when Set newly added the component.
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.TrainingGameModeManager result, in PrototypeMaterializationContext context) {
      // Copied verbatim. Negative laps are not rejected here.
      result.HighestLap = this.HighestLap;
      result.LapTime = this.LapTime;
      result.StartedFirstLap = this.StartedFirstLap;
      // Runs after all fields are set, so it can override the designer values.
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
