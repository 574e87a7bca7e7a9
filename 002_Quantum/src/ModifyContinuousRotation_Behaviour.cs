/*
 * On execution, turns the entity's continuous rotation component on or off and, when ModifySpeed
 * is set, replaces its speed. Entities without the component are left alone.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public unsafe class ModifyContinuousRotation_Behaviour : StateBehaviour
  {
    public bool Active;
    public bool ModifySpeed;
    /// <summary>
    /// Given in degrees and converted to radians before storing, so 90 becomes about 1.5708.
    /// </summary>
    public FP Speed;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (EntityUtils.TryGetContinuousRotation(frame, targetEntityData.Entity, out var continuousRotation))
      {
        // The active flag is written only when it differs from the current value.
        if (continuousRotation->Active != Active)
          continuousRotation->Active = Active;

        if (ModifySpeed)
          continuousRotation->RotationSpeed = Speed * FP.Deg2Rad;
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
