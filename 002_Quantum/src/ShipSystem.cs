// ReSharper disable UseStringInterpolation
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class ShipSystem : SystemMainThreadFilter<Ships>, IRoundReset
	{
		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		/// <summary>
		/// The two cannon timers are drawn independently between MinTime and MaxTime, so a ship's
		/// cannons are unlikely to fire together.
		/// </summary>
		public override void OnInit(Frame f)
		{
			foreach ((EntityRef entity, Ship* _) in f.Unsafe.GetComponentBlockIterator<Ship>())
			{
				if (f.Unsafe.TryGetPointer<Ship>(entity, out Ship* bs))
				{
					bs->CannonATimer = FPMath.Lerp(bs->MinTime, bs->MaxTime, f.RNG->Next());
					bs->CannonBTimer = FPMath.Lerp(bs->MinTime, bs->MaxTime, f.RNG->Next());
				}
			}
		}

		public override void Update(Frame f, ref Ships filter)
		{
			// After the game ends the ship stops completely; before it starts, the ship spins but
			// does not fire.
			if (f.Global->GameEnd == true)
			{
				return;
			}

			//Spin
			filter.t->Rotate(new FPVector3(0, filter.ship->Speed, 0) * f.DeltaTime);
			filter.t->Rotation = filter.t->Rotation.Normalized;

			if (f.Global->GameStart == false)
			{
				return;
			}

			// FrameTimer ticks divided by UpdateRate give elapsed seconds. The timer step then
			// rises from DeltaTime at the round's start to twice DeltaTime at RoundTime; for
			// example, halfway through it is 1.5×DeltaTime, so firing speeds up.
			FP gameTime = (FP)f.Global->FrameTimer / f.UpdateRate;
			FP dt = FPMath.Lerp(f.DeltaTime, f.DeltaTime * 2, gameTime / f.Global->RoundTime);

			filter.ship->CannonATimer -= dt;
			filter.ship->CannonBTimer -= dt;

			if (filter.ship->CannonATimer <= 0)
			{
				// The timer is re-rolled before the ball is set up, so the next shot is scheduled
				// even if a component lookup below fails.
				filter.ship->CannonATimer = FPMath.Lerp(filter.ship->MinTime, filter.ship->MaxTime, f.RNG->Next());
				//Launch ball A
				EntityPrototype ball = f.FindAsset<EntityPrototype>(filter.ship->BallPrototype);
				// The ball's surface, position, velocity and ShipFired event (index 0 for cannon
				// A) are applied only if the prototype has the matching components.
				EntityRef ballEntity = f.Create(ball);
				if (f.Unsafe.TryGetPointer<DynamicSurface>(ballEntity, out DynamicSurface* surface))
				{
					surface->Surface = filter.ship->BallSurface;
					if (f.Unsafe.TryGetPointer<Transform3D>(ballEntity, out Transform3D* transform))
					{
						// The offset is rotated by the ship's rotation so the spawn point turns
						// with the spinning ship.
						FPVector3 spawnOffset = filter.t->Rotation * filter.ship->CannonAOffset;
						transform->Position = filter.t->Position + spawnOffset;
						f.Events.ShipFired(filter.e, 0);
						if (f.Unsafe.TryGetPointer<PhysicsBody3D>(ballEntity, out PhysicsBody3D* body))
						{
							// The launch direction is the ship's backward axis, pushed sideways by
							// randomX along Right, plus a vertical part. It is scaled by a random
							// speed between MinStartVelocity and MaxStartVelocity.
							FP randomX = f.RNG->Next() - FP._0_50;
							//Random direction
							body->Velocity = (-filter.t->Forward + filter.t->Right * randomX + new FPVector3(0, 
								FPMath.Lerp(f.RNG->Next(), FP._0_33, 1)
								, 0)) * //End new FPVector3
								FPMath.Lerp(filter.ship->MinStartVelocity, filter.ship->MaxStartVelocity, f.RNG->Next());
							// Spins the ball about the ship's right axis at 360 degrees per
							// second, converted to radians.
							body->AngularVelocity = filter.t->Right * 360 * FP.Deg2Rad;
						}
					}

				}
			}

			if (filter.ship->CannonBTimer <= 0)
			{
				// Cannon B repeats cannon A's steps with CannonBOffset and event index 1, drawing
				// its own random values.
				filter.ship->CannonBTimer = FPMath.Lerp(filter.ship->MinTime, filter.ship->MaxTime, f.RNG->Next());
				EntityPrototype ball = f.FindAsset<EntityPrototype>(filter.ship->BallPrototype);
				EntityRef ballEntity = f.Create(ball);
				if (f.Unsafe.TryGetPointer<DynamicSurface>(ballEntity, out DynamicSurface* surface))
				{
					surface->Surface = filter.ship->BallSurface;
					if (f.Unsafe.TryGetPointer<Transform3D>(ballEntity, out Transform3D* transform))
					{
						FPVector3 spawnOffset = filter.t->Rotation * filter.ship->CannonBOffset;
						transform->Position = filter.t->Position + spawnOffset;
						f.Events.ShipFired(filter.e, 1);
						if (f.Unsafe.TryGetPointer<PhysicsBody3D>(ballEntity, out PhysicsBody3D* body))
						{
							FP randomX = (f.RNG->Next() - FP._0_50);
							//Random direction
							body->Velocity = (-filter.t->Forward + filter.t->Right * randomX + new FPVector3(0,
								FPMath.Lerp(f.RNG->Next(), FP._0_33, 1)
								, 0)) * //End new FPVector3
								FPMath.Lerp(filter.ship->MinStartVelocity, filter.ship->MaxStartVelocity, f.RNG->Next());
							body->AngularVelocity = filter.t->Right * 360 * FP.Deg2Rad;
						}
					}
				}
			}

		}
	}
}
