/*
 * Declares the checkpoint manager component's fixed memory layout. It holds two pointers to
 * frame-allocated entity lists, one for checkpoint order and one for the current ranking, plus the
 * last spawn direction, lap length, current leader and leader's respawn point. GetHashCode folds
 * every field into one value. When the component is removed, OnRemoved casts the raw pointer back
 * and clears both list pointers.
 */
using System.Runtime.InteropServices;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;
using Photon.Deterministic;
using static Quantum.FramePrinter;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe partial struct CheckpointManager
    {
        /// <summary>
        /// Colour of the editor debug line from a character to its target checkpoint; the leader's
        /// line uses WinningPlayerDistanceColor instead.
        /// </summary>
        static public ColorRGBA PlayerDistanceColor = new ColorRGBA( 53, 163, 217, 255 );
        static public ColorRGBA WinningPlayerDistanceColor = new ColorRGBA( 245, 255, 0, 255 );

        /// <summary>
        /// Explicit offsets give the struct a fixed binary layout; each field must keep a distinct,
        /// non-overlapping slot.
        /// </summary>
        [FieldOffset(4)]
        [PtrQList(typeof(EntityRef))]
        private Ptr CheckpointListPtr;
        public QListPtr<EntityRef> CheckpointList { get => new QListPtr<EntityRef>(CheckpointListPtr); set => CheckpointListPtr = value.Ptr; }

        [FieldOffset(8)]
        [HideInInspector]
        [PtrQList(typeof(EntityRef))]
        private Ptr RankingPtr;
        public QListPtr<EntityRef> Ranking { get => new QListPtr<EntityRef>(RankingPtr); set => RankingPtr = value.Ptr; }
        [FieldOffset(0)]
        [HideInInspector] public int LastSpawnDirection;
        [FieldOffset(32)]
        [HideInInspector] public FP TotalLapDistance;
        [FieldOffset(16)]
        [HideInInspector] public EntityRef CurrentWinningPlayer;
        [FieldOffset(24)]
        [HideInInspector] public EntityRef LastRespawnPoint;

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 557;
                // The hash uses the list pointers themselves, not the list contents, so changing
                // entries inside a list leaves the hash unchanged.
                hash = hash * 31 + CheckpointListPtr.GetHashCode();
                hash = hash * 31 + CurrentWinningPlayer.GetHashCode();
                hash = hash * 31 + LastRespawnPoint.GetHashCode();
                hash = hash * 31 + LastSpawnDirection.GetHashCode();
                hash = hash * 31 + RankingPtr.GetHashCode();
                hash = hash * 31 + TotalLapDistance.GetHashCode();
                return hash;
            }
        }

        public void ClearPointers(Frame f, EntityRef entity)
        {
            // Only the pointers are reset to default; the value fields keep whatever they held.
            CheckpointListPtr = default;
            RankingPtr = default;
        }

        public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr)
        {
            var p = (CheckpointManager*)ptr;
            p->ClearPointers((Frame)frame, entity);
        }
    }
}
