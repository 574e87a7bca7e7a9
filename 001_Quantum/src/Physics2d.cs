namespace Quantum {
  using Allocator;
  using Collections;
  using Core;
  using Photon.Deterministic;
  using Physics2D;
}
