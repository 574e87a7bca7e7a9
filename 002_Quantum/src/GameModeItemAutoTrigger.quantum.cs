/*
 * Places its own entity on an edge of the camera view and uses a pickup item from it, then aims
 * the spawned rocket at a runner. Init must run first, because every later lookup uses the stored
 * Entity. Activate picks a random playable character and chooses a screen edge from the main axis
 * of that player's path to their checkpoint. ActivateHazardsRace takes the edge and hazard from
 * its caller and picks a random living runner with a clear line. Spawn points are checked with
 * linecasts against the default layer mask.
 */
using System.Runtime.InteropServices;

namespace Quantum {
  using Quantum.Inspector;
  using Photon.Deterministic;
  using System;
  using System.Collections.Generic;

  [StructLayout(LayoutKind.Explicit)]
  public struct GameModeItemAutoTrigger : Quantum.IComponent {
    [FieldOffset(0)]
    [HideInInspector()]
    public EntityRef Entity;
    [FieldOffset(8)]
    public QString64 ItemToUse;
    /// <summary>
    /// Seed 743, then each field is folded in with * 31.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 743;
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + ItemToUse.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Sets the physics body's Active flag false, if the entity has a body, and stores the entity
    /// for later lookups.
    /// </summary>
    public unsafe void Init(Frame frame, EntityRef entity) {
      if (EntityUtils.TryGetPhysicsBody(frame, entity, out var physicsBody)) {
        physicsBody->Active = false;
      }
      Entity = entity;
    }

    public unsafe void Activate(Frame frame) {
      var playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
      if (playableCharacters.Count == 0) {
        return;
      }
      // Picks an index between 0 and Count - 1 from the frame's random source.
      var randomPlayerIndex = MathUtils.Random(frame, 0, playableCharacters.Count - 1);

      var targetPlayer = playableCharacters[randomPlayerIndex];

      if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetPlayer, out var speedRunnersCharacter)) {
        return;
      }

      // Each missing piece ends the activation silently, before anything is moved.
      if (!CameraManager.TryFind(frame, out var camera)) {
        return;
      }

      if (!EntityUtils.TryGetTransform(frame, speedRunnersCharacter->Entity, out var playerTransform)) {
        return;
      }

      if (!EntityUtils.TryGetTransform(frame, speedRunnersCharacter->TargetCheckpoint, out var targetCheckpointTransform)) {
        return;
      }

      if (!EntityUtils.TryGetTransform(frame, Entity, out var transform)) {
        return;
      }

      // Despite its name, this vector points from the player toward the target checkpoint.
      var checkpointToPlayerVector = targetCheckpointTransform->Position - playerTransform->Position;

      var absX = FPMath.Abs(checkpointToPlayerVector.X);
      var absY = FPMath.Abs(checkpointToPlayerVector.Y);

      var layerMask = PhysicsUtils.GetDefaultLayerMask(frame);

      var foundSpawn = false;

      // The dominant axis picks which search runs first. For example, (10,3) tries a side-edge
      // spawn at a random height first and a top or bottom spawn second; when absX equals absY,
      // the top or bottom spawn is tried first.
      if (absX > absY) {
        foundSpawn = FindVerticalSpawn(frame, playerTransform->Position, checkpointToPlayerVector);
        if (!foundSpawn) {
          foundSpawn = FindHorizontalSpawn(frame, playerTransform->Position, checkpointToPlayerVector);
        }
      } else {
        foundSpawn = FindHorizontalSpawn(frame, playerTransform->Position, checkpointToPlayerVector);
        if (!foundSpawn) {
          foundSpawn = FindVerticalSpawn(frame, playerTransform->Position, checkpointToPlayerVector);
        }
      }

      if (!foundSpawn) {
        return;
      }

      // The item name is hashed to find its usage. If none is found the activation stops, but the
      // entity has already been moved.
      var itemUse = frame.SimulationConfig.GetPickupItemUsageData(frame, HashString.StringToHash((string)ItemToUse, 0));
      if (itemUse == null) {
        return;
      }

      // Expects at least one usage entry; the flag is set on the first entry before the item is
      // used from this entity.
      itemUse.Usages[0].UseSpawnerFacingDirection = true;
      itemUse.Use(frame, Entity);

      var cachedSelf = CachedEntityData.Create(frame, Entity, false);
      // The rocket is found as this entity's last spawned entity; if that is not a rocket, no
      // target is set.
      if (EntityUtils.TryGetTargetEntity(frame, cachedSelf, BehaviourTargetEntity.LastSpawned, default(HashString), out var rocketEntityData) && EntityUtils.TryGetRocket(frame, rocketEntityData.Entity, out var rocket)) {
        rocket->Target = speedRunnersCharacter->Entity;
      }
    }

    /// <summary>
    /// The hazard comes in as a hash, and a missing usage is logged, not just skipped. For
    /// TopToBottom spawns, the rocket's state machine also gets SpawnVertical set to 1.
    /// </summary>
    public unsafe void ActivateHazardsRace(Frame frame, HazardSpawnDirection direction, HashString hazard) {
      if (!FindHazardSpawn(frame, direction, out var targetEntity)) {
        return;
      }

      var pickupUsage = frame.SimulationConfig.GetPickupItemUsageData(frame, hazard.Hash);
      if (pickupUsage == null) {
        Log.Error("[ERROR IN ITEM AUTO TRIGGER] - The specified item has not been found");
        return;
      }

      pickupUsage.Use(frame, Entity);
      var cachedSelf = CachedEntityData.Create(frame, Entity, false);
      if (EntityUtils.TryGetTargetEntity(frame, cachedSelf, BehaviourTargetEntity.LastSpawned, default(HashString), out var rocketEntityData)) {
        if (EntityUtils.TryGetRocket(frame, rocketEntityData.Entity, out var rocket)) {
          rocket->Target = targetEntity;
        }

        if (rocketEntityData.StateMachine != null && direction == HazardSpawnDirection.TopToBottom) {
          rocketEntityData.StateMachine->SetVariable(frame, "SpawnVertical", 1);
        }
      }
    }

    /// <summary>
    /// Starts at the left camera edge when the direction has positive X, otherwise at the right, at
    /// a random height. While the linecast to the player hits something, the height is rerolled, up
    /// to 10 times. Once all 10 retries are used it returns false. On success the entity faces
    /// along the direction vector in degrees, so (0,5) gives 90.
    /// </summary>
    private unsafe bool FindVerticalSpawn(Frame frame, FPVector2 playerPosition, FPVector2 directionVector) {
      if (!EntityUtils.TryGetTransform(frame, Entity, out var transform)) {
        return false;
      }

      var tryCount = 0;
      var layerMask = PhysicsUtils.GetDefaultLayerMask(frame);

      if (!CameraManager.TryFind(frame, out var camera)) {
        return false;
      }

      var target = FPVector2.Zero;
      var randomY = MathUtils.Random(frame, camera->CameraRect.BottomLeft.Y, camera->CameraRect.TopRight.Y);

      if (directionVector.X > 0) {
        target.X = camera->CameraRect.Left.X;
        target.Y = randomY;
      } else {
        target.X = camera->CameraRect.Right.X;
        target.Y = randomY;
      }

      var info = PhysicsSystem.ComplexLinecast(frame, Entity, target, playerPosition, target, layerMask, false, null, null);
      frame.Events.DrawDebugLine(target, playerPosition, ColorRGBA.Red);

      if (info.Hit.HasValue) {
        while (info.Hit.HasValue && tryCount < 10) {
          target.Y = MathUtils.Random(frame, camera->CameraRect.BottomLeft.Y, camera->CameraRect.TopRight.Y);
          frame.Events.DrawDebugLine(target, playerPosition, ColorRGBA.Red);
          info = PhysicsSystem.ComplexLinecast(frame, Entity, target, playerPosition, playerPosition, layerMask, false, null, null);
          tryCount++;
        }
      }

      if (tryCount >= 10) {
        return false;
      }

      transform->Position = target;
      transform->Rotation = ((FPMath.Atan2(directionVector.Y, directionVector.X)) * FP.Rad2Deg).NormalizedAngle();
      return true;
    }

    /// <summary>
    /// Mirrors the vertical search: top edge when the direction has positive Y, otherwise bottom,
    /// rerolling X up to 10 times.
    /// </summary>
    private unsafe bool FindHorizontalSpawn(Frame frame, FPVector2 playerPosition, FPVector2 directionVector) {
      if (!EntityUtils.TryGetTransform(frame, Entity, out var transform)) {
        return false;
      }

      var tryCount = 0;
      var layerMask = PhysicsUtils.GetDefaultLayerMask(frame);

      if (!CameraManager.TryFind(frame, out var camera)) {
        return false;
      }

      var target = FPVector2.Zero;
      var randomX = MathUtils.Random(frame, camera->CameraRect.BottomLeft.X, camera->CameraRect.TopRight.X);

      if (directionVector.Y > 0) {
        target.X = randomX;
        target.Y = camera->CameraRect.TopRight.Y;
      } else {
        target.X = randomX;
        target.Y = camera->CameraRect.BottomLeft.Y;
      }

      var info = PhysicsSystem.ComplexLinecast(frame, Entity, target, playerPosition, target, layerMask, false, null, null);
      frame.Events.DrawDebugLine(target, playerPosition, ColorRGBA.Red);

      if (info.Hit.HasValue) {
        while (info.Hit.HasValue && tryCount < 10) {
          target.X = MathUtils.Random(frame, camera->CameraRect.BottomLeft.X, camera->CameraRect.TopRight.X);
          frame.Events.DrawDebugLine(target, playerPosition, ColorRGBA.Red);
          info = PhysicsSystem.ComplexLinecast(frame, Entity, target, playerPosition, playerPosition, layerMask, false, null, null);
          tryCount++;
        }
      }

      if (tryCount >= 10) {
        return false;
      }

      transform->Position = target;
      transform->Rotation = ((FPMath.Atan2(directionVector.Y, directionVector.X)) * FP.Rad2Deg).NormalizedAngle();
      return true;
    }

    /// <summary>
    /// Walks from the end and swaps each slot with a random index drawn from the whole list, using
    /// the frame's random source.
    /// </summary>
    private void ShuffleList<T>(Frame frame, List<T> list) {
      var dimension = list.Count;
      for (int i = dimension - 1; i > 0; --i) {
        int j = MathUtils.Random(frame, 0, dimension - 1);
        T x = list[j];
        list[j] = list[i];
        list[i] = x;
      }
    }

    /// <summary>
    /// Collects every living runner with a transform and shuffles them. The start point is 2 units
    /// outside the camera edge given by spawnSide. The first runner with a clear linecast from that
    /// point becomes the target. For example, with RightToLeft, a right edge at X 20 and a runner
    /// at (5,4), the start point is (22,7) and the facing is -1.
    /// </summary>
    private unsafe bool FindHazardSpawn(Frame frame, HazardSpawnDirection spawnSide, out EntityRef targetEntity) {
      targetEntity = EntityRef.None;
      if (!EntityUtils.TryGetTransform(frame, Entity, out var transform)) {
        return false;
      }

      if (!CameraManager.TryFind(frame, out var camera)) {
        return false;
      }

      var entityList = new List<SpawnTargetCandidate>();

      var filter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
      while (filter.NextUnsafe(out var entity, out var src, out var transform2D)) {
        if (src->Alive == false) {
          continue;
        }

        entityList.Add(new SpawnTargetCandidate(entity, transform2D->Position));
      }
      ShuffleList(frame, entityList); // Assure that the target is random

      var layerMask = PhysicsUtils.GetDefaultLayerMask(frame);
      // Every direction other than TopToBottom is handled as a horizontal spawn.
      bool isHorizontal = spawnSide != HazardSpawnDirection.TopToBottom;
      bool spawnFound = false;
      var target = FPVector2.Zero;
      var horizontalSign = 1;

      if (isHorizontal) {
        target = new FPVector2(camera->CameraRect.Left.X - 2, 0);

        if (spawnSide == HazardSpawnDirection.RightToLeft) {
          target.X = camera->CameraRect.Right.X + 2;
          horizontalSign = -1;
        }
      } else //Vertical spawn
        {
        target = new FPVector2(0, camera->CameraRect.Top.Y + 2);
      }

      for (int j = 0; j < entityList.Count; j++) {
        if (isHorizontal) {
          // Horizontal spawns start 3 units above the runner's height; vertical spawns line up
          // with the runner's X.
          target.Y = entityList[j].Position.Y + 3;
        } else {
          target.X = entityList[j].Position.X;
        }

        var info = PhysicsSystem.ComplexLinecast(frame, EntityRef.None, target, entityList[j].Position, target, layerMask, false, null, null);
        if (!info.Hit.HasValue) {
          targetEntity = entityList[j].Entity;
          spawnFound = true;
          break;
        }
      }

      if (!spawnFound) {
        return false;
      }

      transform->Position = target;

      if (EntityUtils.TryGetGameEntity(frame, Entity, out var gameEntity)) {
        // horizontalSign is 1 or -1, so the facing is 1 for left and top spawns and -1 for
        // RightToLeft.
        gameEntity->UpdateFacingDirection(frame, gameEntity, ((int)FPMath.Sign(horizontalSign)));
      }

      return true;
    }
  }
}
