/*
 * Acts as a trigger volume that puts overlapping characters into a super-boost state. On entry it
 * records itself as the character's last boost volume, sets the direction and sets
 * SuperBoostCountdownFrames to 120, then resets the moveset limiter with the FromLand context. On
 * exit it undoes this only if it is still the recorded volume.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct SuperBoostVolume : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public SuperBoostDirection Direction;
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public Quantum.EntityRef Entity;
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 1109;
                // The enum is hashed by its underlying integer value.
                hash = hash * 31 + (Int32)Direction;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
        public void OnBodyEnter(Frame frame, EntityRef other)
        {
            if(EntityUtils.TryGetSpeedRunnersCharacter(frame, other, out var speedRunnersCharacter))
            {
                speedRunnersCharacter->LastSuperBoostEntity = Entity;
                speedRunnersCharacter->IsInSuperBoost = true;
                speedRunnersCharacter->SuperBoostCountdownFrames = 120;
                speedRunnersCharacter->SuperBoostDirection = Direction;

                if(EntityUtils.TryGetMovesetLimiter(frame, other, out var movesetLimiter))
                {
                    movesetLimiter->Reset(frame, MovesetLimiterResetContext.FromLand);
                }
            }
        }

        public void OnBodyExit(Frame frame, EntityRef other)
        {
            if(EntityUtils.TryGetSpeedRunnersCharacter(frame, other, out var speedRunnersCharacter))
            {
                // This ownership check handles overlapping volumes. Entering B while still inside
                // A makes B the last volume, so leaving A afterwards leaves B's boost in place.
                if(speedRunnersCharacter->LastSuperBoostEntity == Entity)
                {
                    speedRunnersCharacter->LastSuperBoostEntity = EntityRef.None;
                    speedRunnersCharacter->IsInSuperBoost = false;
                    speedRunnersCharacter->SuperBoostCountdownFrames = 120;
                    // On exit the direction goes back to Up and the countdown is refilled to 120,
                    // the same value that entry uses.
                    speedRunnersCharacter->SuperBoostDirection = SuperBoostDirection.Up;
                }
            }
        }
    }
}
