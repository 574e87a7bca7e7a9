/*
 * Turns the editor-side GameTimeManager settings into the runtime component: game speed and paused
 * flag are copied, and the speed modifier array becomes a frame-allocated list.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(GameTimeManager))]
  [Serializable]
  public unsafe sealed class GameTimeManager_Prototype : ComponentPrototype<GameTimeManager>
{
    public FP GameSpeed;
    public QBoolean Paused;
    [Inspector.DynamicCollection]
    public RuntimeGameSpeedModifier_Prototype[] SpeedModifiers = new RuntimeGameSpeedModifier_Prototype[0];
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new GameTimeManager();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref GameTimeManager result, in PrototypeMaterializationContext context) {
      result.GameSpeed = this.GameSpeed;
      result.Paused = this.Paused;
      // An empty modifier array leaves the list handle default and returns early, so no frame
      // memory is allocated.
      if ((SpeedModifiers.Length == 0)) {
        result.SpeedModifiers = default;
        return;
      }
      {
        // Each modifier prototype is materialized into a default item and appended in array order,
        // so index 0 of the array becomes index 0 of the list.
        var list = frame.AllocateList<RuntimeGameSpeedModifier>(result.SpeedModifiers, SpeedModifiers.Length);
        for (int i = 0; i < SpeedModifiers.Length; i++) {
          RuntimeGameSpeedModifier item = default;
          SpeedModifiers[i].Materialize(frame, ref item, in context);
          list.Add(item);
        }
        result.SpeedModifiers = list;
        return;
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
