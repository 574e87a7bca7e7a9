// ReSharper disable UseStringInterpolation
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class MovingObstaclesSystem : SystemMainThreadFilter<MovingObstacles>, IRoundReset
	{
		/// <summary>
		/// When an obstacle's Randomize flag is set, it starts at a random point between PointA and
		/// PointB, drawn from the frame's RNG.
		/// </summary>
		public override void OnInit(Frame f)
		{
			foreach ((EntityRef entity, MovingObstacle* _) in f.Unsafe.GetComponentBlockIterator<MovingObstacle>())
			{
				if (f.Unsafe.TryGetPointer<MovingObstacle>(entity, out MovingObstacle* obs) && f.Unsafe.TryGetPointer<Transform3D>(entity, out Transform3D* t))
				{
					if (obs->Randomize == false)
					{
						continue;
					}

					FP path = f.RNG->Next();
					t->Position = FPVector3.Lerp(obs->PointA, obs->PointB, path);
				}
			}
		}

		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		public override void Update(Frame f, ref MovingObstacles filter)
		{
			// Each mode first recovers the progress t along A→B by projecting the current position
			// onto the line and dividing by its length. For example, with A=(0,0,0), B=(10,0,0)
			// and position (4,0,0), t is 0.4.
			switch (filter.mo->MoveType)
			{
				case MovingObstacleType.Clamped:
				{
					FPVector3 line = filter.mo->PointB - filter.mo->PointA;
					FP length = line.Magnitude;
					FP linePosition = FPVector3.Dot(filter.t->Position - filter.mo->PointA, line.Normalized) / length;

					// The scale 0.5+sin(πt)·0.5 is 0.5 at either end and 1 at the middle, so
					// Clamped obstacles slow near their end points. For example, t=0 gives 0.5 and
					// t=0.5 gives 1.
					FP midpoint = FPMath.Abs(FP._0_50 + FPMath.Sin(linePosition * FP.Pi) * FP._0_50);

					// Dividing Speed by the line length turns a distance per second into a change
					// of t.
					linePosition += filter.mo->Direction * filter.mo->Speed / length * f.DeltaTime * midpoint;
					// Past either end, t is pinned to that end and Direction flips, giving
					// back-and-forth motion.
					if (filter.mo->Direction > 0 && linePosition > 1)
					{
						linePosition = 1;
						filter.mo->Direction = -1;
					}
					if (filter.mo->Direction < 0 && linePosition < 0)
					{
						linePosition = 0;
						filter.mo->Direction = 1;
					}

					FPVector3 oldPos = filter.t->Position;
					filter.t->Position = FPVector3.Lerp(filter.mo->PointA, filter.mo->PointB, linePosition);
					filter.mo->MoveAmount = filter.t->Position - oldPos;
					break;
				}
				case MovingObstacleType.Loop:
				{
					FPVector3 line = filter.mo->PointB - filter.mo->PointA;
					FP length = line.Magnitude;
					FP linePosition = FPVector3.Dot(filter.t->Position - filter.mo->PointA, line.Normalized) / length;

					linePosition += filter.mo->Direction * filter.mo->Speed / length * f.DeltaTime;
					if (filter.mo->Direction > 0 && linePosition > 1)
					{
						// Loop wraps t by one, so the obstacle jumps to the other end and keeps
						// going the same way. For example, t=1.02 becomes 0.02.
						linePosition -= 1;
					}
					if (filter.mo->Direction < 0 && linePosition < 0)
					{
						linePosition += 1;
					}

					FPVector3 oldPos = filter.t->Position;
					filter.t->Position = FPVector3.Lerp(filter.mo->PointA, filter.mo->PointB, linePosition);
					filter.mo->MoveAmount = filter.t->Position - oldPos;
					break;
				}
				case MovingObstacleType.Smash:
				{
					FPVector3 line = filter.mo->PointB - filter.mo->PointA;
					FP length = line.Magnitude;
					FP linePosition = FPVector3.Dot(filter.t->Position - filter.mo->PointA, line.Normalized) / length;

					linePosition += filter.mo->Direction * filter.mo->Speed / length * f.DeltaTime;
					// In Smash, t is left past the end but the drawn position is clamped, so the
					// obstacle rests at the end while Timer grows. It reverses after 4 at PointB
					// and after 2 at PointA, and Timer is reseeded with a random value rather than
					// zero, which varies the next wait.
					if (filter.mo->Direction > 0 && linePosition > 1)
					{
						filter.mo->Timer += f.DeltaTime;
						if (filter.mo->Timer > 4)
						{
							filter.mo->Direction = -1;
							filter.mo->Timer = f.RNG->Next();
						}
					}
					if (filter.mo->Direction < 0 && linePosition < 0)
					{
						filter.mo->Timer += f.DeltaTime;
						if (filter.mo->Timer > 2)
						{
							filter.mo->Direction = 1;
							filter.mo->Timer = f.RNG->Next() * 2;
						}
					}

					FPVector3 oldPos = filter.t->Position;
					filter.t->Position = FPVector3.Lerp(filter.mo->PointA, filter.mo->PointB, FPMath.Clamp01(linePosition));
					filter.mo->MoveAmount = filter.t->Position - oldPos;
					break;
				}
			}

			// The increase is 0.5/3600 per frame and is not scaled by DeltaTime.
			if (filter.mo->SpeedUp == true)
			{
				filter.mo->Speed += FP._0_50 / 3600;
			}
		}

	}
}
