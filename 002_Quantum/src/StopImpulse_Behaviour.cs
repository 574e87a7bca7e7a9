/*
 * On execution, stops the body's active impulses and passes along whether velocity inheritance is
 * prevented. When ResetVelocity is set, it also zeroes both the regular and the knockback
 * velocity.
 */
namespace Quantum
{
  using Photon.Deterministic;
  
  [System.Serializable]
  public class StopImpulse_Behaviour : StateBehaviour
  {
    public bool PreventVelocityInheritance;
    public bool ResetVelocity;
    
    protected unsafe override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected unsafe override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->StopImpulses(frame, targetEntityData.PhysicsBody, PreventVelocityInheritance);

      // Zeroing comes after StopImpulses, so any velocity that call leaves behind is cleared too.
      if (ResetVelocity)
      {
        targetEntityData.PhysicsBody->SetVelocity(frame, FPVector2.Zero);
        targetEntityData.PhysicsBody->SetKnockbackVelocity(frame, FPVector2.Zero);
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
