/*
 * Aims a RocketLauncher entity at the nearest living runner it can see and fires rockets on a
 * cooldown. OnExecute loads the launcher's countdown with ShootCooldownFrames. OnUpdate then picks
 * a target again every frame, advances the countdown and turns toward the target. When the
 * countdown completes, it reloads it and spawns RocketGameEntity at SpawnPosition, passing the
 * target on to the new rocket.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public class RocketLauncher_Behaviour : Quantum.StateBehaviour
  {
    /// <summary>
    /// Converted to a layer mask on every update and used only for the line-of-sight linecast.
    /// </summary>
    public CollisionLayer[] LinecastLayers = { };

    public AssetRefGameEntityData RocketGameEntity;
    public int ShootCooldownFrames = 0;

    public FPVector2 SpawnPosition = new FPVector2(0, 0);

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // This state behaviour requires OnUpdate function to get called each frame
      HasUpdateLogic = true;
    }

    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      RocketLauncher* rocketLauncherData;
      if (!EntityUtils.TryGetRocketLauncher(frame, targetEntityData.Entity, out rocketLauncherData))
      {
        return;
      }

      rocketLauncherData->ShootCooldownFrames = ShootCooldownFrames;
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner,
      CachedEntityData targetEntityData, int currentFrame)
    {
      RocketLauncher* rocketLauncherData;
      if (!EntityUtils.TryGetRocketLauncher(frame, targetEntityData.Entity, out rocketLauncherData))
      {
        return;
      }

      int layerMask = PhysicsUtils.LayerMaskFromCollisionLayersGroup(LinecastLayers);

      // Squared distances are compared. Starting from FP.MaxValue lets the first visible living
      // runner be accepted.
      FP closestCharacterDistance = FP.MaxValue;
      FPVector2 targetDirection = FPVector2.Zero;
      // Clearing the target each update means the launcher drops it as soon as no runner is
      // visible.
      rocketLauncherData->Target = EntityRef.None;
      var speedRunnersCharacterFilter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
      EntityRef characterRef;
      SpeedRunnersCharacter* speedRunnersCharacter;
      Transform2D* transform;
      while (speedRunnersCharacterFilter.NextUnsafe(out characterRef, out speedRunnersCharacter, out transform))
      {
        if (!speedRunnersCharacter->Alive)
        {
          continue;
        }

        var targetPosition = transform->Position;
        // The aim point is one unit above the runner's position, and the same point drives the
        // direction and rotation below.
        targetPosition.Y += 1;
        var distanceToCharacter =
          FPVector2.DistanceSquared(targetEntityData.Transform->Position, targetPosition);
        // Line of sight is tested only for a runner closer than the current best. A closer blocked
        // runner therefore never displaces a farther visible one.
        if (distanceToCharacter < closestCharacterDistance)
        {
          if (HasLineOfSight(frame, targetEntityData.Entity, targetEntityData.Transform->Position, targetPosition, layerMask))
          {
            rocketLauncherData->Target = characterRef;
            closestCharacterDistance = distanceToCharacter;
            targetDirection = (targetPosition - targetEntityData.Transform->Position).Normalized;
          }
        }
      }

      // The countdown advances whether or not a target exists.
      rocketLauncherData->ShootCooldownFrames =
        FrameCountUtils.UpdateFrameCountdown(frame, rocketLauncherData->ShootCooldownFrames);
      if (rocketLauncherData->Target != EntityRef.None)
      {
        // Atan2 returns radians, converted here to degrees and normalised. Example: direction
        // (0,1) gives 90.
        targetEntityData.GameEntity->Rotation = MathUtils.NormalizedAngle(FPMath.Atan2(targetDirection.Y, targetDirection.X) * FP.Rad2Deg);
        if (FrameCountUtils.IsFrameCountDownComplete(rocketLauncherData->ShootCooldownFrames))
        {
          // The countdown is reloaded before the asset lookup, so a failed lookup still waits a
          // full cooldown before the next attempt.
          rocketLauncherData->ShootCooldownFrames = ShootCooldownFrames;
          // spawn the Rocket
          GameEntityData rocketEntityData;
          if (frame.TryFindAsset(RocketGameEntity, out rocketEntityData))
          {
            var rocket = SpawnUtils.SpawnEntity(frame, rocketEntityData, targetEntityData.GameEntity, SpawnPosition, true, 0);
            Rocket* rocketData;
            if (EntityUtils.TryGetRocket(frame, rocket, out rocketData))
            {
              // The target is copied only if the spawned entity carries a Rocket component.
              rocketData->Target = rocketLauncherData->Target;
            }
          }
        }
      }
    }

    private unsafe bool HasLineOfSight(Frame frame, EntityRef entity, FPVector2 startPoint, FPVector2 endPoint, int layerMask)
    {
      // Any hit the linecast reports between the two points counts as blocked.
      LinecastHitInfo linecastResult = PhysicsSystem.ComplexLinecast(
        frame, entity, startPoint, endPoint, startPoint, layerMask);
      if (linecastResult.Hit != null)
      {
        return false;
      }
      return true;
    }
  }
}
