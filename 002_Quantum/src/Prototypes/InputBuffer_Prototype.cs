/*
 * Holds editor-side input buffer data and fills the runtime InputBuffer component from it. Unlike
 * the other prototypes here, Materialize writes each history entry into the runtime buffer through
 * a pointer and skips nested prototypes that are null instead of calling them unconditionally.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(InputBuffer))]
  [Serializable]
  public unsafe sealed partial class InputBuffer_Prototype : ComponentPrototype<InputBuffer>
{
    public MapEntityId Entity;
    public QBoolean Active;
    [Inspector.HideInInspector]
    public Int32 LastHistoryElementIndex;
    [Inspector.HideInInspector]
    [Inspector.ArrayLength(60)]
    public InputValue_Prototype[] BufferHistory = new InputValue_Prototype[60];
    [Inspector.HideInInspector]
    public Int32 BufferHistorySize;
    [Inspector.HideInInspector]
    public InputFlag_Prototype PreviousInput;
    [Inspector.HideInInspector]
    public FP PreviousLeftStickX;
    [Inspector.HideInInspector]
    public FP PreviousLeftStickY;
    [Inspector.HideInInspector]
    public InputFlag_Prototype CurrentInput;
    [Inspector.HideInInspector]
    public FP CurrentLeftStickX;
    [Inspector.HideInInspector]
    public FP CurrentLeftStickY;
    [Inspector.HideInInspector]
    public AssetRefInputCheck_Behaviour CurrentInputCheckbehaviour;
    [Inspector.HideInInspector]
    public ButtonTimersContainer_Prototype ButtonTimersContainer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new InputBuffer();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref InputBuffer result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(Entity, context, out result.Entity);
      result.Active = Active;
      result.LastHistoryElementIndex = LastHistoryElementIndex;
      for (Int32 i = 0; i < BufferHistory.Length; ++i) {
        // A null entry is skipped, leaving that slot as it was in result; otherwise the entry
        // materializes directly into the slot obtained from GetPointer, so no copy back is needed.
        BufferHistory[i]?.Materialize(frame, ref *result.BufferHistory.GetPointer(i), in context);
      }
      result.BufferHistorySize = BufferHistorySize;
      // PreviousInput and CurrentInput are assigned from InputFlag_Prototype without an explicit
      // cast, unlike the enum fields in the other prototypes.
      result.PreviousInput = PreviousInput;
      result.PreviousLeftStickX = PreviousLeftStickX;
      result.PreviousLeftStickY = PreviousLeftStickY;
      result.CurrentInput = CurrentInput;
      result.CurrentLeftStickX = CurrentLeftStickX;
      result.CurrentLeftStickY = CurrentLeftStickY;
      result.CurrentInputCheckbehaviour = CurrentInputCheckbehaviour;
      // A null ButtonTimersContainer leaves the runtime container untouched rather than throwing.
      ButtonTimersContainer?.Materialize(frame, ref result.ButtonTimersContainer, in context);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
