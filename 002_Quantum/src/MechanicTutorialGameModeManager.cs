/*
 * Component holding a tutorial game mode's state: a section index with a completed flag, remaining
 * and total timers counted in frames, and a frame-heap list of goals reached through GoalsPtr. It
 * has no logic beyond hashing and pointer cleanup. When the component is removed, OnRemoved resets
 * the goals pointer.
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
  public unsafe struct MechanicTutorialGameModeManager : Quantum.IComponent {
    [FieldOffset(8)]
    [PtrQList(typeof(RuntimeMechanicTutorialGoal))]
    private Ptr GoalsPtr;
    [FieldOffset(16)]
    public FP RemainingTimerFrames;
    [FieldOffset(4)]
    public QBoolean SectionCompleted;
    [FieldOffset(0)]
    public Int32 SectionIndex;
    [FieldOffset(24)]
    public FP TotalTimerFrames;
    public QListPtr<RuntimeMechanicTutorialGoal> Goals { 
      get {
        return new QListPtr<RuntimeMechanicTutorialGoal>(GoalsPtr);
      }
      set {
        this.GoalsPtr = value.Ptr;
      }
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 839;
        hashCode = hashCode * 31 + GoalsPtr.GetHashCode();
        hashCode = hashCode * 31 + RemainingTimerFrames.GetHashCode();
        hashCode = hashCode * 31 + SectionCompleted.GetHashCode();
        hashCode = hashCode * 31 + SectionIndex.GetHashCode();
        hashCode = hashCode * 31 + TotalTimerFrames.GetHashCode();
        return hashCode;
      }
    }
    /// <summary>
    /// Resets only the stored pointer to default; the list contents are not touched, and every
    /// other field keeps its value.
    /// </summary>
    public void ClearPointers(Frame f, EntityRef entity) {
      GoalsPtr = default;
    }
    public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var component = (MechanicTutorialGameModeManager*) ptr;
      component->ClearPointers((Frame) frame, entity);
    }
  }
}
