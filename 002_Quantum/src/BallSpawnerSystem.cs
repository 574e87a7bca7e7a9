/*
 * Spawns balls periodically from each spawner entity. A countdown timer is rolled uniformly
 * between MinTime and MaxTime on init, on reset and after each spawn. When it expires, an entity
 * is created from BallPrototype and given the spawner's surface, a jittered position and a forward
 * launch velocity.
 */
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class BallSpawnerSystem : SystemMainThreadFilter<BallSpawners>, IRoundReset
  {
    public void OnReset(Frame f) {
      OnInit(f);
    }

    public override void OnInit(Frame f)
    {
      foreach (var (entity, spawner) in f.Unsafe.GetComponentBlockIterator<BallSpawner>())
      {
        if (f.Unsafe.TryGetPointer<BallSpawner>(entity, out var ballSpawner))
        {
          // Example: MinTime 2, MaxTime 6 and a roll of 0.25 give a timer of 3.
          ballSpawner->Timer = FPMath.Lerp(ballSpawner->MinTime, ballSpawner->MaxTime, f.RNG->Next());
        }
      }
    }

    public override void Update(Frame f, ref BallSpawners filter)
    {
      filter.bs->Timer -= f.DeltaTime;
      if (filter.bs->Timer <= 0)
      {
        filter.bs->Timer = FPMath.Lerp(filter.bs->MinTime, filter.bs->MaxTime, f.RNG->Next());
        var proto = f.FindAsset<EntityPrototype>(filter.bs->BallPrototype);
        var entity = f.Create(proto);
        // Surface, position and velocity are set only if the prototype has a DynamicSurface.
        // Otherwise the ball keeps the prototype's own placement.
        if (f.Unsafe.TryGetPointer<DynamicSurface>(entity, out var surface))
        {
          surface->Surface = filter.bs->BallSurface;
          if (f.Unsafe.TryGetPointer<Transform3D>(entity, out var transform))
          {
            // Next()*2-1 maps the 0..1 roll to -1..1 on each axis. For example, a roll of 0.75
            // with randomOffset.X 2 shifts the ball +1 on X.
            transform->Position = filter.t->Position + new FPVector3(
              (f.RNG->Next() * 2 - 1) * filter.bs->randomOffset.X,
              (f.RNG->Next() * 2 - 1) * filter.bs->randomOffset.Y,
              (f.RNG->Next() * 2 - 1) * filter.bs->randomOffset.Z
            );

            if (f.Unsafe.TryGetPointer<PhysicsBody3D>(entity, out var body))
            {
              // The launch speed is a random value between MinStartVelocity and MaxStartVelocity
              // along the spawner's forward axis.
              body->Velocity = filter.t->Forward * FPMath.Lerp(filter.bs->MinStartVelocity, filter.bs->MaxStartVelocity, f.RNG->Next());
              // Sets a spin of 360 degrees converted to radians (2π) around the spawner's right
              // axis.
              body->AngularVelocity = filter.t->Right* 360* FP.Deg2Rad;
            }
          }
        }
      }
    }
  }
}
