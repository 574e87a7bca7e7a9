namespace Quantum
{
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  [System.Serializable]
  public class AirDodge_Behaviour : StateBehaviour
  {
    public int FramesToDetectAirDodgeLand = 3;
    public FP LandDistanceCheck = 1;
    public ColorRGBA AirDodgeLandDebugColor;

    [DrawWithLabel]
    public EntityVariable OutAirDodges;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      OutAirDodges.SetValue(frame, targetEntityData, OutAirDodges.GetValue(frame, targetEntityData) - 1);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected unsafe override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      if (!frame.TryFindAsset<AssetRefPhysicsData, PhysicsData>(targetEntityData.PhysicsBody->DefaultPhysicsData, out var physicsData))
        return;

      if (FrameCountUtils.IsFrameCounterComplete(currentFrame, FramesToDetectAirDodgeLand))
        return;
      
      bool isGoingUp = true;
      if (targetEntityData.PhysicsBody->GetImpulseVelocity().Y <= 0)
        isGoingUp = false;
      else
        return;

      var layerMask = PhysicsUtils.GetFloorLayerMask(frame, isGoingUp);
      
      FPVector2 start = targetEntityData.Transform->Position;
      FPVector2 end = start + targetEntityData.PhysicsBody->GetImpulseVelocity().Normalized * LandDistanceCheck;

#if DEBUG
      if (frame.RuntimeConfig.IsEditor)
        frame.Events.DrawDebugLine(start, end, AirDodgeLandDebugColor);
#endif
      
      LinecastHitInfo linecast = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, start, end, 
        start, layerMask, predictThinPlatformCorrection: false);

      if (linecast.Hit.HasValue)
      {
        bool intersects = PhysicsUtils.LinecastIntersectsSurface(linecast.Hit.Value.Point, end, linecast.Hit.Value.Normal);
        bool validNormal = PhysicsUtils.IsValidGround(linecast.Hit.Value.Normal, physicsData);

        if (intersects && validNormal)
        {
          FPVector2 teleportPos = new FPVector2(targetEntityData.Transform->Position.X, linecast.Hit.Value.Point.Y);
          
#if DEBUG
          frame.Events.DrawDebugCircle(teleportPos, FP._0_50, AirDodgeLandDebugColor);
#endif
          PhysicsSystem.TeleportEntity(frame, targetEntityData.Entity, teleportPos, true);
        }
      }
    }
  }
}
