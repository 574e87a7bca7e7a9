/*
 * Declares internal 2D physics types: a pointer-based parameter block for shape casts, a contract
 * that builds a Joint for a frame, and a joint solver contract with init, velocity and position
 * steps.
 */
using Photon.Deterministic;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Quantum;
using Quantum.Prototypes;

namespace Quantum.Physics2D {
    using FP = Photon.Deterministic.FP;
    using FPVector2 = Photon.Deterministic.FPVector2;
#region ../src/core/csharp/Physics2D/Contacts/GeometryManager.cs
    /// <summary>
    /// Pointer fields reference memory owned elsewhere, which must stay valid while this block is
    /// in use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct InitShapeCastParameters2D {
        public Shape2D* Shape;
        public FPVector2* Start;
        public FPVector2* Distance;
        public Boolean FirstHitOnly;
        public QueryOptions Options;
        public FP Rotation;
        public FP VerticalPosition;
        public FP VerticalHeight;
        public Int32 LayerMask;
    }
#endregion

#region ../src/physics2d/csharp/Joints/JointConfig.cs
    internal unsafe interface IJointConfig {
        Joint CreateJoint(Core.FrameBase f);
    }
#endregion

#region ../src/physics2d/csharp/Joints/JointConstraint.cs
    internal unsafe interface IJointConstraintSolver<T> where T : unmanaged, IJointConstraint {
        /// <summary>
        /// Only this step receives dt, so dt-dependent values must be stored here for the solve
        /// steps, which get no dt.
        /// </summary>
        void InitConstraint(ConstraintData* cst, T* jointCst, FP dt);
        void SolveVelocityConstraint(ConstraintData* cst, T* jointCst);
        void SolvePositionConstraint(ConstraintData* cst, T* jointCst);
    }
#endregion
}
