/*
 * Holds a single integer team index and nothing else.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct Teams : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public Int32 TeamIndex;
        public override Int32 GetHashCode()
        {
            unchecked
            {
                // Example: TeamIndex 2 gives 1117 * 31 + 2 = 34629, since an Int32 hashes to its
                // own value.
                var hash = 1117;
                hash = hash * 31 + TeamIndex.GetHashCode();
                return hash;
            }
        }
    }
}
