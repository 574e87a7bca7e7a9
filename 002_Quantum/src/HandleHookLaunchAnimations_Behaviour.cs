/*
 * Drives the animation blend for the hook launch state. On entry it clears every clip channel and
 * starts the idle, air idle and run clips on fixed channels, plus run-back when enabled. It then
 * sets the weights and forces an animator update so the first frame already shows the right pose.
 * Each update reweights the channels from the physics body: airborne shows air idle, grounded and
 * slow shows idle, and grounded and fast shows run or run-back. The clips keep playing; only their
 * weights switch between 0 and 1.
 */
using Photon.Deterministic;
using Quantum;

namespace Quantum
{
  [System.Serializable]
  public class HandleHookLaunchAnimations_Behaviour : StateBehaviour
  {
    /// <summary>
    /// These channel indices are shared by PlayClip and SetClipWeight, so both must use the same
    /// constant for each clip.
    /// </summary>
    private const int idleChannel = 0;
    private const int idleAirChannel = 1;
    private const int runChannel = 3;
    private const int runBackChannel = 4;
    public AnimationPlayableInfo IdleAnimation;
    public AnimationPlayableInfo IdleAirAnimation;
    public AnimationPlayableInfo RunAnimation;
    public bool UseSeparateAnimationForRunBack = false;

    /// <summary>
    /// Shown in the inspector only when UseSeparateAnimationForRunBack is true, which is compared
    /// as 1.
    /// </summary>
    [Inspector.DrawIf(nameof(UseSeparateAnimationForRunBack), 1, Inspector.DrawIfCompareOperator.Equal, Inspector.DrawIfHideType.Inline)]
    public AnimationPlayableInfo RunBackAnimation;
    /// <summary>
    /// Threshold on the absolute horizontal velocity; running starts only when the speed is
    /// strictly above it.
    /// </summary>
    public FP MinVelocity;
    
    protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
      // Clears every channel so clips left by an earlier state do not blend with the ones started
      // below.
      for (int i = 0; i < targetEntityData.CustomAnimator->CurrentClips.Length; i++)
      {
        targetEntityData.CustomAnimator->ClearClipChannel(i);
      }
      PlayClip(frame, idleChannel, targetEntityData, IdleAnimation);
      PlayClip(frame, idleAirChannel, targetEntityData, IdleAirAnimation);
      PlayClip(frame, runChannel, targetEntityData, RunAnimation);
      if (UseSeparateAnimationForRunBack)
      {
        PlayClip(frame, runBackChannel, targetEntityData, RunBackAnimation);
      }

      UpdateWeights(frame, targetEntityData);
      targetEntityData.CustomAnimator->ForceUpdate(frame);
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      UpdateWeights(frame, targetEntityData);
    }

    private unsafe void PlayClip(Frame frame, int channel, CachedEntityData targetEntityData, AnimationPlayableInfo clip)
    {
      // Speed and weight are resolved per entity at the moment the clip starts.
      targetEntityData.CustomAnimator->PlayClip(frame, clip.Animation.Hash, channel, clip.StartFrame, clip.EndFrame, clip.Speed.GetValue(frame, targetEntityData), clip.Weight.GetValue(frame, targetEntityData), clip.Loop, clip.AnimationFinishedGroupEvent.GroupName.Hash, clip.AnimationFinishedGroupEvent.ExecutionMode);
      targetEntityData.CustomAnimator->SetAnimationSpeedData(frame, clip.AnimationSpeedData, channel);
    }

    private unsafe void UpdateWeights(Frame frame, CachedEntityData targetEntityData)
    {
      if (targetEntityData.PhysicsBody->Grounded)
      {
        if (FPMath.Abs(targetEntityData.PhysicsBody->GetVelocity().X) > MinVelocity)
        {
          // Without a run-back clip, the run channel plays in either direction and the run-back
          // channel is never touched.
          if (!UseSeparateAnimationForRunBack)
          {
            targetEntityData.CustomAnimator->SetClipWeight(runChannel, 1);        
            targetEntityData.CustomAnimator->SetClipWeight(idleChannel, 0);
            targetEntityData.CustomAnimator->SetClipWeight(idleAirChannel, 0);                  
            return;
          }

          //run normally
          if (targetEntityData.PhysicsBody->GetVelocity().X * targetEntityData.GameEntity->FacingDirection > 1)
          {
            // Reached when velocity X times FacingDirection is above 1. Facing -1 with X = -3
            // gives 3, which plays run; X = 2 gives -2, which falls through to run-back.
            targetEntityData.CustomAnimator->SetClipWeight(runChannel, 1);        
            targetEntityData.CustomAnimator->SetClipWeight(runBackChannel, 0);
            targetEntityData.CustomAnimator->SetClipWeight(idleChannel, 0);
            targetEntityData.CustomAnimator->SetClipWeight(idleAirChannel, 0);      
            return;
          }
          
          //run back
          targetEntityData.CustomAnimator->SetClipWeight(runBackChannel, 1);      
          targetEntityData.CustomAnimator->SetClipWeight(runChannel, 0);          
          targetEntityData.CustomAnimator->SetClipWeight(idleChannel, 0);
          targetEntityData.CustomAnimator->SetClipWeight(idleAirChannel, 0);
          
          return;
        }
        //idle
        targetEntityData.CustomAnimator->SetClipWeight(idleChannel, 1);
        // Reached when grounded with an absolute X velocity at or below MinVelocity.
        targetEntityData.CustomAnimator->SetClipWeight(idleAirChannel, 0);
        targetEntityData.CustomAnimator->SetClipWeight(runChannel, 0);
        if (UseSeparateAnimationForRunBack)
        {
          targetEntityData.CustomAnimator->SetClipWeight(runBackChannel, 0);         
        }
        return;
      }
      //air
      targetEntityData.CustomAnimator->SetClipWeight(idleAirChannel, 1);
      // Any airborne state shows air idle, whatever the speed.
      targetEntityData.CustomAnimator->SetClipWeight(idleChannel, 0);
      targetEntityData.CustomAnimator->SetClipWeight(runChannel, 0);
      
      if (UseSeparateAnimationForRunBack)
      {
        targetEntityData.CustomAnimator->SetClipWeight(runBackChannel, 0);         
      }
    }
  }
}
