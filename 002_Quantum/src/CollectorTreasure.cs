/*
 * Component carrying one integer value at offset 0. Its hash starts from 569 and mixes in only
 * that value.
 */
using System.Runtime.InteropServices;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CollectorTreasure : IComponent
    {
        [FieldOffset(0)]
        public int Value;

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 569;
                hash = hash * 31 + Value.GetHashCode();
                return hash;
            }
        }
    }
}
