/*
 * Component holding collector match state: a finished flag, a treasure spawn timer, remaining
 * match time, and a pointer to a frame-allocated set of used spawn area integers. Explicit offsets
 * fix the layout, and the hash mixes all four fields, using the set pointer rather than its
 * contents. On removal, OnRemoved casts the raw pointer back and clears that set pointer, leaving
 * the other fields untouched.
 */
using System.Runtime.InteropServices;
using Quantum.Collections;
using Quantum.Core;
using Photon.Deterministic;
using static Quantum.FramePrinter;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CollectorsGameModeManager : IComponent
    {
        [FieldOffset(0)]
        public QBoolean MatchFinished;
        [FieldOffset(8)]
        public FP NextTreasureSpawnTimer;
        [FieldOffset(16)]
        public FP RemainingMatchTime;

        [FieldOffset(4)]
        [PtrQHashSet(typeof(int))]
        private Ptr SpawnAreasUsedPtr;
        /// <summary>
        /// Each get wraps the stored pointer in a new set handle, and set stores only the handle's
        /// pointer.
        /// </summary>
        public QHashSetPtr<int> SpawnAreasUsed { get => new QHashSetPtr<int>(SpawnAreasUsedPtr); set => SpawnAreasUsedPtr = value.Ptr; }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 571;
                hash = hash * 31 + MatchFinished.GetHashCode();
                hash = hash * 31 + NextTreasureSpawnTimer.GetHashCode();
                hash = hash * 31 + RemainingMatchTime.GetHashCode();
                hash = hash * 31 + SpawnAreasUsedPtr.GetHashCode();
                return hash;
            }
        }

        public void ClearPointers(Frame f, EntityRef entity)
        {
            SpawnAreasUsedPtr = default;
        }

        public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr)
        {
            var p = (CollectorsGameModeManager*)ptr;
            p->ClearPointers((Frame)frame, entity);
        }
    }
}
