/*
 * Holds a contact point and a flipped flag. Reset clears both.
 */
using Photon.Deterministic;

namespace Quantum.Core {
  public struct Contact3D {
    public FPVector3 point;
    public bool flipped;

    public void Reset() {
      point   = default;
      flipped = false;
    }
  }
}
