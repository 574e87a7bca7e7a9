namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TournamentGameModeManager" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TournamentGameModeManager))]
  public sealed unsafe partial class TournamentGameModeManager_Prototype : ComponentPrototype<global::Quantum.TournamentGameModeManager> {
    /// <inheritdoc cref="Quantum.TournamentGameModeManager.CurrentRocketsTimer" />
    public FP CurrentRocketsTimer;
    /// <inheritdoc cref="Quantum.TournamentGameModeManager.RocketsWarningTimer" />
    public FP RocketsWarningTimer;
    /// <inheritdoc cref="Quantum.TournamentGameModeManager.ItemSpawnCooldown" />
    public FP ItemSpawnCooldown;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TournamentGameModeManager result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start, so unset fields are zero.
      global::Quantum.TournamentGameModeManager component = default;
      Materialize((Frame)f, ref component, in context);
      // Returns false whenever Set reports anything other than ComponentAdded.
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.TournamentGameModeManager result, in PrototypeMaterializationContext context) {
      // The timers are FP, not float, so values stay bit-identical across peers. They are copied
      // verbatim with no clamping.
      result.CurrentRocketsTimer = this.CurrentRocketsTimer;
      result.ItemSpawnCooldown = this.ItemSpawnCooldown;
      result.RocketsWarningTimer = this.RocketsWarningTimer;
      // Runs last and sees all three timers already assigned.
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
