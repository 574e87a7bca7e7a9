/*
 * Fires ball entities from cannons at random intervals and wobbles their aim between shots.
 * OnInit, also run on round reset, stores each cannon's starting Euler rotation and rolls a first
 * timer and random x/y aim offsets. Update counts the timers down and eases the rotation toward
 * the original angle plus the offsets once RotateTimer expires. When Timer expires, it spawns a
 * ball from a prototype, launches it forward and re-rolls the interval and offsets. Updates stop
 * once the game has ended.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class CannonSystem : SystemMainThreadFilter<Cannons>, IRoundReset
    {
        public void OnReset(Frame f)
        {
            OnInit(f);
        }

        public override unsafe void OnInit(Frame f)
        {
            var cannons = f.Unsafe.GetComponentBlockIterator<Cannon>();
            foreach (var (entity, c) in cannons)
            {
                if (f.Unsafe.TryGetPointer(entity, out Cannon* cannon))
                {
                    // This lerps between MinTime and MaxTime by an RNG roll: with MinTime 2 and
                    // MaxTime 4, a roll of 0.25 gives a 2.5 second wait.
                    cannon->Timer = FPMath.Lerp(cannon->MinTime, cannon->MaxTime, f.RNG->Next());
                    cannon->OriginalAngle = f.Get<Transform3D>(entity).Rotation.AsEuler;

                    // Aim offsets are symmetric around the stored original angle, within plus or
                    // minus xAngleLimit and yAngleLimit.
                    cannon->xAngle = FPMath.Lerp(-cannon->xAngleLimit, cannon->xAngleLimit, f.RNG->Next());
                    cannon->yAngle = FPMath.Lerp(-cannon->yAngleLimit, cannon->yAngleLimit, f.RNG->Next());
                }
            }
        }

        public override unsafe void Update(Frame f, ref Cannons filter)
        {
            if (f.Global->GameEnd)
            {
                return;
            }

            // decrease timer
            filter.bs->Timer -= f.DeltaTime;
            filter.bs->RotateTimer -= f.DeltaTime;

            if (filter.bs->RotateTimer <= 0)
            {
                // Slerping by DeltaTime each tick covers a fraction of the remaining turn, so the
                // cannon eases toward the target instead of snapping. Z is held at its original
                // value.
                filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.Euler(filter.bs->OriginalAngle.X + filter.bs->xAngle, filter.bs->OriginalAngle.Y + filter.bs->yAngle, filter.bs->OriginalAngle.Z), f.DeltaTime);
            }

            // make a ball at regular intervals
            if (filter.bs->Timer <= 0)
            {
                filter.bs->Timer = FPMath.Lerp(filter.bs->MinTime, filter.bs->MaxTime, f.RNG->Next());
                // Freezes the aim for about a third of a second after each shot before the cannon
                // turns toward its new offsets.
                filter.bs->RotateTimer = FP._0_33;

                // make a ball
                var entityPrototype = f.FindAsset<EntityPrototype>(filter.bs->BallPrototype);
                var entity = f.Create(entityPrototype);
                // Ball setup is nested, so a prototype missing DynamicSurface, Transform3D or
                // PhysicsBody3D skips every later step, including the CannonFired event.
                if (f.Unsafe.TryGetPointer<DynamicSurface>(entity, out var ds))
                {
                    ds->Surface = filter.bs->BallSurface;

                    if (f.Unsafe.TryGetPointer<Transform3D>(entity, out var transform))
                    {
                        // The ball spawns one unit ahead of the cannon along its forward axis.
                        transform->Position = filter.t->Position + filter.t->Forward;
                        f.Events.CannonFired(filter.e, filter.t->Position + filter.t->Forward);
                        if (f.Unsafe.TryGetPointer<PhysicsBody3D>(entity, out var body))
                        {
                            body->Velocity = (filter.t->Forward) * FPMath.Lerp(filter.bs->MinStartVelocity, filter.bs->MaxStartVelocity, f.RNG->Next());
                            // The ball spins at 360 degrees per second around the cannon's right
                            // axis, converted to radians.
                            body->AngularVelocity = filter.t->Right * 360 * FP.Deg2Rad;
                        }
                    }
                }

                // New offsets are rolled after each shot, so the turn that starts when RotateTimer
                // next expires aims at them.
                filter.bs->xAngle = FPMath.Lerp(-filter.bs->xAngleLimit, filter.bs->xAngleLimit, f.RNG->Next());
                filter.bs->yAngle = FPMath.Lerp(-filter.bs->yAngleLimit, filter.bs->yAngleLimit, f.RNG->Next());
            }
        }
    }
}
