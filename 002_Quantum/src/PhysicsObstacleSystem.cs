/*
 * Stuns physics obstacles that hit a static mesh hard enough, using stun settings from the surface
 * asset. OnInit counts PhysicsObstacle components into a global so OnCollision3D can return early
 * when there are none. It also caches the getter that fills the PhysicsObstacles view the
 * collision handler uses. Update only counts StunTimer down.
 */
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class PhysicsObstacleSystem : SystemMainThreadFilter<PhysicsObstacles>, ISignalOnCollision3D, IRoundReset
	{
		private ComponentGetter<PhysicsObstacles> obstacleGetter;
		
		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		public override void OnInit(Frame f)
		{
			f.Global->PhysicsObstacleCount = 0;
			foreach ((EntityRef _, PhysicsObstacle* _) in f.Unsafe.GetComponentBlockIterator<PhysicsObstacle>())
			{
				f.Global->PhysicsObstacleCount++;
			}

			// The getter has to exist before any collision callback uses it, and OnReset rebuilds
			// it by rerunning OnInit.
			obstacleGetter = f.Unsafe.ComponentGetter<PhysicsObstacles>();
		}

		public override void Update(Frame f, ref PhysicsObstacles filter)
		{
			//Timers
			filter.po->StunTimer -= f.DeltaTime;
		}

		public void OnCollision3D(Frame frame, CollisionInfo3D info)
		{
			if (frame.Global->PhysicsObstacleCount <= 0)
			{
				return;
			}

			PhysicsObstacles obs = default;
			if (obstacleGetter.TryGet(frame, info.Entity, &obs) &&
				info.IsMeshCollision && info.StaticData.Asset != null)
			{
				SurfaceDef surfaceDef = frame.FindAsset<SurfaceDef>(info.StaticData.Asset.Id);
				// The angle from world up is 0 for a floor and 90 for a wall, so StunAngleLimit
				// decides which slopes can stun.
				FP contactAngle = FPVector3.Angle(info.ContactNormal, FPVector3.Up);
				if (surfaceDef.StunOnContact && contactAngle >= surfaceDef.StunAngleLimit)
				{
					FPVector3 horizontalStunDir = info.ContactNormal;
					horizontalStunDir.Y = 0;
					// The impact speed is the velocity along the horizontal part of the normal,
					// taken in absolute value so either sign counts.
					if (FPMath.Abs(FPVector3.Dot(obs.b->Velocity, horizontalStunDir)) >= surfaceDef.StunImpactThreshold)
					{
						// A stun cannot fire again until StunTimer, set to 0.33 here, has run out.
						if (obs.po->StunTimer <= 0)
						{
							//Apply velocity on stun in horizontal + some vertical
							obs.po->StunTimer = FP._0_33;
							FPVector3 vel = obs.b->Velocity;
							// Keeps 20% of the horizontal velocity, then adds StunImpactMultiplier
							// along the normal and half that upward. For example, a multiplier of
							// 10 adds 10 outward and 5 up.
							vel.X *= FP._0_20;
							vel.Z *= FP._0_20;
							vel += horizontalStunDir.Normalized * surfaceDef.StunImpactMultiplier + FPVector3.Up * surfaceDef.StunImpactMultiplier * FP._0_50;
							obs.b->Velocity = vel;
							frame.Events.StaticSurfaceHit(info.StaticData.ColliderId);
						}
					}
				}
			}
		}
	}
}
