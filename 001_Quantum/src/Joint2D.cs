/*
 * Describes a 2D joint as an explicitly laid-out struct: a joint type at offset 0, a user integer
 * at 4, an anchor entity at 8, and spring-damper settings from offset 16.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
    public enum Joint2DType
    {
        /// <summary>
        /// None is the default value, so a zero-initialised joint has type None.
        /// </summary>
        None = default, SpringDamper
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct Joint2D
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        private Joint2DType _type;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public Int32        UserTag;
        [System.Runtime.InteropServices.FieldOffset(8)]
        [Quantum.Core.FieldOverlap(8)] public EntityRef    Anchor;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        public struct SpringDamperJoint
        {
            /// <summary>
            /// The four FP values are spaced 8 bytes apart, at offsets 0, 8, 16 and 24.
            /// </summary>
            [System.Runtime.InteropServices.FieldOffset(0)]
            public FP Spring;
            [System.Runtime.InteropServices.FieldOffset(8)]
            public FP Damper;
            [System.Runtime.InteropServices.FieldOffset(16)]
            public FP Distance;
            [System.Runtime.InteropServices.FieldOffset(24)]
            public FP PreviousCompression;
        }

        /// <summary>
        /// Placed at 16 so it starts right after the 8-byte slot reserved for the anchor.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(16)]
        [Quantum.Core.FieldOverlap(16)]
        public SpringDamperJoint SpringDamper;
    }
}
