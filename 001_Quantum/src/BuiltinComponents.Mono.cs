namespace Quantum {
  using System.Runtime.CompilerServices;
  using Core;
  using Photon.Deterministic;
  using Physics2D;
}
