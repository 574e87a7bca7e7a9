/*
 * Fills the GoldenHook runtime component from editor data: the hook's own Entity and its
 * TargetEntity are resolved to runtime entity references through the materialization context,
 * while the hooked flag, last direction and the two fixed-point frame counters are copied
 * unchanged.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(GoldenHook))]
  [Serializable]
  public unsafe sealed class GoldenHook_Prototype : ComponentPrototype<GoldenHook>
{
    public MapEntityId Entity;
    public QBoolean Hooked;
    public FPVector2 LastDirection;
    public MapEntityId TargetEntity;
    public FP FramesWithoutTarget;
    public FP PullFramesCountdown;
    /// <summary>
    /// Set is always called; the result is true only when it reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new GoldenHook();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref GoldenHook result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(Entity, context, out result.Entity);
      result.FramesWithoutTarget = this.FramesWithoutTarget;
      result.Hooked = this.Hooked;
      result.LastDirection = this.LastDirection;
      result.PullFramesCountdown = this.PullFramesCountdown;
      PrototypeValidator.FindMapEntity(TargetEntity, context, out result.TargetEntity);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
