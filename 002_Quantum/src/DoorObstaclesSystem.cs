/*
 * Runs doors that players open by running into them. On init and reset, each door is closed and
 * marked fake or real at random, and DoorCount records how many doors exist. On the first
 * collision from a FallGirl entity, the door is marked open and an event reports whether it was
 * fake. A real door is then turned into a free dynamic body and knocked by an impulse at the
 * contact.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class DoorObstaclesSystem : SystemMainThreadFilter<DoorObstacles>, ISignalOnCollision3D, IRoundReset
    {
        public void OnReset(Frame f)
        {
            OnInit(f);
        }

        public override unsafe void OnInit(Frame f)
        {
            f.Global->DoorCount = 0;

            var doorObstacles = f.Unsafe.GetComponentBlockIterator<DoorObstacle>();
            foreach (var (entity, ign) in doorObstacles)
            {
                if (f.Unsafe.TryGetPointer(entity, out DoorObstacle* door))
                {
                    f.Global->DoorCount++;
                    door->IsOpen = false;

                    // A roll below 0.5 makes the door fake, so on average half the doors are fake.
                    if (f.RNG->Next() < FP._0_50)
                    {
                        door->IsFake = true;
                    }
                    else
                    {
                        door->IsFake = false;
                    }
                }
            }
        }

        public override void Update(Frame f, ref DoorObstacles filter)
        {
        }

        public unsafe void OnCollision3D(Frame frame, CollisionInfo3D info)
        {
            // The door must be info.Entity and the player info.Other. The IsOpen check means each
            // door reacts once until the next reset.
            if (frame.Global->DoorCount > 0 && 
                frame.Unsafe.TryGetPointer(info.Entity, out DoorObstacle* door) &&
                frame.Unsafe.TryGetPointer(info.Other, out FallGirl* fall) &&
                frame.Unsafe.TryGetPointer(info.Entity, out PhysicsBody3D* phys) &&
                frame.Unsafe.TryGetPointer(info.Entity, out Transform3D* t) && 
                !door->IsOpen)
            {
                door->IsOpen = true;
                frame.Events.DoorOpened(info.Entity, door->IsFake);

                if (!door->IsFake)
                {
                    phys->IsKinematic = false;
                    phys->RotationFreeze = RotationFreezeFlags.None;
                    // The impulse is 5 along the contact normal, applied half a unit above the
                    // average contact point so it also turns the door.
                    phys->AddLinearImpulseAtPosition(info.ContactNormal * 5, info.ContactPoints.Average + new FPVector3(0, FP._0_50, 0), t);

                    door->IsOpen = true;
                }
            }
        }
    }
}
