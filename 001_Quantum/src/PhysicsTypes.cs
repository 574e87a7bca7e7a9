namespace Quantum {
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

}
