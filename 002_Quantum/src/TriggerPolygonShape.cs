/*
 * Component holding a trigger's polygon as a list of local-space vertices, together with a local
 * Center. Trigger's polygon test rotates and moves both by the entity's transform and uses the
 * largest vertex distance from Center as a bounding radius.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct TriggerPolygonShape : IComponent
    {
        /// <summary>
        /// The pointer sits at offset 0 and Center at offset 8, even though Center is declared
        /// first.
        /// </summary>
        [FieldOffset(8)]
        [HideInInspector]
        public FPVector2 Center;
        [FieldOffset(0)]
        [FramePrinter.PtrQList(typeof(FPVector2))]
        private Ptr PolygonVerticesPtr;

        public QListPtr<FPVector2> PolygonVertices
        {
            get => new QListPtr<FPVector2>(PolygonVerticesPtr);
            set => PolygonVerticesPtr = value.Ptr;
        }

        /// <summary>
        /// Hashes Center and the list pointer, not the vertex values, and wraps on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1171;
                hash = hash * 31 + Center.GetHashCode();
                hash = hash * 31 + PolygonVerticesPtr.GetHashCode();
                return hash;
            }
        }
    
        public void ClearPointers(Frame f, EntityRef entity)
        {
            PolygonVerticesPtr = default;
        }

        /// <summary>
        /// Removal callback that casts the untyped pointer and resets the vertex list pointer to
        /// default.
        /// </summary>
        public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr)
        {
            var component = (TriggerPolygonShape*)ptr;
            component->ClearPointers((Frame)frame, entity);
        }
    }
}
