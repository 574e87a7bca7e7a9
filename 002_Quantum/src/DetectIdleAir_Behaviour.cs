/*
 * Watches each update for the entity leaving the ground, then switches its state machine to the
 * configured airborne idle state. When the entity has a custom animator, it starts the transition
 * blend first.
 */
using Photon.Analyzer;

namespace Quantum
{
  [System.Serializable]
  public unsafe class DetectIdleAir_Behaviour : StateBehaviourWithEndFrame
  {
    /// <summary>
    /// Defaults to the state named "Idle Air" with a 10-frame transition blend.
    /// </summary>
    public ChangeStateEvent IdleAirState = new ChangeStateEvent(new HashString("Idle Air"), 10);
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      if (!targetEntityData.PhysicsBody->Grounded)
      {
        if (targetEntityData.CustomAnimator != null)
          targetEntityData.CustomAnimator->StartTransitionBlend(frame, IdleAirState.TransitionFrames);
        
        targetEntityData.StateMachine->ChangeState(frame, IdleAirState.StateName.Hash);
      }
    }
  }
}
