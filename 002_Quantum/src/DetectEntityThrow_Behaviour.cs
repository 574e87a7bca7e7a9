/*
 * While a grab is held, reads throw input both when the state executes and on every update. It
 * hands the grabbing entity, its grab component, the grabbed entity and this behaviour to
 * InputUtils.EvaluateEntityThrow, so that call has this behaviour's four throw transitions
 * available.
 */
using Photon.Analyzer;

namespace Quantum
{
  [System.Serializable]
  public unsafe class DetectEntityThrow_Behaviour : StateBehaviourWithEndFrame
  {
    public InputTransition ThrowUp;
    public InputTransition ThrowDown;
    public InputTransition ThrowBack;
    public InputTransition ThrowForward;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // Enabling update logic makes OnUpdate poll throw input every frame of the state, not only
      // once on execution.
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      EvaluateInput(frame, targetEntityData);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      EvaluateInput(frame, targetEntityData);
    }

    private void EvaluateInput(Frame frame, CachedEntityData targetEntityData)
    {
      if (targetEntityData.Grab->GrabbedEntity == EntityRef.None)
        return;

      var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);
 
      // Entities without a physics body are treated as grounded.
      var grounded = true;
      if (targetEntityData.PhysicsBody != null)
        grounded = targetEntityData.PhysicsBody->Grounded;

      InputUtils.EvaluateEntityThrow(frame, gameplayInputSettingsData, this, targetEntityData.Entity,
        targetEntityData.Grab, targetEntityData.Grab->GrabbedEntity, grounded);
    }
  }
}
