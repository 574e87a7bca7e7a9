/*
 * Component holding a visibility source's Active flag, its Bounds box and its owning Entity. It
 * exposes Active as a fixed-point variable through GetValue and SetValue.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct VisibilitySource : IComponent
    {
        [FieldOffset(0)]
        public QBoolean Active;
        [FieldOffset(16)]
        public SimpleAABB Bounds;
        [FieldOffset(8)]
        [HideInInspector]
        public EntityRef Entity;

        /// <summary>
        /// Seeded multiply-by-31 hash of all three fields, wrapping on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1193;
                hash = hash * 31 + Active.GetHashCode();
                hash = hash * 31 + Bounds.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Returns 1 or 0 for Source_Active and 0 for any other variable.
        /// </summary>
        public FP GetValue(Frame frame, VisibilitySourceVariable variable)
        {
            switch (variable)
            {
                case VisibilitySourceVariable.Source_Active:
                    return Active ? FP._1 : FP._0;
            }
        
            return FP._0;
        }
        
        /// <summary>
        /// Writes Active directly from the converted value. Unlike Trigger.SetValue, no other state
        /// changes. Other variables are ignored.
        /// </summary>
        public void SetValue(Frame frame, VisibilitySourceVariable variable, FP value)
        {
            switch (variable)
            {
                case VisibilitySourceVariable.Source_Active:
                    Active = FPUtility.ToBoolean(value);
                    break;
            }
        }
    }
}
