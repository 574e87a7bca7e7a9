using Photon.Deterministic;
using Photon.Analyzer;

namespace Quantum
{
  using Quantum.Inspector;
  
  [System.Serializable]
  public unsafe class DetectWallSlide_Behaviour : StateBehaviourWithEndFrame
  {
    public ChangeStateEvent WallSlideState = new ChangeStateEvent(new HashString("Wall Slide"), 5);
    public FP MinWallNormal = FP._1 - FP._0_02;
    
    [DrawWithLabel] public EntityVariable LinecastHeight;
    [DrawWithLabel] public EntityVariable LinecastLength;
    public ColorRGBA DebugColor;
    
    [Space(10)]
    public CollisionLayer[] LinecastLayers = new CollisionLayer[0];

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
      if (!frame.TryFindAsset<AssetRefPhysicsData, PhysicsData>(targetEntityData.PhysicsBody->DefaultPhysicsData, out var physicsData))
        return;
      
      var layerMask = PhysicsUtils.LayerMaskFromCollisionLayersGroup(LinecastLayers);

      bool foundWall = false;
      int movementDirection = 1;

      FPVector2 start = FPVector2.Zero;
      FPVector2 end = FPVector2.Zero;
    
      FPVector2 linecastOrigin = new FPVector2(targetEntityData.Transform->Position.X,
        targetEntityData.Transform->Position.Y + LinecastHeight.GetValue(frame, targetEntityData));
      start = linecastOrigin;
      end = new FPVector2(linecastOrigin.X + LinecastLength.GetValue(frame, targetEntityData), linecastOrigin.Y);
      LinecastHitInfo linecast = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, start, end, 
        linecastOrigin, layerMask, predictThinPlatformCorrection: false);
      
#if DEBUG
      if (frame.RuntimeConfig.IsEditor)
        frame.Events.DrawDebugLine(start, end, DebugColor);
#endif

      targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.None;
      
      // Right Side
      if (linecast.Hit.HasValue && PhysicsUtils.IsValidWall(linecast.Hit.Value.Normal, MinWallNormal))
      {
        if (targetEntityData.PhysicsBody->GetTotalVelocity(frame).X > 0)
        {
          targetEntityData.PhysicsBody->InitialWallSnapPoint = linecast.Hit.Value.Point;
          targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.Right;
          foundWall = true;
          movementDirection = -1;
        }
      }
      // Left Side
      else
      {
        end = new FPVector2(linecastOrigin.X - LinecastLength.GetValue(frame, targetEntityData), linecastOrigin.Y);
        linecast = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, start, end, 
          linecastOrigin, layerMask, predictThinPlatformCorrection: false);
      
#if DEBUG
        if (frame.RuntimeConfig.IsEditor)
          frame.Events.DrawDebugLine(start, end, DebugColor);
#endif
        
        if (linecast.Hit.HasValue && PhysicsUtils.IsValidWall(linecast.Hit.Value.Normal, MinWallNormal) && 
            targetEntityData.PhysicsBody->GetTotalVelocity(frame).X < 0)
        {
          targetEntityData.PhysicsBody->InitialWallSnapPoint = linecast.Hit.Value.Point;
          targetEntityData.PhysicsBody->InitialWallSnapDirection = WallSnapDirection.Left;
          foundWall = true;
          movementDirection = 1;
        }
      }

      if (!foundWall)
        return;

      targetEntityData.GameEntity->UpdateFacingDirection(frame, targetEntityData.GameEntity, movementDirection);
      
      if (targetEntityData.CustomAnimator != null)
        targetEntityData.CustomAnimator->StartTransitionBlend(frame, WallSlideState.TransitionFrames);
      
      targetEntityData.StateMachine->ChangeState(frame, WallSlideState.StateName.Hash);
    }
  }
}
