/*
 * Component holding an animation trigger string and a stage execution mode. PlayAnimation raises a
 * PlayNonDeterministicAnimation event carrying that trigger and the given entity.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.FramePrinter;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct NonDeterministicAnimation : Quantum.IComponent {
    [FieldOffset(4)]
    public QString128 AnimationTrigger;
    [FieldOffset(0)]
    public StageExecutionMode ExecutionMode;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 863;
        hashCode = hashCode * 31 + AnimationTrigger.GetHashCode();
        hashCode = hashCode * 31 + (Int32) ExecutionMode;
        return hashCode;
      }
    }
    /// <summary>
    /// ExecutionMode is not read here; the event carries only the trigger and the entity.
    /// </summary>
    public void PlayAnimation(Frame frame, EntityRef entityRef) {
      frame.Events.PlayNonDeterministicAnimation(AnimationTrigger, entityRef);
    }
  }
}
