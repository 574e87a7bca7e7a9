/*
 * Groups bodies that touch into islands and puts bodies to sleep once they have stayed still long
 * enough. GenerateIslands runs each step after contacts are built and merges each contact into
 * pooled Island3D objects. DoSleepDetection runs at the end of the step: it first judges each
 * island as a whole, then checks the bodies outside islands one by one, and returns the islands to
 * the pool. Islands therefore live only from GenerateIslands to DoSleepDetection within one update
 * step.
 */
using Photon.Deterministic;

namespace Quantum.Core {
  using FP = Photon.Deterministic.FP;
  using FPMath = Photon.Deterministic.FPMath;
  using FPQuaternion = Photon.Deterministic.FPQuaternion;

  public unsafe partial class DynamicScene3D {
    Island3D GetIsland() {
      if (_contextData._island3DPool.Count > 0) {
        return _contextData._island3DPool.Pop();
      }

      return new Island3D();
    }

    void ReleaseIsland(Island3D i) {
      i.Reset();
      _contextData._island3DPool.Push(i);
    }

    private void DoSleepDetection(DynamicScene3DEntity[] dynamicEntities, int dynamicEntityCount, FP dt) {
      // Even with sleeping off, the islands built this step are returned to the pool and the list
      // is emptied.
      if (_settings->AllowSleeping == false) {
        for (int i = _contextData._islands3D.Count - 1; i >= 0; i--) {
          ReleaseIsland(_contextData._islands3D[i]);
        }
        _contextData._islands3D.ClearAll();
        return;
      }

      if ((*_settings).UseIslandsForSleepDetection) {
        DoSleepDetectionWithIslands(dynamicEntities, dynamicEntityCount, dt);
      }

      DoSleepDetectionForEntities(dynamicEntities, dynamicEntityCount, dt, true, true);
    }

    // unity docs:
    // The linearTolerance and angularTolerance sleep thresholds are checked over the sleepTimeThreshold time window. 
    // This means that, if Unity detects that the Rigidbody moves by less than the value set in the linearTolerance in any of the previous 0.5 seconds from the current frame, 
    // it puts the Rigidbody to sleep.
    private FP DoSleepDetectionForEntities(DynamicScene3DEntity[] dynamicEntities, int dynamicEntityCount, FP dt, bool putToSleepRightAway, bool skipEntitiesWithIslands) {
      // Returns the smallest SleepTime among the still bodies, and any moving body forces the
      // result to 0. If no body is Active, the result stays at FP.MaxValue, which exceeds any
      // threshold.
      FP timeStepInArrayOrIsland = FP.MaxValue;

      for (int i = dynamicEntityCount - 1; i >= 0; i--) {
        var p = dynamicEntities[i];
        var b = dynamicEntities[i].DynamicBody;

        if (b->Status != DynamicBodyStatus.Active) {
          continue;
        }

        // Bodies still linked to an island were already handled by the island pass. ReleaseIsland
        // resets the island but leaves each body's Island reference set, so they are skipped here.
        if (skipEntitiesWithIslands && p.Island != null) {
          continue;
        }

        long dx = b->LastPosition.X.RawValue - p.Transform3D->Position.X.RawValue;
        long dy = b->LastPosition.Y.RawValue - p.Transform3D->Position.Y.RawValue;
        long dz = b->LastPosition.Z.RawValue - p.Transform3D->Position.Z.RawValue;

        // Movement is measured from the stored LastPosition, which only moves once the tolerance
        // is exceeded. Slow drift therefore adds up until it breaks the threshold. For example, a
        // tolerance of 0.1 compares the squared distance with 0.01.
        bool equ = ((dx * dx) >> 16) + ((dy * dy) >> 16) + ((dz * dz) >> 16) < _settings->LinearSleepTolerance.RawValue * _settings->LinearSleepTolerance.RawValue >> 16;
        bool rot = System.Math.Abs(FPQuaternion.Angle(b->LastRotation, p.Transform3D->Rotation).RawValue) < _settings->AngularSleepToleranceInRad.RawValue;
        if (b->PhysicsMaterial.AllowSleeping && equ && rot) {
          b->SleepTime.RawValue = b->SleepTime.RawValue + dt.RawValue;

          // get worst case
          timeStepInArrayOrIsland.RawValue = System.Math.Min(b->SleepTime.RawValue, timeStepInArrayOrIsland.RawValue);

          if (putToSleepRightAway && b->SleepTime.RawValue > _settings->SleepTimeSec.RawValue) {
            b->Status = DynamicBodyStatus.Asleep;
            b->SleepTime.RawValue = 0;
          }
        } else {
          b->SleepTime.RawValue = 0;
          timeStepInArrayOrIsland.RawValue = 0;

          if (!equ) {
            b->LastPosition.X.RawValue = p.Transform3D->Position.X.RawValue;
            b->LastPosition.Y.RawValue = p.Transform3D->Position.Y.RawValue;
            b->LastPosition.Z.RawValue = p.Transform3D->Position.Z.RawValue;
          }

          if (!rot) {
            b->LastRotation = p.Transform3D->Rotation;
          }
        }
      }
      
      return timeStepInArrayOrIsland;
    }

    private void GenerateIslands(DynamicScene3DEntity[] dynamicEntities, int dynamicEntityCount, FP dt) {
      for (int i = dynamicEntityCount - 1; i >= 0; i--) {
        // Clearing the links from the last step keeps old islands from pulling in bodies that no
        // longer touch.
        dynamicEntities[i].Island = null;
      }

      if (!(*_settings).UseIslandsForSleepDetection)
        return;

      for (int i = _contextData._contacts.Count - 1; i >= 0; i--) {
        Manifold3D m = _contextData._contacts[i];
        // If A already has an island, B joins it, and B's own island, if any, is merged in and
        // emptied.
        if (m.A.Island != null) {
          m.A.Island.Add(m, m.B, this);
        } else if (m.B.Island != null) {
          m.B.Island.Add(m, m.A, this);
        } else {
          var island = GetIsland();
          island.Add(m, m.A, this);
          island.Add(m, m.B, this);
          _contextData._islands3D.Add(island);
        }
      }
    }

    private unsafe void DoSleepDetectionWithIslands(DynamicScene3DEntity[] dynamicEntities, int dynamicEntityCount, FP dt) {
      // check all islands for sleeping
      for (int i = _contextData._islands3D.Count - 1; i >= 0; i--) {
        // empty islands are skipped
        if (_contextData._islands3D[i].Count > 0) {
          // get worst case sleep time in island, dont put to sleep by by default, wait for all objects in island
          FP islandSleepTime = DoSleepDetectionForEntities(_contextData._islands3D[i].Entities, _contextData._islands3D[i].Count, dt, false, false);

          // Bodies are put to sleep only together, once the least-still member has passed
          // SleepTimeSec. Islands emptied by merges have a count of zero and are skipped.
          if (islandSleepTime > (*_settings).SleepTimeSec) {
            // put everyone to sleep
            for (int j = 0; j < _contextData._islands3D[i].Count; j++) {
              _contextData._islands3D[i].Entities[j].DynamicBody->Status = DynamicBodyStatus.Asleep;
              // Resetting SleepTime starts the count again from zero if the body wakes later.
              _contextData._islands3D[i].Entities[j].DynamicBody->SleepTime = FP._0;
            }
          }
        }

        // reset call all islands
        ReleaseIsland(_contextData._islands3D[i]);
      }

      // ClearAll empties the island list after the islands have been returned to the pool.
      _contextData._islands3D.ClearAll();
    }
  }
}
