/*
 * On execution, turns a buffered tech input into a tech state chosen from the surface the entity
 * last bounced off. It gives up when the entity has no tech component, the last received hit is
 * untechable, the tech buffer has run out, or no physics data asset is found. Otherwise it clears
 * the buffer and tests the bounce normal as ground, then as wall, and falls back to the ceiling
 * state when neither matches.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public unsafe class CheckForTech_Behaviour : StateBehaviour
  {
    public ChangeStateEvent TechLandState;
    public ChangeStateEvent TechWallState;
    public ChangeStateEvent TechCeilingState;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (!EntityUtils.TryGetCombatTech(frame, targetEntityData.Entity, out var combatTech))
        return;

      if (targetEntityData.Combat->LastReceivedHit.Untechable)
        return;

      if (FrameCountUtils.IsFrameCountDownComplete(combatTech->TechBufferFrames))
        return;

      // The buffer is spent before the physics data lookup, so a failed lookup still uses it up.
      combatTech->TechBufferFrames = 0;

      if (!frame.TryFindAsset<AssetRefPhysicsData, PhysicsData>(
            targetEntityData.PhysicsBody->DefaultPhysicsData, out var physicsData))
        return;

      var actualNormal = targetEntityData.PhysicsBody->BounceNormal;
      
      if (PhysicsUtils.IsValidGround(actualNormal, physicsData))
      {
        targetEntityData.StateMachine->ChangeState(frame, TechLandState.StateName.Hash);
        return;
      }

      if (PhysicsUtils.IsValidWall(actualNormal, physicsData, false))
      {
        // Facing is set opposite to the sign of the bounce normal's X: a normal of (-1, 0) from a
        // wall on the right gives -RoundToInt(-1) = 1.
        targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity,
          -FPMath.RoundToInt(FPMath.Sign(targetEntityData.PhysicsBody->BounceNormal.X)));
        
        targetEntityData.StateMachine->ChangeState(frame, TechWallState.StateName.Hash);
        return;
      }
      
      targetEntityData.StateMachine->ChangeState(frame, TechCeilingState.StateName.Hash);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
