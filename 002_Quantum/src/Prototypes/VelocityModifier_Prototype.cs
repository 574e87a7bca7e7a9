/*
 * Turns editor-side velocity modifier settings into the runtime component and attaches it to an
 * entity. AddToEntity starts from a default struct, fills it through Materialize, and stores it
 * with Set. Materialize copies plain values, casts prototype enums to their runtime enums, and
 * resolves the map entity id through the context. It also allocates a frame list and materializes
 * each nested target-state prototype into it. The MaterializeUser hook runs last, so it sees a
 * fully filled result.
 */
namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.VelocityModifier" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.VelocityModifier))]
  public sealed unsafe partial class VelocityModifier_Prototype : ComponentPrototype<global::Quantum.VelocityModifier> {
    /// <inheritdoc cref="Quantum.VelocityModifier.TargetStatePerEntity" />
    /// <remarks>
    /// Available attributes are:
    /// - DynamicCollection
    /// </remarks>
    [DynamicCollectionAttribute]
    public TargetStatePerEntity_Prototype[] TargetStatePerEntity = new TargetStatePerEntity_Prototype[0];
    /// <inheritdoc cref="Quantum.VelocityModifier.Entity" />
    public MapEntityId Entity;
    /// <inheritdoc cref="Quantum.VelocityModifier.Active" />
    public QBoolean Active;
    /// <inheritdoc cref="Quantum.VelocityModifier.Type" />
    public VelocityType_Prototype Type;
    /// <inheritdoc cref="Quantum.VelocityModifier.OperationType" />
    public VelocityOperation_Prototype OperationType;
    /// <inheritdoc cref="Quantum.VelocityModifier.XVelocityModifier" />
    public FP XVelocityModifier;
    /// <inheritdoc cref="Quantum.VelocityModifier.YVelocityModifier" />
    public FP YVelocityModifier;
    /// <inheritdoc cref="Quantum.VelocityModifier.MaxYClamp" />
    public FP MaxYClamp;
    /// <inheritdoc cref="Quantum.VelocityModifier.ApplyXVelocityCondition" />
    public VelocityModifierCondition_Prototype ApplyXVelocityCondition;
    /// <inheritdoc cref="Quantum.VelocityModifier.ApplyYVelocityCondition" />
    public VelocityModifierCondition_Prototype ApplyYVelocityCondition;
    /// <inheritdoc cref="Quantum.VelocityModifier.ResetMovesetLimiter" />
    public QBoolean ResetMovesetLimiter;
    /// <inheritdoc cref="Quantum.VelocityModifier.ChangeState" />
    public QBoolean ChangeState;
    /// <summary>
    /// Without an implementing part, this hook has no body and its calls do nothing.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.VelocityModifier result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Starting from default means any field that Materialize does not write stays zeroed.
      global::Quantum.VelocityModifier component = default;
      Materialize((Frame)f, ref component, in context);
      // Returns false for any other SetResult, such as when the entity already had this component
      // and Set replaced it.
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.VelocityModifier result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.ApplyXVelocityCondition = (global::Quantum.VelocityModifierCondition)this.ApplyXVelocityCondition;
      result.ApplyYVelocityCondition = (global::Quantum.VelocityModifierCondition)this.ApplyYVelocityCondition;
      result.ChangeState = this.ChangeState;
      // Resolves the map-scoped id into an EntityRef through the context's lookup of entities
      // created from the same map.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.MaxYClamp = this.MaxYClamp;
      result.OperationType = (global::Quantum.VelocityOperation)this.OperationType;
      result.ResetMovesetLimiter = this.ResetMovesetLimiter;
      // An empty array leaves the list pointer at its default instead of allocating an empty list,
      // so readers see no list rather than a zero-length one.
      if (this.TargetStatePerEntity.Length > 0) {
        // The list's capacity equals the array length, and the pointer is stored in the result
        // before filling; items go through the returned list handle.
        var __list = frame.AllocateList(out Quantum.Collections.QListPtr<TargetStatePerEntity> __TargetStatePerEntity, this.TargetStatePerEntity.Length); result.TargetStatePerEntity = __TargetStatePerEntity;
        for (Int32 i = 0; i < this.TargetStatePerEntity.Length; i++) {
          global::Quantum.TargetStatePerEntity TargetStatePerEntity = default;
          // Each nested prototype fills a fresh default struct, including its string, which is
          // capped at 64 bytes. For example, three array entries become three list items in array
          // order.
          this.TargetStatePerEntity[i].Materialize(frame, ref TargetStatePerEntity, in context);
          __list.Add(TargetStatePerEntity);
        }
      } else {
        result.TargetStatePerEntity = default;
      }
      result.Type = (global::Quantum.VelocityType)this.Type;
      result.XVelocityModifier = this.XVelocityModifier;
      result.YVelocityModifier = this.YVelocityModifier;
      // Runs after every field, including the allocated list, has been assigned.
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
