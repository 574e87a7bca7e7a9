/*
 * Component that links an entity to an index, with a serializer that passes just that Int32
 * through the frame serializer's stream.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct MapEntityLink : IComponent {
    [FieldOffset(0)] public Int32 Index;

    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.Serialize(&((MapEntityLink*)ptr)->Index);
    }
  }
}
