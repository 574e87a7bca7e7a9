/*
 * Drives bomb-like projectiles. Each frame a bullet's fuse timer counts down and gravity pulls its
 * vertical velocity down to a cap. When the timer goes negative, the bullet explodes: nearby
 * player-layer bodies are stunned and knocked back, an explosion event is raised and the bullet is
 * destroyed. Collisions either bounce the bullet off auto-jump static surfaces or set its timer to
 * -1, so the next Update detonates it.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class BulletSystem : SystemMainThreadFilter<Bullets>, IRoundReset, ISignalOnCollision3D
    {
        public void OnReset(Frame f)
        {
            this.OnInit(f);
        }

        public override void OnInit(Frame f)
        {
        }

        public override unsafe void Update(Frame f, ref Bullets filter)
        {
            // decrease timer
            filter.bullet->Timer -= f.DeltaTime;

            // handle gravity
            filter.b->Velocity.Y -= 1 * f.DeltaTime;
            // Downward speed is capped at 4 units per second. With the pull of 1 per second
            // squared, a bullet starting at rest reaches the cap after 4 seconds.
            if (filter.b->Velocity.Y < -4)
            {
                filter.b->Velocity.Y = -4;
            }

            // explode on timer end
            if (filter.bullet->Timer < 0)
            {
                HandleExplode(f, ref filter);
            }
        }

        public unsafe void HandleExplode(Frame f, ref Bullets filter)
        {
            var mask = Layers.GetLayerMask("player");
            // The sphere query is centred on the bullet, sized by the bullet's own Radius, and
            // tests only dynamic bodies on the player layer.
            var hits = f.Physics3D.OverlapShape(filter.t->Position, FPQuaternion.Identity, Shape3D.CreateSphere(filter.bullet->Radius), mask, QueryOptions.HitDynamics);
            if (hits.Count > 0)
            {
                for (int i = 0; i < hits.Count; i++)
                {
                    // Only hits that carry all three components are stunned and pushed; any other
                    // overlapping entity is ignored.
                    if (f.Unsafe.TryGetPointer(hits[i].Entity, out FallGirl* fallGirl) &&
                    f.Unsafe.TryGetPointer(hits[i].Entity, out PhysicsBody3D* b3D) &&
                    f.Unsafe.TryGetPointer(hits[i].Entity, out Transform3D* targetTransform))
                    {
                        // stun hit entity
                        MovementSystem.SetStun(f, hits[i].Entity, fallGirl, b3D);

                        // knock entity away
                        var direction = targetTransform->Position - filter.t->Position;
                        // Flattening Y keeps the directional part of the push horizontal; the
                        // upward part is added separately as a fixed amount.
                        direction.Y = 0;

                        var randomAngle = f.RNG->Next() * FP.PiTimes2;

                        // The impulse is (horizontal unit direction * 3 + up * 3) * 0.75. It is
                        // applied at a random point on a 0.05-radius ring raised by 0.05, so the
                        // target also gets some spin.
                        b3D->AddLinearImpulse((direction.Normalized * 3 + FPVector3.Up * 3) * FP._0_75, new FPVector3(FPMath.Sin(randomAngle) * FP._0_05, FP._0_05, FPMath.Cos(randomAngle) * FP._0_05));
                    }
                }
            }

            f.Events.BombExplosion(filter.t->Position);
            // Destroying the bullet here also ends its Update calls, so it explodes once.
            f.Destroy(filter.e);
        }

        public unsafe void OnCollision3D(Frame frame, CollisionInfo3D info)
        {
            if (frame.Unsafe.TryGetPointer(info.Entity, out Bullet* bullet))
            {
                bool hit = false;
                // A static collider with a SurfaceDef marked AutoJump bounces the bullet by
                // setting its vertical velocity to 7. The fuse is left running.
                if (info.IsStatic && info.StaticData.Asset != null)
                {
                    if (frame.FindAsset<SurfaceDef>(info.StaticData.Asset.Id).AutoJump && frame.Unsafe.TryGetPointer(info.Entity, out PhysicsBody3D* body))
                    {
                        frame.Events.StaticSurfaceAutoJump(info.StaticData.ColliderId);
                        body->Velocity.Y = 7;
                        hit = true;
                    }
                }

                if (!hit)
                {
                    // Any other contact arms detonation; the next Update subtracts DeltaTime, sees
                    // Timer below 0 and explodes.
                    bullet->Timer = -1;
                }
            }
        }
    }
}
