/*
 * Keeps an entity's active status effects in a frame-heap list of runtime entries, and looks up
 * each entry's definition asset whenever it is used. Adding an effect first consults the shared
 * status effect data by name: an active blocking type rejects the effect, and listed types are
 * purged. An existing entry of the same type is then replaced and gets a reapply callback instead
 * of a second Apply. Update walks entries backwards so they can be removed in place, counting down
 * time-based ones and calling Remove when their countdown ends. Removal by name, origin or type,
 * and event notification, work on the same list, and GetValue reports a type's presence as 1 or 0.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum 
{
  [StructLayout(LayoutKind.Explicit)]
  public struct StatusEffectsHolder : IComponent {
    /// <summary>
    /// Entries are stored by value, and the list is allocated lazily on the first add.
    /// </summary>
    [FieldOffset(0)]
    [HideInInspector]
    [FramePrinter.PtrQList(typeof(RuntimeStatusEffect))]
    private Ptr ActiveStatusEffectsPtr;
    [FieldOffset(8)]
    public EntityRef Entity;
    public QListPtr<RuntimeStatusEffect> ActiveStatusEffects
    {
      get => new QListPtr<RuntimeStatusEffect>(ActiveStatusEffectsPtr);
      set => ActiveStatusEffectsPtr = value.Ptr;
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 1091;
        hash = hash * 31 + ActiveStatusEffectsPtr.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Only zeroes the pointer; the list is not freed here.
    /// </summary>
    public unsafe void ClearPointers(Frame f, EntityRef entity)
    {
      ActiveStatusEffectsPtr = default;
    }
    public static unsafe void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var p = (StatusEffectsHolder*)ptr;
      p->ClearPointers((Frame)frame, entity);
    }
    
    
    /// <summary>
    /// Initializes the shared data reached through the simulation config, not any field of this
    /// component.
    /// </summary>
    public void Init(Frame frame)
    {
      var statusEffectsData = frame.SimulationConfig.GetStatusEffectsData(frame);
      statusEffectsData.Init(frame); //Since we don't bake the dictionary, we init with all the StatusEffectInitializers
    }
    public void AddStatusEffect(Frame frame, HashString nameId, HashString originId, EntityRef originEntity)
    {
      // Blocking checks and type purges happen inside this call, before the asset is resolved, so
      // a purge still takes effect if the asset lookup below fails.
      if(!TryCreateStatusEffectById(frame, nameId, out AssetRefStatusEffectBase statusEffectAsset)) 
        return;
        
      if (!frame.TryFindAsset(statusEffectAsset, out StatusEffectBase statusEffect))
      {
        Log.Error("Asset for status effect with nameId: " + nameId.Value + " not found");
        return;
      }
      
      // Type and ids are stored as hashes, and the countdown starts at the asset's base frame
      // duration.
      var newEffect = new RuntimeStatusEffect()
      {
        OriginEntity = originEntity,
        NameId = nameId.Hash,
        OriginId = originId.Hash,
        StatusEffectData = statusEffectAsset,
        Type = statusEffect.GetStatusEffectType().Hash,
        RemainingFrames = statusEffect.BaseFrameDuration
      };
      
      var foundAnyMatchingEffect = false;
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        // Only the first entry of the same type is handled. The new definition's OnReApply
        // receives the old definition, then the whole entry, including origin and remaining
        // frames, is overwritten. Apply is not called on this path.
        for (var i = 0; i < statusEffectsList.Count; i++)
        {
          if (statusEffectsList[i].Type != newEffect.Type)
            continue;

          if (frame.TryFindAsset(statusEffectsList[i].StatusEffectData, out StatusEffectBase existingStatusEffect))
          {
            statusEffect.OnReApply(frame, Entity, existingStatusEffect);
          }
          
          statusEffectsList[i] = newEffect;
          
          foundAnyMatchingEffect = true;
          break;
        }    
      }
      
      if (!foundAnyMatchingEffect)
      {
        // The list is allocated first when it could not be resolved.
        if (!frame.TryResolveList(ActiveStatusEffects, out statusEffectsList))
        {
          ActiveStatusEffects = frame.AllocateList<RuntimeStatusEffect>();
          statusEffectsList = frame.ResolveList(ActiveStatusEffects);
        }
        // Apply runs only when no entry of this type existed on the entity.
        statusEffectsList.Add(newEffect);
        statusEffect.Apply(frame, Entity, originEntity);
      }
    }
    /// <summary>
    /// Removes every entry with this name, calling Remove before RemoveAt; scanning backwards keeps
    /// unvisited indices stable. An entry whose asset is missing ends the whole scan, whereas the
    /// origin and type variants skip such an entry.
    /// </summary>
    public void RemoveStatusEffect(Frame frame, HashString nameId)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = statusEffectsList.Count - 1; i >= 0; i--)
        {
          if (statusEffectsList[i].NameId == nameId.Hash)
          {
            if (!frame.TryFindAsset(statusEffectsList[i].StatusEffectData, out StatusEffectBase statusEffect)) 
              return;
            
            statusEffect.Remove(frame, Entity);
            statusEffectsList.RemoveAt(i);
          }
        }    
      }
    }
    /// <summary>
    /// Same backward scan, keyed by origin id; entries whose asset is missing stay in the list.
    /// </summary>
    public void RemoveStatusEffectByOrigin(Frame frame, HashString originId)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = statusEffectsList.Count - 1; i >= 0; i--)
        {
          if (statusEffectsList[i].OriginId == originId.Hash)
          {
            if (!frame.TryFindAsset(statusEffectsList[i].StatusEffectData, out StatusEffectBase statusEffect)) 
              continue;
            
            statusEffect.Remove(frame, Entity);
            statusEffectsList.RemoveAt(i);
          }
        }    
      }
    }
    /// <summary>
    /// Same backward scan, keyed by type hash; also used by TryCreateStatusEffectById to purge
    /// replaced types.
    /// </summary>
    public void RemoveStatusEffectByType(Frame frame, HashString typeId)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = statusEffectsList.Count - 1; i >= 0; i--)
        {
          if (statusEffectsList[i].Type == typeId.Hash)
          {
            if (!frame.TryFindAsset(statusEffectsList[i].StatusEffectData, out StatusEffectBase statusEffect)) 
              continue;
            
            statusEffect.Remove(frame, Entity);
            statusEffectsList.RemoveAt(i);
          }
        }    
      }
    }
    public unsafe void Update(Frame frame)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = statusEffectsList.Count - 1; i >= 0; i--)
        {
          // A pointer into the list lets the countdown be written in place rather than on a copy.
          RuntimeStatusEffect* statusEffect = statusEffectsList.GetPointer(i);

          if (!frame.TryFindAsset(statusEffect->StatusEffectData, out StatusEffectBase statusEffectBase)) 
            continue;
            
          // OnUpdate runs every tick for each resolvable effect, including effects that are not
          // time based and never expire here.
          statusEffectBase.OnUpdate(frame, Entity);

          if (!statusEffectBase.IsTimeBased) 
            continue;
          
          statusEffect->RemainingFrames = FrameCountUtils.UpdateFrameCountdown(frame, statusEffect->RemainingFrames);

          if (!FrameCountUtils.IsFrameCountDownComplete(statusEffect->RemainingFrames)) 
            continue;
            
          // Remove is called while the entry is still in the list, then the entry is dropped.
          statusEffectBase.Remove(frame, Entity);
          statusEffectsList.RemoveAt(i);
        }    
      }
    }
    public void NotifyEvent(Frame frame, StatusEffectEvent eventType)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = statusEffectsList.Count - 1; i >= 0; i--)
        {
          if (!frame.TryFindAsset(statusEffectsList[i].StatusEffectData, out StatusEffectBase statusEffectBase)) 
            continue;
          
          // Every resolvable effect is notified. On respawn, effects flagged RemoveOnRespawn also
          // remove every entry that shares their name.
          statusEffectBase.NotifyEvent(frame, eventType, Entity);
          
          // Iterates backwards so removal by name does not shift entries not yet visited.
          if(eventType == StatusEffectEvent.OnRespawn && statusEffectBase.RemoveOnRespawn)
            RemoveStatusEffect(frame, statusEffectBase.NameId);
        }    
      }
    }
    /// <summary>
    /// True if any listed type matches any entry; an empty array or an unresolved list gives false.
    /// </summary>
    public Boolean CheckIfStatusEffectsTypeIsActive(Frame frame, HashString[] types)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = 0; i < types.Length; i++)
        {
          for (int j = 0; j < statusEffectsList.Count; j++)
          {
            if (types[i] == statusEffectsList[j].Type)
              return true;
          }    
        }
      }

      return false;
    }
    
    /// <summary>
    /// Returns false when the name is unknown or a blocking type is active. Otherwise it removes
    /// each listed type and then succeeds, handing back the definition converted to an asset
    /// reference.
    /// </summary>
    private Boolean TryCreateStatusEffectById(Frame frame, HashString nameId, out AssetRefStatusEffectBase newStatusEffect)
    {
      newStatusEffect = null;
      
      var statusEffectsData = frame.SimulationConfig.GetStatusEffectsData(frame);
      if (!statusEffectsData.StatusEffectsDict.TryGetValue(nameId, out StatusEffectBase effect))
      {
        Log.Error("Status effect with NameId: " + nameId.Value + " not found in data asset");
        return false;
      }
      
      if(CheckIfStatusEffectsTypeIsActive(frame, effect.BlockedByStatusEffectsByType))
        return false;
        
      for (int i = 0; i < effect.StatusEffectToRemoveByType.Length; i++)
      {
        RemoveStatusEffectByType(frame, effect.StatusEffectToRemoveByType[i]);
      }
      
      newStatusEffect = effect;
      return true;
    }
    /// <summary>
    /// EntityRef.None acts as a wildcard; any other value requires the entry to come from that
    /// origin entity.
    /// </summary>
    private Boolean CheckHasStatusEffectByType(Frame frame, HashString typeId, EntityRef originEntity)
    {
      if (frame.TryResolveList(ActiveStatusEffects, out QList<RuntimeStatusEffect> statusEffectsList))
      {
        for (int i = statusEffectsList.Count - 1; i >= 0; i--)
        {
          if (statusEffectsList[i].Type == typeId.Hash)
          {
            if (originEntity == EntityRef.None)
              return true;
            
            if(statusEffectsList[i].OriginEntity == originEntity)
              return true;
          }
        }
      }
      
      return false;
    }

    public FP GetValue(Frame frame, StatusEffectsVariable variable, CachedEntityData entityData, EntityVariableBase entityVariable)
    {
      switch (variable)
      {
        case StatusEffectsVariable.TakingHit:
        {
          // The type comes from a shared table indexed by the variable's selection.
          var typeId = EntityVariableBase.StatusEffectsTypes[entityVariable.SelectedStatusEffectType];
          var originEntity = EntityRef.None;
          
          //If not config ignore origin entity, try to get the origin entity
          if (!entityVariable.IgnoreOriginEntity && 
              EntityUtils.TryGetTargetEntity(frame, entityData, entityVariable.OriginEntity, entityVariable.OriginIndexParameterID, out CachedEntityData targetEntity))
          {
            originEntity = targetEntity.Entity;
          }

          var takesHitEffect = CheckHasStatusEffectByType(frame, typeId, originEntity);
          return takesHitEffect ? 1 : 0;
        }
      }

      // Variables other than TakingHit read as 0.
      return 0;
    }
    /// <summary>
    /// Status effect variables are read-only here; writes are ignored.
    /// </summary>
    public void SetValue(Frame frame, StatusEffectsVariable variable, FP value)
    {
      
    }
  }
}
