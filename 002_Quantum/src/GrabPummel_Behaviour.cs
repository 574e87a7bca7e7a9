/*
 * Performs one pummel hit on the entity held by the target's grab. The victim takes Damage, and
 * both sides receive the same hitlag. The victim's state machine can then be sent to the
 * grabbed-hurt state named in the victim's own GrabData.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class GrabPummel_Behaviour : StateBehaviour
  {
    [Header("Logic")]
    public FP Damage;
    public bool TriggerPummelStateOnVictim = true;

    [Header("Visuals")]
    public int HitlagFrames = 4;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // A grab still in progress with nothing held has no victim, so the hit is skipped.
      if (targetEntityData.Grab->GrabState == GrabState.Grabbing && targetEntityData.Grab->GrabbedEntity == EntityRef.None)
      {
        return;
      }

      if (EntityUtils.TryGetCombat(frame, targetEntityData.Grab->GrabbedEntity, out Combat* grabbedCombatComp))
      {
        grabbedCombatComp->ApplyDamage(frame, Damage, out bool deflected);
        // A deflected hit stops here, so neither hitlag nor the pummel state is applied.
        if (deflected)
        {
          return;
        }
        
        targetEntityData.Combat->AddHitLag(HitlagFrames);

        grabbedCombatComp->AddHitLag(HitlagFrames);
      }

      // Also reached when the victim has no Combat component; in that case the state event can
      // still fire without any damage or hitlag.
      if (TriggerPummelStateOnVictim && EntityUtils.TryGetGrab(frame, targetEntityData.Grab->GrabbedEntity, out Grab* grabbedComponent) && EntityUtils.TryGetStateMachine(frame, targetEntityData.Grab->GrabbedEntity, out StateMachine* grabbedStateMachineComp))
      {
        if (frame.TryFindAsset(grabbedComponent->GrabData, out GrabData grabData))
        {
          grabbedStateMachineComp->NotifyStateEvent(frame, grabData.GrabbedHurtNotificationMode, grabData.GrabbedHurtState.Hash, out _, out _);
        }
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
