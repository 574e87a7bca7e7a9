namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  
  /// <summary>
  /// Backed by ushort, so values must stay within 0 to 65535.
  /// </summary>
  public enum JointType3D : ushort {
    /// <summary>
    /// Joint type is not initialized.
    /// </summary>
    None = 0,

    /// <summary>
    /// Equality constraint between a distance and another.
    /// </summary>
    DistanceJoint = 1,

    /// <summary>
    /// Values are fixed numbers; renumbering would change what stored joint types mean.
    /// </summary>
    SpringJoint = 2,

    HingeJoint = 3
  }
}
