/*
 * Swings obstacles about an axis by the sine of a growing timer, on top of their starting
 * rotation, and gives any physics body the matching angular velocity. OnInit sets a random phase
 * between 0 and 2π and stores the starting Euler rotation, which Update uses as the base every
 * frame.
 */
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class SwingingObstaclesSystem : SystemMainThreadFilter<SwingingObstacles>, IRoundReset
	{
		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		public override void OnInit(Frame f)
		{
			foreach ((EntityRef entity, SwingingObstacle* _) in f.Unsafe.GetComponentBlockIterator<SwingingObstacle>())
			{
				if (f.Unsafe.TryGetPointer<SwingingObstacle>(entity, out SwingingObstacle* obs))
				{
					obs->Timer = f.RNG->Next() * FP.PiTimes2;
					if (f.Unsafe.TryGetPointer<Transform3D>(entity, out Transform3D* t))
					{
						obs->OriginalRotation = t->Rotation.AsEuler;
					}
				}
			}
		}

		public override void Update(Frame f, ref SwingingObstacles filter)
		{
			filter.so->Timer += f.DeltaTime * filter.so->SwingSpeed;

			// For example, Timer π/2 gives the full AngleLimit and Timer π gives 0.
			FP angle = FPMath.Sin(filter.so->Timer) * filter.so->AngleLimit;
			FPQuaternion oldRot = filter.t->Rotation;
			filter.t->Rotation = FPQuaternion.Euler(filter.so->OriginalRotation) * FPQuaternion.AngleAxis(angle, filter.so->Axis);

			FP inbetweenAngle = FPQuaternion.Angle(oldRot, filter.t->Rotation) / f.DeltaTime;
			// Cosine is the slope of the sine, so a negative value means the swing is heading
			// back.
			if (FPMath.Cos(filter.so->Timer) < FP._0)
			{
				inbetweenAngle = -inbetweenAngle;
			}
			if (f.Unsafe.TryGetPointer<PhysicsBody3D>(filter.e, out PhysicsBody3D* body))
			{
				// Angle between two rotations has no sign, so the swing direction supplies it,
				// and the per-frame angle is turned into a rate.
				body->AngularVelocity = filter.so->Axis * inbetweenAngle * FP.Deg2Rad;
			}


		}

	}
}
