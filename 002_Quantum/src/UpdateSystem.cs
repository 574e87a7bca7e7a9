/*
 * Runs the per-frame update of gameplay components in a fixed order, but only when
 * Utils.SystemsEnabled allows it. Grabs and camera targets update first, then the camera manager.
 * Next, visibility is decided for every VisibilityTarget, either from the camera rect or from the
 * active VisibilitySource boxes. Game entities, character and stage components, the game mode,
 * partners, the match timer and status effects follow, so each later step sees the changes earlier
 * steps made in the same frame.
 */
using Photon.Deterministic;
using System.Collections.Generic;

namespace Quantum
{
    public unsafe class UpdateSystem : SystemMainThread
    {
        public override void OnInit(Frame frame)
        {
            // OnInit only defers to the base implementation.
            base.OnInit(frame);
        }

        /// <param name="frame">Current simulation frame.</param>
        public override void Update(Frame frame)
        {
            // When systems are disabled, nothing here runs for the frame, so visibility flags keep
            // their previous values.
            if (!Utils.SystemsEnabled(frame))
            {
                return;
            }
            
            var grabFilter = frame.Filter<Grab>();
            while (grabFilter.NextUnsafe(out EntityRef entity, out Grab* grab))
            {
                // Inactive grabs are skipped.
                if (grab->Active)
                {
                    grab->Update(frame);
                }
            }
            
            var cameraFilter = frame.Filter<CameraTarget>();
            
            while (cameraFilter.NextUnsafe(out EntityRef e, out CameraTarget* component))
            {
                component->Update(frame);
            }
            
            var cameraSources = new List<SimpleAABB>();

            // The camera rect is the visibility source unless the camera manager opts out; with no
            // camera manager the list stays empty, and every target below ends up not visible.
            var useAABB = true;
            
            if(CameraManager.TryFind(frame, out var cameraManager))
            {
                // The manager updates before its CameraRect is read, so visibility uses this
                // frame's rect.
                cameraManager->Update(frame);

                // When used, the rect is first passed through MathUtils.MultiplyRect with
                // FP._1_20.
                if (cameraManager->ExcludeAsVisibilitySource) { useAABB = false; }
                else { cameraSources.Add(MathUtils.MultiplyRect(cameraManager->CameraRect, FP._1_20)); }
            }
            
            if (!useAABB)
            {
                var filter = frame.Filter<VisibilitySource, Transform2D>();
                
                SimpleAABB bounds = new SimpleAABB();
                while (filter.NextUnsafe(out EntityRef entity, out VisibilitySource* source, out Transform2D* transform)) 
                {
                    if (!source->Active) { continue; }
                    
                    // Source bounds are stored relative to their entity, so the position is added
                    // to place them in world space.
                    bounds.TopLeft = source->Bounds.TopLeft + transform->Position;
                    bounds.BottomRight = source->Bounds.BottomRight + transform->Position;
                    cameraSources.Add(bounds);
                }
            }

            var visibilityTargetFilter = frame.Filter<VisibilityTarget, Transform2D>();
            SimpleAABB targetBounds = new SimpleAABB();
            
            while (visibilityTargetFilter.NextUnsafe(out EntityRef entity, out VisibilityTarget* target, out Transform2D* transform)) 
            {
                targetBounds.TopLeft = target->Bounds.TopLeft + transform->Position;
                targetBounds.BottomRight = target->Bounds.BottomRight + transform->Position;

                // Each target is reset to not visible, then marked visible at the first source
                // whose box intersects its world-space box; the remaining sources are not checked.
                target->Visible = false;
                for (int i = 0; i < cameraSources.Count; i++)
                {
                    var cameraSource = cameraSources[i];
                    if (cameraSource.Intersects(targetBounds))
                    {
                        target->Visible = true;
                        break;
                    }
                }
            }

            var entityFilter = frame.Filter<GameEntity>();
            
            while (entityFilter.NextUnsafe(out EntityRef e, out GameEntity* component))
            {
                component->Update(frame);
            }
            
            // Character, trap door, NPC, item and stats updates run after game entities and before
            // the game mode.
            OnUpdate(frame);
            
            if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode)) { gameMode.OnUpdate(frame); }

            var partnersFilter = frame.Filter<PartnersManager>();
            while (partnersFilter.NextUnsafe(out EntityRef entity, out PartnersManager* manager))
            {
                manager->Update(frame);
            }
            
            if (MatchTimer.TryFind(frame, out var matchTimer)) { matchTimer->Update(frame); }
            
            var statusEffectFilter = frame.Filter<StatusEffectsHolder>();
            while (statusEffectFilter.NextUnsafe(out EntityRef entity, out StatusEffectsHolder* effectHolder))
            {
                effectHolder->Update(frame);
            }
        }

        private void OnUpdate(Frame frame)
        {
            // Settings are fetched once and passed to every character.
            var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            
            var playerFilter = frame.Filter<SpeedRunnersCharacter>();
            
            while (playerFilter.NextUnsafe(out EntityRef entity, out SpeedRunnersCharacter* player))
            {
                player->Update(frame, settings);
            }
            
            // Switches update before trap doors within the same frame.
            var trapDoorSwitchFilter = frame.Filter<TrapDoorSwitch>();
            while (trapDoorSwitchFilter.NextUnsafe(out EntityRef entity, out TrapDoorSwitch* component))
            {
                component->Update(frame);
            }
            
            var trapDoorFilter = frame.Filter<TrapDoor>();
            while (trapDoorFilter.NextUnsafe(out EntityRef entity, out TrapDoor* component))
            {
                component->Update(frame);
            }
            
            var snrNPCFilter = frame.Filter<SpeedRunnersNPC>();
            while (snrNPCFilter.NextUnsafe(out EntityRef entity, out SpeedRunnersNPC* npc))
            {
                npc->Update(frame, entity);
            }
            
            var itemAutoTriggerFilter = frame.Filter<ItemAutoTrigger>();
            while (itemAutoTriggerFilter.NextUnsafe(out EntityRef entity, out ItemAutoTrigger* component))
            {
                component->Update(frame);
            }
            
            var playerStatsFilter = frame.Filter<PlayerStats>();
            while (playerStatsFilter.NextUnsafe(out EntityRef entity, out PlayerStats* component))
            {
                component->Update(frame);
            }
        }
    }
}
