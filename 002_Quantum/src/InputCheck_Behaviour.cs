/*
 * Evaluates the jump, hook and slide input transitions for the target entity while this state is
 * active. On execute it registers itself as the input buffer's current check and evaluates at
 * once. Updates evaluate only while it is still the registered behaviour, so a newer
 * InputCheck_Behaviour taking over silences this one. Exit clears the registration.
 */
namespace Quantum
{
  using Photon.Deterministic;
  [System.Serializable]
  public class InputCheck_Behaviour : StateBehaviour
  {
    public InputTransition Jump;
    public InputTransition Hook;
    public InputTransition Slide;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.InputBuffer->CurrentInputCheckbehaviour = this;
      EvaluateInput(frame, targetEntityData);
    }

    protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.InputBuffer->CurrentInputCheckbehaviour = null;
    }

    protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      if (targetEntityData.InputBuffer != null && targetEntityData.InputBuffer->CurrentInputCheckbehaviour == this)
      {
        EvaluateInput(frame, targetEntityData);
      }
    }

    private unsafe void EvaluateInput(Frame frame, CachedEntityData targetEntityData)
    {
      GameplayInputSettingsData inputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);

      // Entities without a physics body are treated as grounded.
      bool isGrounded = true;

      if (targetEntityData.PhysicsBody != null)
      {
        isGrounded = targetEntityData.PhysicsBody->Grounded;
      }

      InputUtils.EvaluateDefault(frame, inputSettingsData, this, targetEntityData.Entity, isGrounded);
    }
  }
}
