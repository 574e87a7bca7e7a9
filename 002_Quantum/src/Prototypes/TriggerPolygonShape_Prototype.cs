namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TriggerPolygonShape" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TriggerPolygonShape))]
  public sealed unsafe partial class TriggerPolygonShape_Prototype : ComponentPrototype<global::Quantum.TriggerPolygonShape> {
    /// <inheritdoc cref="Quantum.TriggerPolygonShape.PolygonVertices" />
    /// <remarks>
    /// Available attributes are:
    /// - DynamicCollection
    /// </remarks>
    [DynamicCollectionAttribute]
    public FPVector2[] PolygonVertices = new FPVector2[0];
    /// <inheritdoc cref="Quantum.TriggerPolygonShape.Center" />
    /// <remarks>
    /// Available attributes are:
    /// - HideInInspector
    /// </remarks>
    [HideInInspector]
    public FPVector2 Center;
    /// <summary>
    /// Optional hook. If nothing implements it, C# drops the call.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TriggerPolygonShape result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Adds the prototype to an entity.
    /// </summary>
    /// <param name="f">The quantum frame.</param>
    /// <param name="entity">The entity.</param>
    /// <param name="context">The materialization context.</param>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // Default start: zero center, no list.
      global::Quantum.TriggerPolygonShape component = default;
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
    public void Materialize(Frame frame, ref global::Quantum.TriggerPolygonShape result, in PrototypeMaterializationContext context) {
      // Center is copied, not computed from the vertices here.
      result.Center = this.Center;
      // With zero vertices no list is allocated, and the handle stays default.
      if (this.PolygonVertices.Length > 0) {
        // Frame-allocated list sized to the vertex count. Vertex order is kept, which matters for
        // polygon winding.
        var __list = frame.AllocateList(out Quantum.Collections.QListPtr<FPVector2> __PolygonVertices, this.PolygonVertices.Length); result.PolygonVertices = __PolygonVertices;
        for (Int32 i = 0; i < this.PolygonVertices.Length; i++) {
          global::Photon.Deterministic.FPVector2 PolygonVertices = default;
          PolygonVertices = this.PolygonVertices[i];
          __list.Add(PolygonVertices);
        }
      } else {
        // An empty polygon leaves a default list handle.
        result.PolygonVertices = default;
      }
      // Runs last and can derive Center from the filled vertex list.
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
