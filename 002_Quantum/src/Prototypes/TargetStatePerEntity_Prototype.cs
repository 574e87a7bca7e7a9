namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Inspector;
  using FrameBase = Quantum.Core.FrameBase;
  /// <inheritdoc cref="Quantum.TargetStatePerEntity" />
  [Serializable]
  [PrototypeAttribute(typeof(global::Quantum.TargetStatePerEntity))]
  public sealed unsafe partial class TargetStatePerEntity_Prototype : StructPrototype {
    /// <inheritdoc cref="Quantum.TargetStatePerEntity.EntityType" />
    public GameEntityType_Prototype EntityType;
    /// <summary>
    /// The editor limits this string to 62 bytes, while the runtime field is a QString64 filled
    /// with a capacity of 64. Keep the two limits in step if either changes.
    /// </summary>
    [MaxStringByteCountAttribute(62, "Unicode")]
    /// <inheritdoc cref="Quantum.TargetStatePerEntity.TargetState" />
    public string TargetState;
    /// <summary>
    /// Optional hook. If no other part of the partial class implements it, C# removes the call
    /// entirely.
    /// </summary>
    partial void MaterializeUser(Frame frame, ref global::Quantum.TargetStatePerEntity result, in PrototypeMaterializationContext context);
    /// <summary>
    /// Materializes the prototype.
    /// Loads native collections and assigns asset references.
    /// </summary>
    /// <param name="frame">The quantum frame.</param>
    /// <param name="result">The instance of the materialized prototype.</param>
    /// <param name="context">The materialization context.</param>
    public void Materialize(Frame frame, ref global::Quantum.TargetStatePerEntity result, in PrototypeMaterializationContext context) {
      // A direct cast, so both enums must keep the same underlying values in the same order.
      result.EntityType = (global::Quantum.GameEntityType)this.EntityType;
      // Converts the editor string into the fixed-size runtime string. The 64 must match the
      // QString64 type.
      PrototypeValidator.AssignQString<global::Quantum.QString64>(this.TargetState, 64, in context, out result.TargetState);
      // Runs last, so the hook sees every generated field already set and can override any of
      // them.
      this.MaterializeUser(frame, ref result, in context);
    }
  }
}
