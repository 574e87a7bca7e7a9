// ReSharper disable UseStringInterpolation
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class RotatingObstaclesSystem : SystemMainThreadFilter<RotatingObstacles>, IRoundReset
	{
		/// <summary>
		/// For RandomizeType above zero, each obstacle gets a random yaw between 0 and 360. Type 2
		/// also flips the sign of AxisSpeed when the draw maps below zero.
		/// </summary>
		public override void OnInit(Frame f)
		{
			foreach ((EntityRef entity, RotatingObstacle* _) in f.Unsafe.GetComponentBlockIterator<RotatingObstacle>())
			{
				if (f.Unsafe.TryGetPointer<RotatingObstacle>(entity, out RotatingObstacle* obs) && f.Unsafe.TryGetPointer<Transform3D>(entity, out Transform3D* t))
				{
					if (obs->RandomizeType <= 0)
					{
						continue;
					}

					// This draw is discarded but still advances the RNG, so removing it changes
					// every value drawn after it.
					f.RNG->Next();
					FP yRot = FPMath.Lerp(0, 360, f.RNG->Next());
					t->Rotation = FPQuaternion.Euler(new FPVector3(0, yRot, 0));

					if (obs->RandomizeType == 2)
					{
						FP direction = FPMath.Lerp(-1, 1, f.RNG->Next());
						//Reverse direction
						obs->AxisSpeed *= FPMath.SignInt(direction);
					}

				}
			}
		}

		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		public override void Update(Frame f, ref RotatingObstacles filter)
		{
			// AxisSpeed is applied as degrees per second and the rotation is renormalised each
			// frame. The physics body gets the same rate in radians, so its angular velocity
			// matches the shown rotation.
			filter.t->Rotate(filter.ro->AxisSpeed * f.DeltaTime);
			filter.t->Rotation = filter.t->Rotation.Normalized;
			if (f.Unsafe.TryGetPointer<PhysicsBody3D>(filter.e, out PhysicsBody3D* body))
			{
				body->AngularVelocity = filter.ro->AxisSpeed * FP.Deg2Rad;
			}
		}

	}
}
