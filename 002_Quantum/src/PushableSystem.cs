/*
 * Destroys pushable entities that fall below Y -5 or whose optional lifetime runs out, raising a
 * DynamicDestroyed event with the position and Type just before.
 */
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class PushableSystem : SystemMainThreadFilter<Pushables>, IRoundReset
	{
		public void OnReset(Frame f)
		{
		}

		public override void Update(Frame f, ref Pushables filter)
		{
			// Skipping predicted frames means destruction and its event happen only on verified
			// frames, which are not rolled back.
			if (!((DeterministicFrame)f).IsVerified)
			{
				return;
			}
			if (filter.t->Position.Y < -5)
			{
				f.Events.DynamicDestroyed(filter.t->Position, filter.pb->Type);
				f.Destroy(filter.e);
				return;
			}
			if (filter.pb->UseLifeTime == true)
			{
				filter.pb->LifeTime -= f.DeltaTime;
				if (filter.pb->LifeTime < 0)
				{
					f.Events.DynamicDestroyed(filter.t->Position, filter.pb->Type);
					f.Destroy(filter.e);
					return;
				}

			}

		}

	}
}
