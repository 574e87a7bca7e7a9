/*
 * Counts down the respawn timer of collected pickups and makes each pickup available again once
 * its timer goes below zero; round reset does nothing.
 */
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class PowerupSystem : SystemMainThreadFilter<PowerupPickup>, IRoundReset
	{
		public void OnReset(Frame f)
		{

		}

		public override void OnInit(Frame f)
		{
		}

		public override void Update(Frame f, ref PowerupPickup filter)
		{
			if (filter.p->Collected == true)
			{
				filter.p->spawnTimer -= f.DeltaTime;
				if (filter.p->spawnTimer < 0)
				{
					filter.p->Collected = false;
				}	
			}
		}
	}
}
