/*
 * Component holding the visibility settings of one entity: several QBoolean flags that select
 * which other components are affected, a Bounds box with its initialization flag, the owning
 * Entity, a Visible flag and a StateMachineUpdateCooldown integer. Only the data and its hash
 * appear here. The behavior lives elsewhere.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum
{
    /// <summary>
    /// The explicit layout puts the int at offset 0, the QBoolean flags at offsets 4 to 32, Entity
    /// at 40 and Bounds at 48.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct VisibilityTarget : IComponent
    {
        [FieldOffset(4)]
        public QBoolean AlterCombat;
        [FieldOffset(8)]
        public QBoolean AlterKinematicBody;
        [FieldOffset(12)]
        public QBoolean AlterPhysicsBody;
        [FieldOffset(16)]
        public QBoolean AlterStateMachine;
        [FieldOffset(20)]
        public QBoolean AlterTrigger;
        [FieldOffset(48)]
        public SimpleAABB Bounds;
        [FieldOffset(24)]
        [HideInInspector]
        public QBoolean BoundsInitialized;
        [FieldOffset(40)]
        [HideInInspector]
        public EntityRef Entity;
        [FieldOffset(0)]
        public int StateMachineUpdateCooldown;
        [FieldOffset(28)]
        public QBoolean UseTriggerAsBounds;
        [FieldOffset(32)]
        [HideInInspector]
        public QBoolean Visible;

        /// <summary>
        /// Hashes all eleven fields in declaration order with a multiplier of 31, wrapping on
        /// overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1201;
                hash = hash * 31 + AlterCombat.GetHashCode();
                hash = hash * 31 + AlterKinematicBody.GetHashCode();
                hash = hash * 31 + AlterPhysicsBody.GetHashCode();
                hash = hash * 31 + AlterStateMachine.GetHashCode();
                hash = hash * 31 + AlterTrigger.GetHashCode();
                hash = hash * 31 + Bounds.GetHashCode();
                hash = hash * 31 + BoundsInitialized.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + StateMachineUpdateCooldown.GetHashCode();
                hash = hash * 31 + UseTriggerAsBounds.GetHashCode();
                hash = hash * 31 + Visible.GetHashCode();
                return hash;
            }
        }
    }
}
