/*
 * Initializes components as they are added to entities and, each frame, fits visibility bounds
 * around trigger shapes. Each OnAdded overload handles one component type. Most store the owning
 * entity in the component, or allocate any frame-heap list, hash set or dictionary whose handle
 * does not yet resolve and write that handle back. Some also convert degrees to radians, hash
 * string IDs, or fill defaults from a data asset. The polygon center computed when a
 * TriggerPolygonShape is added is later read by Update, which sizes square bounds for
 * VisibilityTarget components; UpdateSystem then offsets those bounds by the entity position to
 * test visibility.
 */
using Photon.Deterministic;
using Quantum.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Quantum
{
    /// <summary>
    /// The simulation calls the OnAdded overload matching the added component, passing a pointer
    /// into the frame's component storage, so writes through component change the stored component
    /// directly.
    /// </summary>
    public unsafe class InitObjectsSystem : SystemMainThread,
        ISignalOnComponentAdded<CheckpointManager>,
        ISignalOnComponentAdded<SuperBoostVolume>,
        ISignalOnComponentAdded<TrapDoor>,
        ISignalOnComponentAdded<TrapDoorSwitch>,
        ISignalOnComponentAdded<AIVolume>,
        ISignalOnComponentAdded<SpeedRunnersNPC>,
        ISignalOnComponentAdded<MechanicTutorialGameModeManager>,
        ISignalOnComponentAdded<ItemAutoTrigger>,
        ISignalOnComponentAdded<GameModeItemAutoTrigger>,
        ISignalOnComponentAdded<PlayerStats>,
        ISignalOnComponentAdded<CollectorsGameModeManager>,
        ISignalOnComponentAdded<EndlessGameModeManager>,
        ISignalOnComponentAdded<GameTimeManager>,
        ISignalOnComponentAdded<DestroyEntitiesManager>,
        ISignalOnComponentAdded<VisibilitySource>,
        ISignalOnComponentAdded<VisibilityTarget>,
        ISignalOnComponentAdded<GameEntity>,
        ISignalOnComponentAdded<PhysicsBody>,
        ISignalOnComponentAdded<KinematicBody>,
        ISignalOnComponentAdded<Trigger>,
        ISignalOnComponentAdded<TriggerPolygonShape>,
        ISignalOnComponentAdded<EntityModifierTarget>,
        ISignalOnComponentAdded<StateMachine>,
        ISignalOnComponentAdded<CustomAnimator>,
        ISignalOnComponentAdded<MovesetLimiter>,
        ISignalOnComponentAdded<Combat>,
        ISignalOnComponentAdded<CombatBlock>,
        ISignalOnComponentAdded<CombatTech>,
        ISignalOnComponentAdded<CombatCharge>,
        ISignalOnComponentAdded<CombatArmor>,
        ISignalOnComponentAdded<CombatDI>,
        ISignalOnComponentAdded<ContinuousRotation>,
        ISignalOnComponentAdded<LayoutManager>,
        ISignalOnComponentAdded<ParentObject>,
        ISignalOnComponentAdded<CameraManager>,
        ISignalOnComponentAdded<PartnersManager>,
        ISignalOnComponentAdded<StellarNPC>,
        ISignalOnComponentAdded<StageSFX>,
        ISignalOnComponentAdded<CameraTarget>,
        ISignalOnComponentAdded<StatusEffectsHolder>,
        ISignalOnComponentAdded<StatusEffectsModifiers>
    {
        /// <param name="frame">Current simulation frame.</param>
        /// <param name="entity">New entity with the component.</param>
        /// <param name="component">New component instance.</param>
        public void OnAdded(Frame frame, EntityRef entity, CheckpointManager* component)
        {
            // Allocation happens only when the handle does not resolve, so a list that already
            // resolves keeps its contents; the same check, allocate and write-back steps repeat
            // across the overloads below.
            if (!frame.TryResolveList(component->CheckpointList, out QList<EntityRef> list)) {
                list = frame.AllocateList<EntityRef>();
                // The new list lives on the frame heap and is reached only through the handle
                // stored in the component, so without this write-back the component would still
                // hold an unresolvable handle.
                component->CheckpointList = list; // ⚠️ Assign Pointers and Plugins
            }
            
            // Ranking is checked on its own, so an existing CheckpointList does not stop Ranking
            // from being allocated, and the reverse.
            if (!frame.TryResolveList(component->Ranking, out QList<EntityRef> rankingList)) {
                rankingList = frame.AllocateList<EntityRef>();
                component->Ranking = rankingList; // ⚠️ Assign Pointers and Plugins
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, SuperBoostVolume* component)
        {
            // Storing the owner lets code that holds only the component pointer reach its entity.
            component->Entity = entity;
        }

        public void OnAdded(Frame frame, EntityRef entity, TrapDoor* component)
        {
            component->Entity = entity;
            // The name is hashed with the same HashString.StringToHash that TrapDoorSwitch applies
            // to its SwitchID, so a door and a switch pair up when the two strings give equal
            // hashes.
            component->SwitchIDToReactHash = HashString.StringToHash(component->SwitchIDToReact);

            // The door starts at its off rotation, stored in degrees and converted to radians
            // here; with no transform the rotation is left unchanged.
            if (EntityUtils.TryGetTransform(frame, entity, out Transform2D* transform)) {
                transform->Rotation = component->OffRotation * FP.Deg2Rad;
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, TrapDoorSwitch* component)
        {
            component->Entity = entity;
            component->SwitchIDHash = HashString.StringToHash(component->SwitchID);

            // Init is called only after Entity and SwitchIDHash are set, so both are already in
            // place when it runs.
            component->Init(frame);
        }
        
        public void OnAdded(Frame frame, EntityRef entity, AIVolume* component)
        {
            component->Entity = entity;
            
            // ConditionalEntities starts empty when it does not resolve.
            if (!frame.TryResolveList(component->ConditionalEntities, out QList<EntityRef> list)) {
                list = frame.AllocateList<EntityRef>();
                component->ConditionalEntities = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, SpeedRunnersNPC* component)
        {
            // A list is built only when ActionData does not resolve; a list that already resolves
            // is left as is, whatever its length.
            if (!frame.TryResolveList(component->ActionData, out QList<ActionData> actionDataList))
            {
                actionDataList = frame.AllocateList<ActionData>();

                // One entry is added per value that Enum.GetValues returns for InputFlag, in the
                // order it returns them (sorted by underlying value), each starting at zero
                // frames.
                var enumVals = System.Enum.GetValues(typeof(InputFlag)).Cast<InputFlag>().ToList();
                foreach (var value in enumVals)
                {
                    actionDataList.Add(new ActionData()
                    {
                        Flag = value,
                        Frames = FP._0,
                    });
                }
                
                component->ActionData = actionDataList; // ⚠️ Assign Pointers and Plugins
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, MechanicTutorialGameModeManager* component)
        {
            if (!frame.TryResolveList(component->Goals, out QList<RuntimeMechanicTutorialGoal> list)) {
                list = frame.AllocateList<RuntimeMechanicTutorialGoal>();
                component->Goals = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, ItemAutoTrigger* component)
        {
            // The entity is passed into Init rather than stored here.
            component->Init(frame, entity);
        }

        public void OnAdded(Frame frame, EntityRef entity, GameModeItemAutoTrigger* component)
        {
            component->Init(frame, entity);
        }

        public void OnAdded(Frame frame, EntityRef entity, PlayerStats* component)
        {
            // HitHistory and ExperienceEventDataList are checked separately, and each starts empty
            // when it does not resolve.
            if (!frame.TryResolveList(component->HitHistory, out QList<HitEvent> list)) {
                list = frame.AllocateList<HitEvent>();
                
                component->HitHistory = list;
            }
            
            if (!frame.TryResolveList(component->ExperienceEventDataList, out QList<ExperienceEventData> eventsDataList)) {
                eventsDataList = frame.AllocateList<ExperienceEventData>();
                component->ExperienceEventDataList = eventsDataList;
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, CollectorsGameModeManager* component)
        {
            // SpawnAreasUsed is a hash set, so each int in it appears at most once.
            if (!frame.TryResolveHashSet(component->SpawnAreasUsed, out QHashSet<int> list)) {
                list = frame.AllocateHashSet<int>();
                component->SpawnAreasUsed = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, EndlessGameModeManager* component)
        {
            if (!frame.TryResolveList(component->Plataforms, out QList<EntityRef> list)) {
                list = frame.AllocateList<EntityRef>();
                component->Plataforms = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, GameTimeManager* component)
        {
            if (!frame.TryResolveList(component->SpeedModifiers, out QList<RuntimeGameSpeedModifier> list)) {
                list = frame.AllocateList<RuntimeGameSpeedModifier>();
                component->SpeedModifiers = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, DestroyEntitiesManager* component)
        {
            if (!frame.TryResolveList(component->EntitiesToDestroy, out QList<EntityRef> list))
            {
                list = frame.AllocateList<EntityRef>();
                component->EntitiesToDestroy = list;
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, GameEntity* component)
        {
            if (!frame.TryResolveList(component->ObjectsVisibility, out QList<ObjectVisibilityData> visibilityDataList)) {
                visibilityDataList = frame.AllocateList<ObjectVisibilityData>();
                component->ObjectsVisibility = visibilityDataList; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->SlotAttachments, out QList<SlotAttachmentData> slotAttachmentsList)) {
                slotAttachmentsList = frame.AllocateList<SlotAttachmentData>();
                component->SlotAttachments = slotAttachmentsList; // ⚠️ Assign Pointers and Plugins
            }
            
            // The asset lookup runs after both lists exist, and is skipped without error when the
            // GameEntityData reference does not resolve to an asset.
            if (frame.TryFindAsset<GameEntityData>(component->GameEntityData.Id, out var gameEntityData))
            {
                gameEntityData.Initialize(frame, entity);
            }
        }

        /// <param name="frame">Current simulation frame.</param>
        /// <param name="entity">New entity with the component.</param>
        /// <param name="component">New component instance.</param>
        public void OnAdded(Frame frame, EntityRef entity, PhysicsBody* component)
        {
            // The out result is discarded, so only what the call does to the entity matters here;
            // the KinematicBody overload below makes the same call.
            EntityUtils.TryGetMovable(frame, entity, out var _, true);
        }

        /// <param name="frame">Current simulation frame.</param>
        /// <param name="entity">New entity with the component.</param>
        /// <param name="component">New component instance.</param>
        public void OnAdded(Frame frame, EntityRef entity, KinematicBody* component)
        {
            EntityUtils.TryGetMovable(frame, entity, out var _, true);
        }

        public void OnAdded(Frame frame, EntityRef entity, Trigger* component)
        {
            component->Entity = entity;
            
            // BodiesInTrigger starts empty when it does not resolve.
            if (!frame.TryResolveList(component->BodiesInTrigger, out QList<EntityRef> entityList)) {
                entityList = frame.AllocateList<EntityRef>();
                component->BodiesInTrigger = entityList; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, TriggerPolygonShape* component)
        {
            // With no resolvable vertex list, an empty one is allocated and the method returns
            // early, leaving Center untouched because there are no vertices to average.
            if (!frame.TryResolveList(component->PolygonVertices, out QList<FPVector2> list)) {
                list = frame.AllocateList<FPVector2>();
                component->PolygonVertices = list; // ⚠️ Assign Pointers and Plugins
                return;
            }
            
            // Initialize the polygon data
            component->Center = FPVector2.Zero;
            
            // Center becomes the mean of the vertices: for (0,0), (2,0), (2,2), (0,2) the sum is
            // (4,4), and dividing each axis by the count 4 gives (1,1). Update later measures
            // vertex distances from this point.
            for (int i = 0; i < list.Count; i++) {
                component->Center += list[i];
            }
            
            component->Center.X /= list.Count;
            component->Center.Y /= list.Count;
        }

        public void OnAdded(Frame frame, EntityRef entity, EntityModifierTarget* component)
        {
            component->Entity = entity;
            
            // EntityModifiers and PhysicsModifiers are separate lists, each allocated on its own
            // when it does not resolve.
            if (!frame.TryResolveList(component->EntityModifiers, out QList<EntityRef> entityModifiers)) {
                entityModifiers = frame.AllocateList<EntityRef>();
                component->EntityModifiers = entityModifiers; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->PhysicsModifiers, out QList<EntityRef> physicsModifiers)) {
                physicsModifiers = frame.AllocateList<EntityRef>();
                component->PhysicsModifiers = physicsModifiers; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, StateMachine* component)
        {
            // The four runtime containers are allocated before the asset is read, so they exist
            // even when StateMachineData does not resolve.
            if (!frame.TryResolveList(component->UpdateExtraGroups, out QList<int> list)) {
                list = frame.AllocateList<int>();
                component->UpdateExtraGroups = list; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveHashSet(component->ExecutedBehaviours, out QHashSet<AssetGuid> executedBehaviours)) {
                executedBehaviours = frame.AllocateHashSet<AssetGuid>();
                component->ExecutedBehaviours = executedBehaviours; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveHashSet(component->FinishedBehaviours, out QHashSet<AssetGuid> finishedBehaviours)) {
                finishedBehaviours = frame.AllocateHashSet<AssetGuid>();
                component->FinishedBehaviours = finishedBehaviours; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->ScheduledBehaviours, out QList<ScheduledBehaviour> scheduledBehavioursToExecute)) {
                scheduledBehavioursToExecute = frame.AllocateList<ScheduledBehaviour>();
                component->ScheduledBehaviours = scheduledBehavioursToExecute; // ⚠️ Assign Pointers and Plugins
            }

            // Everything below runs only when the StateMachineData asset is found; otherwise
            // Values and the current state are left as they were.
            if (frame.TryFindAsset(component->StateMachineData.Id, out StateMachineData stateData))
            {
                // Init runs before RetrieveVariables, so the variables are read from the
                // initialized asset.
                stateData.Init(frame);

                // Unlike the containers above, a new dictionary is allocated on every call and
                // replaces whatever handle Values held.
                var values = frame.AllocateDictionary<QString128, FP>();
                var dataVariables = new List<StateMachineDataVariable>();
                stateData.RetrieveVariables(frame, ref dataVariables);
                for (int i = 0; i < dataVariables.Count; i++)
                {
                    var dataVariable = dataVariables[i];

                    // Names that repeat keep the last value: variables A=1, B=2, A=5 leave A=5 and
                    // B=2.
                    if (values.TryGetValue(dataVariable.Name.Value, out _)) { values[dataVariable.Name.Value] = dataVariable.Value; }
                    else { values.Add(dataVariable.Name.Value, dataVariable.Value); }
                }
                component->Values = values; // ⚠️ Assign Pointers and Plugins
                
                // Entity references held by the same entity's EntityReferencesHandler are applied
                // after Values is built, each stored as the referenced entity's Index under its
                // OutputVariableID.
                if(EntityUtils.TryGetEntityReferencesHandler(frame, entity, out EntityReferencesHandler* referenceHandler))
                {
                    if (frame.TryResolveList(referenceHandler->Entities, out QList<GameEntityReference> entityReferenceList))
                    {
                        for (int i = 0; i < entityReferenceList.Count; i++)
                        {
                            component->SetVariable(frame, entityReferenceList[i].OutputVariableID, entityReferenceList[i].Entity.Index);
                        }
                    }
                }

                // A hash of 0 is treated as no initial state, so ChangeState is called only when
                // one is set.
                if (stateData.InitialState.Hash != 0)
                {
                    component->ChangeState(frame, stateData.InitialState.Hash);
                }
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, CustomAnimator* component)
        {
            // Current and then previous modifiers are each initialized for indices 0 through 4.
            component->InitCurrentModifiers(frame, 0);
            component->InitCurrentModifiers(frame, 1);
            component->InitCurrentModifiers(frame, 2);
            component->InitCurrentModifiers(frame, 3);
            component->InitCurrentModifiers(frame, 4);
            component->InitPreviousModifiers(frame, 0);
            component->InitPreviousModifiers(frame, 1);
            component->InitPreviousModifiers(frame, 2);
            component->InitPreviousModifiers(frame, 3);
            component->InitPreviousModifiers(frame, 4);
            
            // SubAnimatorClip starts as an empty dictionary when it does not resolve.
            if (!frame.TryResolveDictionary(component->SubAnimatorClip, out QDictionary<int, CustomSubAnimatorPlayableClipInfo> clipsInfos)) {
                clipsInfos = frame.AllocateDictionary<int, CustomSubAnimatorPlayableClipInfo>();
                component->SubAnimatorClip = clipsInfos; // ⚠️ Assign Pointers and Plugins
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, MovesetLimiter* component)
        {
            // Moves are filled only when the dictionary is first allocated; one that already
            // resolves keeps its remaining counts.
            if (!frame.TryResolveDictionary(component->AvailableMoves, out QDictionary<int, MoveLimit> availableMoves)) {
                availableMoves = frame.AllocateDictionary<int, MoveLimit>();
                // Without a MovesetLimiterData asset, AvailableMoves is still allocated but stays
                // empty.
                if (frame.TryFindAsset<MovesetLimiterData>(component->MovesetLimiterData.Id, out var data))
                {
                    for (int i = 0; i < data.CustomMovesetLimiters.Length; i++)
                    {
                        var moveLimit = data.CustomMovesetLimiters[i].LimitData;
                        // Every move starts with its full allowance: a limit with MaxUses 3 enters
                        // with UsesAvailable 3, keyed by the hash of its MoveName.
                        moveLimit.UsesAvailable = moveLimit.MaxUses; 
                        availableMoves.Add(data.CustomMovesetLimiters[i].MoveName.Hash, moveLimit);
                    }
                }
                component->AvailableMoves = availableMoves; // ⚠️ Assign Pointers and Plugins
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, Combat* component)
        {
            // EntitiesHit, HitBoxes and HurtBoxes are each checked and allocated independently.
            if (!frame.TryResolveList(component->EntitiesHit, out QList<EntityRef> entitiesHitList)) {
                entitiesHitList = frame.AllocateList<EntityRef>();
                component->EntitiesHit = entitiesHitList; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->HitBoxes, out QList<HitBox> hitBoxesList)) {
                hitBoxesList = frame.AllocateList<HitBox>();
                component->HitBoxes = hitBoxesList; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->HurtBoxes, out QList<HurtBox> hurtBoxesList)) {
                hurtBoxesList = frame.AllocateList<HurtBox>();
                component->HurtBoxes = hurtBoxesList; // ⚠️ Assign Pointers and Plugins
            }
        }

        // CombatBlock and the combat and NPC components that follow only record their owner
        // entity.
        public void OnAdded(Frame frame, EntityRef entity, CombatBlock* component)
        {
            component->Entity = entity;
        }

        public void OnAdded(Frame frame, EntityRef entity, StellarNPC* component)
        {
            component->Entity = entity;
        }
        
        public void OnAdded(Frame frame, EntityRef entity, CombatTech* component)
        {
            component->Entity = entity;
        }
        
        public void OnAdded(Frame frame, EntityRef entity, CombatCharge* component)
        {
            component->Entity = entity;
        }
        
        public void OnAdded(Frame frame, EntityRef entity, CombatArmor* component)
        {
            component->Entity = entity;
        }
        
        public void OnAdded(Frame frame, EntityRef entity, CombatDI* component)
        {
            component->Entity = entity;
        }

        /// <param name="frame">Current simulation frame.</param>
        /// <param name="entity">New entity with the component.</param>
        /// <param name="component">New component instance.</param>
        public void OnAdded(Frame frame, EntityRef entity, ContinuousRotation* component)
        {
            // InitialRotation is in degrees: 90 becomes FP.Deg2Rad * 90, about 1.5708 radians.
            // Without a transform the entity is not rotated, but the speed below is still
            // converted.
            if(EntityUtils.TryGetTransform(frame, entity, out var trans)) { trans->Rotation = FP.Deg2Rad * component->InitialRotation; }
            // RotationSpeed is converted in place, so from here on it holds radians and the degree
            // value is gone.
            component->RotationSpeed *= FP.Deg2Rad;
        }

        public void OnAdded(Frame frame, EntityRef entity, LayoutManager* component)
        {
            if (!frame.TryResolveList(component->StageEntities, out QList<StageEntity> list)) {
                list = frame.AllocateList<StageEntity>();
                component->StageEntities = list; // ⚠️ Assign Pointers and Plugins
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, StageSFX* component)
        {
            if (!frame.TryResolveList(component->EventIDList, out QList<SFXToExecute> list)) {
                list = frame.AllocateList<SFXToExecute>();
                component->EventIDList = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, ParentObject* component)
        {
            if (!frame.TryResolveList(component->ChildEntities, out QList<ChildEntity> list)) {
                list = frame.AllocateList<ChildEntity>();
                component->ChildEntities = list; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, CameraManager* component)
        {
            component->Entity = entity;
            // Entity is assigned before CheckInitialSettings, so the owner is already set when
            // that call runs.
            component->CheckInitialSettings(frame);
        }
        
        public void OnAdded(Frame frame, EntityRef entity, PartnersManager* component)
        {
            if (!frame.TryResolveList(component->CharacterEntities, out QList<EntityRef> characterList)) {
                characterList = frame.AllocateList<EntityRef>();
                component->CharacterEntities = characterList; // ⚠️ Assign Pointers and Plugins
            }
        }
        
        public void OnAdded(Frame frame, EntityRef entity, CameraTarget* component)
        {
            if (!frame.TryResolveList(component->ViewerIndexes, out QList<int> viewerIndex)) {
                viewerIndex = frame.AllocateList<int>();
                component->ViewerIndexes = viewerIndex; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, StatusEffectsHolder* component)
        {
            if (!frame.TryResolveList(component->ActiveStatusEffects, out QList<RuntimeStatusEffect> activeStatusEffectList)) {
                activeStatusEffectList = frame.AllocateList<RuntimeStatusEffect>();
                component->ActiveStatusEffects = activeStatusEffectList; // ⚠️ Assign Pointers and Plugins
            }

            // Init runs only after ActiveStatusEffects has been made to resolve.
            component->Init(frame);
        }
        
        public void OnAdded(Frame frame, EntityRef entity, StatusEffectsModifiers* component)
        {
            // Knockback, damage and scale modifiers are three separate lists, each allocated on
            // its own when it does not resolve.
            if (!frame.TryResolveList(component->KnockbackModifiers, out QList<StatusEffectAttributeModifier> knockback)) {
                knockback = frame.AllocateList<StatusEffectAttributeModifier>();
                component->KnockbackModifiers = knockback; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->DamageModifiers, out QList<StatusEffectAttributeModifier> damage)) {
                damage = frame.AllocateList<StatusEffectAttributeModifier>();
                component->DamageModifiers = damage; // ⚠️ Assign Pointers and Plugins
            }
            
            if (!frame.TryResolveList(component->ScaleModifiers, out QList<StatusEffectAttributeModifier> scale)) {
                scale = frame.AllocateList<StatusEffectAttributeModifier>();
                component->ScaleModifiers = scale; // ⚠️ Assign Pointers and Plugins
            }
        }

        public void OnAdded(Frame frame, EntityRef entity, VisibilitySource* component)
        {
            component->Entity = entity;
            // A source starts active; UpdateSystem skips sources whose Active is false.
            component->Active = true;
        }

        public void OnAdded(Frame frame, EntityRef entity, VisibilityTarget* component)
        {
            component->Entity = entity;
        }

        // For entities with both Trigger and VisibilityTarget, fits a square centered on the
        // entity's local origin that covers the trigger shape; UpdateSystem adds the entity
        // position to these bounds each frame.
        public override void Update(Frame frame)
        {
            var filter = frame.Filter<Trigger, VisibilityTarget>();
            
            while (filter.NextUnsafe(out EntityRef entity, out Trigger* trigger, out VisibilityTarget* visibilityTarget)) 
            {
                // Targets that do not use the trigger as bounds keep whatever Bounds they already
                // hold.
                if(visibilityTarget->UseTriggerAsBounds)
                {
                    // Static entities are sized once; entities that are not static, or not yet
                    // initialized, are recomputed every frame.
                    if(visibilityTarget->BoundsInitialized && EntityUtils.TryGetStatic(frame, entity, out var _)) { continue; }
                    
                    // A sphere is checked before a polygon, so an entity with both uses the
                    // sphere; with neither, nothing is set. The half-size adds the center offset
                    // length to the radius: Radius 1 at Center (3,4) gives 1 + 5 = 6, so TopLeft
                    // (-6,6) and BottomRight (6,-6).
                    if (EntityUtils.TryGetTriggerSphereShape(frame, entity, out TriggerSphereShape* sphereShape))
                    {
                        var radius = sphereShape->Radius + sphereShape->Center.Magnitude;
                        visibilityTarget->Bounds.TopLeft = new FPVector2(-radius, radius);
                        visibilityTarget->Bounds.BottomRight = new FPVector2(radius, -radius);
                        visibilityTarget->BoundsInitialized = true;
                    }
                    else if(EntityUtils.TryGetTriggerPolygonShape(frame, entity, out TriggerPolygonShape* polygonShape))
                    {
                        // With no resolvable vertex list, the bounds and BoundsInitialized stay as
                        // they are for this frame.
                        if (!frame.TryResolveList(polygonShape->PolygonVertices, out QList<FPVector2> vertices)) {
                            continue;
                        }
                        
                        // Calculate the furthest vertex from the center
                        var maxDistance = FP._0;
                        // Squared distances are compared so only one square root is taken, after
                        // the loop. With Center (1,1) and the corners of a 2 by 2 square, each
                        // squared distance is 2, giving a radius of about 1.414; an empty list
                        // gives radius 0.
                        for (int i = 0; i < vertices.Count; i++) {
                            var distance = FPVector2.DistanceSquared(vertices[i], polygonShape->Center);
                            if (distance > maxDistance)  {
                                maxDistance = distance;
                            }
                        }
                        var radius = FPMath.Sqrt(maxDistance);
                    
                        visibilityTarget->Bounds.TopLeft = new FPVector2(-radius, radius);
                        visibilityTarget->Bounds.BottomRight = new FPVector2(radius, -radius);
                        visibilityTarget->BoundsInitialized = true;
                    }
                }
            }
        }
    }
}
