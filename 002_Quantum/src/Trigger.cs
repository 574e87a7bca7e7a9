/*
 * Tracks which physics bodies are inside a trigger area and fires enter and exit effects when that
 * set changes. Each Update call first resets the per-tick enter and exit entities. If the trigger
 * is active, it then tests every active body against the entity's sphere shape, its polygon shape,
 * or both. Each test builds this tick's detected set and compares it with the frame-owned
 * BodiesInTrigger list. It adds newcomers and calls BodyEntered for them, then removes bodies that
 * were not detected and calls BodyExited for them. Those two methods pass the event on to whatever
 * other components sit on the trigger entity or on the body.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum
{
    /// <summary>
    /// Explicit layout pins every field to a fixed byte offset, so the declaration order here does
    /// not decide the memory layout.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct Trigger : IComponent
    {
        [FieldOffset(0)]
        public QBoolean Active;
        /// <summary>
        /// Raw pointer to a frame-owned list of the entities currently inside the trigger. Read it
        /// through BodiesInTrigger and resolve it with frame.TryResolveList before use.
        /// </summary>
        [FieldOffset(4)]
        [HideInInspector]
        [FramePrinter.PtrQList(typeof(EntityRef))]
        private Ptr BodiesInTriggerPtr;
        /// <summary>
        /// Compared against each active body so the trigger skips its own body. It is also the
        /// entity whose StateMachine receives the enter and exit event groups.
        /// </summary>
        [FieldOffset(8)]
        [HideInInspector]
        public EntityRef Entity;
        /// <summary>
        /// Holds the last entity that entered during the latest Update, or None. If several bodies
        /// enter in one tick, only the last one processed stays here.
        /// </summary>
        [FieldOffset(16)]
        [HideInInspector]
        public EntityRef TriggerEnterEntity;
        /// <summary>
        /// Holds the last entity that left during the latest Update, or None. It follows the same
        /// last-one-wins rule as TriggerEnterEntity.
        /// </summary>
        [FieldOffset(24)]
        [HideInInspector]
        public EntityRef TriggerExitEntity;

        /// <summary>
        /// Wraps the raw pointer as a typed list handle. The setter stores only the handle's
        /// pointer.
        /// </summary>
        public QListPtr<EntityRef> BodiesInTrigger
        {
            get => new QListPtr<EntityRef>(BodiesInTriggerPtr);
            set => BodiesInTriggerPtr = value.Ptr;
        }

        /// <summary>
        /// Combines the fields with a seed and a multiplier of 31, in declaration order. Unchecked
        /// lets the arithmetic wrap on overflow. The list is hashed by its pointer, not by its
        /// contents.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1163;
                hash = hash * 31 + Active.GetHashCode();
                hash = hash * 31 + BodiesInTriggerPtr.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + TriggerEnterEntity.GetHashCode();
                hash = hash * 31 + TriggerExitEntity.GetHashCode();
                return hash;
            }
        }
        
        /// <summary>
        /// Only resets the list pointer to default, so the component stops referring to the list.
        /// It does not clear the list.
        /// </summary>
        public void ClearPointers(Frame f, EntityRef entity)
        {
            BodiesInTriggerPtr = default;
        }

        /// <summary>
        /// Removal callback that receives the component as an untyped pointer. It casts the pointer
        /// back to Trigger and clears the list pointer.
        /// </summary>
        public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr)
        {
            var component = (Trigger*)ptr;
            component->ClearPointers((Frame)frame, entity);
        }
        
        /// <summary>
        /// Exposes trigger state as fixed-point numbers: Active maps to 1 or 0. Any other variable
        /// returns 0.
        /// </summary>
        internal FP GetValue(Frame frame, TriggerVariable variable)
        {
            switch (variable)
            {
                case TriggerVariable.Trigger_Active:
                    return Active ? FP._1 : FP._0;
            }
        
            return FP._0;
        }
        
        /// <summary>
        /// Routes through Enable and Disable rather than writing Active directly, so switching off
        /// also empties the body list. Variables other than Trigger_Active are ignored.
        /// </summary>
        internal void SetValue(Frame frame, TriggerVariable variable, FP value)
        {
            switch (variable)
            {
                case TriggerVariable.Trigger_Active:
                    if (FPUtility.ToBoolean(value))
                        Enable(frame);
                    else
                        Disable(frame);
                    break;
            }
        }
        
        internal void Enable(Frame frame)
        {
            Active = true;
        }
        
        /// <summary>
        /// Empties BodiesInTrigger without calling BodyExited. Bodies that were inside get no exit
        /// effects, and they count as new entries once the trigger is enabled again.
        /// </summary>
        internal void Disable(Frame frame)
        {
            Active = false;
            ClearBodies(frame);
        }

        /// <summary>
        /// Runs once per tick for one trigger. activeBodies supplies each body's entity, physics
        /// body pointer and transform.
        /// </summary>
        public void Update(Frame frame, EntityRef triggerEntity, List<PhysicsBodyEntity> activeBodies)
        {
            // Cleared before the Active check, so an inactive trigger reports no enter or exit
            // entity for this tick.
            TriggerEnterEntity = EntityRef.None;
            TriggerExitEntity = EntityRef.None;
            
            // An inactive trigger skips detection completely and keeps its current body list as it
            // is.
            if (!Active)
                return; 
            
            FPVector2 triggerPosition = FPVector2.Zero;
            FP triggerRotation = FP._0;
            // If the entity has no transform, the shapes are evaluated at the origin with zero
            // rotation.
            if (EntityUtils.TryGetTransform(frame, triggerEntity, out Transform2D* triggerTransform))
            {
                triggerPosition = triggerTransform->Position;
                triggerRotation = triggerTransform->Rotation;
            }
            
            // Sphere Detection
            if (EntityUtils.TryGetTriggerSphereShape(frame, triggerEntity, out TriggerSphereShape* triggerSphereShape))
                EvaluateSphereCollision(frame, triggerEntity, triggerSphereShape, triggerPosition, triggerRotation, activeBodies);
            
            // Polygon Detection
            if (EntityUtils.TryGetTriggerPolygonShape(frame, triggerEntity, out TriggerPolygonShape* triggerPolygonShape))
                EvaluatePolygonCollision(frame, triggerEntity, triggerPolygonShape, triggerPosition, triggerRotation, activeBodies);
        }

        /// <summary>
        /// Sphere test: a body counts as inside when at least one of its four ECB points (top,
        /// bottom, left, right) lies within Radius of the rotated sphere center. The other points
        /// of the body are not tested.
        /// </summary>
        private void EvaluateSphereCollision(Frame frame, EntityRef triggerEntity, TriggerSphereShape* sphereShape, FPVector2 position, FP rotation, List<PhysicsBodyEntity> activeBodies)
        {
            // If the body list cannot be resolved, nothing is detected and no events fire.
            if (!frame.TryResolveList(BodiesInTrigger, out var bodiesInTrigger)) 
                return;
                
            List<EntityRef> detectedEntities = new List<EntityRef>();
        
            // The rotation is converted from radians to degrees before it is passed to
            // RotatePointAroundPivot.
            var angle = rotation * FP.Rad2Deg;
            FP sqRadius = sphereShape->Radius * sphereShape->Radius;
            // Center is a local offset. It is rotated about the origin by the entity's rotation
            // and then moved to the entity's position.
            FPVector2 center = position + MathUtils.RotatePointAroundPivot(sphereShape->Center, FPVector2.Zero, angle);
            FPVector2[] corners = new FPVector2[4];
            
            for (int i = 0; i < activeBodies.Count; i++)
            {
                PhysicsBodyEntity physicsBodyEntity = activeBodies[i];
                
                // Skips the trigger's own body.
                if (Entity == physicsBodyEntity.Entity) 
                    continue;
                    
                // The four ECB points are placed in world space with the body's transform. They
                // are written into one reused array for every body.
                corners[0] = physicsBodyEntity.PhysicsBody->ECB.GlobalTop(physicsBodyEntity.Transform);
                corners[1] = physicsBodyEntity.PhysicsBody->ECB.GlobalBottom(physicsBodyEntity.Transform);
                corners[2] = physicsBodyEntity.PhysicsBody->ECB.GlobalLeft(physicsBodyEntity.Transform);
                corners[3] = physicsBodyEntity.PhysicsBody->ECB.GlobalRight(physicsBodyEntity.Transform);

                // Squared distances avoid square roots. Only the nearest of the four points is
                // kept.
                FP smallestSQDistance = FPVector2.DistanceSquared(corners[0], center);
                for (int j = 1; j < corners.Length; j++)
                {
                    FP tempDistance = FPVector2.DistanceSquared(corners[j], center);
                    
                    if (tempDistance < smallestSQDistance)
                    {
                        smallestSQDistance = tempDistance;
                    }
                }
                
                // Example: Radius 3 gives sqRadius 9. A nearest point at offset (2,2) has squared
                // distance 8, which is not above 9, so the body is detected. A point exactly on
                // the edge also counts as inside.
                if (smallestSQDistance > sqRadius) 
                    continue;
                    
                detectedEntities.Add(physicsBodyEntity.Entity);
            }
            
            // Add
            for (int i = 0; i < detectedEntities.Count; i++)
            {
                // Enter pass runs before the exit pass, so in one tick every BodyEntered call
                // happens before any BodyExited call.
                EntityRef entity = detectedEntities[i];

                // The IndexOf check keeps the list free of duplicates. A body that stays inside
                // fires BodyEntered only on its first tick.
                if (bodiesInTrigger.IndexOf(entity) == -1)
                {
                    bodiesInTrigger.Add(entity);
                    BodyEntered(frame, triggerEntity, entity);
                }
            }
            
            // Remove
            for (int i = bodiesInTrigger.Count - 1; i >= 0; i--)
            {
                // The loop walks backward, so removing the current item never shifts an entry that
                // has not been visited yet.
                EntityRef entity = bodiesInTrigger[i];

                // Any listed body not detected this tick is treated as having left, including a
                // body that is no longer in activeBodies.
                if (detectedEntities.IndexOf(entity) == -1)
                {
                    bodiesInTrigger.Remove(entity);
                    BodyExited(frame, triggerEntity, entity);
                }
            }
        }
        
        /// <summary>
        /// Polygon test in two stages. A cheap distance check against the polygon's farthest vertex
        /// comes first. Then a point-in-polygon test runs on the four ECB points, and one point
        /// inside is enough.
        /// </summary>
        private void EvaluatePolygonCollision(Frame frame, EntityRef triggerEntity, TriggerPolygonShape* polygonShape, FPVector2 position, FP rotation, List<PhysicsBodyEntity> activeBodies)
        {
            if (!frame.TryResolveList(BodiesInTrigger, out var bodiesInTrigger)) 
                return;
                
            List<EntityRef> detectedEntities = new List<EntityRef>();
        
            // Grows to the largest squared distance from the rotated center to any world-space
            // vertex. That value acts as a bounding radius for the first stage.
            FP detectionDistanceSquared = FP._0;
            var angle = rotation * FP.Rad2Deg;
            FPVector2 center = position + MathUtils.RotatePointAroundPivot(polygonShape->Center, FPVector2.Zero, angle);
            
            // If the vertex list cannot be resolved, the method returns before any add or remove,
            // so the body list and its events stay as they were.
            if (!frame.TryResolveList(polygonShape->PolygonVertices, out var polygonVertices))
                return;
                
            // Each vertex is rotated about the origin and moved by the entity's position, the same
            // way as Center, so vertices and center share one frame of reference.
            FPVector2[] vertices = new FPVector2[polygonVertices.Count];
            for (int i = 0; i < polygonVertices.Count; i++)
            {
                var v = position + MathUtils.RotatePointAroundPivot(polygonVertices[i], FPVector2.Zero, angle);
                vertices[i] = v;
                
                FP vertexDistance = FPVector2.DistanceSquared(v, center);
                // Example: vertices (±2,±1) around a zero center all have squared distance 5, so
                // detectionDistanceSquared becomes 5.
                detectionDistanceSquared = vertexDistance > detectionDistanceSquared ? vertexDistance : detectionDistanceSquared;
            }
            
            FPVector2[] corners = new FPVector2[4];
            for (int i = 0; i < activeBodies.Count; i++)
            {
                PhysicsBodyEntity physicsBodyEntity = activeBodies[i];
                
                if (Entity == physicsBodyEntity.Entity) 
                    continue;
                    
                corners[0] = physicsBodyEntity.PhysicsBody->ECB.GlobalTop(physicsBodyEntity.Transform);
                corners[1] = physicsBodyEntity.PhysicsBody->ECB.GlobalBottom(physicsBodyEntity.Transform);
                corners[2] = physicsBodyEntity.PhysicsBody->ECB.GlobalLeft(physicsBodyEntity.Transform);
                corners[3] = physicsBodyEntity.PhysicsBody->ECB.GlobalRight(physicsBodyEntity.Transform);
                
                FP smallestDistanceSq = FPVector2.DistanceSquared(corners[0], center);
                for (int j = 1; j < corners.Length; j++)
                {
                    FP tempDistance = FPVector2.DistanceSquared(corners[j], center);
                    
                    if (tempDistance < smallestDistanceSq)
                    {
                        smallestDistanceSq = tempDistance;
                    }
                }
                
                // With the bound at 5, a body whose nearest ECB point has squared distance 6 is
                // skipped without running PointInPolygon.
                if (smallestDistanceSq > detectionDistanceSquared) 
                    continue;
                
                // The || operator short-circuits, so the test stops at the first point found
                // inside.
                bool insideTrigger = PhysicsUtils.PointInPolygon(corners[0], vertices) || 
                                     PhysicsUtils.PointInPolygon(corners[1], vertices) ||
                                     PhysicsUtils.PointInPolygon(corners[2], vertices) ||
                                     PhysicsUtils.PointInPolygon(corners[3], vertices);

                if (!insideTrigger) 
                    continue;
                    
                detectedEntities.Add(physicsBodyEntity.Entity);
            }
            
            // Add
            EntityRef entity = EntityRef.None;
            for (int i = 0; i < detectedEntities.Count; i++)
            {
                entity = detectedEntities[i];

                // Same add rule as the sphere test: only bodies not already listed are added and
                // fire BodyEntered.
                if (bodiesInTrigger.IndexOf(entity) == -1)
                {
                    bodiesInTrigger.Add(entity);
                    BodyEntered(frame, triggerEntity, entity);
                }
            }
            
            // Remove
            entity = EntityRef.None;
            // Backward walk, as in the sphere test, so removals do not skip entries.
            for (int i = bodiesInTrigger.Count - 1; i >= 0; i--)
            {
                entity = bodiesInTrigger[i];

                if (detectedEntities.IndexOf(entity) == -1)
                {
                    bodiesInTrigger.Remove(entity);
                    BodyExited(frame, triggerEntity, entity);
                }
            }
        }
        
        /// <summary>
        /// Runs the effects for a body entering, in a fixed order. It records the entrant, attaches
        /// the entity and physics modifiers to the body's EntityModifierTarget, and applies an
        /// Initial velocity as an impulse. It plays enter sound and animation for PlayOnEnter or
        /// Both, fires the state machine's OnEntityEnter group, and then calls OnBodyEnter.
        /// </summary>
        private void BodyEntered(Frame frame, EntityRef triggerEntity, EntityRef otherEntity)
        {
            TriggerEnterEntity = otherEntity;
            
            // The modifier is attached only when the trigger has an EntityModifier and the body
            // has an EntityModifierTarget. It is registered by the trigger entity's reference.
            if (EntityUtils.TryGetEntityModifier(frame, triggerEntity, out EntityModifier* entityModifier))
            {
                if (EntityUtils.TryGetEntityModifierTarget(frame, otherEntity, out EntityModifierTarget* entityModifierTarget))
                {
                    entityModifierTarget->AddEntityModifier(frame, triggerEntity);
                }
            }
            
            if (EntityUtils.TryGetPhysicsModifier(frame, triggerEntity, out PhysicsModifier* physicsModifier))
            {
                if (EntityUtils.TryGetEntityModifierTarget(frame, otherEntity, out EntityModifierTarget* entityModifierTarget))
                {
                    entityModifierTarget->AddPhysicsModifier(frame, triggerEntity);
                }
            }

            if (EntityUtils.TryGetVelocityModifier(frame, triggerEntity, out VelocityModifier* velocityModifier))
            {
                // Only the Initial type acts on entry, as a single impulse. The Constant type is
                // applied every tick in VelocityModifier.Update instead.
                if (velocityModifier->Type == VelocityType.Initial)
                {
                    velocityModifier->ApplyVelocity(frame, otherEntity, true);
                }
            }
            
            if (EntityUtils.TryGetStageSFX(frame, triggerEntity, out StageSFX* stageSFX))
            {
                if (stageSFX->ExecutionMode == StageExecutionMode.PlayOnEnter || stageSFX->ExecutionMode == StageExecutionMode.Both)
                    stageSFX->PlaySFX(frame, triggerEntity);
            }
            
            if (EntityUtils.TryGetNonDeterministicAniamtion(frame, triggerEntity, out NonDeterministicAnimation* nonDeterministicAnimation))
            {
                if (nonDeterministicAnimation->ExecutionMode == StageExecutionMode.PlayOnEnter || nonDeterministicAnimation->ExecutionMode == StageExecutionMode.Both)
                    nonDeterministicAnimation->PlayAnimation(frame, triggerEntity);
            }
            
            // Looks up the state machine on the stored Entity field, not on triggerEntity.
            if (EntityUtils.TryGetStateMachine(frame, Entity, out StateMachine* stateMachine))
            {
                stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnEntityEnter);
            }
            
            OnBodyEnter(frame, triggerEntity, otherEntity);
        }
        
        /// <summary>
        /// Gameplay reactions of other components on the trigger entity. Each one runs only if that
        /// component exists, and several can run for one entry.
        /// </summary>
        private void OnBodyEnter(Frame frame, EntityRef triggerEntity, EntityRef otherEntity)
        {
            // Start / Finish
            if (EntityUtils.TryGetCheckpoint(frame, triggerEntity, out Checkpoint* checkpoint))
            {
                checkpoint->OnBodyEnter(frame, triggerEntity, otherEntity);
            }
            if (EntityUtils.TryGetSuperBoostVolume(frame, triggerEntity, out SuperBoostVolume* superBoostVolume))
            {
                superBoostVolume->OnBodyEnter(frame, otherEntity);
            }
            // Blastzone handling needs all three: a BlastzoneTrigger on the trigger, and both a
            // SpeedRunnersCharacter and a PhysicsBody on the body.
            if (EntityUtils.TryGetBlastzoneTrigger(frame, triggerEntity, out BlastzoneTrigger* blastzoneTrigger) &&
                EntityUtils.TryGetSpeedRunnersCharacter(frame, otherEntity, out SpeedRunnersCharacter* speedRunnersCharacter) && 
                EntityUtils.TryGetPhysicsBody(frame, otherEntity, out PhysicsBody* physicsBody))
            {
                physicsBody->OnEnterBlastzone(frame, BlastzoneEdge.Undefined, true);

                // Teleports the body only when a respawn point is set and has a transform. The
                // target checkpoint is redirected only if that entity also has a RespawnPoint.
                if (blastzoneTrigger->RespawnPoint != EntityRef.None && EntityUtils.TryGetTransform(frame, blastzoneTrigger->RespawnPoint, out Transform2D* respawnPoint))
                {
                    PhysicsSystem.TeleportEntity(frame, otherEntity, respawnPoint->Position, true);
                
                    if (EntityUtils.TryGetRespawnPoint(frame, blastzoneTrigger->RespawnPoint, out RespawnPoint* targetRespawnPoint))
                    {
                        speedRunnersCharacter->TargetCheckpoint = targetRespawnPoint->NextCheckPoint;
                    }
                }
            }
            if (EntityUtils.TryGetAIVolume(frame, triggerEntity, out AIVolume* aiVolume))
            {
                aiVolume->OnBodyEnter(frame, otherEntity);;
            }
            
            // Physics
            if (EntityUtils.TryGetTrapDoorSwitch(frame, triggerEntity, out TrapDoorSwitch* trapDoorSwitch))
            {
                trapDoorSwitch->OnBodyEnter(frame);
            }
            if (EntityUtils.TryGetMechanicTutorialGoalTrigger(frame, triggerEntity, out MechanicTutorialGoalTrigger* mechanicTutorialGoalTrigger))
            {
                mechanicTutorialGoalTrigger->OnBodyEnter(frame, otherEntity);
            }

            if (EntityUtils.TryGetEscapeRoomGoalTrigger(frame, triggerEntity, out EscapeRoomGoalTrigger* escapeRoomGoalTrigger))
            {
                escapeRoomGoalTrigger->OnBodyEnter(frame, otherEntity);
            }
            
            // Others
            if (EntityUtils.TryGetSecretRoomTrigger(frame, triggerEntity, out SecretRoomTrigger* secretRoomTrigger) &&
                EntityUtils.TryGetSpeedRunnersCharacter(frame, otherEntity, out SpeedRunnersCharacter* spr))
            {
                // Setting Active to false makes every later Update return early.
                // OnSecretRoomDiscovered is therefore raised once until something enables the
                // trigger again.
                Active = false;
                frame.Events.OnSecretRoomDiscovered(triggerEntity);
            }
        }
        
        /// <summary>
        /// Mirror of BodyEntered. It removes the modifiers the trigger attached, plays sound and
        /// animation for PlayOnExit or Both, and applies an InitialOnExit velocity as an impulse.
        /// It fires OnEntityExit on the state machine of the Entity field, then calls OnBodyExit.
        /// </summary>
        private void BodyExited(Frame frame, EntityRef triggerEntity, EntityRef otherEntity)
        {
            TriggerExitEntity = otherEntity;
            
            if (EntityUtils.TryGetEntityModifier(frame, triggerEntity, out EntityModifier* entityModifier))
            {
                if (EntityUtils.TryGetEntityModifierTarget(frame, otherEntity, out EntityModifierTarget* entityModifierTarget))
                {
                    entityModifierTarget->RemoveEntityModifier(frame, triggerEntity);
                }
            }
            
            if (EntityUtils.TryGetPhysicsModifier(frame, triggerEntity, out PhysicsModifier* physicsModifier))
            {
                if (EntityUtils.TryGetEntityModifierTarget(frame, otherEntity, out EntityModifierTarget* entityModifierTarget))
                {
                    entityModifierTarget->RemovePhysicsModifier(frame, triggerEntity);
                }
            }
            
            if (EntityUtils.TryGetStageSFX(frame, triggerEntity, out StageSFX* stageSFX))
            {
                if (stageSFX->ExecutionMode == StageExecutionMode.PlayOnExit || stageSFX->ExecutionMode == StageExecutionMode.Both)
                    stageSFX->PlaySFX(frame, triggerEntity);
            }
            if (EntityUtils.TryGetNonDeterministicAniamtion(frame, triggerEntity, out NonDeterministicAnimation* nonDeterministicAnimation))
            {
                if (nonDeterministicAnimation->ExecutionMode == StageExecutionMode.PlayOnExit || nonDeterministicAnimation->ExecutionMode == StageExecutionMode.Both)
                    nonDeterministicAnimation->PlayAnimation(frame, triggerEntity);
            }
            if (EntityUtils.TryGetVelocityModifier(frame, triggerEntity, out VelocityModifier* velocityModifier))
            {
                if (velocityModifier->Type == VelocityType.InitialOnExit)
                {
                    velocityModifier->ApplyVelocity(frame, otherEntity, true);
                }
            }
            
            if (EntityUtils.TryGetStateMachine(frame, Entity, out StateMachine* stateMachine))
            {
                stateMachine->ExecuteEventGroup(frame, StateGroupEvent.OnEntityExit);
            }
            
            OnBodyExit(frame, triggerEntity, otherEntity);
        }

        /// <summary>
        /// Only checkpoints and super boost volumes react to a body leaving.
        /// </summary>
        private void OnBodyExit(Frame frame, EntityRef triggerEntity, EntityRef otherEntity)
        {
            // Start / Finish
            if (EntityUtils.TryGetCheckpoint(frame, triggerEntity, out Checkpoint* checkpoint))
            {
                checkpoint->OnBodyExit(frame, triggerEntity, otherEntity);
            }
            if (EntityUtils.TryGetSuperBoostVolume(frame, triggerEntity, out SuperBoostVolume* superBoostVolume))
            {
                superBoostVolume->OnBodyExit(frame, otherEntity);
            }
        }
        
        /// <summary>
        /// Empties the list without firing exit effects. It does nothing if the list cannot be
        /// resolved.
        /// </summary>
        internal void ClearBodies(Frame frame)
        {
            if (!frame.TryResolveList(BodiesInTrigger, out var list)) 
                return;
                
            list.Clear();
        }
    }
}
