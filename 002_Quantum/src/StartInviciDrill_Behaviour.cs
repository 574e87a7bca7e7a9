/*
 * Starts the character's invincible drill when the state executes. The frame count comes from the
 * InviciDrillFrames entity variable, read for the target entity. Entities without a
 * SpeedRunnersCharacter are ignored.
 */
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
    [System.Serializable]
    public class StartInviciDrill_Behaviour : StateBehaviour
    {
        /// <summary>
        /// Resolved against the target entity each time the state executes, through GetValue.
        /// </summary>
        [DrawWithLabel] public EntityVariable InviciDrillFrames;
        
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            //Start player invincible drill
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
            {
                // The frame count read from the variable is passed to StartInvinciDrill as its
                // duration.
                character->StartInvinciDrill(frame, InviciDrillFrames.GetValue(frame, targetEntityData));
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
        }
    }
}
