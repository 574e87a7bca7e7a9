/*
 * Checks for landing both on execution and on each update. Once the physics body reports grounded,
 * it copies LandLagFrames into OutLandLagFrames, starts the animator blend if there is a custom
 * animator, and changes to the land state.
 */
using Photon.Analyzer;

namespace Quantum
{
  using Quantum.Inspector;
  
  [System.Serializable]
  public unsafe class DetectLand_Behaviour : StateBehaviourWithEndFrame
  {
    /// <summary>
    /// Defaults to the state named "Land Easy" with no transition blend frames.
    /// </summary>
    public ChangeStateEvent LandState = new ChangeStateEvent(new HashString("Land Easy"), 0);
    [DrawWithLabel] public EntityVariable LandLagFrames;
    [DrawWithLabel] public EntityVariable OutLandLagFrames;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // Without this flag, CheckForGround would run only once on execution rather than every
      // frame.
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      CheckForGround(frame, targetEntityData);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      CheckForGround(frame, targetEntityData);
    }

    private void CheckForGround(Frame frame, CachedEntityData targetEntityData)
    {
      if (!targetEntityData.PhysicsBody->Grounded)
        return;
      
      OutLandLagFrames.SetValue(frame, targetEntityData, LandLagFrames.GetValue(frame, targetEntityData));
          
      if (targetEntityData.CustomAnimator != null)
        targetEntityData.CustomAnimator->StartTransitionBlend(frame, LandState.TransitionFrames);
          
      targetEntityData.StateMachine->ChangeState(frame, LandState.StateName.Hash);
    }
  }
}
