/*
 * Component that tags an item entity with a round-end flag and an entity reference at fixed byte
 * offsets 0 and 8. Its hash folds both fields into one seeded value.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;                     
using Quantum.Core;                             
using Quantum.Collections;
using Quantum.Physics2D;
using Photon.Analyzer;
using Quantum.Inspector;
using Quantum.Prototypes;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public partial struct SpeedRunnersItem : IComponent
    {
        [FieldOffset(0)]
        public QBoolean DestroyOnRoundEnd;
        [FieldOffset(8)]
        public EntityRef Entity;

        /// <summary>
        /// Starts from the seed 1019 and multiplies by 31 before adding each field. The unchecked
        /// block makes overflow wrap instead of throw, and reordering the lines changes every hash.
        /// </summary>
        public override int GetHashCode() {
                unchecked { 
                    var hash = 1019; 
                    hash = hash * 31 + DestroyOnRoundEnd.GetHashCode();
                    hash = hash * 31 + Entity.GetHashCode();
                    return hash; 
                } 
            }
    }
}
