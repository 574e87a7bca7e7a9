/*
 * Ties obstacles to another map entity, found in the global DynamicObstacles dictionary under
 * MapEntityIndex. OnInit and reset record each obstacle's starting position. In normal mode, the
 * obstacle copies the target's position plus an offset and/or its rotation. In special mode, it
 * instead lifts away or returns depending on the target's Y rotation.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class FollowObstaclesSystem : SystemMainThreadFilter<FollowObstacles>, IRoundReset
    {
        public void OnReset(Frame f)
        {
            OnInit(f);
        }

        public override unsafe void OnInit(Frame f)
        {
            var obstacles = f.Unsafe.GetComponentBlockIterator<FollowObstacle>();
            foreach (var (entity, ign) in obstacles)
            {
                if (f.Unsafe.TryGetPointer(entity, out FollowObstacle* obstacle) && f.Unsafe.TryGetPointer(entity, out Transform3D* t))
                {
                    obstacle->origPos = t->Position;
                }
            }
        }

        public override unsafe void Update(Frame f, ref FollowObstacles filter)
        {
            var dyn = f.ResolveDictionary(f.Global->DynamicObstacles);

            var target = dyn[filter.fo->MapEntityIndex];

            // The obstacle changes only if the target entity has a Transform3D.
            if (f.Unsafe.TryGetPointer(target, out Transform3D* tTarget))
            {
                if (filter.fo->SpecialMode > 0)
                {
                    FP offset = 25;
                    // The target's yaw is mapped into 0..360, shifted by Value and taken modulo
                    // 120, so the pattern repeats three times per full turn.
                    FP rotVal = tTarget->Rotation.AsEuler.Y;

                    if (rotVal < 0)
                    {
                        rotVal += 360;
                    }

                    rotVal -= filter.fo->Value;
                    FP next = rotVal % 120;
                    // The modulo of a negative number stays negative, so 120 is added back. For
                    // example, yaw 10 with Value 30 gives -20, then 100.
                    if (next < 0)
                    {
                        next += 120;
                    }

                    // For the first 25 degrees of each 120-degree sector, the obstacle is moved 50
                    // units up (subtracting a -50 Y vector); otherwise it sits at its original
                    // position.
                    if (next < offset)
                    {
                        filter.t->Position = filter.fo->origPos - new FPVector3(0, -50, 0);
                    }
                    else
                    {
                        filter.t->Position = filter.fo->origPos;
                    }
                }
                else
                {
                    if (filter.fo->TrackPosition)
                    {
                        filter.t->Position = tTarget->Position + filter.fo->PositionOffset;
                    }

                    if (filter.fo->TrackRotation)
                    {
                        filter.t->Rotation = tTarget->Rotation;
                    }
                }
            }
        }
    }
}
