namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.Trigger" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.Trigger))]
  public sealed unsafe partial class Trigger_Prototype : ComponentPrototype<global::Quantum.Trigger> {
    /// <inheritdoc cref="Quantum.Trigger.BodiesInTrigger" />
    /// <remarks>
    /// Available attributes are:
    /// - DynamicCollection
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    [DynamicCollectionAttribute]
    public MapEntityId[] BodiesInTrigger = new MapEntityId[0];
    /// <inheritdoc cref="Quantum.Trigger.Active" />
    public QBoolean Active;
    /// <inheritdoc cref="Quantum.Trigger.Entity" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.Trigger.TriggerEnterEntity" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public MapEntityId TriggerEnterEntity;
    /// <inheritdoc cref="Quantum.Trigger.TriggerExitEntity" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public MapEntityId TriggerExitEntity;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.Trigger result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start, so the list handle and entity refs begin empty.
      global::Quantum.Trigger component = default;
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
    public void Materialize(Frame frame, ref global::Quantum.Trigger result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      // An empty array allocates nothing, and the list handle stays default. Runtime code must
      // accept an unallocated list.
      if (this.BodiesInTrigger.Length > 0) {
        // The list is allocated from the frame with capacity equal to the array length, for
        // example 3 ids give capacity 3.
        var __list = frame.AllocateList(out Quantum.Collections.QListPtr<EntityRef> __BodiesInTrigger, this.BodiesInTrigger.Length); result.BodiesInTrigger = __BodiesInTrigger;
        for (Int32 i = 0; i < this.BodiesInTrigger.Length; i++) {
          global::Quantum.EntityRef BodiesInTrigger = default;
          // Each map id is resolved separately. Order in the runtime list follows the editor
          // array.
          PrototypeValidator.FindMapEntity(this.BodiesInTrigger[i], context, out BodiesInTrigger);
          __list.Add(BodiesInTrigger);
        }
      } else {
        // Explicitly written so an empty trigger never holds a list handle.
        result.BodiesInTrigger = default;
      }
      // The entity references are resolved after the list. They do not depend on it.
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
      PrototypeValidator.FindMapEntity(this.TriggerEnterEntity, context, out result.TriggerEnterEntity);
      PrototypeValidator.FindMapEntity(this.TriggerExitEntity, context, out result.TriggerExitEntity);
      // Runs last, after the list is allocated and filled.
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
