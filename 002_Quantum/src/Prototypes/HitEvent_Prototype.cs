/*
 * Materializes a HitEvent: the hit type prototype is cast to its runtime enum and the player
 * owner's map entity id is resolved to a runtime entity reference.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(HitEvent))]
  [Serializable]
  public unsafe sealed class HitEvent_Prototype : StructPrototype
{
    public HitType_Prototype HitType;
    public MapEntityId PlayerOwner;
    public void Materialize(Frame frame, ref HitEvent result, in PrototypeMaterializationContext context) {
      result.HitType = (HitType)this.HitType;
      PrototypeValidator.FindMapEntity(PlayerOwner, context, out result.PlayerOwner);
    }
  }
}
#pragma warning restore 1591
