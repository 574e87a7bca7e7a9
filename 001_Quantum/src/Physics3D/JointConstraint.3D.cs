/*
 * Holds the joint record shared by the distance and spring joints: four addresses stored as longs,
 * then anchors, positions and the Ra and Rb vectors. 4 × 8 + 6 × 24 bytes gives 176, which is
 * where the derived joint structs place their first own field.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct JointConstraint {
    [FieldOffset(0)]
    public long EntryAdrA;
    [FieldOffset(8)]
    public long EntryAdrB;
    [FieldOffset(16)]
    public long TransformAdrB;
    [FieldOffset(24)]
    public long JointAdr;
    [FieldOffset(32)]
    public FPVector3 AnchorA;
    [FieldOffset(56)]
    public FPVector3 AnchorB;
    [FieldOffset(80)]
    public FPVector3 PositionA;
    [FieldOffset(104)]
    public FPVector3 PositionB;
    [FieldOffset(128)]
    public FPVector3 Ra;
    [FieldOffset(152)]
    public FPVector3 Rb;
  }
}
