/*
 * Holds editor data for the InitialWaitTimer component; AddToEntity creates the component,
 * Materialize copies the remaining frame count and casts the state prototype to its runtime enum,
 * and the result is set on the entity.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(InitialWaitTimer))]
  [Serializable]
  public unsafe sealed class InitialWaitTimer_Prototype : ComponentPrototype<InitialWaitTimer>
{
    public InitialWaitTimerState_Prototype State;
    public FP RemainingTimerFrames;
    /// <summary>
    /// Returns true only when Set reports the component as newly added.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new InitialWaitTimer();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref InitialWaitTimer result, in PrototypeMaterializationContext context) {
      result.RemainingTimerFrames = this.RemainingTimerFrames;
      result.State = (InitialWaitTimerState)this.State;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
