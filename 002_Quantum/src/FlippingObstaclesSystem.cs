/*
 * Flips obstacles back and forth between their starting rotation and that rotation combined with
 * FlipAmount. OnInit and reset record each obstacle's starting Euler angles. Update cycles
 * FlipStatus between two states. State 1 eases back to the original rotation and holds until
 * WaitTime; state 2 eases to the flipped rotation and holds until FlipTime. An ObstacleFlip event
 * is raised at each switch.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public class FlippingObstaclesSystem : SystemMainThreadFilter<FlippingObstacles>, IRoundReset
    {
        public void OnReset(Frame f)
        {
            OnInit(f);
        }

        public override unsafe void OnInit(Frame f)
        {
            var obstacles = f.Unsafe.GetComponentBlockIterator<FlippingObstacle>();
            foreach (var (entity, ign) in obstacles)
            {
                if (f.Unsafe.TryGetPointer(entity, out FlippingObstacle* obstacle) && f.Unsafe.TryGetPointer(entity, out Transform3D* t))
                {
                    obstacle->OriginalRotation = t->Rotation.AsEuler;
                }
            }
        }

        public override unsafe void Update(Frame f, ref FlippingObstacles filter)
        {
            filter.fo->Timer += f.DeltaTime;
            // Both rotations are rebuilt from the stored Euler angles every tick, so the target
            // does not drift with the current rotation.
            FPQuaternion originalRotation = FPQuaternion.Euler(filter.fo->OriginalRotation);

            FPQuaternion target = originalRotation * FPQuaternion.Euler(filter.fo->FlipAmount);

            // Any FlipStatus other than 1 or 2 leaves the obstacle unmoved while its timer keeps
            // growing.
            if (filter.fo->FlipStatus == 1)
            {
                // Timer times FlipSpeed is clamped to 0..1. With FlipSpeed 2, the turn finishes
                // after 0.5 seconds and the rest of the phase holds still.
                FP val = FPMath.Clamp01(filter.fo->Timer * filter.fo->FlipSpeed);
                filter.t->Rotation = FPQuaternion.Slerp(target, originalRotation, val);
                if (filter.fo->Timer > filter.fo->WaitTime)
                {
                    filter.fo->Timer = 0;
                    filter.fo->FlipStatus = 2;
                    f.Events.ObstacleFlip(filter.e);
                }
            }
            else if (filter.fo->FlipStatus == 2)
            {
                FP val = FPMath.Clamp01(filter.fo->Timer * filter.fo->FlipSpeed);
                filter.t->Rotation = FPQuaternion.Slerp(originalRotation, target, val);
                if (filter.fo->Timer > filter.fo->FlipTime)
                {
                    filter.fo->Timer = 0;
                    filter.fo->FlipStatus = 1;
                    f.Events.ObstacleFlip(filter.e);
                }
            }
        }
    }
}
