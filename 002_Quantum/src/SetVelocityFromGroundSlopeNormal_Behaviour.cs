/*
 * On execution, redirects the body's velocity along the ground surface. It turns the current or
 * previous ground normal into a tangent and scales that tangent by the current total X velocity.
 */
namespace Quantum
{
  using Photon.Deterministic;

  [System.Serializable]
  public class SetVelocityFromGroundSlopeNormal_Behaviour : StateBehaviour
  {
    public GroundNormal GroundNormalToUse;
    
    protected unsafe override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected unsafe override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // If GroundNormalToUse matches neither case, this stays zero and the velocity is set to
      // zero.
      FPVector2 position = FPVector2.Zero;

      switch (GroundNormalToUse)
      {
        case GroundNormal.Current:
          position = targetEntityData.PhysicsBody->GroundNormal;
          break;
        case GroundNormal.Previous:
          position = targetEntityData.PhysicsBody->PreviousGroundNormal;
          break;
      }

      // Rotating the normal (x, y) to (y, -x) gives the surface tangent. For example, a flat
      // normal (0, 1) yields (1, 0), so the horizontal speed is kept unchanged.
      FPVector2 dirVelocity = new FPVector2(position.Y, -position.X);
      targetEntityData.PhysicsBody->SetVelocity(frame, dirVelocity * targetEntityData.PhysicsBody->GetTotalVelocity(frame).X);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
