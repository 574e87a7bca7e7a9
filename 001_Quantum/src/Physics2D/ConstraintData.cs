/*
 * Holds one solver constraint in a fixed byte layout. It starts with a flags word and a link to
 * the next constraint in its island. Two 32-byte impulse blocks follow, one per side. From byte 80
 * is a union where the collision payload and each joint payload share the same bytes. The three
 * bool properties each read or toggle one bit of Flags.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Quantum.Core;

namespace Quantum.Physics2D {
  [StructLayout(LayoutKind.Explicit)]
  internal struct ConstraintData {
    [FieldOffset(0)]
    public ConstraintFlags Flags;
    [FieldOffset(8)]
    public long NextInIslandAdr;
    [FieldOffset(16)]
    public EntrySolverImpulses ImpulsesA;
    [FieldOffset(48)]
    public EntrySolverImpulses ImpulsesB;
    /// <summary>
    /// All five payloads start at byte 80, so writing one overwrites the others, and a reader has
    /// to know which kind this constraint holds. The 288 bytes registered for this struct equal 80
    /// plus 208, the size registered for HingeJointConstraint, the largest payload.
    /// </summary>
    [FieldOffset(80)]
    [FieldOverlap(80)]
    public CollisionConstraintData CollisionCst;
    [FieldOffset(80)]
    [FieldOverlap(80)]
    public JointConstraint JointCst;
    [FieldOffset(80)]
    [FieldOverlap(80)]
    public DistanceJointConstraint DistanceJointCst;
    [FieldOffset(80)]
    [FieldOverlap(80)]
    public SpringJointConstraint SpringJointCst;
    [FieldOffset(80)]
    [FieldOverlap(80)]
    public HingeJointConstraint HingeJointCst;

    /// <summary>
    /// The setter ORs the bit in for true and masks it out with its complement for false, so other
    /// flags stay as they were; the two properties below follow the same pattern.
    /// </summary>
    public bool IgnoreVelocitySolver {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.IgnoreVelocitySolver) == ConstraintFlags.IgnoreVelocitySolver;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? Flags | ConstraintFlags.IgnoreVelocitySolver : Flags & ~ConstraintFlags.IgnoreVelocitySolver;
    }

    public bool IgnorePositionSolver {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.IgnorePositionSolver) == ConstraintFlags.IgnorePositionSolver;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? Flags | ConstraintFlags.IgnorePositionSolver : Flags & ~ConstraintFlags.IgnorePositionSolver;
    }

    public bool WasSolved {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.WasSolved) == ConstraintFlags.WasSolved;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? Flags | ConstraintFlags.WasSolved : Flags & ~ConstraintFlags.WasSolved;
    }
  }
}
