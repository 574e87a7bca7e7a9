/*
 * On execution, sets the body's floor rotation influence and speed, and applies ground rotation at
 * once when ForceRotation is set. On exit, it resets both values to zero unless ResetOnExit is
 * off.
 */
using Photon.Deterministic;

namespace Quantum
{
  using Quantum.Inspector;
  
  [System.Serializable]
  public unsafe class UseGroundRotation_Behaviour : StateBehaviour
  {
    /// <summary>
    /// Limited to the range 0 to 1 in the inspector; the default is full influence.
    /// </summary>
    [Range(0, 1)]
    public FP FloorRotationInfluence = FP._1;
    public FP InterpolationSpeed = 80;
    public bool ResetOnExit = true;
    public bool ForceRotation;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      targetEntityData.PhysicsBody->RuntimePhysics.FloorRotationInfluence = FloorRotationInfluence;
      targetEntityData.PhysicsBody->RuntimePhysics.FloorRotationSpeed = InterpolationSpeed;

      if (ForceRotation)
        targetEntityData.PhysicsBody->UseGroundRotation(frame, targetEntityData.GameEntity, true);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // With ResetOnExit off, the values set on execution stay in effect after the state ends.
      if (!ResetOnExit)
        return;

      targetEntityData.PhysicsBody->RuntimePhysics.FloorRotationInfluence = FP._0;
      targetEntityData.PhysicsBody->RuntimePhysics.FloorRotationSpeed = FP._0;
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
