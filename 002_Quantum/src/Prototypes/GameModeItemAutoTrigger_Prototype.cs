/*
 * Editor data for the GameModeItemAutoTrigger component: AddToEntity creates an instance, fills it
 * through Materialize and sets it on the entity, while Materialize resolves the map entity id and
 * copies the ItemToUse string unchanged.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(GameModeItemAutoTrigger))]
  [Serializable]
  public unsafe sealed class GameModeItemAutoTrigger_Prototype : ComponentPrototype<GameModeItemAutoTrigger>
{
    [Inspector.HideInInspector]
    public MapEntityId Entity;
    public QString64 ItemToUse;
    /// <summary>
    /// Returns true only when Set reports the component as newly added.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new GameModeItemAutoTrigger();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref GameModeItemAutoTrigger result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(Entity, context, out result.Entity);
      result.ItemToUse = this.ItemToUse;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
