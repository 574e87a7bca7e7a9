/*
 * Extends a grappling hook from the character at a fixed angle until it touches geometry. On
 * execute the line renderer is shown and the hook tip is placed at HookStartPoint in world space.
 * Each update the tip advances along HookAngle, mirrored when facing left, and a linecast over
 * just that step looks for a hit. On a hit, the snapped point and rope length are stored on
 * SpeedRunnersCharacter, and HookHitGroup or HookFailedGroup runs depending on the layer struck.
 * Exit hides and resets the line.
 */
using Quantum.Physics3D;
namespace Quantum
{
  using Photon.Deterministic;
  [System.Serializable]
  public class HookLaunch_Behaviour : StateBehaviour
  {
    public FP HookLengthIncreaseRate = 5;
    public FP HookAngle = 45;
    /// <summary>
    /// Only hits on one of these layers count as a successful hook; any other hit runs
    /// HookFailedGroup.
    /// </summary>
    public CollisionLayer[] CeilingLayers = new CollisionLayer[0];
    public ExecuteGroupEvent HookHitGroup;
    public ExecuteGroupEvent HookFailedGroup;
    public FPVector2 HookStartPoint;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {

      SimpleLineRenderer* simpleLineRenderer;
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out simpleLineRenderer))
      {
        simpleLineRenderer->Visible = true;
        simpleLineRenderer->PointBRotationMode = SimpleLineEndRotationMode.FaceAway;
      }

      SpeedRunnersCharacter* speedRunnersCharacter;
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out speedRunnersCharacter))
      {

        // Resets the tip to the hand and checks on the same frame, so the hook starts growing
        // right away.
        speedRunnersCharacter->LastHookPosition = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, HookStartPoint);
        CheckForHookCollision(frame, targetEntityData, speedRunnersCharacter);
        
      }
      
    }

    protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {

      SimpleLineRenderer* simpleLineRenderer;
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out simpleLineRenderer))
      {
        simpleLineRenderer->Visible = false;
        simpleLineRenderer->PointA = FPVector2.Zero;
        simpleLineRenderer->PointB = FPVector2.Zero;
        simpleLineRenderer->PointBRotationMode = SimpleLineEndRotationMode.Static;
      }
    }

    protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      SpeedRunnersCharacter* speedRunnersCharacter;
      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out speedRunnersCharacter))
      {
        CheckForHookCollision(frame, targetEntityData, speedRunnersCharacter);
      }
    }

    private unsafe void CheckForHookCollision(Frame frame, CachedEntityData targetEntityData, SpeedRunnersCharacter* speedRunnerCharacter)
    {

      FP playerHitBoxRadius = FP._0_50 + FP._0_20 + FP._0_20;

      int layerMask = PhysicsUtils.GetDefaultLayerMask(frame);
      
      FPVector2 startPosition = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, HookStartPoint);
      
      // The previous tip becomes the sweep start, so each linecast covers only the newly added
      // segment instead of the whole rope.
      FPVector2 incrementalStart = speedRunnerCharacter->LastHookPosition;

      FP lineAngle = 0;
      // Only -1 mirrors the angle. With HookAngle 45, facing right aims at 45 degrees and facing
      // left at 135 degrees, up and forward in both cases.
      if (targetEntityData.GameEntity->FacingDirection == -1)
      {
        lineAngle = FP.Deg2Rad * (180 - HookAngle);
      }
      else
      {
        lineAngle = FP.Deg2Rad * HookAngle;
      }
      
      // With rate 5 and delta 1/60, the tip moves 1/12 unit per step along the angle.
      speedRunnerCharacter->LastHookPosition += new FPVector2(FPMath.Cos(lineAngle), FPMath.Sin(lineAngle)) * HookLengthIncreaseRate * GameTimeManager.DeltaTime(frame);
      
      FPVector2 incrementalEnd = speedRunnerCharacter->LastHookPosition;

      SimpleLineRenderer* simpleLineRenderer;
      if (EntityUtils.TryGetSimpleLineRenderer(frame, targetEntityData.Entity, out simpleLineRenderer))
      {
        simpleLineRenderer->Visible = true;
        // PointA follows the current hand position while PointB is the moving tip.
        simpleLineRenderer->PointA = startPosition;
        simpleLineRenderer->PointB = incrementalEnd;
      }

      LinecastHitInfo linecast = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, incrementalStart, incrementalEnd, incrementalStart, layerMask);
      
      if (linecast.Hit.HasValue)
      {
        speedRunnerCharacter->HookHitPoint = linecast.Hit.Value.Point;
        // Snaps X to the nearest multiple of 0.5: 3.3 / 0.5 = 6.6 rounds to 7, giving 3.5.
        speedRunnerCharacter->HookHitPoint.X = FPMath.Round(speedRunnerCharacter->HookHitPoint.X / FP._0_50) * FP._0_50;
        // This distance from the collision box center becomes the rope length that the swing state
        // keeps.
        speedRunnerCharacter->HookHitDistance = FPVector2.Distance(speedRunnerCharacter->HookHitPoint, targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform));
        int layer;
        // If the layer cannot be found or is not a ceiling layer, the failed group runs. With no
        // hit at all, neither group runs and the hook keeps extending.
        if (PhysicsUtils.TryGetCollisionLayer(frame, linecast.Hit, out layer))
        {
          for (int i = 0; i < CeilingLayers.Length; i++)
          {
            if (layer == CeilingLayers[i].LayerIndex)
            {
              ExecuteGroup(frame, targetEntityData, HookHitGroup);
              return;
            }
          }
        }
        ExecuteGroup(frame, targetEntityData, HookFailedGroup);
      }
    }
  }
}
