namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
#if DEBUG
#endif
#pragma warning disable 420 // A reference to a volatile field will not be treated as volatile
  internal unsafe struct StaticComponents {
    public Transform2D Transform2D;
    public Transform2DVertical Transform2DVertical;
    public PhysicsCollider2D Collider;
  }
}
