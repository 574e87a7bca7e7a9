/*
 * Declares internal 3D physics types: a pointer-based shape cast parameter block, a contract that
 * builds a Joint3D for a frame, and a joint solver contract with init, velocity and position
 * steps.
 */
using Photon.Deterministic;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Quantum;
using Quantum.Prototypes;

namespace Quantum.Physics3D {
    using FP = Photon.Deterministic.FP;
    using FPQuaternion = Photon.Deterministic.FPQuaternion;
    using FPVector3 = Photon.Deterministic.FPVector3;
#region ../src/core/csharp/Physics3D/Contacts/GeometryManager3D.cs
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct InitShapeCastParameters3D {
        public Shape3D* Shape;
        public FPVector3* Start;
        public FPVector3* Distance;
        /// <summary>
        /// Unlike the 2D block, rotation is a pointer to a quaternion, and there are no vertical
        /// position or height fields.
        /// </summary>
        public FPQuaternion* Rotation;
        public Boolean FirstHitOnly;
        public QueryOptions Options;
        public Int32 LayerMask;
    }
#endregion

#region ../src/physics3d/csharp/Joints/JointConfig3D.cs
    internal unsafe interface IJointConfig3D {
        Joint3D CreateJoint(Core.FrameBase f);
    }
#endregion

#region ../src/physics3d/csharp/Joints/JointConstraint3D.cs
    /// <summary>
    /// Has no members; it is used here as the constraint on the solver's T.
    /// </summary>
    internal interface IJointConstraint3D { }

    internal unsafe interface IJointConstraintSolver3D<T> where T : unmanaged, IJointConstraint3D {
        void InitConstraint(ConstraintData* cst, T* jointCst, FP dt);
        void SolveVelocityConstraint(ConstraintData* cst, T* jointCst);
        void SolvePositionConstraint(ConstraintData* cst, T* jointCst);
    }
#endregion
}
