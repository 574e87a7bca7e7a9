/*
 * Component holding a trigger circle as a local Center offset and a Radius. Trigger compares
 * squared distances against Radius squared.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct TriggerSphereShape : IComponent
    {
        [FieldOffset(8)]
        public FPVector2 Center;
        [FieldOffset(0)]
        public FP Radius;

        /// <summary>
        /// Seeded multiply-by-31 hash of Center and Radius, wrapping on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1181;
                hash = hash * 31 + Center.GetHashCode();
                hash = hash * 31 + Radius.GetHashCode();
                return hash;
            }
        }
    }
}
