/*
 * Component that adds a vertical position and height to a 2D transform, in a fixed 16-byte layout
 * serialized field by field with FP.Serialize.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Core;
  using Photon.Deterministic;
  using Physics2D;

  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Transform2DVertical : IComponent {
    public const Int32 SIZE = 16;

    [FieldOffset(0)]
    public FP Position;
    [FieldOffset(8)]
    public FP Height;

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      // Position is handled before Height, and reading and writing must keep that order.
      var p = (Transform2DVertical*)ptr;
      FP.Serialize(&p->Position, serializer);
      FP.Serialize(&p->Height, serializer);
    }
  }
}
