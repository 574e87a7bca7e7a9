/*
 * Attaches a ContinuousRotation component holding an active flag, an initial rotation and a
 * rotation speed, all copied unchanged. AddToEntity returns true only when Set reports
 * ComponentAdded.
 */
using Photon.Deterministic;
using Quantum.Core;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.ContinuousRotation))]
    public sealed class ContinuousRotation_Prototype : ComponentPrototype<ContinuousRotation> {
      public QBoolean Active;
      public FP       InitialRotation;
      public FP       RotationSpeed;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        ContinuousRotation component = new ContinuousRotation();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// A straight field copy: no map entity is resolved and nothing is allocated, so the frame
      /// and context go unused.
      /// </summary>
      public void Materialize(Frame frame, ref ContinuousRotation result, in PrototypeMaterializationContext context) {
        result.Active = this.Active;
        result.InitialRotation = this.InitialRotation;
        result.RotationSpeed = this.RotationSpeed;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
