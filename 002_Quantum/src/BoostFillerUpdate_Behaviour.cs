/*
 * While the state is active, every update adds boost to each SpeedRunnersCharacter whose body is
 * in the target entity's trigger. OnEnter turns on update logic. OnUpdate then counts alive
 * runners and picks a solo multiplier. It scales the per-second fill rate by that multiplier and
 * the frame's delta time, and gives the same amount to every qualifying body in the trigger list.
 */
using Photon.Deterministic;

namespace Quantum
{
    [System.Serializable]
    public class BoostFillerUpdate_Behaviour : StateBehaviour
    {
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // Enables OnUpdate for this state; the behaviours here that act only in OnExecute
            // leave it unset.
            HasUpdateLogic = true;
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
            SpeedRunnersSettingsData speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            int playersAlive = 0;
            FP soloMultiplier = 1;
            
            if (EntityUtils.TryGetTrigger(frame, targetEntityData.Entity, out Trigger* trigger) &&
                frame.TryResolveList(trigger->BodiesInTrigger, out var triggerBodies))
            {
                // Counts alive runners in the whole frame, not just those inside the trigger; this
                // only runs when the trigger and its body list both resolve.
                foreach (var playerCharacter in frame.Unsafe.GetComponentBlockIterator<SpeedRunnersCharacter>())
                {
                    if (!playerCharacter.Component->Alive) continue;
                    playersAlive++;
                }
                
                // With exactly one runner alive the configured multiplier applies; with zero or
                // two or more alive it stays 1.
                if (playersAlive == 1) soloMultiplier = speedRunnersSettings.SinglePlayerBoostFillMultiplier;

                // The rate is per second; e.g. a BoostFillRate of 30 at a delta time of 1/60 with
                // multiplier 1 gives 0.5 per frame.
                FP boostAmount = speedRunnersSettings.BoostFillRate * soloMultiplier * GameTimeManager.DeltaTime(frame);

                for (var index = 0; index < triggerBodies.Count; index++)
                {
                    // Bodies in the trigger that are not SpeedRunnersCharacters are skipped.
                    if (EntityUtils.TryGetSpeedRunnersCharacter(frame, triggerBodies[index], out var speedRunnersCharacter))
                    {
                        speedRunnersCharacter->AddBoost(frame, boostAmount);
                    }
                }
            }
        }
    }
}
