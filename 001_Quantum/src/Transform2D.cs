namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// 2D position and rotation (radians). SIZE 24 matches the 16-byte position and the 8-byte
  /// rotation.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Transform2D : IComponent {
    public const Int32 SIZE = 24;

    [FieldOffset(0)]
    public FPVector2 Position;
    [FieldOffset(16)]
    public FP Rotation;

    public override Int32 GetHashCode() {
      var hashCode = 17;
      hashCode = (hashCode * 31) + Position.GetHashCode();
      hashCode = (hashCode * 31) + Rotation.GetHashCode();
      return hashCode;
    }

    /// <summary>
    /// The local point rotated with the rotation and moved by the position.
    /// </summary>
    public FPVector2 TransformPoint(FPVector2 point) => FPVector2.Rotate(point, Rotation) + Position;

    /// <summary>
    /// The world point in local space: the inverse of <see cref="TransformPoint"/>.
    /// </summary>
    public FPVector2 InverseTransformPoint(FPVector2 point) => FPVector2.Rotate(point - Position, -Rotation);

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (Transform2D*)ptr;
      FPVector2.Serialize(&p->Position, serializer);
      FP.Serialize(&p->Rotation, serializer);
    }
  }
}
