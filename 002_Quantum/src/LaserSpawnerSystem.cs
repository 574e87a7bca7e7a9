/*
 * Spawns moving laser beams from each spawner between game start and game end: a countdown timer,
 * reset to a random value between MinTime and MaxTime after each spawn, releases beams until the
 * spawner's Count reaches three.
 */
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum
{
  public unsafe class LaserSpawnerSystem : SystemMainThreadFilter<LaserSpawners>, IRoundReset
  {
    public void OnReset(Frame f)
    {
        OnInit(f);
    }
    public override void OnInit(Frame f)
    {
        
    }
    public override void Update(Frame f, ref LaserSpawners filter)
    {

      if (f.Global->GameStart == false) return;
      if (f.Global->GameEnd == true) return;

      filter.l->Timer -= f.DeltaTime;

      if(filter.l->Timer <= 0 && filter.l->Count < 3)
      {
        filter.l->Count++;

        filter.l->Timer = FPMath.Lerp(filter.l->MinTime, filter.l->MaxTime, f.RNG->Next());

        var spawnPrototype = f.FindAsset<EntityPrototype>(filter.l->LaserPrototype);
        var laserBeam = f.Create(spawnPrototype);
        if (f.Unsafe.TryGetPointer(laserBeam, out Transform3D* transform))
        {
          transform->Position = filter.t->Position;
          transform->Rotation = filter.t->Rotation;

          if (f.Unsafe.TryGetPointer(laserBeam, out MovingObstacle* movingObstacle))
          {
            movingObstacle->PointA = filter.t->Position;
            // Each beam travels from the spawner along its forward axis to a point 14 units ahead,
            // at MinSpeed or MaxSpeed with equal chance.
            movingObstacle->PointB = filter.t->Position + (filter.t->Forward * 14);
            movingObstacle->Direction = 1;
            movingObstacle->MoveType = 1;

            int i = FPMath.Clamp((int)(f.RNG->Next() * 2), 0, 1);

            if (i == 0) movingObstacle->Speed = filter.l->MinSpeed;
            else if (i == 1) movingObstacle->Speed = filter.l->MaxSpeed;
          }
        }
        if (f.Unsafe.TryGetPointer(laserBeam, out DynamicSurface* dynamicSurface))
        {
          // The beam's surface comes from the spawner whether or not the beam has a transform.
          dynamicSurface->Surface = filter.l->LaserSurface;
        }
      }
    }
  }
}
