/*
 * Component describing a rectangle by its bottom-right and top-left corners in fixed-point 2D
 * coordinates, placed at offsets 0 and 16. Its hash combines both corners.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CollectorsTreasureSpawnArea : IComponent
    {
        [FieldOffset(0)]
        public FPVector2 BottomRight;
        [FieldOffset(16)]
        public FPVector2 TopLeft;

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 577;
                hash = hash * 31 + BottomRight.GetHashCode();
                hash = hash * 31 + TopLeft.GetHashCode();
                return hash;
            }
        }
    }
}
