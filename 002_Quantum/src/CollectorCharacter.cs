/*
 * Component pairing an integer score with an entity reference, laid out explicitly with the score
 * at offset 0 and the entity at 8. Its hash combines both fields.
 */
using System.Runtime.InteropServices;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CollectorCharacter : IComponent
    {
        [FieldOffset(8)]
        public EntityRef Entity;
        [FieldOffset(0)]
        public int Score;

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 563;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + Score.GetHashCode();
                return hash;
            }
        }
    }
}
