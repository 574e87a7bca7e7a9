/*
 * Editor-side form of GameEntityReference: Materialize resolves the stored map entity id to a
 * runtime entity reference through the context and copies the output variable name unchanged.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(GameEntityReference))]
  [Serializable]
  public unsafe sealed class GameEntityReference_Prototype : StructPrototype
{
    public MapEntityId Entity;
    public QString64 OutputVariableID;
    public void Materialize(Frame frame, ref GameEntityReference result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(Entity, context, out result.Entity);
      result.OutputVariableID = this.OutputVariableID;
    }
  }
}
#pragma warning restore 1591
