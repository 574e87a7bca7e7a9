/*
 * Packs one solver constraint into a fixed byte layout: a flag word, a 64-bit link field, two
 * impulse blocks, and a payload region starting at byte 128. The collision and joint variants
 * share that payload region. Only one payload variant holds meaningful data at a time, because
 * writing one overwrites the bytes the others read. The bool properties read and write single bits
 * of Flags, so callers need not mask by hand.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum.Physics3D
{
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct ConstraintData
  {
    [FieldOffset(0)] public ConstraintFlags Flags;
    [FieldOffset(8)] public Int64 NextInIslandAdr;
    [FieldOffset(16)] public EntrySolverImpulses ImpulsesA;
    /// <summary>
    /// 16+56 places B directly after A, so each impulse block may span at most 56 bytes before the
    /// two overlap.
    /// </summary>
    [FieldOffset(16+56)] public EntrySolverImpulses ImpulsesB;


    /// <summary>
    /// The payload starts at 128, exactly where ImpulsesB ends (72 + 56), so payloads never
    /// overwrite the impulses.
    /// </summary>
    [FieldOverlap(128)]
    [FieldOffset(128)]
    public CollisionConstraintData CollisionCst;

    /// <summary>
    /// HingeJointConstraint begins with its JointConstraint at offset 0, so JointCst read from a
    /// hinge constraint yields the hinge's embedded joint part.
    /// </summary>
    [FieldOverlap(128)]
    [FieldOffset(128)]
    public JointConstraint JointCst;

    [FieldOverlap(128)]
    [FieldOffset(128)]
    public DistanceJointConstraint DistanceJointCst;

    [FieldOverlap(128)]
    [FieldOffset(128)]
    public SpringJointConstraint SpringJointCst;

    [FieldOverlap(128)]
    [FieldOffset(128)]
    public HingeJointConstraint HingeJointCst;


    public bool IgnoreVelocitySolver
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.IgnoreVelocitySolver) == ConstraintFlags.IgnoreVelocitySolver;
      // Sets or clears only this bit and leaves every other flag in Flags as it was.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? (Flags | ConstraintFlags.IgnoreVelocitySolver) : (Flags & ~ConstraintFlags.IgnoreVelocitySolver);
    }

    public bool IgnorePositionSolver
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.IgnorePositionSolver) == ConstraintFlags.IgnorePositionSolver;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? (Flags | ConstraintFlags.IgnorePositionSolver) : (Flags & ~ConstraintFlags.IgnorePositionSolver);
    }

    public bool WasSolved
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.WasSolved) == ConstraintFlags.WasSolved;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? (Flags | ConstraintFlags.WasSolved) : (Flags & ~ConstraintFlags.WasSolved);
    }

    public bool HasDynamicBodyA
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.HasDynamicBodyA) == ConstraintFlags.HasDynamicBodyA;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? (Flags | ConstraintFlags.HasDynamicBodyA) : (Flags & ~ConstraintFlags.HasDynamicBodyA);
    }

    public bool HasDynamicBodyB
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Flags & ConstraintFlags.HasDynamicBodyB) == ConstraintFlags.HasDynamicBodyB;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => Flags = value ? (Flags | ConstraintFlags.HasDynamicBodyB) : (Flags & ~ConstraintFlags.HasDynamicBodyB);
    }
  }
}
