/*
 * Stores three fixed-point values at 8-byte offsets 0, 8 and 16. The struct does nothing with them
 * except hash them.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct TournamentGameModeManager : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public FP CurrentRocketsTimer;
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public FP ItemSpawnCooldown;
        [System.Runtime.InteropServices.FieldOffsetAttribute(16)]
        public FP RocketsWarningTimer;
        public override Int32 GetHashCode()
        {
            unchecked
            {
                // Starts from 1123, then folds in each FP in field order by multiplying by 31 and
                // adding; unchecked wraps on overflow.
                var hash = 1123;
                hash = hash * 31 + CurrentRocketsTimer.GetHashCode();
                hash = hash * 31 + ItemSpawnCooldown.GetHashCode();
                hash = hash * 31 + RocketsWarningTimer.GetHashCode();
                return hash;
            }
        }
    }
}
