/*
 * Gives the simulation typed, pointer-based access to the components that Quantum stores on
 * entities, plus a few helpers built on those lookups. Most methods are thin wrappers: they ask
 * the frame's unsafe API for a pointer to one component on one entity and return whether it was
 * there. The CombatDamage, CombatStamina, CombatStocks and EnergyBar lookups first ask
 * PartnersManager.TryFind for an owner and, on success, read the component from that owner instead
 * of the given entity. TryGetTargetEntity turns a BehaviourTargetEntity choice into a
 * CachedEntityData by following references held in GameEntity, Combat, Grab, Trigger or a
 * state-machine variable. DestroyEntity and IsEntityInDestroyQueue share a list kept on a single
 * DestroyEntitiesManager entity, which DestroyEntity creates the first time it finds none.
 */
using Photon.Deterministic;
using Quantum.Collections;
using System.Collections.Generic;

namespace Quantum
{
    /// <summary>
    /// Static and stateless: every method works only on the Frame passed in, so calls give the same
    /// answers on every peer that simulates the same frame. The methods declared with "this Frame"
    /// can also be called as frame.TryGetX(...).
    /// </summary>
    public static class EntityUtils
    {
        //Core
        public static unsafe bool TryGetSpeedRunnersCharacter(Frame frame, EntityRef entity, out SpeedRunnersCharacter* speedRunnerCharacter)
        {
            // Each TryGetX returns exactly what TryGetPointer returns for that component type; the
            // if/return pair adds no extra check. A true result means the out pointer refers to
            // the component stored in this frame for this entity, so writes through it change the
            // simulation state directly.
            if (frame.Unsafe.TryGetPointer(entity, out speedRunnerCharacter))
                return true;

            return false;
        }
        //Melee weapons
        public static unsafe bool TryGetGoldenHook(Frame frame, EntityRef entity, out GoldenHook* goldenHook)
        {
            if (frame.Unsafe.TryGetPointer(entity, out goldenHook))
                return true;

            return false;
        }
        //Power weapons
        public static unsafe bool TryGetFrogmanBossTongue(Frame frame, EntityRef entity, out FrogmanBossTongue* frogmanBossTongue)
        {
            // Same pattern as the other lookups; the result says only whether the entity carries a
            // FrogmanBossTongue component, not what kind of entity it is.
            if (frame.Unsafe.TryGetPointer(entity, out frogmanBossTongue))
                return true;

            return false;
        }
        public static unsafe bool TryGetRocket(Frame frame, EntityRef entity, out Rocket* rocket)
        {
            // The component lookups in this file do not check the entity first, so a destroyed or
            // None entity is treated the same as one that lacks the component.
            if (frame.Unsafe.TryGetPointer(entity, out rocket))
                return true;

            return false;
        }
        //Stage
        public static unsafe bool TryGetShockwave(Frame frame, EntityRef entity, out Shockwave* shockwave)
        {
            if (frame.Unsafe.TryGetPointer(entity, out shockwave))
                return true;

            return false;
        }
        public static unsafe bool TryGetCheckpoint(Frame frame, EntityRef entity, out Checkpoint* checkpoint)
        {
            if (frame.Unsafe.TryGetPointer(entity, out checkpoint))
                return true;

            return false;
        }
        public static unsafe bool TryGetStageHazardSpawnArea(Frame frame, EntityRef entity, out StageHazardSpawnArea* stageHazardSpawnArea)
        {
            if (frame.Unsafe.TryGetPointer(entity, out stageHazardSpawnArea))
                return true;

            return false;
        }
        public static unsafe bool TryGetSuperBoostVolume(Frame frame, EntityRef entity, out SuperBoostVolume* superBoostVolume)
        {
            if (frame.Unsafe.TryGetPointer(entity, out superBoostVolume))
                return true;

            return false;
        }
        public static unsafe bool TryGetSpike(Frame frame, EntityRef entity, out Spike* spike)
        {
            if (frame.Unsafe.TryGetPointer(entity, out spike))
                return true;

            return false;
        }
        public static unsafe bool TryGetAIVolume(Frame frame, EntityRef entity, out AIVolume* aiVolume)
        {
            if (frame.Unsafe.TryGetPointer(entity, out aiVolume))
                return true;

            return false;
        }
        public static unsafe bool TryGetTrapDoorSwitch(Frame frame, EntityRef entity, out TrapDoorSwitch* trapDoorSwitch)
        {
            if (frame.Unsafe.TryGetPointer(entity, out trapDoorSwitch))
                return true;

            return false;
        }
        public static unsafe bool TryGetLaser(Frame frame, EntityRef entity, out Laser* laser)
        {
            if (frame.Unsafe.TryGetPointer(entity, out laser))
                return true;

            return false;
        }
        public static unsafe bool TryGetRocketLauncher(Frame frame, EntityRef entity, out RocketLauncher* rocketLauncher)
        {
            if (frame.Unsafe.TryGetPointer(entity, out rocketLauncher))
                return true;

            return false;
        }
        public static unsafe bool TryGetItemBox(Frame frame, EntityRef entity, out ItemBox* itemBox)
        {
            if (frame.Unsafe.TryGetPointer(entity, out itemBox))
                return true;

            return false;
        }
        //Characters
        public static unsafe bool TryGetSpeedRunnersNPC(Frame frame, EntityRef entity, out SpeedRunnersNPC* npc)
        {
            if (frame.Unsafe.TryGetPointer(entity, out npc))
                return true;

            return false;
        }
        /// <summary>
        /// Boolean form of TryGetSpeedRunnersNPC for callers that only need to know whether the
        /// component is present; the pointer it fetches is discarded.
        /// </summary>
        public static unsafe bool IsCharacterSpeedRunnersNPC(Frame frame, EntityRef entity)
        {
            SpeedRunnersNPC* npc;
            // Presence of SpeedRunnersNPC is the whole test, so any entity carrying that component
            // counts, whatever else it has.
            return TryGetSpeedRunnersNPC(frame, entity, out npc);
        }
        //Tutorial and levels
        public static unsafe bool TryGetMechanicTutorialGoalTrigger(Frame frame, EntityRef entity, out MechanicTutorialGoalTrigger* goalTrigger)
        {
            if (frame.Unsafe.TryGetPointer(entity, out goalTrigger))
                return true;

            return false;
        }
        public static unsafe bool TryGetEscapeRoomGoalTrigger(Frame frame, EntityRef entity, out EscapeRoomGoalTrigger* escapeRoomgoalTrigger)
        {
            if (frame.Unsafe.TryGetPointer(entity, out escapeRoomgoalTrigger))
                return true;

            return false;
        }
        public static unsafe bool TryGetSecretRoomTrigger(Frame frame, EntityRef entity, out SecretRoomTrigger* secretRoomTrigger)
        {
            if (frame.Unsafe.TryGetPointer(entity, out secretRoomTrigger))
                return true;

            return false;
        }

        public static unsafe bool TryGetBreakableGlass(Frame frame, EntityRef entity, out BreakableGlass* breakableGlass)
        {
            if (frame.Unsafe.TryGetPointer(entity, out breakableGlass))
                return true;

            return false;
        }
        /// <summary>
        /// Internal rather than public, so only code in the same assembly can call this lookup.
        /// </summary>
        internal static unsafe bool TryGetRespawnPoint(Frame frame, EntityRef entity, out RespawnPoint* respawnPoint)
        {
            if (frame.Unsafe.TryGetPointer(entity, out respawnPoint))
                return true;

            return false;
        }
        /// <summary>
        /// characterEntity is queried directly; no partner or owner redirection is done here,
        /// unlike the combat resource lookups below.
        /// </summary>
        public static unsafe bool TryGetPlayerStats(Frame frame, EntityRef characterEntity, out PlayerStats* playerStats)
        {
            // The pointer is fetched into a local first and copied to the out parameter only on
            // success.
            if (frame.Unsafe.TryGetPointer(characterEntity, out PlayerStats* tempPlayerStats))
            {
                playerStats = tempPlayerStats;
                return true;
            }

            // On failure the out parameter is set to null explicitly, so callers may test
            // playerStats against null as well as the return value.
            playerStats = null;
            return false;
        }
        //Melting Mine specific
        public static unsafe bool TryGetCollectorsTreasureSpawnArea(Frame frame, EntityRef entity, out CollectorsTreasureSpawnArea* spawnArea)
        {
            if (frame.Unsafe.TryGetPointer(entity, out spawnArea))
                return true;

            return false;
        }
        public static unsafe bool TryGetCollectorTreasure(Frame frame, EntityRef entity, out CollectorTreasure* collectorTreasure)
        {
            if (frame.Unsafe.TryGetPointer(entity, out collectorTreasure))
                return true;

            return false;
        }
        public static unsafe bool TryGetCollectorCharacter(Frame frame, EntityRef entity, out CollectorCharacter* collectorCharacter)
        {
            if (frame.Unsafe.TryGetPointer(entity, out collectorCharacter))
                return true;

            return false;
        }
        public static unsafe bool TryGetBlastzoneTrigger(Frame frame, EntityRef entity, out BlastzoneTrigger* blastzoneTrigger)
        {
            if (frame.Unsafe.TryGetPointer(entity, out blastzoneTrigger))
                return true;

            return false;
        }

        //Utils
        public static unsafe bool TryGetTargetEntity(Frame frame, CachedEntityData entityData, BehaviourTargetEntity targetEntityToCheck, HashString targetIndexParameterID, out CachedEntityData targetEntity)
        {
            // Starts from a default CachedEntityData so that every path that breaks out of the
            // switch returns false with an empty result rather than a partly filled one.
            targetEntity = new CachedEntityData();
            switch (targetEntityToCheck)
            {
                // Self always succeeds and hands back the caller's own cached data unchanged, with
                // no new lookup.
                case BehaviourTargetEntity.Self:
                    targetEntity = entityData;
                    return true;
                case BehaviourTargetEntity.FindByIndex:
                    // The index comes from a state-machine variable, so entityData.StateMachine
                    // must point at a valid StateMachine for this case. The variable is a
                    // fixed-point value rounded to the nearest int, for example 3.6 gives 4 and
                    // 2.2 gives 2, and then matched against entity indices.
                    int indexToFind = FPMath.RoundToInt(entityData.StateMachine->GetVariable(frame, targetIndexParameterID.Value));

                    // A rounded value of zero or less fails inside TryFindFromIndex, so a variable
                    // left at 0 means no target.
                    if (TryFindFromIndex(frame, indexToFind, out EntityRef entityFound))
                    {
                        targetEntity = CachedEntityData.Create(frame, entityFound);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.LastSpawned:

                    // LastSpawned is checked with frame.Exists, so a reference to an entity that
                    // has since been destroyed yields false instead of a target.
                    if (frame.Exists(entityData.GameEntity->LastSpawned))
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.GameEntity->LastSpawned);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.Owner:

                    // Owner is only compared with EntityRef.None and not checked with
                    // frame.Exists, so any non-None reference is turned into a CachedEntityData.
                    if (entityData.GameEntity->Owner != EntityRef.None)
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.GameEntity->Owner);
                        return true;
                    }
                    break;
                // Same rule as Owner but using OriginalOwner; the two cases read different fields
                // of GameEntity and can give different entities.
                case BehaviourTargetEntity.OriginalOwner:
                    if (entityData.GameEntity->OriginalOwner != EntityRef.None)
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.GameEntity->OriginalOwner);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.LastInstigator:
                    // Combat is optional in CachedEntityData; the null test comes first so
                    // entities without a Combat component fall through to false rather than being
                    // dereferenced.
                    if (entityData.Combat != null && entityData.Combat->LastReceivedHit.Instigator != EntityRef.None)
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.Combat->LastReceivedHit.Instigator);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.LastVictim:
                    // Mirror of LastInstigator: reads the victim of the last hit this entity dealt
                    // instead of the instigator of the last hit it received.
                    if (entityData.Combat != null && entityData.Combat->LastInflictedHit.Victim != EntityRef.None)
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.Combat->LastInflictedHit.Victim);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.Grabbing:
                    // Requires both the Grabbing state and a non-None GrabbedEntity; an entity
                    // whose state is Grabbed, or whose grabbed reference is None, yields no target
                    // here.
                    if (entityData.Grab != null && entityData.Grab->GrabState == GrabState.Grabbing && entityData.Grab->GrabbedEntity != EntityRef.None)
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.Grab->GrabbedEntity);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.Grabber:
                    // Opposite side of a grab: only an entity in the Grabbed state with a non-None
                    // GrabberEntity yields its grabber.
                    if (entityData.Grab != null && entityData.Grab->GrabState == GrabState.Grabbed && entityData.Grab->GrabberEntity != EntityRef.None)
                    {
                        targetEntity = CachedEntityData.Create(frame, entityData.Grab->GrabberEntity);
                        return true;
                    }
                    break;
                case BehaviourTargetEntity.TriggerEnterEntity:
                    // The Trigger component is looked up fresh on entityData.Entity rather than
                    // taken from the cache, and the entity that entered is used only when it is
                    // not None.
                    if (TryGetTrigger(frame, entityData.Entity, out Trigger* triggerEnter))
                    {
                        if (triggerEnter->TriggerEnterEntity != EntityRef.None)
                        {
                            targetEntity = CachedEntityData.Create(frame, triggerEnter->TriggerEnterEntity);
                            return true;
                        }
                    }
                    break;
                case BehaviourTargetEntity.TriggerExitEntity:
                    // Same as TriggerEnterEntity but reads TriggerExitEntity from the same Trigger
                    // component.
                    if (TryGetTrigger(frame, entityData.Entity, out Trigger* triggerExit))
                    {
                        if (triggerExit->TriggerExitEntity != EntityRef.None)
                        {
                            targetEntity = CachedEntityData.Create(frame, triggerExit->TriggerExitEntity);
                            return true;
                        }
                    }
                    break;
            }
            // Reached by every case that breaks and by any enum value without a case, leaving
            // targetEntity at its default.
            return false;
        }
        /// <summary>
        /// Looks an entity up by its numeric Index alone; the entity version is not compared, so
        /// the first live entity holding that index is returned.
        /// </summary>
        public static bool TryFindFromIndex(Frame frame, int index, out EntityRef entityFound)
        {
            entityFound = EntityRef.None;
            // Zero and negative indices are rejected before any work; for example an index of 0
            // returns false with entityFound set to EntityRef.None.
            if (index <= 0)
                return false;

            // A new list is allocated and filled with every entity reference in the frame on each
            // call, so the cost grows with the entity count.
            List<EntityRef> entityRefsResult = new List<EntityRef>();
            frame.GetAllEntityRefs(entityRefsResult);


            // Linear scan that stops at the first match; with no match the method returns false
            // and entityFound stays EntityRef.None.
            for (int i = 0, c = entityRefsResult.Count; i < c; i++)
            {
                if (entityRefsResult[i].Index == index)
                {
                    entityFound = entityRefsResult[i];
                    return true;
                }
            }

            return false;
        }

        //Core components
        public static unsafe bool TryGetGameEntity(Frame frame, EntityRef entity, out GameEntity* gameEntity)
        {
            if (frame.Unsafe.TryGetPointer(entity, out gameEntity))
                return true;

            return false;
        }
        public static unsafe bool TryGetEntityReferencesHandler(Frame frame, EntityRef entity, out EntityReferencesHandler* entityReferencesHandler)
        {
            if (frame.Unsafe.TryGetPointer(entity, out entityReferencesHandler))
                return true;

            return false;
        }
        public static unsafe bool TryGetPartnersManager(Frame frame, EntityRef entity, out PartnersManager* partnersManager)
        {
            if (frame.Unsafe.TryGetPointer(entity, out partnersManager))
                return true;

            return false;
        }
        public static unsafe bool TryGetEntityModifier(Frame frame, EntityRef entity, out EntityModifier* entityModifier)
        {
            if (frame.Unsafe.TryGetPointer(entity, out entityModifier))
                return true;

            return false;
        }
        public static unsafe bool TryGetEntityModifierTarget(Frame frame, EntityRef entity, out EntityModifierTarget* entityModifierTarget)
        {
            if (frame.Unsafe.TryGetPointer(entity, out entityModifierTarget))
                return true;

            return false;
        }
        /// <summary>
        /// Extension method on Frame; TryGetMovable below calls it in plain static form to seed a
        /// new Movable's previous position.
        /// </summary>
        public static unsafe bool TryGetTransform(this Frame frame, EntityRef entity, out Transform2D* transform2D)
        {
            if (frame.Unsafe.TryGetPointer(entity, out transform2D))
                return true;

            return false;
        }
        public static unsafe bool TryGetStatic(Frame frame, EntityRef entity, out Static* _static)
        {
            if (frame.Unsafe.TryGetPointer(entity, out _static))
                return true;

            return false;
        }
        public static unsafe bool TryGetVelocityModifier(Frame frame, EntityRef entity, out VelocityModifier* velocityModifier)
        {
            if (frame.Unsafe.TryGetPointer(entity, out velocityModifier))
                return true;

            return false;
        }
        public static unsafe bool TryGetPhysicsModifier(Frame frame, EntityRef entity, out PhysicsModifier* physicsModifier)
        {
            if (frame.Unsafe.TryGetPointer(entity, out physicsModifier))
                return true;

            return false;
        }
        public static unsafe bool TryGetStageSFX(Frame frame, EntityRef entity, out StageSFX* stageSFX)
        {
            if (frame.Unsafe.TryGetPointer(entity, out stageSFX))
                return true;

            return false;
        }
        /// <summary>
        /// Returns the NonDeterministicAnimation component; the method name is kept exactly as
        /// callers use it.
        /// </summary>
        public static unsafe bool TryGetNonDeterministicAniamtion(Frame frame, EntityRef entity, out NonDeterministicAnimation* nonDeterministic)
        {
            if (frame.Unsafe.TryGetPointer(entity, out nonDeterministic))
                return true;

            return false;
        }
        public static unsafe bool TryGetVisibilityTarget(Frame frame, EntityRef entity, out VisibilityTarget* visibilityTarget)
        {
            if (frame.Unsafe.TryGetPointer(entity, out visibilityTarget))
                return true;

            return false;
        }
        public static unsafe bool TryGetVisibilitySource(Frame frame, EntityRef entity, out VisibilitySource* visibilitySource)
        {
            if (frame.Unsafe.TryGetPointer(entity, out visibilitySource))
                return true;

            return false;
        }
        public static unsafe bool TryGetVisualShake(Frame frame, EntityRef entity, out VisualShake* visualShake)
        {
            if (frame.Unsafe.TryGetPointer(entity, out visualShake))
                return true;

            return false;
        }
        public static unsafe bool TryGetParentObject(Frame frame, EntityRef entity, out ParentObject* parentObject)
        {
            if (frame.Unsafe.TryGetPointer(entity, out parentObject))
                return true;

            return false;
        }
        public static unsafe bool TryGetStaticRotation(Frame frame, EntityRef entity, out StaticRotation* staticRotation)
        {
            if (frame.Unsafe.TryGetPointer(entity, out staticRotation))
                return true;

            return false;
        }
        /// <summary>
        /// Extension method like TryGetTransform, so frame.TryGetStellarCharacter(entity, out ...)
        /// is also a valid call.
        /// </summary>
        public static unsafe bool TryGetStellarCharacter(this Frame frame, EntityRef entity, out StellarCharacter* character)
        {
            if (frame.Unsafe.TryGetPointer(entity, out character))
                return true;

            return false;
        }
        public static unsafe bool TryGetMovesetLimiter(Frame frame, EntityRef entity, out MovesetLimiter* movesetLimiter)
        {
            if (frame.Unsafe.TryGetPointer(entity, out movesetLimiter))
                return true;

            return false;
        }
        public static unsafe bool TryGetInputBuffer(Frame frame, EntityRef entity, out InputBuffer* inputBuffer)
        {
            if (frame.Unsafe.TryGetPointer(entity, out inputBuffer))
                return true;

            return false;
        }
        public static unsafe bool TryGetStateMachine(Frame frame, EntityRef entity, out StateMachine* stateMachine)
        {
            if (frame.Unsafe.TryGetPointer(entity, out stateMachine))
                return true;

            return false;
        }
        public static unsafe bool TryGetCustomAnimator(this Frame frame, EntityRef entity, out CustomAnimator* customAnimator)
        {
            if (frame.Unsafe.TryGetPointer(entity, out customAnimator))
                return true;

            return false;
        }
        public static unsafe bool TryGetSimpleLineRenderer(this Frame frame, EntityRef entity, out SimpleLineRenderer* simpleLineRenderer)
        {
            if (frame.Unsafe.TryGetPointer(entity, out simpleLineRenderer))
                return true;

            return false;
        }
        public static unsafe bool TryGetPhysicsBody(Frame frame, EntityRef entity, out PhysicsBody* physicsBody)
        {
            if (frame.Unsafe.TryGetPointer(entity, out physicsBody))
                return true;

            return false;
        }
        /// <summary>
        /// Also used by TryGetTargetEntity for the TriggerEnterEntity and TriggerExitEntity cases.
        /// </summary>
        public static unsafe bool TryGetTrigger(Frame frame, EntityRef entity, out Trigger* trigger)
        {
            if (frame.Unsafe.TryGetPointer(entity, out trigger))
                return true;

            return false;
        }
        public static unsafe bool TryGetPhysicsCollider(Frame frame, EntityRef entity, out PhysicsCollider2D* collider)
        {
            if (frame.Unsafe.TryGetPointer(entity, out collider))
                return true;

            return false;
        }
        public static unsafe bool TryGetTriggerSphereShape(Frame frame, EntityRef entity, out TriggerSphereShape* shape)
        {
            if (frame.Unsafe.TryGetPointer(entity, out shape))
                return true;

            return false;
        }
        public static unsafe bool TryGetTriggerPolygonShape(Frame frame, EntityRef entity, out TriggerPolygonShape* shape)
        {
            if (frame.Unsafe.TryGetPointer(entity, out shape))
                return true;

            return false;
        }
        public static unsafe bool TryGetEdgeGrab(this Frame frame, EntityRef entity, out EdgeGrab* edgeGrab)
        {
            if (frame.Unsafe.TryGetPointer(entity, out edgeGrab))
                return true;

            return false;
        }
        public static unsafe bool TryGetStageEdge(Frame frame, EntityRef entity, out StageEdge* stageEdge)
        {
            if (frame.Unsafe.TryGetPointer(entity, out stageEdge))
                return true;

            return false;
        }
        public static unsafe bool TryGetDynamicStageElement(Frame frame, EntityRef entity, out DynamicStageElement* dynamicStageElement)
        {
            if (frame.Unsafe.TryGetPointer(entity, out dynamicStageElement))
                return true;

            return false;
        }
        public static unsafe bool TryGetCombat(Frame frame, EntityRef entity, out Combat* combat)
        {
            if (frame.Unsafe.TryGetPointer(entity, out combat))
                return true;

            return false;
        }
        public static unsafe bool TryGetCombatDamage(Frame frame, EntityRef entity, out CombatDamage* combatDamage)
        {
            // When PartnersManager.TryFind succeeds, only the returned owner is searched for
            // CombatDamage; the given entity's own component is not consulted as a fallback, so a
            // missing component on the owner gives false.
            if (PartnersManager.TryFind(frame, entity, out PartnersManager* partnersManager, out EntityRef owner))
            {
                if (frame.Unsafe.TryGetPointer(owner, out combatDamage))
                    return true;
            }
            else if (frame.Unsafe.TryGetPointer(entity, out combatDamage))
                return true;

            return false;
        }
        public static unsafe bool TryGetCombatStamina(Frame frame, EntityRef entity, out CombatStamina* combatStamina)
        {
            // Same owner redirection as TryGetCombatDamage: a successful TryFind sends the lookup
            // to the owner, otherwise the given entity is queried.
            if (PartnersManager.TryFind(frame, entity, out PartnersManager* partnersManager, out EntityRef owner))
            {
                if (frame.Unsafe.TryGetPointer(owner, out combatStamina))
                    return true;
            }
            else if (frame.Unsafe.TryGetPointer(entity, out combatStamina))
                return true;
            return false;
        }
        public static unsafe bool TryGetCombatStocks(Frame frame, EntityRef entity, out CombatStocks* combatStocks)
        {
            // Same owner redirection applied to CombatStocks; the partnersManager out value is
            // unused here and only the owner reference matters.
            if (PartnersManager.TryFind(frame, entity, out PartnersManager* partnersManager, out EntityRef owner))
            {
                if (frame.Unsafe.TryGetPointer(owner, out combatStocks))
                    return true;
            }
            else if (frame.Unsafe.TryGetPointer(entity, out combatStocks))
                return true;
            return false;
        }
        public static unsafe bool TryGetCombatBlock(Frame frame, EntityRef entity, out CombatBlock* combatBlock)
        {
            // CombatBlock, like the lookups that follow it, is read straight from the given entity
            // with no partner redirection.
            if (frame.Unsafe.TryGetPointer(entity, out combatBlock))
                return true;

            return false;
        }
        public static unsafe bool TryGetCombatTech(Frame frame, EntityRef entity, out CombatTech* combatTech)
        {
            if (frame.Unsafe.TryGetPointer(entity, out combatTech))
                return true;

            return false;
        }
        /// <summary>
        /// Extension method on Frame, unlike most of the combat lookups around it.
        /// </summary>
        public static unsafe bool TryGetCombatCharge(this Frame frame, EntityRef entity, out CombatCharge* combatCharge)
        {
            if (frame.Unsafe.TryGetPointer(entity, out combatCharge))
                return true;

            return false;
        }
        public static unsafe bool TryGetCombatArmor(Frame frame, EntityRef entity, out CombatArmor* combatArmor)
        {
            if (frame.Unsafe.TryGetPointer(entity, out combatArmor))
                return true;

            return false;
        }
        public static unsafe bool TryGetCombatDI(Frame frame, EntityRef entity, out CombatDI* combatDI)
        {
            if (frame.Unsafe.TryGetPointer(entity, out combatDI))
                return true;

            return false;
        }
        public static unsafe bool TryGetTeams(Frame frame, EntityRef entity, out Teams* teams)
        {
            if (frame.Unsafe.TryGetPointer(entity, out teams))
                return true;

            return false;
        }
        public static unsafe bool TryGetGrab(Frame frame, EntityRef entity, out Grab* grab)
        {
            if (frame.Unsafe.TryGetPointer(entity, out grab))
                return true;

            return false;
        }
        public static unsafe bool TryGetKinematicBody(Frame frame, EntityRef entity, out KinematicBody* kinematicBody)
        {
            if (frame.Unsafe.TryGetPointer(entity, out kinematicBody))
                return true;

            return false;
        }
        public static unsafe bool TryGetContinuousRotation(Frame frame, EntityRef entity, out ContinuousRotation* continuousRotation)
        {
            if (frame.Unsafe.TryGetPointer(entity, out continuousRotation))
                return true;

            return false;
        }
        public static unsafe bool TryGetCameraTarget(Frame frame, EntityRef entity, out CameraTarget* cameraTarget)
        {
            if (frame.Unsafe.TryGetPointer(entity, out cameraTarget))
                return true;

            return false;
        }
        //Characters
        public static unsafe bool TryGetStellarNPC(Frame frame, EntityRef entity, out StellarNPC* npc)
        {
            if (frame.Unsafe.TryGetPointer(entity, out npc))
                return true;

            return false;
        }
        /// <summary>
        /// Boolean form of TryGetStellarNPC; it tests StellarNPC, which is a different component
        /// from the SpeedRunnersNPC tested by IsCharacterSpeedRunnersNPC.
        /// </summary>
        public static unsafe bool IsCharacterNPC(Frame frame, EntityRef entity)
        {
            StellarNPC* npc;
            return TryGetStellarNPC(frame, entity, out npc);
        }
        public static unsafe bool TryGetJump(Frame frame, EntityRef entity, out Jump* jump)
        {
            if (frame.Unsafe.TryGetPointer(entity, out jump))
                return true;

            return false;
        }
        public static unsafe bool TryGetEnergyBar(Frame frame, EntityRef entity, out EnergyBar* energyBar)
        {
            // Uses the same owner redirection as the combat resource lookups, so partner entities
            // read the energy bar stored on their owner.
            if (PartnersManager.TryFind(frame, entity, out PartnersManager* partnersManager, out EntityRef owner))
            {
                if (frame.Unsafe.TryGetPointer(owner, out energyBar))
                    return true;
            }
            else if (frame.Unsafe.TryGetPointer(entity, out energyBar))
                return true;

            return false;
        }
        /// <summary>
        /// Returns the existing Movable when present; with addComponent true it creates one first,
        /// otherwise it behaves like the other lookups.
        /// </summary>
        public static unsafe bool TryGetMovable(Frame frame, EntityRef entity, out Movable* movable, bool addComponent = false)
        {
            if (frame.Unsafe.TryGetPointer(entity, out movable))
                return true;

            if (addComponent)
            {
                // The new Movable's PreviousPosition is taken from the entity's Transform2D when
                // one exists; without a transform it keeps the struct's default value.
                Movable newMovable = new Movable();
                if (TryGetTransform(frame, entity, out Transform2D* transform))
                {
                    newMovable.PreviousPosition = transform->Position;
                }

                // The component is set on the entity before the second lookup, because the out
                // pointer must refer to the stored copy and not to the local newMovable.
                frame.Set(entity, newMovable);
                // The recursive call uses the default addComponent of false, so it cannot add
                // again and loop; its result is the method's result.
                return TryGetMovable(frame, entity, out movable);
            }

            return false;
        }

        //Status Effects
        public static unsafe bool TryGetStatusEffectsHolder(this Frame frame, EntityRef entity, out StatusEffectsHolder* statusEffectsHolder)
        {
            if (frame.Unsafe.TryGetPointer(entity, out statusEffectsHolder))
                return true;

            return false;
        }
        public static unsafe bool TryGetStatusEffectsModifiers(Frame frame, EntityRef entity, out StatusEffectsModifiers* statusEffectsModifiers)
        {
            if (frame.Unsafe.TryGetPointer(entity, out statusEffectsModifiers))
                return true;

            return false;
        }

        /// <summary>
        /// Does not destroy the entity; it only records it in a DestroyEntitiesManager's
        /// EntitiesToDestroy list, and frame.Destroy is not called here.
        /// </summary>
        public static unsafe void DestroyEntity(Frame frame, EntityRef entity)
        {
            ComponentFilter<DestroyEntitiesManager> destroyEntitiesManagerFilter = frame.Filter<DestroyEntitiesManager>();

            // Only the first DestroyEntitiesManager the filter yields is used, so all queued
            // entities end up in that one manager's list.
            if (destroyEntitiesManagerFilter.NextUnsafe(out EntityRef destroyEntitiesManagerEntity, out DestroyEntitiesManager* destroyEntitiesManager))
            {
                // If the list cannot be resolved, the entity is not recorded and the method
                // returns without any signal to the caller.
                if (frame.TryResolveList(destroyEntitiesManager->EntitiesToDestroy, out QList<EntityRef> entityList))
                {
                    // IndexOf keeps the list free of duplicates, so queuing the same entity twice
                    // stores it once.
                    if(entityList.IndexOf(entity) == -1)
                        entityList.Add(entity);
                }
            }
            else
            {
                // When no manager exists yet, a new entity is created to hold one; this happens
                // once, since later calls find it through the filter.
                EntityRef newEntity = frame.Create();
                frame.Set(newEntity, new DestroyEntitiesManager());

                // The recursive call finds the manager created just above and takes the queuing
                // branch; it is not reached again within that call.
                DestroyEntity(frame, entity);
            }
        }

        /// <summary>
        /// Read-only counterpart of DestroyEntity: it uses the same first manager but never creates
        /// one, so before any DestroyEntity call it simply returns false.
        /// </summary>
        public static unsafe bool IsEntityInDestroyQueue(Frame frame, EntityRef entity)
        {
            ComponentFilter<DestroyEntitiesManager> destroyEntitiesManagerFilter = frame.Filter<DestroyEntitiesManager>();
            // No manager, a list that cannot be resolved, and an entity missing from the list all
            // lead to false.
            if (destroyEntitiesManagerFilter.NextUnsafe(out EntityRef destroyEntitiesManagerEntity, out DestroyEntitiesManager* destroyEntitiesManager))
            {
                if (frame.TryResolveList(destroyEntitiesManager->EntitiesToDestroy, out QList<EntityRef> entityList))
                {
                    if (entityList.IndexOf(entity) != -1)
                        return true;
                }
            }
            return false;
        }
    }
}
