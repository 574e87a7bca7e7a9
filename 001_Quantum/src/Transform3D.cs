using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// Represent a transform.
  /// </summary>
  [System.Serializable()]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct Transform3D : IComponent {
    /// <summary>
    /// 24 bytes of position plus 32 bytes of quaternion.
    /// </summary>
    public const int SIZE = 56;

    /// <summary>
    /// Position represent the x, y and z local position in space.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)] public FPVector3 Position;

    /// <summary>
    /// Rotation represent the orientation in space.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(24)] public FPQuaternion Rotation;

    /// <summary>
    /// The direction rotated with the inverse rotation.
    /// </summary>
    public FPVector3 InverseTransformDirection(FPVector3 direction) => Rotation.Conjugated * direction;

    /// <summary>
    /// The direction rotated with the rotation.
    /// </summary>
    public FPVector3 TransformDirection(FPVector3 direction) => Rotation * direction;

    /// <summary>
    /// The position rotated with the rotation.
    /// </summary>
    public FPVector3 TransformPoint(FPVector3 position) => (Rotation * position) + Position;

    /// <summary>
    /// The forward (Z) axis rotated with the rotation.
    /// </summary>
    public FPVector3 Forward {
      get {
        var rotationR = FPVector3.Zero;

        // These are the doubled quaternion terms from the rotation matrix's third column. This is
        // cheaper than rotating (0,0,1).
        long q00 = (Rotation.X.RawValue << 1);
        long q11 = (Rotation.Y.RawValue << 1);
        long q22 = (Rotation.Z.RawValue << 1);

        rotationR.X.RawValue = ((Rotation.X.RawValue * q22) >> 16) + ((Rotation.W.RawValue * q11) >> 16);
        rotationR.Y.RawValue = ((Rotation.Y.RawValue * q22) >> 16) - ((Rotation.W.RawValue * q00) >> 16);
        // 1 - 2(x^2 + y^2). For the identity rotation this gives forward = (0,0,1).
        rotationR.Z.RawValue = FP._1.RawValue - (((Rotation.X.RawValue * q00) >> 16) + ((Rotation.Y.RawValue * q11) >> 16));

        return rotationR;
      }
    }

    /// <summary>
    /// The up (Y) axis rotated with the rotation.
    /// </summary>
    public FPVector3 Up => Rotation * FPVector3.Up;

    /// <summary>
    /// The right (X) axis rotated with the rotation.
    /// </summary>
    public FPVector3 Right => Rotation * FPVector3.Right;

    /// <summary>
    /// Calculates a hash over all public <see cref="Transform3D"/> members.
    /// </summary>
    public override System.Int32 GetHashCode() {
      var hashCode = 17;
      hashCode = (hashCode * 31) + Position.GetHashCode();
      hashCode = (hashCode * 31) + Rotation.GetHashCode();
      return hashCode;
    }

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (Transform3D*)ptr;
      FPVector3.Serialize(&p->Position, serializer);
      FPQuaternion.Serialize(&p->Rotation, serializer);
    }
  }
}
