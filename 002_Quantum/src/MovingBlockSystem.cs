/*
 * Moves blocks through a four-stage state machine and lets sliding players break them on contact.
 * In Update, stage 0 moves the block forward at the global BlockSpeed until Z drops below 10.
 * Stage 1 moves it forward at 2.5 and lowers it until it reaches OffsetY. Stage 2 moves it forward
 * until Z is below -7.5, and stage 3 keeps moving it forward while sinking it, destroying it below
 * Y -5. OnCollision3D does nothing unless the global MovingBlockCount is positive.
 */
namespace Quantum
{
	using Photon.Deterministic;

	public unsafe class MovingBlockSystem : SystemMainThreadFilter<MovingBlocks>, IRoundReset, ISignalOnCollision3D
	{
		public override void OnInit(Frame f)
		{
		}

		public void OnReset(Frame f)
		{
			OnInit(f);
		}

		public override void Update(Frame f, ref MovingBlocks filter)
		{
			// Forward speed used only in stage 1, which replaces the shared forward step below.
			FP offsetSpeed = 2 + FP._0_50;
			FPVector3 previousPosition = filter.t->Position;

			// Stage 1 skips this shared forward step because its own branch moves the block from
			// previousPosition.
			if (filter.mb->State != 1)
			{
				filter.t->Position = previousPosition;
				filter.t->Position += filter.t->Forward * f.DeltaTime * f.Global->BlockSpeed;
			}
			// BlockSpeed is read above and then set to 2.5, so every block updated after this line
			// reads 2.5.
			f.Global->BlockSpeed = 2 + FP._0_50;


			if (filter.mb->State == 0)
			{
				if (filter.t->Position.Z < 10)
				{
					filter.mb->State = 1;
				}
			}
			else if (filter.mb->State == 1)
			{
				filter.t->Position = previousPosition;
				filter.t->Position += filter.t->Forward * f.DeltaTime * offsetSpeed;
				// The drop is 0.75 units per frame and is not scaled by DeltaTime; the check below
				// snaps the block to OffsetY and moves it to stage 2.
				filter.t->Position -= new FPVector3(0, FP._0_75, 0);
				if (filter.t->Position.Y < filter.mb->OffsetY)
				{
					filter.t->Position = new FPVector3(filter.t->Position.X, filter.mb->OffsetY, filter.t->Position.Z);
					filter.mb->State = 2;
				}

			}
			else if (filter.mb->State == 2)
			{
				if (filter.t->Position.Z < -8 + FP._0_50)
				{
					filter.mb->State = 3;
				}
			}
			else if (filter.mb->State == 3)
			{
				// Stage 3 sinks 0.75 per frame on top of the forward step applied above.
				filter.t->Position -= new FPVector3(0, FP._0_75, 0);
				if (filter.t->Position.Y < -5)
				{
					f.Destroy(filter.e);
				}
			}

			// Recorded after every branch as the total displacement for this frame.
			filter.mb->MoveAmount = filter.t->Position - previousPosition;
		}

		public void OnCollision3D(Frame frame, CollisionInfo3D info)
		{
			if (frame.Global->MovingBlockCount <= 0)
			{
				return;
			}

			// Only pairs where this entity is the block and the other entity is a FallGirl are
			// handled.
			if (frame.Unsafe.TryGetPointer<MovingBlock>(info.Entity, out MovingBlock* movingBlock) &&
				frame.Unsafe.TryGetPointer<FallGirl>(info.Other, out FallGirl* fallGirl))
			{
				if (movingBlock->CanBreak == false)
				{
					return;
				}

				// The player must be sliding or slide dashing and the block must allow breaking.
				// The player's velocity is then halved, a BlockBreak event is raised with the
				// position and ColorID if the block has a transform, and the block is destroyed.
				if ((fallGirl->Sliding || fallGirl->SlideDashing))
				{
					//Halve velocity on block break
					if (frame.Unsafe.TryGetPointer<PhysicsBody3D>(info.Other, out PhysicsBody3D* playerBody))
					{
						playerBody->Velocity *= FP._0_50;
					}

					if (frame.Unsafe.TryGetPointer<Transform3D>(info.Entity, out Transform3D* t))
					{
						frame.Events.BlockBreak(t->Position, movingBlock->ColorID);
					}
					frame.Destroy(info.Entity);
				}
			}
		}

	}
}
