/*
 * Simulates the ball in team football. OnInit and reset clear each ball's last kicker. Update
 * holds the ball still until the game starts, counts down its KickTimer and respawns it if it
 * drops below -5. A player running into the ball while facing it kicks it, with strength scaled by
 * the player's speed toward the ball and a harder kick when sliding. The kicker is then recorded,
 * and entering any trigger also respawns the ball.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class FootballSystem : SystemMainThreadFilter<FootBalls>, IRoundReset, ISignalOnCollision3D, ISignalOnTrigger3D
    {
        private ComponentGetter<FootBalls> footballGetter;

        public void OnReset(Frame f)
        {
            OnInit(f);
        }

        public override unsafe void OnInit(Frame f)
        {
            this.footballGetter = f.Unsafe.ComponentGetter<FootBalls>();
            var footballs = f.Unsafe.GetComponentBlockIterator<Football>();
            foreach (var (entity, ign) in footballs)
            {
                if (f.Unsafe.TryGetPointer(entity, out Football* football))
                {
                    // -1 marks that no player has kicked the ball yet.
                    football->PlayerID = -1;
                }
            }
        }

        public override unsafe void Update(Frame f, ref FootBalls filter)
        {
            if (!f.Global->GameStart)
            {
                filter.b->Velocity = FPVector3.Zero;
                filter.b->AngularVelocity = FPVector3.Zero;
            }

            filter.fb->KickTimer -= f.DeltaTime;

            if (filter.t->Position.Y < -5)
            {
                // Respawn puts the ball at (0, 3, 0) with no linear or angular motion.
                Respawn(filter);
            }
        }

        public static unsafe void Respawn(FootBalls filter)
        {
            filter.t->Position = new FPVector3(0, 3, 0);
            filter.b->Velocity = FPVector3.Zero;
            filter.b->AngularVelocity = FPVector3.Zero;
        }

        public unsafe void OnCollision3D(Frame frame, CollisionInfo3D info)
        {
            if (frame.Global->GameType == (int)LevelType.TEAM_FOOTBALL)
            {
                var football = new FootBalls();
                if (this.footballGetter.TryGet(frame, info.Entity, &football)
                    && frame.Unsafe.TryGetPointer(info.Other, out FallGirl* fall))
                {
                    // The last kicker can kick again only once KickTimer drops below 0, one second
                    // after their kick; any other player can kick at any time.
                    if (fall->Player != football.fb->PlayerID || football.fb->KickTimer < 0) // Check player ID
                    {
                        if (frame.Unsafe.TryGetPointer(info.Other, out Transform3D* t) &&
                            frame.Unsafe.TryGetPointer(info.Other, out PhysicsBody3D* body))
                        {
                            // The direction runs from the player to the ball; magnitude is the
                            // player's horizontal speed along that direction.
                            FPVector3 direction = (football.t->Position - t->Position).Normalized;
                            FPVector3 velo = body->Velocity;
                            velo.Y = 0;
                            FP magnitude = FPVector3.Dot(velo, direction);

                            // A kick needs the ball to be in front of the player (dot above 0.1)
                            // and the player to be moving toward it.
                            if (FPVector3.Dot(t->Forward, direction) > FP._0_10 && magnitude > 0)
                            {
                                if (fall->Sliding)
                                {
                                    // A sliding kick leans 75% toward the player's travel
                                    // direction. Its strength is 1.5 to 1.75 times magnitude,
                                    // clamped to 0.5..3; magnitude 1 with a roll of 0 gives 1.5.
                                    FPVector3 dir = (FPVector3.Lerp(direction, velo.Normalized, FP._0_75));
                                    FP mag = FPMath.Clamp((1 + FP._0_50 + frame.RNG->Next() * FP._0_25) * magnitude, FP._0_50, 3);

                                    FPVector3 contactOffset = info.ContactPoints.Average - football.t->Position;
                                    // Equal forward and upward parts lift the ball, and applying
                                    // the impulse at the contact offset adds spin.
                                    football.b->AddLinearImpulse(dir * mag + FPVector3.Up * mag, contactOffset);
                                }
                                else
                                {
                                    // A normal kick leans 25% toward the travel direction. Its
                                    // strength is 1 to 1.5 times magnitude, clamped to 0.5..1;
                                    // magnitude 2 gives at least 2, which clamps to 1.
                                    FPVector3 dir = (FPVector3.Lerp(direction, velo.Normalized, FP._0_25));
                                    FP mag = FPMath.Clamp((1 + frame.RNG->Next() * FP._0_50) * magnitude, FP._0_50, 1);

                                    FPVector3 contactOffset = info.ContactPoints.Average - football.t->Position;
                                    football.b->AddLinearImpulse(dir * mag + FPVector3.Up * mag, contactOffset);
                                }

                                football.fb->PlayerID = (int)fall->Player;
                                // Starts the one-second window in which this same player cannot
                                // kick again.
                                football.fb->KickTimer = 1;
                            }
                        }
                    }
                }
            }
        }

        public unsafe void OnTrigger3D(Frame frame, TriggerInfo3D info)
        {
            var football = new FootBalls();
            // Any trigger the ball enters sends it back to the respawn point.
            if (this.footballGetter.TryGet(frame, info.Other, &football))
            {
                Respawn(football);
            }
        }
    }
}
