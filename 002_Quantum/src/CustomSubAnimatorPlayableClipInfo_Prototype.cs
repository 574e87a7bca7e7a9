/*
 * Wraps a single CustomAnimatorPlayableClipInfo_Prototype and materializes it into the struct's
 * ClipInfo field.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CustomSubAnimatorPlayableClipInfo))]
    public sealed class CustomSubAnimatorPlayableClipInfo_Prototype : StructPrototype {
      public CustomAnimatorPlayableClipInfo_Prototype ClipInfo;
      /// <summary>
      /// Delegates by ref into result.ClipInfo, so a null ClipInfo throws NullReferenceException.
      /// </summary>
      public void Materialize(Frame frame, ref CustomSubAnimatorPlayableClipInfo result, in PrototypeMaterializationContext context) {
        this.ClipInfo.Materialize(frame, ref result.ClipInfo, in context);
      }
    }
  }
}
