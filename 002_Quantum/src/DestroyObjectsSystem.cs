/*
 * Releases the frame-allocated lists, hash sets and dictionaries held by many component types when
 * those components are removed, and each frame destroys the entities queued on a
 * DestroyEntitiesManager. Every OnRemoved handler uses the same pattern: it checks a collection
 * handle against default, frees it through the frame call that matches its kind, then resets the
 * handle to default. Update resolves the first manager's queue and walks it in order. For each
 * entity that still exists, it first sends the entity's state machine its destroy-state event and
 * then destroys the entity. It clears the queue once the loop ends.
 */
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum
{
	/// <summary>
	/// One removal-signal interface is declared per component type that owns frame-heap
	/// collections, and each has a matching OnRemoved overload below; Update runs as a main-thread
	/// system.
	/// </summary>
	public unsafe class DestroyObjectsSystem : SystemMainThread, ISignalOnComponentRemoved<CheckpointManager>, ISignalOnComponentRemoved<SpeedRunnersNPC>,
		ISignalOnComponentRemoved<MechanicTutorialGameModeManager>, ISignalOnComponentRemoved<PlayerStats>, ISignalOnComponentRemoved<AIVolume>,
		ISignalOnComponentRemoved<CollectorsGameModeManager>, ISignalOnComponentRemoved<EndlessGameModeManager>, ISignalOnComponentRemoved<GameTimeManager>,
		ISignalOnComponentRemoved<DestroyEntitiesManager>, ISignalOnComponentRemoved<GameEntity>, ISignalOnComponentRemoved<Trigger>,
		ISignalOnComponentRemoved<TriggerPolygonShape>, ISignalOnComponentRemoved<EntityModifierTarget>, ISignalOnComponentRemoved<StateMachine>,
		ISignalOnComponentRemoved<CustomAnimator>, ISignalOnComponentRemoved<MovesetLimiter>, ISignalOnComponentRemoved<Combat>,
		ISignalOnComponentRemoved<LayoutManager>, ISignalOnComponentRemoved<ParentObject>, ISignalOnComponentRemoved<PartnersManager>,
		ISignalOnComponentRemoved<StageSFX>, ISignalOnComponentRemoved<CameraTarget>, ISignalOnComponentRemoved<StatusEffectsHolder>,
		ISignalOnComponentRemoved<StatusEffectsModifiers>

	{
		/// <summary>
		/// The two lists are checked and freed independently, so a manager that allocated only one
		/// of them still releases it.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, CheckpointManager* component)
		{
			// A default handle means nothing was allocated or it was already freed, so the free
			// call is skipped for it.
			if (component->CheckpointList != default)
			{
				frame.FreeList(component->CheckpointList);
				// Resetting to default means a later pass over the same component sees no handle
				// and does not free it a second time.
				component->CheckpointList = default;
			}

			if (component->Ranking != default)
			{
				frame.FreeList(component->Ranking);
				component->Ranking = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, SpeedRunnersNPC* component)
		{
			if (component->ActionData != default)
			{
				frame.FreeList(component->ActionData);
				component->ActionData = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, AIVolume* component)
		{
			if (component->ConditionalEntities != default)
			{
				frame.FreeList(component->ConditionalEntities);
				component->ConditionalEntities = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, MechanicTutorialGameModeManager* component)
		{
			if (component->Goals != default)
			{
				frame.FreeList(component->Goals);
				component->Goals = default;
			}
		}


		/// <summary>
		/// Both PlayerStats lists follow the same check, free and reset steps, each on its own.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, PlayerStats* component)
		{
			if (component->HitHistory != default)
			{
				frame.FreeList(component->HitHistory);
				component->HitHistory = default;
			}

			if (component->ExperienceEventDataList != default)
			{
				frame.FreeList(component->ExperienceEventDataList);
				component->ExperienceEventDataList = default;
			}
		}

		/// <summary>
		/// SpawnAreasUsed is a hash set, so it goes through FreeHashSet; each field must be freed
		/// with the call for its own collection kind.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, CollectorsGameModeManager* component)
		{
			if (component->SpawnAreasUsed != default)
			{
				frame.FreeHashSet(component->SpawnAreasUsed);
				component->SpawnAreasUsed = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, EndlessGameModeManager* component)
		{
			if (component->Plataforms != default)
			{
				frame.FreeList(component->Plataforms);
				component->Plataforms = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, GameTimeManager* component)
		{
			if (component->SpeedModifiers != default)
			{
				frame.FreeList(component->SpeedModifiers);
				component->SpeedModifiers = default;
			}
		}

		#region MODULAR ENTITIES
		public void OnRemoved(Frame frame, EntityRef entity, DestroyEntitiesManager* component)
		{
			if (component->EntitiesToDestroy != default)
			{
				frame.FreeList(component->EntitiesToDestroy);
				component->EntitiesToDestroy = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, GameEntity* component)
		{
			if (component->ObjectsVisibility != default)
			{
				frame.FreeList(component->ObjectsVisibility);
				component->ObjectsVisibility = default;
			}

			if (component->SlotAttachments != default)
			{
				frame.FreeList(component->SlotAttachments);
				component->SlotAttachments = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, Trigger* component)
		{
			if (component->BodiesInTrigger != default)
			{
				frame.FreeList(component->BodiesInTrigger);
				component->BodiesInTrigger = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, TriggerPolygonShape* component)
		{
			if (component->PolygonVertices != default)
			{
				frame.FreeList(component->PolygonVertices);
				component->PolygonVertices = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, EntityModifierTarget* component)
		{
			if (component->EntityModifiers != default)
			{
				frame.FreeList(component->EntityModifiers);
				component->EntityModifiers = default;
			}

			if (component->PhysicsModifiers != default)
			{
				frame.FreeList(component->PhysicsModifiers);
				component->PhysicsModifiers = default;
			}
		}

		/// <summary>
		/// StateMachine owns two lists and two hash sets, and each field is freed with the call
		/// that matches its kind.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, StateMachine* component)
		{
			if (component->UpdateExtraGroups != default)
			{
				frame.FreeList(component->UpdateExtraGroups);
				component->UpdateExtraGroups = default;
			}

			if (component->ExecutedBehaviours != default)
			{
				frame.FreeHashSet(component->ExecutedBehaviours);
				component->ExecutedBehaviours = default;
			}

			if (component->FinishedBehaviours != default)
			{
				frame.FreeHashSet(component->FinishedBehaviours);
				component->FinishedBehaviours = default;
			}

			if (component->ScheduledBehaviours != default)
			{
				frame.FreeList(component->ScheduledBehaviours);
				component->ScheduledBehaviours = default;
			}

		}

		/// <summary>
		/// The component's own DestroyModifiers runs before the clip dictionary is freed, and it
		/// runs even when SubAnimatorClip is default.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, CustomAnimator* component)
		{
			component->DestroyModifiers(frame);

			if (component->SubAnimatorClip != default)
			{
				frame.FreeDictionary(component->SubAnimatorClip);
				component->SubAnimatorClip = default;
			}
		}

		/// <summary>
		/// AvailableMoves is a dictionary and is released with FreeDictionary.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, MovesetLimiter* component)
		{
			if (component->AvailableMoves != default)
			{
				frame.FreeDictionary(component->AvailableMoves);
				component->AvailableMoves = default;
			}
		}


		/// <summary>
		/// The three Clear calls run while EntitiesHit, HitBoxes and HurtBoxes are still allocated,
		/// so whatever they do with those lists happens before the handles are freed below.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, Combat* component)
		{
			component->ClearHitBoxes(frame);
			component->ClearHurtBoxes(frame);
			component->ClearEntitiesHit(frame);

			if (component->EntitiesHit != default)
			{
				frame.FreeList(component->EntitiesHit);
				component->EntitiesHit = default;
			}

			if (component->HitBoxes != default)
			{
				frame.FreeList(component->HitBoxes);
				component->HitBoxes = default;
			}

			if (component->HurtBoxes != default)
			{
				frame.FreeList(component->HurtBoxes);
				component->HurtBoxes = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, LayoutManager* component)
		{
			if (component->StageEntities != default)
			{
				frame.FreeList(component->StageEntities);
				component->StageEntities = default;
			}
		}


		public void OnRemoved(Frame frame, EntityRef entity, StageSFX* component)
		{
			if (component->EventIDList != default)
			{
				frame.FreeList(component->EventIDList);
				component->EventIDList = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, ParentObject* component)
		{
			if (component->ChildEntities != default)
			{
				frame.FreeList(component->ChildEntities);
				component->ChildEntities = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, PartnersManager* component)
		{
			if (component->CharacterEntities != default)
			{
				frame.FreeList(component->CharacterEntities);
				component->CharacterEntities = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, CameraTarget* component)
		{
			if (component->ViewerIndexes != default)
			{
				frame.FreeList(component->ViewerIndexes);
				component->ViewerIndexes = default;
			}
		}

		public void OnRemoved(Frame frame, EntityRef entity, StatusEffectsHolder* component)
		{
			if (component->ActiveStatusEffects != default)
			{
				frame.FreeList(component->ActiveStatusEffects);
				component->ActiveStatusEffects = default;
			}
		}

		/// <summary>
		/// Each of the three modifier lists is checked and freed on its own, so the order of these
		/// blocks does not matter.
		/// </summary>
		public void OnRemoved(Frame frame, EntityRef entity, StatusEffectsModifiers* component)
		{
			if (component->KnockbackModifiers != default)
			{
				frame.FreeList(component->KnockbackModifiers);
				component->KnockbackModifiers = default;
			}
			if (component->DamageModifiers != default)
			{
				frame.FreeList(component->DamageModifiers);
				component->DamageModifiers = default;
			}

			if (component->ScaleModifiers != default)
			{
				frame.FreeList(component->ScaleModifiers);
				component->ScaleModifiers = default;
			}
		}
		#endregion

		/// <summary>
		/// Queued entities are destroyed here, one frame after they are queued at the earliest,
		/// depending on system order.
		/// </summary>
		public override void Update(Frame frame)
		{
			ComponentFilter<DestroyEntitiesManager> destroyEntitiesByFilter = frame.Filter<DestroyEntitiesManager>();
			// The code uses if rather than while, so only the first DestroyEntitiesManager the
			// filter yields is processed each frame.
			if (destroyEntitiesByFilter.NextUnsafe(out EntityRef entity, out DestroyEntitiesManager* destroyEntitiesManager))
			{
				// If the handle can't be resolved, for example when it is still default, nothing
				// is destroyed and nothing is cleared.
				if (frame.TryResolveList(destroyEntitiesManager->EntitiesToDestroy, out QList<EntityRef> entityList))
				{
					for (int i = 0; i < entityList.Count; i++)
					{
						EntityRef entityRef = entityList[i];
						// Entries can point at entities that are already gone. A duplicate entry
						// is one case: the first occurrence destroys the entity, so Exists is
						// false at the second and that entry is skipped.
						if (frame.Exists(entityRef))
						{
							// The notification must come before Destroy, because the state machine
							// pointer belongs to the entity being destroyed; both out results of
							// NotifyStateEvent are discarded.
							if (EntityUtils.TryGetStateMachine(frame, entityRef, out StateMachine* stateMachine))
							{
								if (frame.TryFindAsset(stateMachine->StateMachineData, out StateMachineData data))
								{
									stateMachine->NotifyStateEvent(frame, data.OnDestroyNotificationMode, data.OnDestroyState.Hash, out var _, out var _);
								}
							}
							// The entity is destroyed whether or not a state machine or its data
							// asset was found.
							frame.Destroy(entityRef);
						}
					}
					// Clearing only after the whole loop keeps indices stable during iteration and
					// leaves the list allocated for later queuing.
					entityList.Clear();
				}
			}
		}
	}
}
