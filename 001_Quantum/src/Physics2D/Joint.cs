/*
 * A tagged union of three joint kinds. _type selects which of the overlapping SpringJoint,
 * DistanceJoint or HingeJoint views at offset 8 is meaningful. The shared Anchor, ConnectedAnchor
 * and ConnectedEntity alias the first fields of whichever view is active, so writing one changes
 * the other.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Quantum.Core;
  using Photon.Deterministic;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Joint {
    /// <summary>
    /// User-defined tag of the joint.
    /// </summary>
    [FieldOffset(0)]
    public Int32 UserTag;

    /// <summary>
    /// Joint type identifier.
    /// </summary>
    [FieldOffset(4)]
    internal JointType _type;

    /// <summary>
    /// Stored inverted so that a zeroed Joint counts as enabled; the Enabled setter maps true to 0.
    /// </summary>
    [FieldOffset(6)] ushort _disabled;

    /// <summary>
    /// Local anchor point relative to the body's center of mass.
    /// </summary>
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public FPVector2 Anchor;

    /// <summary>
    /// Local anchor point of the connected entity.
    /// </summary>
    [FieldOffset(24)] [FieldOverlap(8)]
    public FPVector2 ConnectedAnchor;

    /// <summary>
    /// The attached Entity.
    /// </summary>
    [FieldOffset(40)] [FieldOverlap(8)]
    public EntityRef ConnectedEntity;

    [FieldOffset(8)] [FieldOverlap(8)]
    public SpringJoint SpringJoint;

    [FieldOffset(8)] [FieldOverlap(8)]
    public DistanceJoint DistanceJoint;

    [FieldOffset(8)] [FieldOverlap(8)]
    public HingeJoint HingeJoint;

    #region joint interface

    public JointType Type => _type;

    public Boolean Enabled { 
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _disabled == 0;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _disabled = (UInt16)(value ? 0 : 1);
    }
    #endregion

    /// <summary>
    /// Only the view chosen by _type is hashed; any other _type value adds nothing beyond the
    /// header fields.
    /// </summary>
    public override int GetHashCode() {
      Int32 hash = 17;
      hash = hash * 31 + UserTag.GetHashCode();
      hash = hash * 31 + _disabled.GetHashCode();
      hash = hash * 31 + _type.GetHashCode();
      switch (_type) {
        case JointType.DistanceJoint:
          hash = hash * 31 + DistanceJoint.GetHashCode();
          break;
        case JointType.SpringJoint:
          hash = hash * 31 + SpringJoint.GetHashCode();
          break;
        case JointType.HingeJoint:
          hash = hash * 31 + HingeJoint.GetHashCode();
          break;
      }
      return hash;
    }
  }
}
