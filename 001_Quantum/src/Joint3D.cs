/*
 * Describes a 3D joint with the same explicit layout as its 2D form: a type tag at 0, a user
 * integer at 4, an anchor entity at 8, and spring-damper settings beginning at 16.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
    public enum Joint3DType
    {
        /// <summary>
        /// A zeroed Joint3D reads as None, since None is the default value.
        /// </summary>
        None = default, SpringDamper
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct Joint3D
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        private Joint3DType _type;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public Int32        UserTag;
        [System.Runtime.InteropServices.FieldOffset(8)]
        [Quantum.Core.FieldOverlap(8)] public EntityRef Anchor;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        public struct SpringDamperJoint
        {
            /// <summary>
            /// Spring, damper, distance and previous compression sit at offsets 0, 8, 16 and 24.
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
        /// Begins at 16, immediately after the anchor's 8-byte slot.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(16)]
        [Quantum.Core.FieldOverlap(16)] public SpringDamperJoint SpringDamper;
    }
}
