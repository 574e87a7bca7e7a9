/*
 * When a runner enters this entity's trigger and the entity also has an ItemBox, raises
 * OnPickupItem with the runner's equipped item ID, its remaining uses and false as the third
 * argument. It only raises the event and writes no component data.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public class NotifyItemRefresh_Behaviour : Quantum.StateBehaviour
  {
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      Trigger* triggerData;
      if (!EntityUtils.TryGetTrigger(frame, targetEntityData.Entity, out triggerData))
      {
        return;
      }

      SpeedRunnersCharacter* speedRunnersCharacterData;
      ItemBox* itemBoxData;
      // TriggerEnterEntity must be set and be a runner. The ItemBox lookup is on the trigger owner
      // itself, not on the entering character.
      if (triggerData->TriggerEnterEntity != EntityRef.None &&
          EntityUtils.TryGetSpeedRunnersCharacter(frame, triggerData->TriggerEnterEntity,
            out speedRunnersCharacterData) &&
          EntityUtils.TryGetItemBox(frame, targetEntityData.Entity, out itemBoxData))
      {
        frame.Events.OnPickupItem(triggerData->TriggerEnterEntity, speedRunnersCharacterData->EquipedItemID, false,
          speedRunnersCharacterData->ItemUses);
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData,
      int currentFrame)
    {
    }
  }
}
