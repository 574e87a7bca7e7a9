namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.VisibilityTarget" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.VisibilityTarget))]
  public sealed unsafe partial class VisibilityTarget_Prototype : ComponentPrototype<global::Quantum.VisibilityTarget> {
    /// <inheritdoc cref="Quantum.VisibilityTarget.Entity" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.VisibilityTarget.Visible" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public QBoolean Visible;
    /// <inheritdoc cref="Quantum.VisibilityTarget.BoundsInitialized" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public QBoolean BoundsInitialized;
    /// <inheritdoc cref="Quantum.VisibilityTarget.Bounds" />
    public SimpleAABB_Prototype Bounds;
    /// <inheritdoc cref="Quantum.VisibilityTarget.UseTriggerAsBounds" />
    public QBoolean UseTriggerAsBounds;
    /// <inheritdoc cref="Quantum.VisibilityTarget.AlterStateMachine" />
    public QBoolean AlterStateMachine;
    /// <inheritdoc cref="Quantum.VisibilityTarget.StateMachineUpdateCooldown" />
    public Int32 StateMachineUpdateCooldown;
    /// <inheritdoc cref="Quantum.VisibilityTarget.AlterPhysicsBody" />
    public QBoolean AlterPhysicsBody;
    /// <inheritdoc cref="Quantum.VisibilityTarget.AlterKinematicBody" />
    public QBoolean AlterKinematicBody;
    /// <inheritdoc cref="Quantum.VisibilityTarget.AlterTrigger" />
    public QBoolean AlterTrigger;
    /// <inheritdoc cref="Quantum.VisibilityTarget.AlterCombat" />
    public QBoolean AlterCombat;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.VisibilityTarget result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start, so all Alter flags and Visible begin false.
      global::Quantum.VisibilityTarget component = default;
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
    public void Materialize(Frame frame, ref global::Quantum.VisibilityTarget result, in PrototypeMaterializationContext context) {
      result.AlterCombat = this.AlterCombat;
      result.AlterKinematicBody = this.AlterKinematicBody;
      result.AlterPhysicsBody = this.AlterPhysicsBody;
      result.AlterStateMachine = this.AlterStateMachine;
      result.AlterTrigger = this.AlterTrigger;
      // Bounds materialize in place by ref. BoundsInitialized is copied separately and is not
      // derived from them here.
      this.Bounds.Materialize(frame, ref result.Bounds, in context);
      result.BoundsInitialized = this.BoundsInitialized;
      // Resolves the map entity reference through the context's map entity lookup.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // An Int32 copied verbatim. A negative value is not rejected here.
      result.StateMachineUpdateCooldown = this.StateMachineUpdateCooldown;
      result.UseTriggerAsBounds = this.UseTriggerAsBounds;
      result.Visible = this.Visible;
      // Runs last and can override any copied flag.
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
