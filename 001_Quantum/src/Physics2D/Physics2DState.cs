/*
 * Constraint flags for skipping velocity or position solving and marking a constraint solved, plus
 * an impulse record linked to the next through a state address.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.InteropServices;
  using Core;
  using Photon.Deterministic;
  using STATEADDRESS = System.Int64;

  using static Quantum.Core.FrameBase;

  [Flags]
  internal enum ConstraintFlags {
    IgnoreVelocitySolver = 1 << 0,
    IgnorePositionSolver = 1 << 1,
    WasSolved            = 1 << 2,
  }

  [StructLayout(LayoutKind.Explicit)]
  internal struct EntrySolverImpulses {
    [FieldOffset(0)]
    public STATEADDRESS NextAdr;
    [FieldOffset(8)]
    public FP Angular;
    [FieldOffset(16)]
    public FPVector2 Linear;
  }
}
