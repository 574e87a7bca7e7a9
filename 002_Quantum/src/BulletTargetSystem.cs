/*
 * Counts down each rocket target's timer. Once the timer is below 0 while State is above 0, it
 * sets State back to 0 and moves the entity's collider to the hexagon layer.
 */
namespace Quantum
{
  public unsafe class BulletTargetSystem : SystemMainThreadFilter<RocketTargets>, IRoundReset
  {
    public void OnReset(Frame f) {
      OnInit(f);
    }

    public override void OnInit(Frame f)
    {

    }

    public override void Update(Frame f, ref RocketTargets filter)
    {
      filter.target->Timer -= f.DeltaTime;

      if (filter.target->Timer < 0)
      {
        if (filter.target->State > 0)
        {
          filter.target->State = 0;
          if (f.Unsafe.TryGetPointer<PhysicsCollider3D>(filter.e, out var collider))
          {
            // Runs only on the frame State drops to 0, so the layer is not reassigned on every
            // tick.
            collider->Layer = Layers.GetLayerIndex("hexagon");
          }
        }
      }
    }
  }
}
