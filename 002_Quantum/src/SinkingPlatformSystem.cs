/*
 * Sinks platforms while players rest on them and slowly returns them once left alone. OnInit
 * records each platform's original position, offsets it vertically by StartSink and sets a random
 * restore delay of 8 to 18 seconds. OnCollision3D counts qualifying player contacts, and Update
 * sinks the platform in proportion to that count, then clears it to zero.
 */
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class SinkingPlatformSystem : SystemMainThreadFilter<SinkingPlatforms>, ISignalOnCollision3D, IRoundReset
	{
		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		public override void OnInit(Frame f)
		{
			f.Global->SinkingCount = 0;
			foreach ((EntityRef entity, SinkingPlatform* _) in f.Unsafe.GetComponentBlockIterator<SinkingPlatform>())
			{
				f.Global->SinkingCount++;

				if (f.Unsafe.TryGetPointer<Transform3D>(entity, out Transform3D* t) && f.Unsafe.TryGetPointer<SinkingPlatform>(entity, out SinkingPlatform* spf))
				{
					spf->OriginalPosition = t->Position;
					t->Position += new FPVector3(0, spf->StartSink, 0);
					spf->RestoreTimer = FPMath.Lerp(8, 18,  f.RNG->Next());
				}
			}
		}

		public override void Update(Frame f, ref SinkingPlatforms filter)
		{
			if (filter.sp->CollisionCount > 0)
			{
				// The sink distance scales with the contact count, so two contacts sink the
				// platform twice as fast as one.
				filter.t->Position = filter.t->Position - new FPVector3(0, filter.sp->SinkSpeed * filter.sp->CollisionCount * f.DeltaTime, 0);
				filter.sp->MoveAmount = -new FPVector3(0, filter.sp->SinkSpeed * filter.sp->CollisionCount * f.DeltaTime, 0);
			}
			else
			{
				if (filter.sp->RestoreTimer < 0)
				{
					// Once RestoreTimer is negative, each frame closes DeltaTime·0.33 of the
					// remaining gap to the original position, so the platform slows as it nears
					// it.
					filter.t->Position = FPVector3.Lerp(filter.t->Position, filter.sp->OriginalPosition, f.DeltaTime * FP._0_33);
				}
			}

			if (filter.sp->CollisionCount <= 0)
			{
				filter.sp->RestoreTimer -= f.DeltaTime;
			}
			// Clearing the count here means each frame's sinking uses only the contacts counted
			// since the last Update.
			filter.sp->CollisionCount = 0;

		}

		public void OnCollision3D(Frame frame, CollisionInfo3D info)
		{
			if (frame.Global->SinkingCount <= 0)
			{
				return;
			}

			if (frame.Unsafe.TryGetPointer<SinkingPlatform>(info.Entity, out SinkingPlatform* sink) &&
			    frame.Unsafe.TryGetPointer<FallGirl>(info.Other, out FallGirl* player) &&
				info.ContactNormal.Y < -FP._0_50)
			{
				sink->CollisionCount++;
				// Each contact sets the restore delay to 0.5, so rising starts half a second after
				// the last counted contact.
				sink->RestoreTimer = FP._0_50;
			}
		}

	}
}
