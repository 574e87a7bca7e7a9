/*
 * Records an NPC's entity, difficulty and active flag. Initialize stores only Entity and
 * Difficulty and leaves Active as it was, so Enable is a separate step to set it.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct StellarNPC : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
        public Quantum.QBoolean Active;
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public Int32 Difficulty;
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public Quantum.EntityRef Entity;
        /// <summary>
        /// Uses the same fold as the other components: it starts from 1103, multiplies by 31 and
        /// adds each field in turn, wrapping on overflow.
        /// </summary>
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 1103;
                hash = hash * 31 + Active.GetHashCode();
                hash = hash * 31 + Difficulty.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
        public void Initialize(Frame frame, EntityRef entity, Int32 difficulty)
        {
            Entity = entity;
            Difficulty = difficulty;
        }
        internal void Enable()
        {
            Active = true;
        }
        internal void Disable()
        {
            Active = false;
        }
    }
}
