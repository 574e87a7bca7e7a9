namespace Quantum {
  using Photon.Deterministic;
  using Core;
  using Navigation;
  using Physics2D;
  using Physics3D;

}
