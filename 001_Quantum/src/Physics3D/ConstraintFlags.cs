namespace Quantum.Physics3D {
  using System;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Describes a list of properties for a Physics3D.Constraint.
  /// </summary>
  [Flags]
  internal enum ConstraintFlags {
    /// <summary>
    /// Control iteration to solve the velocity constraint.
    /// </summary>
    IgnoreVelocitySolver = 1 << 0,

    /// <summary>
    /// Control iteration to solve the position constraint.
    /// </summary>
    IgnorePositionSolver = 1 << 1,

    /// <summary>
    /// Only true if the Physics3D.Constraint was initialized. Will prevent a constraint from being solved if the flag is false.
    /// </summary>
    WasSolved = 1 << 2,

    /// <summary>
    /// Multiply the angular velocity by the inverse inertia of the body A.
    /// </summary>
    HasDynamicBodyA = 1 << 3,

    /// <summary>
    /// Multiply the angular velocity by the inverse inertia of the body B.
    /// </summary>
    HasDynamicBodyB = 1 << 4
  }
}
