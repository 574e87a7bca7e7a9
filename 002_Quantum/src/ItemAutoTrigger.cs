/*
 * Uses a named pickup item on its own entity every UseFramesInterval frames. Init turns off the
 * entity's physics body if it has one, stores the entity and starts the countdown at the interval.
 * Update advances the countdown through FrameCountUtils. On the update where it completes, Update
 * resolves ItemToUse by its string hash, calls Use on Entity and restarts the countdown.
 */
namespace Quantum {
  using Photon.Deterministic;
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

#pragma warning disable 0109
  [StructLayoutAttribute(LayoutKind.Explicit)]
  public struct ItemAutoTrigger : Quantum.IComponent {
#pragma warning restore 0109
    [FieldOffset(8)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public EntityRef Entity;
    [FieldOffset(24)]
    public QString64 ItemToUse;
    [FieldOffset(16)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public FP RemainingFramesToUseItem;
    [FieldOffset(0)]
    public Int32 UseFramesInterval;

    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 797;
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + ItemToUse.GetHashCode();
        hash = hash * 31 + RemainingFramesToUseItem.GetHashCode();
        hash = hash * 31 + UseFramesInterval.GetHashCode();
        return hash;
      }
    }

    public unsafe void Init(Frame frame, EntityRef entity) {
      if (EntityUtils.TryGetPhysicsBody(frame, entity, out var physicsBody)) {
        physicsBody->Active = false;
      }

      Entity               = entity;
      RemainingFramesToUseItem = UseFramesInterval;
    }
    
    public void Update(Frame frame) {
      if (!FrameCountUtils.IsFrameCountDownComplete(RemainingFramesToUseItem)) {
        RemainingFramesToUseItem = FrameCountUtils.UpdateFrameCountdown(frame, RemainingFramesToUseItem);
        
        if (FrameCountUtils.IsFrameCountDownComplete(RemainingFramesToUseItem)) {

          var itemToUse = frame.SimulationConfig.GetPickupItemUsageData(frame, HashString.StringToHash((String)ItemToUse, 0));
          // After a failed lookup the countdown stays complete, so later Update calls skip the
          // whole block and the item is never tried again.
          if (itemToUse == null) {
            Log.Error("[ERROR IN ITEM AUTO TRIGGER] - The specified item has not been found");
            return;
          }
          
          itemToUse.Use(frame, Entity);
          
          RemainingFramesToUseItem = UseFramesInterval;
        }
      }
    }
  }
}
