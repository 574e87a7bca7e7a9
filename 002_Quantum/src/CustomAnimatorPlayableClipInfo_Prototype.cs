/*
 * Describes one playing clip as plain data: index, time, weights, speed, group data and loop
 * range. As a StructPrototype it is never added to an entity by itself. Owners call its
 * Materialize by ref to fill the matching struct inside their own component.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CustomAnimatorPlayableClipInfo))]
    public sealed class CustomAnimatorPlayableClipInfo_Prototype : StructPrototype {
      public Int32                         ClipIndex;
      public FP                                       Time;
      public FP                                       RuntimeWeight;
      public FP                                       Speed;
      public QBoolean TriggeredEndEvent;
      public Int32 GroupHash;
      public StateGroupExecutionMode_Prototype GroupExecutionMode;
      public FP StartTime;
      public FP EndTime;
      public QBoolean IsLooping;
      public FP Weight;
      /// <summary>
      /// Copies every field one to one. The order is alphabetical and has no effect, because no
      /// assignment reads another field.
      /// </summary>
      public void Materialize(Frame frame, ref CustomAnimatorPlayableClipInfo result, in PrototypeMaterializationContext context) {
        result.ClipIndex = this.ClipIndex;
        result.EndTime = this.EndTime;
        // An explicit enum cast that keeps the underlying numeric value, so the prototype and
        // runtime enums must declare the same values.
        result.GroupExecutionMode = (StateGroupExecutionMode)this.GroupExecutionMode;
        result.GroupHash = this.GroupHash;
        result.IsLooping = this.IsLooping;
        result.RuntimeWeight = this.RuntimeWeight;
        result.Speed = this.Speed;
        result.StartTime = this.StartTime;
        result.Time = this.Time;
        result.TriggeredEndEvent = this.TriggeredEndEvent;
        result.Weight = this.Weight;
      }
    }
  }
}
