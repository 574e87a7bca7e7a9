/*
 * Engine-level physics state with a 16-byte SIZE, holding the map's static collider state at
 * offset 0.
 */
namespace Quantum {
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsEngineState {
     public const int SIZE = 16;

    [FieldOffset(0)] public PhysicsCommon.StaticCollidersState MapStaticCollidersState;
  }
}
