namespace Quantum.Core {
  using System;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Collections;

  public unsafe abstract partial class FrameBase {
    /// <summary>
    /// Destroys the entity at once for every check (Exists turns false, its components are
    /// removed with their signals); the slot is reused only after the commit.
    /// </summary>
    public Boolean Destroy(EntityRef entityRef) {
      if (Exists(entityRef) == false) {
        return false;
      }
      var mask = _componentMasks + entityRef.Index;
      for (Int32 i = COMPONENT_START_INDEX; i < _componentBuffersLength; ++i) {
        if (mask->IsSet(i)) {
          RemoveComponentIndexUnchecked(entityRef, i);
        }
      }
      var info = _info + entityRef.Index;
      info->Ref.Version &= EntityInfo.VERSION_MASK;
      info->Flags       |= EntityFlags.DestroyPending;
      _culled[entityRef.Index / CULLED_WORD_BIT_SIZE] &= ~(1L << (entityRef.Index % CULLED_WORD_BIT_SIZE));
      QHashCollection.Add(_trackedHeap, FrameMetaData->_entityDestroyList.GetCurrentQHashCollection<EntityRef, global::Quantum.Allocator.FrameHeap>(_trackedHeap), entityRef, (UInt32)entityRef.GetHashCode());
      return true;
    }

    /// <summary>
    /// Adds or overwrites the container's components on the entity, in component type order.
    /// With overwritten given (Set), components the prototype does not define are removed first and
    /// overwritten receives the types the entity already had. True when any component was new.
    /// </summary>
    internal Boolean MaterializePrototypeInternal(EntityRef entity, EntityPrototypeContainer container, EntityPrototypeRef prototypeRef, EntityRef[] entities, ComponentSet* overwritten) {
      container.EnsureIsSorted();
      var components = container.Components;
      if (overwritten != null) {
        ComponentSet defined = default;
        for (Int32 i = 0; i < components.Length; ++i) {
          defined.Add(components[i].ComponentTypeId);
        }
        var mask = _componentMasks + entity.Index;
        for (Int32 i = COMPONENT_START_INDEX; i < _componentBuffersLength; ++i) {
          if (mask->IsSet(i) && defined.IsSet(i) == false) {
            RemoveComponentIndexUnchecked(entity, i);
          }
        }
        *overwritten = *mask;
      }
      var addedNew = false;
      for (Int32 i = 0; i < components.Length; ++i) {
        var context = new PrototypeMaterializationContext(entity, prototypeRef, container, i, entities);
        addedNew |= components[i].AddToEntity(this, entity, in context);
      }
      return addedNew;
    }

    /// <summary>
    /// The entity test shared by the filters: it has every component of with, one of any (unless
    /// anySuccess), none of without (unless withoutSuccess) and is not culled (unless
    /// cullingSuccess).
    /// </summary>
    internal Boolean IsFilterMatch(EntityRef entity, ref ComponentSet with, ref ComponentSet any, ref ComponentSet without, Boolean anySuccess, Boolean withoutSuccess, Boolean cullingSuccess) {
      var mask = _componentMasks + entity.Index;
      if (mask->IsSupersetOf(with) == false) {
        return false;
      }
      if (anySuccess == false && mask->Overlaps(any) == false) {
        return false;
      }
      if (withoutSuccess == false && mask->Overlaps(without)) {
        return false;
      }
      return cullingSuccess || IsCulled(entity) == false;
    }

    /// <summary>
    /// Creates an entity from the prototype asset the reference points at.
    /// </summary>
    public EntityRef Create(AssetRefEntityPrototype prototype) {
      return Create(FindAsset<EntityPrototype>(prototype.Id));
    }

    /// <summary>
    /// Fills result (cleared first) with every existing entity, in slot order.
    /// </summary>
    public void GetAllEntityRefs(System.Collections.Generic.List<EntityRef> result) {
      result.Clear();
      for (Int32 i = 0; i < _usedCount; ++i) {
        if ((_info[i].Ref.Version & EntityInfo.ACTIVE_BIT) != 0) {
          result.Add(_info[i].Ref);
        }
      }
    }

    public T Get<T>(EntityRef entityRef) where T : unmanaged, IComponent {
      return *GetPointer<T>(entityRef);
    }

    public Boolean TryGet<T>(EntityRef entityRef, out T value) where T : unmanaged, IComponent {
      if (Has(entityRef, ComponentTypeId<T>.Id)) {
        value = *(T*)_componentBuffers[ComponentTypeId<T>.Id].GetDataPointer(entityRef);
        return true;
      }
      value = default;
      return false;
    }

    internal Boolean TryGetPointer<T>(EntityRef entityRef, out T* value) where T : unmanaged, IComponent {
      if (Has(entityRef, ComponentTypeId<T>.Id)) {
        value = (T*)_componentBuffers[ComponentTypeId<T>.Id].GetDataPointer(entityRef);
        return true;
      }
      value = null;
      return false;
    }

    /// <summary>
    /// Frees the data of the components removed since the last commit, unless the component was
    /// set again meanwhile.
    /// </summary>
    void CommitRemoves() {
      FrameMetaData->_componentRemovalList.GetQHashCollections(_trackedHeap, out var collections, out var count);
      for (Int32 c = 0; c < count; ++c) {
        var collection = collections + c;
        for (Int32 i = 0; i < collection->UsedCount; ++i) {
          var entry = QHashCollection.GetEntry(_trackedHeap, collection, i);
          if (entry->Used == 0) {
            continue;
          }
          var reference = *(ComponentReference*)QHashCollection.GetKey(collection, entry);
          var buffer = _componentBuffers + reference.Component;
          if (_componentMasks[reference.Entity.Index].IsSet(reference.Component)) {
            // set again after the remove: the data stays
            buffer->_pendingRemoval--;
          } else {
            buffer->Remove(reference.Entity);
          }
        }
        QHashCollection.Clear(_trackedHeap, collection);
      }
      FrameMetaData->_componentRemovalList.Reset(_trackedHeap);
    }

    /// <summary>
    /// Returns the slots of the entities destroyed since the last commit to the free list.
    /// </summary>
    void CommitDestroys() {
      FrameMetaData->_entityDestroyList.GetQHashCollections(_trackedHeap, out var collections, out var count);
      for (Int32 c = 0; c < count; ++c) {
        var collection = collections + c;
        for (Int32 i = 0; i < collection->UsedCount; ++i) {
          var entry = QHashCollection.GetEntry(_trackedHeap, collection, i);
          if (entry->Used == 0) {
            continue;
          }
          var entity = *(EntityRef*)QHashCollection.GetKey(collection, entry);
          var info   = _info + entity.Index;
          info->Flags    &= ~EntityFlags.DestroyPending;
          info->Ref.Index = _freeHead;
          _freeHead = entity.Index;
          _freeCount++;
        }
        QHashCollection.Clear(_trackedHeap, collection);
      }
      FrameMetaData->_entityDestroyList.Reset(_trackedHeap);
    }
  }
}
