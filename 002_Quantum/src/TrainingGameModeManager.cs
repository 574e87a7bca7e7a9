/*
 * Holds HighestLap, LapTime and StartedFirstLap. The struct itself only hashes them.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct TrainingGameModeManager : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public Int32 HighestLap;
        /// <summary>
        /// LapTime follows the two fields at offsets 0 and 4, and sits at 8 so that the 8-byte FP
        /// stays aligned.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public FP LapTime;
        [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
        public Quantum.QBoolean StartedFirstLap;
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 1129;
                hash = hash * 31 + HighestLap.GetHashCode();
                hash = hash * 31 + LapTime.GetHashCode();
                hash = hash * 31 + StartedFirstLap.GetHashCode();
                return hash;
            }
        }
    }
}
