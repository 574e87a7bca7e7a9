/*
 * Respawns the target. On entry, unless UseCustomRespawnPosition is set, it teleports the entity
 * to the spawn point named by RespawnSpawnPointID; it also sends OnRespawn to any status effects
 * holder. CheckRespawnEnd then runs on entry with frame 0 and on each update. Once the
 * RespawnWaitFrames from the combat settings have passed, it finishes the behaviour, shows the
 * entity, reactivates its physics body and combat, refocuses any camera target on its position and
 * runs OnRespawnEndGroup.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class Respawn_Behaviour : StateBehaviour
    {
        public HashString RespawnSpawnPointID = new HashString("Respawn");
        public ExecuteGroupEvent OnRespawnEndGroup;
        public Boolean UseCustomRespawnPosition;

        protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            HasUpdateLogic = true;
            if (UseCustomRespawnPosition == false)
            {
                // When UseCustomRespawnPosition is set, this step is skipped and the entity keeps
                // the position it already has.
                SpawnUtils.TryGetSpawnPoint(frame, RespawnSpawnPointID, false, out FPVector2 position, out _);
                PhysicsSystem.TeleportEntity(frame, targetEntityData.Entity, position, true);
            }

            if(EntityUtils.TryGetStatusEffectsHolder(frame, targetEntityData.Entity, out StatusEffectsHolder* holder))
            {
                holder->NotifyEvent(frame, StatusEffectEvent.OnRespawn);
            }

            // Checking at frame 0 lets a wait that is already complete end on the entering frame
            // instead of on the first update.
            CheckRespawnEnd(frame, stateMachineOwner, targetEntityData, 0);
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {
            CheckRespawnEnd(frame, stateMachineOwner, targetEntityData, currentFrame);
        }

        private unsafe void CheckRespawnEnd(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {
            CombatSettingsData combatSettingsData = frame.SimulationConfig.GetCombatSettingsData(frame);

            if (FrameCountUtils.IsFrameCounterComplete(currentFrame, combatSettingsData.RespawnWaitFrames))
            {
                MarkAsFinished(frame, stateMachineOwner);
                // This undoes the hiding and deactivation applied by KnockedOut_Behaviour.
                targetEntityData.GameEntity->UpdateVisibility(frame, true);

                targetEntityData.PhysicsBody->Active = true;
                targetEntityData.Combat->Active = true;

                if (EntityUtils.TryGetCameraTarget(frame, targetEntityData.Entity, out CameraTarget* cameraTarget) && EntityUtils.TryGetTransform(frame, targetEntityData.Entity, out Transform2D* entityTransform))
                {
                    cameraTarget->UpdateFocusPosition(frame, entityTransform->Position, 1);
                }

                ExecuteGroup(frame, targetEntityData, OnRespawnEndGroup);
            }
        }
    }
}
