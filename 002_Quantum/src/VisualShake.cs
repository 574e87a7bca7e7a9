/*
 * Component holding shake settings for an entity: whether to shake horizontally and vertically, a
 * power and a frame count, both fixed-point. Only the data and its hash are shown.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct VisualShake : IComponent
    {
        [FieldOffset(8)]
        public EntityRef Entity;
        [FieldOffset(16)]
        public FP ShakeFrames;
        [FieldOffset(0)]
        public QBoolean ShakeHorizontally;
        [FieldOffset(24)]
        public FP ShakePower;
        [FieldOffset(4)]
        public QBoolean ShakeVertically;

        /// <summary>
        /// Seeded multiply-by-31 hash over all five fields, wrapping on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1213;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + ShakeFrames.GetHashCode();
                hash = hash * 31 + ShakeHorizontally.GetHashCode();
                hash = hash * 31 + ShakePower.GetHashCode();
                hash = hash * 31 + ShakeVertically.GetHashCode();
                return hash;
            }
        }
    }
}
